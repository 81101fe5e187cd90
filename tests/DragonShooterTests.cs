using System.Linq;
using UnityEngine;
using Xunit;

public class DragonShooterTests : GameTest
{
    [Fact]
    public void ShotsBurnABuildingAndDestroyTheEnemiesOnTheWay()
    {
        PlaySeeded(3, 30, "DragonShooter");
        Type("wait 60", "button");
        // 20 for the burned building alone.
        Assert.Equal(20, MainGameSystem.score);
        Assert.Contains("burned=1", Host.State());

        Type("button", "button");
        // The two shots add 700 more from the enemies in their way.
        Assert.Equal(720, MainGameSystem.score);
        Assert.Contains("enemies=3", Host.State());
    }

    // While a power-up waits on screen, a broken crate leaves a gem: one power-up at a time.
    [Fact]
    public void ASecondCrateLeavesAGemWhileAPowerUpWaits()
    {
        PlaySeeded(5, 30, "DragonShooter");
        Type("wait 60", "button", "right", "stop");
        // The first crate left the power-up that stays waiting.
        Assert.Contains("gems=0 powerups=1", Host.State());
        Type("button");
        Assert.Contains("gems=1 powerups=1", Host.State());
    }

    // Arcade: the level flown up at full speed reaches its finish area, whose goal in the dragon's column completes
    // it before its timer ends.
    [Fact]
    public void InArcadeTheLevelCompletesAtTheGoalOfItsFinishArea()
    {
        PlayArcade("DragonShooter");
        Type("wait 30", "button", "wait 260", "up", "wait 400", "stop");
        var frame = EngineHost.Live<GeneralArcade>().Single();
        Assert.True(frame.levelCompleteScreen.activeSelf);
        Assert.False(frame.gameOver.activeSelf);
    }
}
