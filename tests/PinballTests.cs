/*
 * Launches Pinball's first ball with the button, checks the score comes in steps of 50, then that
 * the ball is destroyed and one ball remains.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class PinballTests : GameTest
{
    [Fact]
    public void TheSpringLaunchesTheBallIntoTargetsAndALostBallRespawns()
    {
        PlaySession(20, "Pinball");
        Frames(150);
        var system = EngineHost.Live<PinballSystem>().Single();
        var first = system.balls[0];

        Type("button", "wait 60");
        Assert.True(MainGameSystem.score >= 100);
        Assert.Equal(0, MainGameSystem.score % 50);

        Type("wait 600");
        Assert.True(first == null);
        Assert.Single(system.balls);
    }
}
