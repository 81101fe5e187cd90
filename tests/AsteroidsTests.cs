using System.Linq;
using UnityEngine;
using Xunit;

public class AsteroidsTests : GameTest
{
    [Fact]
    public void ShootingScoresAndAHitCostsALifeAndTheDoubleShot()
    {
        PlaySeeded(3, 30, "Asteroids");
        // Read before the hit, since the check is that exactly one life goes.
        int lives = MainArcadeSystem.numLives;
        // A score of 200 and shots=2 show the double shot is held before the ship is hit.
        Type("wait 60", "right", "button", "button", "button", "stop");
        Assert.Equal(200, MainGameSystem.score);
        Assert.Contains("shots=2", Host.State());

        // These moves steer the ship into a rock: one life is lost and the shot drops back to
        // single.
        Type("down", "wait 60", "left", "wait 60", "down", "wait 60", "left", "wait 60");
        Assert.Equal(lives - 1, MainArcadeSystem.numLives);
        Assert.Contains("shots=1", Host.State());
    }

    // The boss form as a boss battle loads it (Bosspacks/Asteroids), seeded as the sessions seed their games: in its
    // final form each shot that lands lowers the boss's HP by 10.
    [Fact]
    public void ShotsAtTheFinalFormLowerTheBossHP()
    {
        // Set before the pack is instantiated so that the boss starts from them.
        BossGameSystem.isFinalForm = true;
        BossGameSystem.enemyHP = 100;
        Object.Instantiate(Resources.Load<GameObject>("Bosspacks/Asteroids")).GetComponent<Game>().SetSeed(3);
        Type("wait 30", "up", "right", "button");
        // One shot lands for 10; after "stop" a second lands, which gives 80.
        Assert.Equal(90, BossGameSystem.enemyHP);
        Type("stop");
        Assert.Equal(80, BossGameSystem.enemyHP);
    }

    // Arcade: defeating the first phase's spaceship starts the final phase, with a life for finishing the phase.
    [Fact]
    public void InArcadeDefeatingAPhasesEnemiesStartsTheNextWithALife()
    {
        PlayArcade("Asteroids", 1);
        Frames(1);
        Type("wait 30", "button", "wait 230", "wait 100", "right", "stop", "wait 20", "down", "stop");
        // Three lives plus one for finishing the phase make 4.
        Type("wait 180", "button"); // the spaceship circling the ship passes below it
        Assert.Equal(200, MainGameSystem.score);
        Assert.Equal(4, MainArcadeSystem.numLives);
        Assert.Equal("FINAL PHASE", EngineHost.Live<GeneralArcade>().Single().additionalText2.text);
    }
}
