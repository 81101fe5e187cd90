using Xunit;

public class AsteroidsTests : GameTest
{
    [Fact]
    public void ShootingScoresAndAHitCostsALifeAndTheDoubleShot()
    {
        PlaySeeded(3, 30, "Asteroids");
        int lives = MainArcadeSystem.numLives;
        Type("wait 60", "right", "button", "button", "button", "stop");
        Assert.Equal(200, MainGameSystem.score);
        Assert.Contains("shots=2", Host.State());

        Type("down", "wait 60", "left", "wait 60", "down", "wait 60", "left", "wait 60");
        Assert.Equal(lives - 1, MainArcadeSystem.numLives);
        Assert.Contains("shots=1", Host.State());
    }
}
