/*
 * Drives the standalone Platformer level prefab by typed input, reading its screen name and HUD
 * digits through PlatformerLevel helpers.
 */
using UnityEngine;
using Xunit;

// The standalone Platformer level, loaded as WorldMapManager loads it and played by typed input.
public class PlatformerTests : GameTest
{
    readonly PlatformerSystem system;

    public PlatformerTests()
    {
        // xUnit runs this constructor for each test, so each test starts on a new level's title
        // screen.
        system = Object.Instantiate(Resources.Load<GameObject>("Gamepacks/Standalone/PlatformerLevel")).GetComponent<PlatformerSystem>();
        Frames(1);
    }

    string Screen => PlatformerLevel.Screen(system);
    string Lives => PlatformerLevel.HudDigits(system, system.lifePos, 1);
    /// <summary>
    /// Score is read as seven HUD digits and Lives as one, so values compare as zero-padded strings
    /// such as "0000100".
    /// </summary>
    string Score => PlatformerLevel.HudDigits(system, system.scorePos, 7);

    [Fact]
    public void TypedInputCollectsTheCoinJumpsThePitAndFinishes()
    {
        Assert.Equal("title", Screen);
        Type("button");
        Assert.Equal("ready", Screen);
        Type("wait 100", "right", "wait 65", "button", "wait 300");

        Assert.Equal("level complete", Screen);
        Assert.Equal("0000100", Score);
        Assert.Equal("3", Lives);
        Assert.False(system.character.enabled);
    }

    [Fact]
    public void FallingInThePitCostsALifeAndTheLastOneEndsTheGame()
    {
        // No jump is typed, so the character falls into the pit and is back at x 0.
        Type("button", "wait 100", "right", "wait 200");
        Assert.Equal("2", Lives);
        Assert.Equal("play", Screen);
        Assert.Equal(0, (int)system.character.transform.position.x);

        Type("wait 500");
        Assert.Equal("game over", Screen);
        Assert.Equal("0", Lives);
    }
}
