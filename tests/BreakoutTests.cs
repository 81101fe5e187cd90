using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class BreakoutTests : GameTest
{
    /// <summary>
    /// Named System, so in this class the bare name means this property; the namespace needs
    /// global::System.
    /// </summary>
    static BreakoutSystem System => EngineHost.Live<BreakoutSystem>().Single();

    [Fact]
    public void TheReleasedBallBreaksBlocksForFiftyEach()
    {
        PlaySession(20, "Breakout");
        Frames(200);
        int blocks = System.blockList.Count;

        Type("up", "stop", "wait 400");

        Assert.True(MainGameSystem.score >= 50);
        // Every break scores 50, so the score stays a multiple of 50.
        Assert.Equal(0, MainGameSystem.score % 50);
        Assert.True(System.blockList.Count < blocks);
    }

    [Theory]
    [InlineData(1, new[] { "Block2", "Block3", "Block4" })]
    [InlineData(2, new[] { "Block5", "Block6" })]
    public void LaterPlaysLayTheirOwnSetOfBlocks(int played, string[] expected)
    {
        // Set before the session, which reads the play count to pick the block set: 1 gives Block2
        // to Block4, and 2 gives Block5 and Block6.
        host.save.GetSaveData().eachGamePlayed = new Dictionary<string, int> { ["Breakout"] = played };
        PlaySession(20, "Breakout");
        Frames(200);

        // Distinct and ordered, so the check is on which block names are laid, not on their count
        // or order.
        var names = System.blockList.Select(b => b.name).Where(n => n.StartsWith("Block")).Distinct().OrderBy(n => n);
        Assert.Equal(expected, names);
    }

    // The arcade form: the first round gives two balls, one a life; with the paddle left still, both are lost (the
    // last one played too, released as the first) and the game is over, handing on to the arcade's end screen.
    [Fact]
    public void InArcadeLosingEveryBallEndsTheGame()
    {
        PlayArcade("Breakout");
        Type("wait 30", "button", "wait 260");
        Assert.Contains("arcade=play level=ROUND_1", Host.State());

        Type("up", "stop");
        bool lastBall = false, gameOver = false;
        // Bounded at 200 rounds; it stops once the arcade scene is left.
        for (int i = 0; i < 200 && SceneManager.GetActiveScene().name == "MainArcade"; i++)
        {
            Type("up", "stop", "wait 10");
            // The spaces stop " balls=0 " from matching a longer field or value.
            lastBall |= Host.State().Contains("lives=0 arcade=play") && Host.State().Contains(" balls=0 ");
            gameOver |= Host.State().Contains("lives=0 arcade=game over");
        }
        Assert.True(lastBall && gameOver);
        Assert.Equal("EndGameArcade", SceneManager.GetActiveScene().name);
    }

    // The boss form as a boss battle loads it (Bosspacks/Breakout): the ball released straight up meets the boss,
    // which takes GotShot; in its panic (no fight to say otherwise) its eyes fire lasers at the paddle. The game is
    // seeded so that the ball leaves as in the run before.
    [Fact]
    public void TheBallThatMeetsTheBossLowersItsHP()
    {
        BossGameSystem.enemyHP = 100;
        Object.Instantiate(Resources.Load<GameObject>("Bosspacks/Breakout")).GetComponent<Game>().SetSeed(2);
        Type("wait 30", "up", "stop", "wait 60");
        // The message shows the HP when the check fails.
        Assert.True(BossGameSystem.enemyHP < 100, "enemyHP " + BossGameSystem.enemyHP);
        bool lasers = false;
        // Polls up to 300 frames for an eye laser moving down, toward the paddle.
        for (int i = 0; i < 300 && !lasers; i++)
        {
            Frames(1);
            lasers = EngineHost.Live<HShooterEnemyBullet>().Any(laser => laser.name.StartsWith("EyeLaser") && laser.vel.y < 0);
        }
        Assert.True(lasers);
    }
}
