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

    // The arcade form: the first wall's quota is 100 points in one go; the punches that wreck blocks take it down to
    // nothing, the level is complete and the second wall follows.
    [Fact]
    public void InArcadeMeetingTheQuotaCompletesTheLevel()
    {
        PlayArcade("Wrecking");
        Type("wait 30", "button", "wait 260");
        Assert.Contains("lives=3 arcade=play level=WALL_1 timer=0 left=100", Host.State());

        bool complete = false;
        for (int i = 0; i < 10 && Host.State().Contains("level=WALL_1"); i++)
        {
            Type("button", "wait 60");
            complete |= Host.State().Contains("arcade=level complete level=WALL_1");
        }
        Assert.True(complete);
        Type("wait 600");
        Assert.Contains("level=WALL_2", Host.State());
    }
}
