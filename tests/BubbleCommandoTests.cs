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

        Type("stop", "up", "up", "stop", "wait 180");
        Assert.Equal(lives - 1, MainArcadeSystem.numLives);
        Assert.Equal(100, MainGameSystem.score);
    }
}
