using System.Linq;
using UnityEngine;
using Xunit;

public class FighterTests : GameTest
{
    // A session with a fixed seed, so that the thugs' moves are known.
    [Fact]
    public void ThreePunchesKnockAThugOutForTwoHundredAndItsPunchesCostHealth()
    {
        PlaySeeded(0, 20, "Fighter");
        Frames(150);
        var player = EngineHost.Live<FighterPlayer>().Single(f => !f.enemy);

        Type("right", "stop");
        Type(Enumerable.Repeat("button", 8).ToArray());

        Assert.Equal(200, MainGameSystem.score);
        Assert.Equal(1, player.hp);
    }
}
