using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

public class DiggerTests : GameTest
{
    static Vector3Int Cell(DiggerSystem sys) => sys.targetCollision2.WorldToCell(sys.player.transform.position);

    static int DirtAround(DiggerSystem sys, Vector3Int at)
    {
        int n = 0;
        for (int i = -3; i <= 3; i++)
            for (int j = -3; j <= 3; j++)
                if (new Vector3(i, j, 0).magnitude <= 3.01f && sys.targetCollision2.GetTile<Tile>(at + new Vector3Int(i, j, 0)) != null)
                    n++;
        return n;
    }

    [Fact]
    public void DiggingScoresTwentyATileAndAPickedUpBombBlastsTheDirtAround()
    {
        PlaySeeded(5, 30, "Digger"); // seeded, so that the pickups lie in the dirt where they lay before
        Frames(59);
        var sys = EngineHost.Live<DiggerSystem>().Single();
        Type("left", "stop");
        Assert.Equal(100, MainGameSystem.score);
        Assert.Equal(-5, Cell(sys).x);

        Type("down", "stop", "down", "stop");
        Assert.Single(sys.player.bombs);
        var at = Cell(sys);
        int dirt = DirtAround(sys, at);
        long score = MainGameSystem.score;
        Assert.True(dirt > 10);

        Type("button");
        Assert.Empty(sys.player.bombs);
        Assert.Equal(0, DirtAround(sys, at));
        Assert.Equal(score + 20 * dirt, MainGameSystem.score);
    }

    // The arcade level: the first room, then the last, the treasure between them; digging past it ends the level.
    [Fact]
    public void InArcadeDiggingPastTheTreasureEndsTheLevel()
    {
        PlayArcade("Digger");
        Type("wait 30", "button", "wait 400");
        var frame = EngineHost.Live<GeneralArcade>().Single();
        var sys = EngineHost.Live<DiggerSystem>().Single();
        Assert.False(frame.levelCompleteScreen.activeSelf);

        Type("down", "wait 200");
        Assert.True(frame.levelCompleteScreen.activeSelf || frame.endScreen.activeSelf);
        var treasure = sys.transform.Cast<Transform>().Single(t => t.name == "Treasure" && t.gameObject.activeSelf);
        Assert.True(treasure.Find("Burst").gameObject.activeSelf); // its gems fly out
    }
}
