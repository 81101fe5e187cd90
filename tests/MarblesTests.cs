/*
 * Plays a Marbles session by typed input: the marble falls into a hole, respawns at a fixed point,
 * then collects a gem worth 100.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MarblesTests : GameTest
{
    [Fact]
    public void TheMarbleFallsInTheHoleComesBackAtTheRespawnPointAndCollectsTheGem()
    {
        PlaySession(20, "Marbles");
        Frames(150);
        var system = EngineHost.Live<MarblesSystem>().Single();

        Type("down", "wait 130");
        // Mid-fall the marble's renderer is hidden.
        Assert.False(system.playerRen.enabled);
        Type("stop");
        Assert.True(system.playerRen.enabled);
        Assert.Equal(new Vector3(0.5f, -4.5f, 0), system.player.position);
        Assert.Equal(0, MainGameSystem.score);

        Type("left", "stop", "down", "wait 90");
        Assert.Equal(100, MainGameSystem.score);
    }
}
