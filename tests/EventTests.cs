using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The hub's events: the character offers the save's next event; its session plays in that event's mode.
public class EventTests : GameTest
{
    public EventTests()
    {
        foreach (string name in new[] { "Coins", "Stars", "Gems", "Race_Test" }) MicroGame(name);
        InputManager.Instance.progression = new[] { "Race_Test", "Coins", "Stars", "Gems" }
            .Select(g => new InputManager.GameProgression { gameName = g, unlockLevel = 1, genre = g.StartsWith("Race_") ? "Racing" : "Action" }).ToList();
        InputManager.Instance.progression.Add(new InputManager.GameProgression { gameName = "Late", unlockLevel = 8, genre = "Action" });
        var save = SaveSystem.Instance.GetSaveDataAtIndex(0);
        save.bossesBeaten = new List<string> { "Boss_1", "Boss_2", "Boss_3", "Boss_4" };
        save.nextEventIdx = 2;
        SceneManager.LoadScene("MainMenu");
        Frames(10);
    }

    [Fact]
    public void AnEventOfferedByTheCharacterStartsTheSessionInItsMode()
    {
        Assert.Contains("mom=talks sign=2x event=3", Host.State());
        Assert.Equal(3, SaveSystem.Instance.GetSaveData().nextEventIdx);

        Type("left", "stop", "button", "wait 80");
        Assert.Equal("MainGame", SceneManager.GetActiveScene().name);
        Frames(60);
        Assert.Contains("event=3 effects=0 hidden", Host.State());
    }

    [Fact]
    public void LeavingByTheOtherPipeCancelsTheEvent()
    {
        Type("right", "stop", "button", "wait 120");
        Assert.Contains("room=worlds", Host.State());
        Assert.Equal(0, MainGameSystem.curEvent);
    }
}
