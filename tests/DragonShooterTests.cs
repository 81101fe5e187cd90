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
        Assert.Equal(20, MainGameSystem.score);
        Assert.Contains("burned=1", Host.State());

        Type("button", "button");
        Assert.Equal(720, MainGameSystem.score);
        Assert.Contains("enemies=1", Host.State());
    }

    // While a power-up waits on screen, a broken crate leaves a gem: one power-up at a time.
    [Fact]
    public void ASecondCrateLeavesAGemWhileAPowerUpWaits()
    {
        PlaySeeded(5, 30, "DragonShooter");
        Type("wait 60", "button", "right", "stop");
        Assert.Contains("gems=0 powerups=1", Host.State());
        Type("button");
        Assert.Contains("gems=1 powerups=1", Host.State());
    }

    // Arcade: nothing in the game sets arcadeSuccessFinish, so a level flown up at full speed still ends by its
    // timer, as game over.
    [Fact]
    public void InArcadeTheLevelEndsByItsTimerAsGameOver()
    {
        PlayArcade("DragonShooter");
        Type("wait 30", "button", "wait 260", "up", "up", "up", "up", "up", "up", "stop", "wait 600");
        var frame = EngineHost.Live<GeneralArcade>().Single();
        Assert.True(frame.gameOver.activeSelf);
        Assert.False(frame.levelCompleteScreen.activeSelf);
    }
}
