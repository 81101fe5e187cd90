using System.Linq;
using UnityEngine;
using Xunit;

public class DoorsTests : GameTest
{
    DoorsSystem sys;

    // Seeded, so that the floors are laid as they were before.
    void Play(int seed)
    {
        PlaySeeded(seed, 30, "Doors");
        Frames(59);
        sys = EngineHost.Live<DoorsSystem>().Single();
    }

    /// <summary>
    /// Relative to lowerLeftPos, so that column 0, row 0 is the level's lower-left cell.
    /// </summary>
    Vector3Int At() => sys.target.WorldToCell(sys.player.position) - sys.target.WorldToCell(sys.lowerLeftPos.transform.position);

    /// <summary>
    /// Floors lie two rows apart: rows 0 gives floor 0, rows 1 and 2 floor 1, row 3 floor 2.
    /// </summary>
    int Floor() => (At().y + 1) / 2;

    // Holds left or right until the player stands in column x.
    void WalkTo(int x)
    {
        host.handler.OnMove(EngineHost.Input(new Vector2(x < At().x ? -1 : 1, 0)));
        // At most 200 frames, stopping in the first frame that reaches the column.
        for (int i = 0; i < 200 && At().x != x; i++) Frames(1);
        host.handler.OnMove(EngineHost.Input(Vector2.zero));
        // One frame so that the release takes effect before the next command.
        Frames(1);
    }

    [Fact]
    public void TheLiftTakesThePlayerUpWhereGemsAndABlockShotToPiecesScore()
    {
        Play(1); // on floor 0 a lift at 9; on floor 1 four gems at 2..5 and a block at 14
        Assert.Equal((8, 0), (At().x, Floor()));
        WalkTo(9);
        Type("up", "stop");
        Assert.Equal(1, Floor());

        WalkTo(2);
        Assert.Equal(4 * 50, MainGameSystem.score);

        WalkTo(3);
        Type("button", "button", "wait 60");
        // The block shot to pieces adds 200 to the four gems' 50 each.
        Assert.Equal(4 * 50 + 200, MainGameSystem.score);
    }

    [Fact]
    public void AnEnemyTouchedPlaysTheDeathThenThePlayerComesBack()
    {
        Play(10); // a door at 9 on floor 0 leads to floor 2, where a ball rolls
        Type("right", "up", "stop", "left", "wait 20");
        Assert.True(sys.playerDead.activeSelf);
        Assert.False(sys.player.gameObject.activeSelf);

        Type("wait 80");
        Assert.False(sys.playerDead.activeSelf);
        Assert.True(sys.player.gameObject.activeSelf);
    }
}
