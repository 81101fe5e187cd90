using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BoxingTests : GameTest
{
    // A session with a fixed seed, as the daily challenge hands it on, so that the robot's moves are known: punches
    // land before its shield is up, then its arm smash catches the player standing.
    [Fact]
    public void PunchesThatLandScoreAHundredAndASmashNotDodgedHurts()
    {
        MainGameScene.Hand(new[] { "Boxing" }, 1, 20);
        MainGameSystem.gameplayListData.deterministic = true;
        SceneManager.LoadScene("MainGame");
        Frames(150);
        var boxing = EngineHost.Live<Boxing>().Single();

        Type("button", "wait 20");
        Assert.Equal(100, MainGameSystem.score);
        Type("up", "button");
        Assert.Equal(200, MainGameSystem.score);
        Type("stop");
        Assert.True(boxing.playerHurt.activeSelf);
        Assert.Equal(200, MainGameSystem.score);
    }
}
