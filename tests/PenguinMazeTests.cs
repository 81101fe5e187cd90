using System.Linq;
using UnityEngine;
using Xunit;

public class PenguinMazeTests : GameTest
{
    PenguinMazeSystem sys;

    // Seeded: the picture of the penguin's own square is a single tile where it starts, at (11, 12), with its outline
    // of gems, one on each side.
    void Play(int seed)
    {
        PlaySeeded(seed, 30, "PenguinMaze");
        Frames(59);
        sys = EngineHost.Live<PenguinMazeSystem>().Single();
    }

    // Holds a direction until the penguin is on its way into the point (x, y), where the next one turns it.
    void Steer(float dx, float dy, int x, int y)
    {
        host.handler.OnMove(EngineHost.Input(new Vector2(dx, dy)));
        // Gives up silently after 300 frames; the asserts after it catch a penguin that never got
        // there.
        for (int i = 0; i < 300; i++)
        {
            Frames(1);
            // Points sit a third of a tile off the grid. Returning between 0.05 and 0.95 from the
            // point, before it is reached, lets the next call turn the penguin there.
            float d = (sys.player.position - new Vector3(x + 1f / 3f, y + 1f / 3f, 0)).magnitude;
            if (d < 0.95f && d > 0.05f) return;
        }
    }

    [Fact]
    public void GoingRoundThePictureScoresEachGemThenTheFinishedPicture()
    {
        Play(22);
        Steer(0, 1, 11, 13);
        Steer(1, 0, 12, 13);
        // One side of the start tile painted gives one gem: 50.
        Assert.Equal(50, MainGameSystem.score);

        Steer(0, -1, 12, 11);
        Steer(-1, 0, 10, 11);
        Steer(0, 1, 10, 12);
        Steer(1, 0, 12, 12);
        Steer(0, -1, 12, 11);
        Assert.Equal(3 * 50, MainGameSystem.score);

        Steer(-1, 0, 11, 11);
        Steer(0, 1, 11, 13);
        // The fourth gem closes the outline: 4 × 50 plus the picture's 500.
        Assert.Equal(4 * 50 + 500, MainGameSystem.score);
    }

    // Seeded so that above the start lie a star at (11, 14) and a bomb just beyond it at (11, 15).
    [Fact]
    public void AStarGivesStarPowerUnderWhichAnEnemyTouchedScores250()
    {
        Play(66);
        Steer(0, 1, 11, 15);
        long score = MainGameSystem.score;
        Steer(0, 1, 11, 16);
        // One more frame for the touch to score.
        Frames(1);

        Assert.Equal(score + 250, MainGameSystem.score);
        // Once touched under star power, the piece at (11, 15) is gone from the collectables.
        Assert.DoesNotContain(sys.baseCollectable.Cast<Transform>(), t => (t.position - new Vector3(11 + 1f / 3f, 15 + 1f / 3f, 0)).magnitude < 0.1f);
    }

    // The arcade level: the picture, one tile at the point (2, 2) or (7, 2) (four gems round it), painted all
    // round ends the level.
    [Fact]
    public void InArcadeThePictureFinishedEndsTheLevel()
    {
        PlayArcade("PenguinMaze");
        Type("wait 30", "button", "wait 260");
        sys = EngineHost.Live<PenguinMazeSystem>().Single();
        var frame = EngineHost.Live<GeneralArcade>().Single();
        Vector3 tile = sys.baseCollectable.Cast<Transform>().Single(t => t.name == "F").position;
        // Undoes the third-of-a-tile offset and rounds to the grid point, so 7.333 gives 7.
        int tx = Mathf.RoundToInt(tile.x - 1f / 3f), ty = Mathf.RoundToInt(tile.y - 1f / 3f);

        // Along row 0 to the tile's column, then round the tile. The last leg runs on to tx + 2,
        // past its corner.
        Steer(1, 0, tx, 0);
        Steer(0, 1, tx, ty + 1);
        Steer(-1, 0, tx - 1, ty + 1);
        Steer(0, -1, tx - 1, ty);
        Steer(1, 0, tx + 2, ty);
        // Gems are the collectables whose names start with H or V; each must end in D once the
        // round is done.
        var gems = sys.baseCollectable.Cast<Transform>().Select(t => t.name).Where(n => n[0] == 'H' || n[0] == 'V').ToList();
        Assert.All(gems, name => Assert.EndsWith("D", name));
        Assert.Equal(gems.Count * 50 + 500, MainGameSystem.score);
        // Finishing the picture does not end the level at once. No screen is up yet, and one is
        // 120 frames later.
        Assert.False(frame.levelCompleteScreen.activeSelf || frame.endScreen.activeSelf);

        Type("wait 120");
        Assert.True(frame.levelCompleteScreen.activeSelf || frame.endScreen.activeSelf);
    }
}
