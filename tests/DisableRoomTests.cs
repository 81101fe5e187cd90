/*
 * Enters the hub's disable room with seven games unlocked, turns Coins off and makes Stars the
 * star game by walking and pressing. It then checks that leaving the room saves them to the first
 * slot as blacklisted and always included, and that the next main session keeps Stars and drops
 * Coins.
 */
using System.Linq;
using UnityEngine.SceneManagement;
using Xunit;

// The hub's disable room: a game turned off and the star game picked, saved on leaving, and the next session's list.
public class DisableRoomTests : GameTest
{
    [Fact]
    public void TheRoomsChoiceLeavesAGameOutOfTheNextSessionAndTheStarGameIn()
    {
        foreach (string name in new[] { "Coins", "Stars", "Gems", "Ruby", "Pearl", "Opal", "Race_Test" }) MicroGame(name);
        // Race_Test is the one Racing game, and the room lists the games in this progression
        // order, Race_Test first.
        InputManager.Instance.progression = new[] { "Race_Test", "Coins", "Stars", "Gems", "Ruby", "Pearl", "Opal" }
            .Select(g => new InputManager.GameProgression { gameName = g, unlockLevel = 1, genre = g.StartsWith("Race_") ? "Racing" : "Action" }).ToList();
        InputManager.Instance.progression.Add(new InputManager.GameProgression { gameName = "Late", unlockLevel = 8, genre = "Action" });
        // An unlockIndex of 5 shows in the room as level=6.
        SaveSystem.Instance.GetSaveDataAtIndex(0).unlockIndex = 5;
        MainMenuManager.returnState = 1;
        SceneManager.LoadScene("MainMenu");
        Frames(10);
        Type("left", "stop", "left", "stop", "button", "wait 240");
        Assert.Contains("room=disable level=6", Host.State());
        Assert.Contains("x=60 Race_Test=on Coins=on Stars=on Gems=on Ruby=on Pearl=on Opal=on left=1 star@58", Host.State());
        // Pressing at x=60 turns Coins off, and the left count falls from 1 to 0.
        Type("button", "wait 30");
        Assert.Contains("Coins=off Stars=on Gems=on Ruby=on Pearl=on Opal=on left=0", Host.State());
        Type("left", "stop");
        Assert.Contains("Coins=off Stars=on Gems=on Ruby=on Pearl=on Opal=on left=star", Host.State());
        // Two steps right move x from 60 to 62, where pressing makes Stars the star game.
        Type("right", "stop", "right", "stop", "button", "wait 30");
        Assert.Contains("x=62 Race_Test=on Coins=off Stars=star Gems=on Ruby=on Pearl=on Opal=on", Host.State());

        Type("left", "stop", "left", "stop", "left", "stop", "left", "stop", "wait 200");
        Assert.Contains("room=worlds", Host.State());
        var saved = SaveSystem.Instance.LoadGame().gameDataList[0];
        Assert.Equal(new[] { "Coins" }, saved.blackListed);
        Assert.Equal(new[] { "Stars" }, saved.alwaysIncluded);

        Type("left", "stop", "wait 200", "left", "stop", "left", "stop", "button", "wait 80");
        Assert.Equal("MainGame", SceneManager.GetActiveScene().name);
        Assert.Contains("Stars", MainGameSystem.gameplayListData.maingameList);
        Assert.DoesNotContain("Coins", MainGameSystem.gameplayListData.maingameList);
    }
}
