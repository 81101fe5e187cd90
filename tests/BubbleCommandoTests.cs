/*
 * Plays BubbleCommando by typed input, in a seeded session and in arcade level 1. Three shots
 * bubble a monster, walking up into the bubble pops it for 100, and in arcade popping the last
 * monster completes the level.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class BubbleCommandoTests : GameTest
{
    [Fact]
    public void AShotBubblesAMonsterATouchPopsItAndALiveOneCostsALife()
    {
        PlaySeeded(3, 30, "BubbleCommando");
        int lives = MainArcadeSystem.numLives;
        Type("wait 60", "left", "stop", "button", "button", "button");
        Assert.Contains("monsters=0 bubbled=1", Host.State());

        Type("up", "up");
        Assert.Equal(100, MainGameSystem.score);

        // With no bubble left to pop, the score holds at 100 while the hit costs one life.
        Type("stop", "up", "up", "stop", "wait 180");
        Assert.Equal(lives - 1, MainArcadeSystem.numLives);
        Assert.Equal(100, MainGameSystem.score);
    }

    // Arcade: the level's param1 is the monsters to defeat; popping the last one completes the level.
    [Fact]
    public void InArcadePoppingTheMonstersToDefeatCompletesTheLevel()
    {
        PlayArcade("BubbleCommando", 1);
        Frames(1);
        Type("wait 30", "button", "wait 230", "right", "stop", "button", "button", "button", "button", "button", "button", "wait 30");
        // The trailing space keeps a longer count starting with 1 from matching.
        Assert.Contains("left=1 ", Host.State());
        Assert.Contains("bubbled=1", Host.State());

        Type("up", "up", "up", "stop");
        Assert.Equal(100, MainGameSystem.score);
        Assert.True(EngineHost.Live<GeneralArcade>().Single().levelCompleteScreen.activeSelf);
    }
}
