using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The SlimeFall micro-game in a main session, played by typed input as the example plays it.
public class SlimeFallTests : GameTest
{
    static void Session()
    {
        // numLives is static, so each session starts from three whatever an earlier test left.
        MainArcadeSystem.numLives = 3;
        MainGameScene.Hand(new[] { "SlimeFall" });
        SceneManager.LoadScene("MainGame");
        Frames(1);
    }

    [Fact]
    public void TheCoinScoresAndAFlameCostsALife()
    {
        Session();
        Type("wait 60", "left", "stop", "right", "stop", "wait 200");
        Assert.Equal(100, MainGameSystem.score);
        Assert.Equal(2, MainArcadeSystem.numLives);
    }

    [Fact]
    public void SpikesWithAShooterStandingInThemCostOneLife()
    {
        Session();
        Type("wait 60", "right", "stop", "wait 200");
        // Spikes with a shooter in them take one life, not one each.
        Assert.Equal(2, MainArcadeSystem.numLives);
    }

    // Arcade: two drops of two rooms each; the first drop scores the time left, the last adds a life and ends the level.
    [Fact]
    public void InArcadeEachDropScoresTheTimeLeftAndTheLastAddsALifeAndEndsTheLevel()
    {
        PlayArcade("SlimeFall", 1);
        Frames(1);
        Type("wait 60", "button", "wait 450");
        Assert.Equal(1300, MainGameSystem.score); // 26 seconds left, 50 each
        // No life is lost or gained on the first drop.
        Assert.Equal(3, MainArcadeSystem.numLives);

        Type("left", "left", "stop", "wait 60"); // off the ledge, into the last drop
        Assert.Equal(1300 + 27 * 50, MainGameSystem.score);
        // The last drop adds the life: three becomes four.
        Assert.Equal(4, MainArcadeSystem.numLives);
        Assert.True(EngineHost.Live<GeneralArcade>().Single().levelCompleteScreen.activeSelf);
    }
}
