using UnityEngine.SceneManagement;
using Xunit;

// The SlimeFall micro-game in a main session, played by typed input as the example plays it.
public class SlimeFallTests : GameTest
{
    public SlimeFallTests()
    {
        MainArcadeSystem.numLives = 3;
        MainGameScene.Hand(new[] { "SlimeFall" });
        SceneManager.LoadScene("MainGame");
        Frames(1);
    }

    [Fact]
    public void TheCoinScoresAndAFlameCostsALife()
    {
        Type("wait 60", "left", "stop", "right", "stop", "wait 200");
        Assert.Equal(100, MainGameSystem.score);
        Assert.Equal(2, MainArcadeSystem.numLives);
    }

    [Fact]
    public void SpikesWithAShooterStandingInThemCostOneLife()
    {
        Type("wait 60", "right", "stop", "wait 200");
        Assert.Equal(2, MainArcadeSystem.numLives);
    }
}
