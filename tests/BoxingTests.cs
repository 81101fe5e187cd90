using System.Linq;
using UnityEngine;
using Xunit;

public class BoxingTests : GameTest
{
    // A session with a fixed seed, so that the robot's moves are known: punches land before its shield is up, then its
    // arm smash catches the player standing.
    [Fact]
    public void PunchesThatLandScoreAHundredAndASmashNotDodgedHurts()
    {
        PlaySeeded(0, 20, "Boxing");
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
