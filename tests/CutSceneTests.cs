/*
 * Runs the Intro scene over one micro-game, stepping frames and typed input, and checks the state
 * line as the story types out, the friend moves and the screen lights. It then checks the hand-off
 * to a MainGame session of Coins that returns to IntroEnd, and after it the closing text, the way
 * back to MainMenu and the saved watchedIntro flag.
 */
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using Xunit;

// The story's cut scenes: the opening, its text, moves and sprites, its session, and the story after it.
public class CutSceneTests : GameTest
{
    const string Story = "Look, an old arcade machine! Let's see if it still works.";

    [Fact]
    public void ACutScenePlaysToItsGameAndTheStoryResumesAfterIt()
    {
        MicroGame("Coins");
        // Late is listed in the progression but never built as a micro-game, and the session's
        // list later holds Coins alone.
        InputManager.Instance.progression = new List<InputManager.GameProgression>
        {
            new InputManager.GameProgression { gameName = "Coins", genre = "Action", unlockLevel = 1 },
            new InputManager.GameProgression { gameName = "Late", genre = "Action", unlockLevel = 8 },
        };
        SceneManager.LoadScene("Intro");
        Frames(640);
        Assert.Equal("scene=Intro text=\"Look, \" friend@6 screen=ArcadeScreen", Host.State());
        // After 640 frames only the first six characters show, and a button press brings up the
        // whole line.
        Type("button", "wait 5");
        Assert.Equal("scene=Intro text=\"" + Story + "\" friend@6 screen=ArcadeScreen", Host.State());

        Type("button", "wait 10");
        Assert.Equal("scene=Intro text=\"" + Story + "\" friend@4 screen=ArcadeScreen", Host.State());
        Type("wait 60");
        Assert.Equal("scene=Intro text=\"" + Story + "\" friend@2 screen=screenLit", Host.State());
        Type("wait 60");
        Assert.Equal("MainGame", Scene);
        Assert.Equal(new[] { "Coins" }, MainGameSystem.gameplayListData.maingameList);
        Assert.Equal("IntroEnd", MainGameSystem.returnGameScene);

        // Bounded at 2000 frames so that a session that never ends fails the asserts instead of
        // hanging.
        for (int i = 0; i < 2000 && Scene == "MainGame"; i++) Frames(1);
        Type("wait 90", "button", "wait 60");
        Assert.Equal("scene=IntroEnd text=\"What a game! There must be more of them out there.\"", Host.State());
        Type("button", "wait 10");
        Assert.Equal("MainMenu", Scene);
        Assert.Equal(1, SaveSystem.Instance.LoadGame().gameDataList[0].watchedIntro);
    }
}
