using Xunit;

public class ArenaShooterTests : GameTest
{
    [Fact]
    public void ShootingTheSlimeScoresAndTheKeyOpensTheDoor()
    {
        PlaySession(30, "ArenaShooter");
        Type("right", "wait 40", "button");
        Assert.Equal(50, MainGameSystem.score);
        Assert.Contains("slimes=0 portals=1 key=0 door=2", Host.State());

        Type("left", "left", "left", "left", "left", "left", "stop");
        Assert.Contains("key=0 door=0 at=-6,0", Host.State());
    }
}
