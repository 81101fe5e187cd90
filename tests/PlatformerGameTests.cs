using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The Platformer micro-game in a main session, and its arcade form in the arcade run, played by typed input as the
// example plays them.
public class PlatformerGameTests : GameTest
{
    static void Session()
    {
        // numLives is static and outlives a test, so every session starts again from 3.
        MainArcadeSystem.numLives = 3;
        // The session is handed Platformer alone before MainGame loads.
        MainGameScene.Hand(new[] { "Platformer" });
        SceneManager.LoadScene("MainGame");
        Frames(1);
    }

    [Fact]
    public void StompsScoreAndAHitCostsALife()
    {
        Session();
        Type("wait 60", "right", "button", "wait 40", "button", "wait 60");
        Assert.Equal(300, MainGameSystem.score); // the coin, the walker and the bird
        Assert.Equal(3, MainArcadeSystem.numLives);

        Type("wait 200");
        Assert.Equal(2, MainArcadeSystem.numLives); // the bouncer
    }

    [Fact]
    public void AStompedBirdFallsOffTheScreenAndIsGone()
    {
        Session();
        Type("wait 60");
        var bird = EngineHost.Live<PlatformerEnemyFlying>().Single();
        Type("right", "button", "wait 40", "button", "wait 60", "stop", "wait 200");
        // A destroyed bird compares equal to null under Unity's ==.
        Assert.True(bird == null);
    }

    // A fall in the pit costs a life; the prize at the goal scores, ends the level and the time left counts as score;
    // the next level's start screen shows the lives left.
    [Fact]
    public void InArcadeThePrizeEndsTheLevelAndTheNextStartShowsTheLivesLeft()
    {
        PlayArcade("Platformer");
        Frames(1);
        Type("wait 60", "button", "wait 150", "right", "wait 55", "button", "stop", "wait 150");
        // The first try ends in the pit: one of three lives gone.
        Assert.Equal(2, MainArcadeSystem.numLives);

        Type("right", "wait 62", "button", "wait 200", "wait 500");
        var arcade = EngineHost.Live<PlatformerArcade>().Single();
        // 3500 = 1000 + 50 × 50, so fifty seconds were left.
        Assert.Equal(3500, MainGameSystem.score); // the prize's 1000, and 50 for each second left
        Assert.True(arcade.startScreen.activeSelf);
        // The lives digit is a sprite named by its number.
        Assert.Equal("2", arcade.livesNo.sprite.name);
    }
}
