/*
 * Plays the ShootingGallery game in a timed session and as an arcade level, checking that the
 * player moves up to the belt, that shots score in steps of 50, and that an arcade level ends in
 * game over when its target isn't reached before the timer runs out.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ShootingGalleryTests : GameTest
{
    [Fact]
    public void ShotsAtTheBeltScoreTheTargetsHit()
    {
        PlaySession(60, "ShootingGallery");
        Type("wait 60", "up", "stop");
        // After moving up, the player has to be on row 2 (rounded) for the shots to reach the
        // belt.
        Assert.Equal(2, Mathf.RoundToInt(EngineHost.Live<ShootingGallery>().Single().player.position.y));

        Type(Shots(6));

        Assert.True(MainGameSystem.score >= 100, "score " + MainGameSystem.score);
        Assert.Equal(0, MainGameSystem.score % 50);
    }

    [Fact]
    public void InArcadeALevelWhoseScoreIsNotMetWhenItsTimerEndsIsGameOver()
    {
        PlayArcade("ShootingGallery");
        Type("wait 30", "button", "wait 260");
        var frame = EngineHost.Live<GeneralArcade>().Single();
        Assert.False(frame.startScreen.activeSelf);
        // The level's target is 300.
        Assert.Equal(300, ArcadeBase.Quantity);

        // 900 more frames pass without scoring, so the timer runs out.
        Type("wait 600", "wait 300");
        Assert.True(frame.gameOver.activeSelf);
        Assert.False(frame.levelCompleteScreen.activeSelf);
    }
}
