using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The Platformer micro-game in a main session, played by typed input as the example plays it.
public class PlatformerGameTests : GameTest
{
    public PlatformerGameTests()
    {
        MainArcadeSystem.numLives = 3;
        MainGameScene.Hand(new[] { "Platformer" });
        SceneManager.LoadScene("MainGame");
        Frames(1);
    }

    [Fact]
    public void StompsScoreAndAHitCostsALife()
    {
        Type("wait 60", "right", "button", "wait 40", "button", "wait 60");
        Assert.Equal(300, MainGameSystem.score); // the coin, the walker and the bird
        Assert.Equal(3, MainArcadeSystem.numLives);

        Type("wait 200");
        Assert.Equal(2, MainArcadeSystem.numLives); // the bouncer
    }

    [Fact]
    public void AStompedBirdFallsOffTheScreenAndIsGone()
    {
        Type("wait 60");
        var bird = EngineHost.Live<PlatformerEnemyFlying>().Single();
        Type("right", "button", "wait 40", "button", "wait 60", "stop", "wait 200");
        Assert.True(bird == null);
    }
}
