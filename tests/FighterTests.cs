using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class FighterTests : GameTest
{
    // A session with a fixed seed, so that the thugs' moves are known.
    [Fact]
    public void ThreePunchesKnockAThugOutForTwoHundredAndItsPunchesCostHealth()
    {
        PlaySeeded(0, 20, "Fighter");
        Frames(150);
        // The player is the one FighterPlayer that is not an enemy.
        var player = EngineHost.Live<FighterPlayer>().Single(f => !f.enemy);

        Type(Enumerable.Repeat("button", 8).ToArray());

        Assert.Equal(200, MainGameSystem.score);
        Assert.Equal(2, player.hp);
    }

    // The arcade form: the first stage's thug beats the player left standing still, a life each knock-out, and the
    // last life lost ends the game.
    [Fact]
    public void InArcadeTheLastKnockOutEndsTheGame()
    {
        PlayArcade("Fighter");
        Type("wait 30", "button", "wait 260");
        Assert.Contains("lives=3 arcade=play level=STAGE_1", Host.State());

        bool gameOver = false;
        // Up to 300 polls of 10 frames; the game-over line is caught while the scene is still
        // MainArcade.
        for (int i = 0; i < 300 && SceneManager.GetActiveScene().name == "MainArcade"; i++)
        {
            Frames(10);
            gameOver |= Host.State().Contains("lives=0 arcade=game over level=STAGE_1");
        }
        Assert.True(gameOver);
    }

    // The boss form as a boss battle loads it (Bosspacks/Fighter): the boss stops just right of the player, and the
    // punches that land on it lower its HP.
    [Fact]
    public void PunchesOnTheBossLowerItsHP()
    {
        BossGameSystem.enemyHP = 100;
        Object.Instantiate(Resources.Load<GameObject>("Bosspacks/Fighter")).GetComponent<Game>().SetSeed(2);
        Type("wait 30", "button", "wait 20");
        // One punch that lands takes 5 from the 100 set above.
        Assert.Equal(95, BossGameSystem.enemyHP);
    }
}
