using UnityEngine;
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
        Assert.Equal("--Sw..a..=", Field("map").Split('/')[2].Substring(0, 10));

        Tap(-1, 0);
        for (int i = 0; i < 6; i++)
        {
            Type("button");
            if (i < 5) Tap(1, 0);
        }
        Assert.Equal(900, MainGameSystem.score);
        Assert.Equal("1", Field("through"));
        Assert.Equal("--SHHHHHH=w", Field("map").Split('/')[2].Substring(0, 11));

        Frames(30);
        Tap(0, 1);
        Tap(1, 0);
        Tap(1, 0);
        Frames(30);
        Assert.Equal("4,1", Field("cursor"));
        Assert.Equal(1900, MainGameSystem.score);
        Assert.NotEqual("77777777", Field("next"));
    }
}
