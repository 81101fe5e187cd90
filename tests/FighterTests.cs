using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class FighterTests : GameTest
{
    // A session with a fixed seed, as the daily challenge hands it on, so that the thugs' moves are known.
    [Fact]
    public void ThreePunchesKnockAThugOutForTwoHundredAndItsPunchesCostHealth()
    {
        MainGameScene.Hand(new[] { "Fighter" }, 1, 20);
        MainGameSystem.gameplayListData.deterministic = true;
        SceneManager.LoadScene("MainGame");
        Frames(150);
        var player = EngineHost.Live<FighterPlayer>().Single(f => !f.enemy);

        Type("right", "stop");
        Type(Enumerable.Repeat("button", 8).ToArray());

        Assert.Equal(200, MainGameSystem.score);
        Assert.Equal(1, player.hp);
    }
}
