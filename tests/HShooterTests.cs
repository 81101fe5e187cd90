using UnityEngine;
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

    // The boss form as a boss battle loads it (Bosspacks/HShooter), seeded as the sessions seed their games: each shot
    // that lands lowers the boss's HP by 5.
    [Fact]
    public void ShotsAtTheBossLowerItsHP()
    {
        BossGameSystem.enemyHP = 100;
        Object.Instantiate(Resources.Load<GameObject>("Bosspacks/HShooter")).GetComponent<Game>().SetSeed(3);
        Type("wait 30", "right", "stop");
        for (int i = 0; i < 12; i++) Type("button");
        Assert.Equal(75, BossGameSystem.enemyHP);
    }
}
