using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The FutureJumper micro-game in a main session, played by typed input as the example plays it.
public class FutureJumperTests : GameTest
{
    [Fact]
    public void APunchedRobotScoresAndACarSendsThePlayerBack()
    {
        MainGameScene.Hand(new[] { "FutureJumper" });
        SceneManager.LoadScene("MainGame");
        Frames(60);
        var system = EngineHost.Live<FutureJumperSystem>().Single();
        // Row of the player's cell; 3 is beside the road.
        int Row() => system.target.WorldToCell(system.player.position).y;

        Type("up", "stop", "button", "wait 30");
        Assert.Equal(200, MainGameSystem.score);

        Type("up", "stop", "up", "stop");
        Assert.Equal(3, Row()); // beside the road, where the cars run
        bool ranOver = false, back = false;
        for (int i = 0; i < 300 && !back; i++)
        {
            Frames(1);
            // Dead while every direction sprite is hidden.
            bool dead = system.playerDirs.All(d => !d.activeSelf);
            // Worked out before ranOver is updated, so the first dead frame itself never counts as
            // back.
            back = ranOver && !dead;
            ranOver |= dead;
        }
        Assert.True(back);
        Assert.Equal(3, Row()); // back where it stood
    }
}
