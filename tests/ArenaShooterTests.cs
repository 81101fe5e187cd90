using UnityEngine.SceneManagement;
using Xunit;

public class ArenaShooterTests : GameTest
{
    [Fact]
    public void ShootingTheSlimeBelowScoresAndTheKeyOpensTheDoor()
    {
        // The final argument names the game the session plays.
        PlaySession(30, "ArenaShooter");
        Type("wait 60", "button");
        Assert.Equal(50, MainGameSystem.score);
        Assert.Contains("portals=1 key=0 door=2", Host.State());

        // Six taps left carry the player to x=-6, where the door reads 0 while the key still reads
        // 0.
        Type("left", "left", "left", "left", "left", "left", "stop");
        Assert.Contains("key=0 door=0 at=-6,0", Host.State());
    }

    // Arcade: nothing in the game finishes its level, so the end of the level's timer is game over, then the end of
    // the arcade run.
    [Fact]
    public void InArcadeTheLevelsTimerEndsTheGame()
    {
        PlayArcade("ArenaShooter");
        Type("wait 30", "button", "wait 260", "button");
        Assert.Equal(50, MainGameSystem.score);

        // The 700 frames run the level's timer down to zero; the 300 after that let the arcade
        // hand on to its end scene.
        Type("wait 700");
        Assert.Contains("arcade=game over level=ARENA timer=0", Host.State());
        Type("wait 300");
        Assert.Equal("EndGameArcade", SceneManager.GetActiveScene().name);
    }
}
