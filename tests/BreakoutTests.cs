using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class BreakoutTests : GameTest
{
    static BreakoutSystem System => EngineHost.Live<BreakoutSystem>().Single();

    [Fact]
    public void TheReleasedBallBreaksBlocksForFiftyEach()
    {
        PlaySession(20, "Breakout");
        Frames(200);
        int blocks = System.blockList.Count;

        Type("up", "stop", "wait 400");

        Assert.True(MainGameSystem.score >= 50);
        Assert.Equal(0, MainGameSystem.score % 50);
        Assert.True(System.blockList.Count < blocks);
    }

    [Theory]
    [InlineData(1, new[] { "Block2", "Block3", "Block4" })]
    [InlineData(2, new[] { "Block5", "Block6" })]
    public void LaterPlaysLayTheirOwnSetOfBlocks(int played, string[] expected)
    {
        host.save.GetSaveData().eachGamePlayed = new Dictionary<string, int> { ["Breakout"] = played };
        PlaySession(20, "Breakout");
        Frames(200);

        var names = System.blockList.Select(b => b.name).Where(n => n.StartsWith("Block")).Distinct().OrderBy(n => n);
        Assert.Equal(expected, names);
    }
}
