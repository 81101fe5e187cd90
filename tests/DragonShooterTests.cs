using Xunit;

public class DragonShooterTests : GameTest
{
    [Fact]
    public void ShotsBurnABuildingAndDestroyTheEnemiesOnTheWay()
    {
        PlaySeeded(3, 30, "DragonShooter");
        Type("wait 60", "button");
        Assert.Equal(20, MainGameSystem.score);
        Assert.Contains("burned=1", Host.State());

        Type("button", "button");
        Assert.Equal(720, MainGameSystem.score);
        Assert.Contains("enemies=1", Host.State());
    }
}
