using UnityEngine.SceneManagement;
using Xunit;

// The Jumper micro-game in a main session, played by typed input as the example plays it.
public class JumperTests : GameTest
{
    [Fact]
    public void BrokenBlocksScoreAndTheWalkerCostsALife()
    {
        MainArcadeSystem.numLives = 3;
        MainGameScene.Hand(new[] { "Jumper" });
        SceneManager.LoadScene("MainGame");
        Frames(1);

        Type("wait 60", "right", "stop");
        Assert.Equal(3, MainArcadeSystem.numLives);

        Type("wait 300");
        Assert.Equal(100, MainGameSystem.score); // two cells of the block, 50 each
        Assert.Equal(2, MainArcadeSystem.numLives); // the walker, once while the bunny flashes
    }
}
