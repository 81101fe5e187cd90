using System.Linq;
using UnityEngine;
using Xunit;

public class BoostManTests : GameTest
{
    BoostManSystem sys;

    void Play()
    {
        PlaySession(30, "BoostMan");
        Frames(59);
        sys = EngineHost.Live<BoostManSystem>().Single();
    }

    /// <summary>
    /// The player's cell in the collision tilemap.
    /// </summary>
    Vector3Int At() => sys.targetCollision.WorldToCell(sys.player.position);

    // The start room: the player at x=3 on its floor, a floating enemy at x=8, spikes in the floor at x=14 and 15.
    [Fact]
    public void ABoostThroughAnEnemyScores200AndSpikesSendThePlayerBack()
    {
        Play();
        Assert.Equal(new[] { 3, 1 }, new[] { At().x, At().y });
        // Holds right through the handler directly, so the boost goes right.
        host.handler.OnMove(EngineHost.Input(new Vector2(1, 0)));
        Type("button");
        Assert.Equal(200, MainGameSystem.score);
        Assert.True(At().x > 8);

        // Waits up to 120 frames for the spikes to take the player off the board.
        for (int i = 0; i < 120 && sys.player.gameObject.activeSelf; i++) Frames(1);
        Assert.False(sys.player.gameObject.activeSelf);
        Type("stop", "wait 60");
        Assert.True(sys.player.gameObject.activeSelf);
        Assert.True(At().x < 14);
    }
}
