using Xunit;

public class HShooterTests : GameTest
{
    [Fact]
    public void ShootingAFishScoresAndTheRockCostsALife()
    {
        PlaySeeded(3, 30, "HShooter");
        int lives = MainArcadeSystem.numLives;
        Type("wait 60");
        for (int i = 0; i < 14; i++) Type("button");
        Assert.Equal(100, MainGameSystem.score);
        Assert.Equal(lives, MainArcadeSystem.numLives);

        Type("up");
        Assert.Equal(lives - 1, MainArcadeSystem.numLives);
    }
}
