using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class HShooterTests : GameTest
{
    // With this seed a fish reaches the sub before it shoots; then its shots score, and the rock costs a life.
    [Fact]
    public void ShootingFishScoresAndAHitOrTheRockCostsALife()
    {
        PlaySeeded(3, 30, "HShooter");
        // Lives are compared with the count at the start, so that the asserts hold whatever that
        // count is.
        int lives = MainArcadeSystem.numLives;
        Type("wait 220");
        Assert.Equal(lives - 1, MainArcadeSystem.numLives);

        Type("wait 120");
        for (int i = 0; i < 8; i++) Type("button");
        Assert.Equal(100, MainGameSystem.score);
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
        // Five shots that land, 5 each, take 25 from the 100 set above.
        Assert.Equal(75, BossGameSystem.enemyHP);
    }

    // The arcade frame as the hall's cabinet starts it (MainArcade HShooter, seeded): the title, the intro and the stage
    // screen; the stage's cave sections hold fish, so that the first shots score them and the stage goes on; then the
    // rock costs its three lives and the game over hands on to the arcade's end screen.
    [Fact]
    public void TheArcadeStagePlaysThroughItsFishAndEndsWhenTheLastLifeIsLost()
    {
        PlayArcade("HShooter", 3);
        Type("wait 10");
        Assert.Contains("screen=title score=0 lives=3", Host.State());
        Type("button", "wait 100");
        Assert.Contains("screen=intro", Host.State());
        Type("button");
        Assert.Contains("screen=stage 001", Host.State());

        Type("wait 120");
        // Ten presses, 10 frames apart.
        Type(Shots(10));
        Assert.Contains("screen=play score=150 lives=3", Host.State());
        Type("up", "wait 300");
        // The rock took two lives; the third is lost by the next wait.
        Assert.Contains("screen=play score=150 lives=1", Host.State());
        Type("wait 300");
        Assert.Contains("screen=game over score=150 lives=0", Host.State());
        Type("wait 300");
        Assert.Equal("EndGameArcade", SceneManager.GetActiveScene().name);
    }
}
