using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class HShooterTests : GameTest
{
    [Fact]
    public void ShootingFishScoresAndAHitOrTheRockCostsALife()
    {
        PlaySeeded(3, 30, "HShooter");
        int lives = MainArcadeSystem.numLives;
        Type("wait 60");
        for (int i = 0; i < 17; i++) Type("button");
        Assert.Equal(100, MainGameSystem.score);
        Assert.Equal(lives - 1, MainArcadeSystem.numLives);

        for (int i = 0; i < 7; i++) Type("button");
        Assert.Equal(200, MainGameSystem.score);
        Type("up");
        Assert.Equal(lives - 2, MainArcadeSystem.numLives);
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

    // The arcade frame as the arcade loads it (Gamepacks/HShooterArcade): the title, the intro and the stage screen,
    // then the rock costs its three lives and the game over hands on to the arcade's end screen.
    [Fact]
    public void TheArcadeFrameEndsWhenTheLastLifeIsLost()
    {
        Object.Instantiate(Resources.Load<GameObject>("Gamepacks/HShooterArcade"));
        Type("wait 10");
        Assert.Contains("screen=title score=0 lives=3", Host.State());
        Type("button", "wait 100");
        Assert.Contains("screen=intro", Host.State());
        Type("button");
        Assert.Contains("screen=stage 001", Host.State());

        Type("wait 60", "up", "wait 300");
        Assert.Contains("screen=play score=0 lives=1", Host.State());
        Type("wait 300");
        Assert.Contains("screen=game over score=0 lives=0", Host.State());
        Type("wait 300");
        Assert.Equal("EndGameArcade", SceneManager.GetActiveScene().name);
    }
}
