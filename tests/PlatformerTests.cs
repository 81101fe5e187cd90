using Xunit;

// The scene the example runs, played by typed input as the example plays it.
public class PlatformerTests : GameTest
{
    readonly PlatformerLevel level;

    public PlatformerTests()
    {
        level = new PlatformerLevel().BuildPlatformer();
        Frames(1);
    }

    string Lives => level.HudDigits(level.system.lifePos, 1);
    string Score => level.HudDigits(level.system.scorePos, 7);

    [Fact]
    public void TypedInputCollectsTheCoinJumpsThePitAndFinishes()
    {
        Assert.Equal("title", level.Screen());
        Type("button");
        Assert.Equal("ready", level.Screen());
        Type("wait 100", "right", "wait 65", "button", "wait 300");

        Assert.Equal("level complete", level.Screen());
        Assert.Equal("0000100", Score);
        Assert.Equal("3", Lives);
        Assert.False(level.character.enabled);
    }

    [Fact]
    public void FallingInThePitCostsALifeAndTheLastOneEndsTheGame()
    {
        Type("button", "wait 100", "right", "wait 200");
        Assert.Equal("2", Lives);
        Assert.Equal("play", level.Screen());
        Assert.Equal(0, (int)level.character.transform.position.x);

        Type("wait 500");
        Assert.Equal("game over", level.Screen());
        Assert.Equal("0", Lives);
    }
}
