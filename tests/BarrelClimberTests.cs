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

    // Arcade: after one room above the first, the finish area; its goal ends the level.
    [Fact]
    public void InArcadeTheLongLadderLeadsToTheFinishWhoseGoalEndsTheLevel()
    {
        PlayArcade("BarrelClimber", 1);
        Frames(1);
        Type("wait 60", "button", "wait 200", "wait 250"); // the first barrel knocks the climber down and back
        Type("left", "left", "wait 15", "up", "up", "up", "up", "up", "up", "up", "up", "up", "stop", "right", "wait 60");
        Assert.Equal(500, MainGameSystem.score);
        Assert.True(EngineHost.Live<GeneralArcade>().Single().levelCompleteScreen.activeSelf);
    }
}
