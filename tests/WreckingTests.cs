using System.Linq;
using UnityEngine;
using Xunit;

public class WreckingTests : GameTest
{
    [Fact]
    public void APunchWrecksTheBlockAndItsChainAndTheWallRefills()
    {
        PlaySession(20, "Wrecking");
        Frames(150);
        var blocks = EngineHost.Live<WreckingSystem>().Single().blockObject.transform;
        Assert.Equal(36, blocks.childCount);

        Type("button", "wait 60");

        Assert.True(MainGameSystem.score >= 50);
        Assert.Equal(0, MainGameSystem.score % 5);
        Type("wait 60");
        Assert.Equal(36, blocks.childCount);
    }
}
