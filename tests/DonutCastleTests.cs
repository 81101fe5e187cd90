using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The DonutCastle micro-game in a main session, played by typed input as the example plays it.
public class DonutCastleTests : GameTest
{
    public DonutCastleTests()
    {
        MainGameScene.Hand(new[] { "DonutCastle" });
        SceneManager.LoadScene("MainGame");
        // 61 frames so that the game is under way before the first input.
        Frames(61);
    }

    /// <summary>
    /// A DonutJar is a DonutEnemy too; it is left out so that only the enemies at the doors count.
    /// </summary>
    static int Enemies() => EngineHost.Live<DonutEnemy>().Count(e => !(e is DonutJar));

    [Fact]
    public void TheHammerBreaksTheJarAndItsGemScores()
    {
        Type("right", "button", "right");
        Assert.Equal(800, MainGameSystem.score); // the jar 100 + 200, the special gem 500
    }

    [Fact]
    public void AnEmptiedDoorWaitsBeforeTheNextEnemy()
    {
        // Presses until the first score, at most 20 times.
        for (int i = 0; i < 20 && MainGameSystem.score == 0; i++) Type("button", "wait 5");
        Assert.Equal(300, MainGameSystem.score); // a ball hammered: 100 for the hit, 200 destroyed
        Type("wait 60");
        Assert.Equal(0, Enemies());
    }
}
