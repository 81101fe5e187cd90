using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

public class DiggerTests : GameTest
{
    /// <summary>
    /// The player's cell in the dirt tilemap.
    /// </summary>
    static Vector3Int Cell(DiggerSystem sys) => sys.targetCollision2.WorldToCell(sys.player.transform.position);

    /// <summary>
    /// Counts dirt tiles within three cells of a cell: the 7x7 square cut to a disc. The 3.01 keeps
    /// cells at exactly 3 despite float rounding; (3,0) counts, (2,3) at about 3.61 does not.
    /// </summary>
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
        // Five tiles at 20 each make 100.
        Assert.Equal(100, MainGameSystem.score);
        Assert.Equal(-5, Cell(sys).x);

        Type("down", "stop", "down", "stop");
        Assert.Single(sys.player.bombs);
        var at = Cell(sys);
        int dirt = DirtAround(sys, at);
        long score = MainGameSystem.score;
        // Enough dirt that the score check below proves the blast scored it.
        Assert.True(dirt > 10);

        Type("button");
        Assert.Empty(sys.player.bombs);
        Assert.Equal(0, DirtAround(sys, at));
        // Each blasted tile scores 20 like a dug one; 15 tiles would add 300.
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

    // The boss form as a boss battle loads it (Bosspacks/Digger), seeded: in its final form the boss sinks after the
    // digger and swings across the shaft, and a bomb's blast as it comes near lowers its HP by 25.
    [Fact]
    public void ABombBlastNearTheFinalFormLowersTheBossHP()
    {
        BossGameSystem.isFinalForm = true;
        BossGameSystem.enemyHP = 100;
        Object.Instantiate(Resources.Load<GameObject>("Bosspacks/Digger")).GetComponent<Game>().SetSeed(5);
        var sys = EngineHost.Live<DiggerSystem>().Single();
        // At most 20 tries to pick up a bomb; the loop stops once one is held.
        for (int i = 0; i < 20 && sys.player.bombs.Count == 0; i++) Type("down", "stop");
        float Near() => (sys.boss2.transform.position - sys.player.transform.position).magnitude;
        // Ends once the bomb is spent, or after 3000 frames so a missed boss cannot hang the test.
        for (int i = 0; i < 3000 && sys.player.bombs.Count > 0; i++)
        {
            // Fires only in a band around the boss, near enough for the blast yet not touching.
            if (Near() < 2.5f && Near() > 1) Type("button"); // a hurt digger keeps its bomb
            else Frames(1);
        }
        // One blast takes 25 from the 100 set above.
        Assert.Equal(75, BossGameSystem.enemyHP);
    }
}
