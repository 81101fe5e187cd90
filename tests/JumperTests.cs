using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The Jumper micro-game in a main session, played by typed input as the example plays it.
public class JumperTests : GameTest
{
    [Fact]
    public void BrokenBlocksScoreAndTheWalkerCostsALife()
    {
        // Set here, since GameTest does not reset numLives.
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

    // Arcade: the frame's bunny bounces in the rooms; after one room above the first comes the finish area.
    [Fact]
    public void InArcadeTheFinishAreaFollowsTheLevelsSections()
    {
        PlayArcade("Jumper", 1);
        Frames(1);
        // No fireworks before the level has been played.
        Assert.Empty(EngineHost.Live<JumperFireworks>());
        Type("wait 60", "button", "wait 300");
        var system = EngineHost.Live<JumperSystem>().Single();
        Assert.True(system.player.gameObject.activeInHierarchy);
        var fireworks = EngineHost.Live<JumperFireworks>().Single();
        Assert.Equal(23, system.target.WorldToCell(fireworks.transform.position).y - 4); // the third room starts at row 12 + 11
    }
}
