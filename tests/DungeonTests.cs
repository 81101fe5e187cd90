using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class DungeonTests : GameTest
{
    // In a main session: the punch flies up and defeats the shooter over the start room (100), then walking up through
    // the top door shows the next room.
    [Fact]
    public void APunchDefeatsTheShooterAndTheTopDoorLeadsToTheNextRoom()
    {
        PlaySession(20, "Dungeon");
        // 40 frames so that the room and its shooter are in place before the state is read.
        Frames(40);
        Assert.Contains("game=Dungeon room=0,0 enemies=1", Host.State());

        Type("button", "wait 30");
        Assert.Equal(100, MainGameSystem.score);
        Assert.Contains("room=0,0 enemies=0", Host.State());

        Type("up", "wait 60");
        Assert.Contains("room=0,1", Host.State());
    }

    // In arcade, with three lives: the shooter's shots over the start room take them one by one, and the last ends
    // the game for the arcade results.
    [Fact]
    public void InArcadeTheShotsTakeTheLivesAndTheLastEndsTheGame()
    {
        PlayArcade("Dungeon");
        Type("wait 30", "button", "wait 260");
        Assert.Contains("lives=3 arcade=play level=DUNGEON", Host.State());

        Type("wait 120");
        Assert.Contains("lives=2", Host.State());
        bool gameOver = false;
        // Polled every 10 frames: the game-over line shows only until the scene changes to
        // EndGameArcade, and |= keeps it once seen.
        for (int i = 0; i < 100 && SceneManager.GetActiveScene().name == "MainArcade"; i++)
        {
            Frames(10);
            gameOver |= Host.State().Contains("lives=0 arcade=game over");
        }
        Assert.True(gameOver);
        Assert.Equal("EndGameArcade", SceneManager.GetActiveScene().name);
    }

    // Through the door on the right, the player walks on as seen from the side (DungeonPlayer restarted the up-down
    // walk there).
    [Fact]
    public void WalkingThroughASideDoorShowsTheSideWalk()
    {
        PlaySeeded(1, 20, "Dungeon");
        Frames(40);
        var player = EngineHost.Live<DungeonPlayer>().Single();
        host.handler.OnMove(EngineHost.Input(new Vector2(1, 0)));
        var seen = new System.Collections.Generic.List<string>();
        // 90 frames cover the walk through the door and on into the next room.
        for (int i = 0; i < 90; i++)
        {
            Frames(1);
            // Only frames with the renderer on count, so frames while the sprite is hidden are
            // skipped.
            if (player.sprRen.enabled) seen.Add(player.sprRen.sprite.name);
        }
        Assert.Contains("room=1,0", Host.State());
        Assert.All(seen, name => Assert.StartsWith("walkH", name));
    }
}
