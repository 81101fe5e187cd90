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
        var player = Climber();
        Vector3 start = player.position;

        Type("wait 150");
        Assert.True(player.position.y < start.y - 5); // knocked off, falling
        Type("wait 100");
        // Compared to one decimal place, so the climber's settling does not fail the check.
        Assert.Equal(start.y, player.position.y, 1); // back where it was hit

        // This route climbs to the ledge, and its gem scores 100.
        Type("right", "right", "up", "up", "left", "left");
        Assert.Equal(100, MainGameSystem.score);
        Assert.True(player.position.y > start.y + 3); // on the ledge
    }

    // The floors reach as far as the climber may walk each side of the view: it stays on them, barrels or not.
    [Fact]
    public void TheClimberWalkingOnAtEitherEndStaysOnTheFloor()
    {
        var player = Climber();
        float floor = player.position.y;

        Type("right", "wait 600");
        // 6.5 is the furthest the climber walks either side.
        Assert.Equal(6.5f, player.position.x, 1);
        Assert.Equal(floor, player.position.y, 1);
        Type("left", "wait 600");
        Assert.Equal(-6.5f, player.position.x, 1);
        Assert.Equal(floor, player.position.y, 1);
    }

    // A main session of BarrelClimber, a second in: its climber.
    static Transform Climber()
    {
        // Handed before the scene loads, so the session plays only BarrelClimber. 61 frames is one
        // second past the load.
        MainGameScene.Hand(new[] { "BarrelClimber" });
        SceneManager.LoadScene("MainGame");
        Frames(61);
        return EngineHost.Live<BarrelClimberSystem>().Single().player.transform;
    }

    // Arcade: after one room above the first, the finish area; its goal ends the level.
    [Fact]
    public void InArcadeTheLongLadderLeadsToTheFinishWhoseGoalEndsTheLevel()
    {
        PlayArcade("BarrelClimber", 1);
        Frames(1);
        // The waits cover the start screen, then the barrel's hit and the climber's return.
        Type("wait 60", "button", "wait 200", "wait 250"); // the first barrel knocks the climber down and back
        Type("left", "left", "wait 15", "up", "up", "up", "up", "up", "up", "up", "up", "up", "stop", "right", "wait 60");
        Assert.Equal(500, MainGameSystem.score);
        Assert.True(EngineHost.Live<GeneralArcade>().Single().levelCompleteScreen.activeSelf);
    }
}
