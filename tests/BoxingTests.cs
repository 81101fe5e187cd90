using System.Linq;
using UnityEngine;
using Xunit;

public class BoxingTests : GameTest
{
    // A session with a fixed seed, so that the robot's moves are known: punches land before its shield is up, then its
    // arm smash catches the player standing.
    [Fact]
    public void PunchesThatLandScoreAHundredAndASmashNotDodgedHurts()
    {
        PlaySeeded(0, 20, "Boxing");
        Frames(150);
        var boxing = EngineHost.Live<Boxing>().Single();

        Type("button", "wait 20");
        Assert.Equal(100, MainGameSystem.score);
        // up then button is a high punch, for a second 100.
        Type("up", "button");
        Assert.Equal(200, MainGameSystem.score);
        // After "stop" the smash lands, and the score stays at 200.
        Type("stop");
        Assert.True(boxing.playerHurt.activeSelf);
        Assert.Equal(200, MainGameSystem.score);
    }

    // The boss form as a boss battle loads it (Bosspacks/Boxing): the spider starts with its shield down, so a high
    // punch lands and lowers its HP by 25.
    [Fact]
    public void APunchOnTheSpiderLowersItsHP()
    {
        BossGameSystem.enemyHP = 100;
        // Seeded 0 like the session, so the spider's moves match.
        Object.Instantiate(Resources.Load<GameObject>("Bosspacks/Boxing")).GetComponent<Game>().SetSeed(0);
        Type("wait 30", "up", "button", "wait 30");
        Assert.Equal(75, BossGameSystem.enemyHP);
    }
}
