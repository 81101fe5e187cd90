using System.Linq;
using Xunit;

public class PuzzleLogicTests : GameTest
{
    const int W = PuzzleLogicPack.SizeX, H = PuzzleLogicPack.SizeY;

    // The piece at column x, row y from the bottom, as the field shows it.
    static char At(string[] rows, int x, int y) => x < 0 || y < 0 || x >= W || y >= H ? ' ' : rows[H - 1 - y][x];

    /// <summary>
    /// True when the piece at (x, y) has two more like it next to it in its row or column. Cells
    /// off the field read as ' ' and end a run.
    /// </summary>
    static bool Matches(string[] rows, int x, int y)
    {
        char c = At(rows, x, y);
        int Run(int dx, int dy) { int n = 0; while (At(rows, x + dx * (n + 1), y + dy * (n + 1)) == c) n++; return n; }
        return Run(1, 0) + Run(-1, 0) >= 2 || Run(0, 1) + Run(0, -1) >= 2;
    }

    // A swap of the pieces at (x, y) and (x + 1, y) that makes a line of three, as a player looks for one.
    static (int, int) FindSwap(string[] rows)
    {
        for (int y = 0; y < H; y++)
            for (int x = 0; x < W - 1; x++)
            {
                // Copies the rows so each trial swap starts from the unchanged field.
                var swapped = rows.Select(r => r.ToCharArray()).ToArray();
                (swapped[H - 1 - y][x], swapped[H - 1 - y][x + 1]) = (swapped[H - 1 - y][x + 1], swapped[H - 1 - y][x]);
                var s = swapped.Select(r => new string(r)).ToArray();
                // Either of the two moved pieces may complete the line.
                if (Matches(s, x, y) || Matches(s, x + 1, y)) return (x, y);
            }
        // (-1, -1) when no swap lines up three; the caller asserts on it.
        return (-1, -1);
    }

    // From the cursor's start, the cursor goes to a swap that lines up three and swaps.
    void SwapAMatch()
    {
        // The walks below count from (3, 5), so the cursor must start there.
        Assert.Equal("3,5", Field("cursor"));
        var rows = Field("field").Split('/');
        var (x, y) = FindSwap(rows);
        Assert.True(x >= 0);

        // Columns first, then rows, one tap per cell.
        for (int i = 3; i != x; i += System.Math.Sign(x - 3)) Tap(System.Math.Sign(x - 3), 0);
        for (int j = 5; j != y; j += System.Math.Sign(y - 5)) Tap(0, System.Math.Sign(y - 5));
        Assert.Equal($"{x},{y}", Field("cursor"));
        // 200 frames for the clear to play out.
        Type("button", "wait 200");
    }

    [Fact]
    public void ASwapThatLinesUpThreeClearsThemAndScores()
    {
        PlaySession(30, "PuzzleLogic");
        Frames(120);
        SwapAMatch();

        // At least 150 for the three cleared; every score is a multiple of 10.
        Assert.True(MainGameSystem.score >= 150);
        Assert.Equal(0, MainGameSystem.score % 10);
        Assert.DoesNotContain('.', Field("field"));
    }

    // In arcade, level 1 asks for three blocks: the first match gets them and completes the level.
    [Fact]
    public void InArcadeAMatchGetsTheBlocksTheLevelAsksFor()
    {
        PlayArcade("PuzzleLogic");
        Type("wait 30", "button", "wait 300");
        // Level 1 asks for three, shown as left=3.
        Assert.Contains("arcade=play level=LEVEL_1 timer=59 left=3", Host.State());

        SwapAMatch();
        Assert.Contains("arcade=level complete level=LEVEL_1", Host.State());
        Assert.True(MainGameSystem.score >= 150);
    }
}
