using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The BarrelClimber micro-game in a main session, played by typed input as the example plays it.
public class BarrelClimberTests : GameTest
{
    [Fact]
    public void ABarrelKnocksThePlayerDownAndBackThenTheLadderLeadsToTheGem()
    {
        MainGameScene.Hand(new[] { "BarrelClimber" });
        SceneManager.LoadScene("MainGame");
        Frames(61);
        var player = EngineHost.Live<BarrelClimberSystem>().Single().player.transform;
        Vector3 start = player.position;

        Type("wait 150");
        Assert.True(player.position.y < start.y - 5); // knocked off, falling
        Type("wait 100");
        Assert.Equal(start.y, player.position.y, 1); // back where it was hit

        Type("right", "right", "up", "up", "left", "left");
        Assert.Equal(100, MainGameSystem.score);
        Assert.True(player.position.y > start.y + 3); // on the ledge
    }
}
