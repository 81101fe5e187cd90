using System.Linq;
using Xunit;

public class PipeMazeTests : GameTest
{
    // Six straight pieces from the start pipe to the wall's pipe: 100 for each cell the water runs further, 200 for
    // the bonus tile the water reaches, and the door opens; going through it scores 1000 and deals random pieces.
    [Fact]
    public void PipesLaidToTheWallOpenTheDoorAndScore()
    {
        PlaySession(30, "PipeMaze");
        Frames(60);
        Assert.Equal("-2,0", Field("cursor"));
        Assert.Equal("77777777", Field("next"));
        // The map is rows split by '/'. Row 2 holds the start pipe S at index 2 and the wall's
        // pipe.
        Assert.Equal("--Sw..a..=", Field("map").Split('/')[2].Substring(0, 10));

        // From (-2, 0), one tap left reaches (-3, 0), the cell just right of S. Map index is x +
        // 6.
        Tap(-1, 0);
        for (int i = 0; i < 6; i++)
        {
            Type("button");
            // No move after the sixth piece, so the cursor stays at (2, 0).
            if (i < 5) Tap(1, 0);
        }
        Assert.Equal(900, MainGameSystem.score);
        // through=1 marks the door open.
        Assert.Equal("1", Field("through"));
        Assert.Equal("--SHHHHHH=w", Field("map").Split('/')[2].Substring(0, 11));

        Frames(30);
        // From (2, 0), down a row, then right twice through the door to (4, 1): 900 + 1000 = 1900.
        Tap(0, 1);
        Tap(1, 0);
        Tap(1, 0);
        Frames(30);
        Assert.Equal("4,1", Field("cursor"));
        Assert.Equal(1900, MainGameSystem.score);
        // Going through dealt random pieces in place of the straight 7s.
        Assert.NotEqual("77777777", Field("next"));
    }

    void MoveTo(int x, int y)
    {
        // Moves along y first, then x, one tap per cell, counting on each tap moving the cursor
        // exactly one cell.
        var at = Field("cursor").Split(',').Select(int.Parse).ToArray();
        for (; at[1] != y; at[1] += System.Math.Sign(y - at[1])) Tap(0, System.Math.Sign(y - at[1]));
        for (; at[0] != x; at[0] += System.Math.Sign(x - at[0])) Tap(System.Math.Sign(x - at[0]), 0);
    }

    // In arcade: through the first door the time goes up (+10 seconds), and the pieces come at random; the player
    // throws those that do not run left to right in the trash, lays the rest on to the room's wall, and the water
    // reaching the finish pipe there finishes the level.
    [Fact]
    public void TheWaterReachingTheFinishPipeFinishesTheArcadeLevel()
    {
        PlayArcade("PipeMaze");
        Type("wait 30", "button", "wait 260");
        Assert.Contains("arcade=play level=PIPES timer=60", Host.State());
        // The same six cells, x = -3 to 2, as in the session.
        for (int x = -3; x <= 2; x++)
        {
            MoveTo(x, 0);
            Type("button");
        }
        Frames(30);
        MoveTo(2, 1);
        // The timer is read at (2, 1), before (4, 1) adds its 10 seconds.
        int timer = int.Parse(Field("timer"));
        MoveTo(4, 1);
        Assert.Equal(timer + 10, int.Parse(Field("timer")));

        bool finished = false;
        for (int x = 4; x <= 9 && !finished; x++)
        {
            // Any piece other than 5 or 7 is pressed away at (4, 2) until one of those comes up.
            while (Field("next")[0] != '5' && Field("next")[0] != '7')
            {
                MoveTo(4, 2);
                Type("button");
            }
            MoveTo(x, 0);
            Type("button");
            // Stops at the first piece that completes the level; reaching x = 9 without it fails
            // the assert.
            finished = Host.State().Contains("arcade=level complete");
        }
        Assert.True(finished);
        Assert.Matches("[FH]>", Field("map").Split('/')[2]);
    }
}
