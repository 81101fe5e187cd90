using Xunit;

public class ArenaShooterTests : GameTest
{
    [Fact]
    public void ShootingTheSlimeBelowScoresAndTheKeyOpensTheDoor()
    {
        PlaySession(30, "ArenaShooter");
        Type("wait 60", "button");
        Assert.Equal(50, MainGameSystem.score);
        Assert.Contains("portals=1 key=0 door=2", Host.State());

        Type("left", "left", "left", "left", "left", "left", "stop");
        Assert.Contains("key=0 door=0 at=-6,0", Host.State());
    }
}
