// The two-player session scene: the main session scene's MainGameSystem with its second screen (each player's game
// renders into its own texture, shown side by side), started by the hub's two-player pipe (MPMainMenu).
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using static Build;

public static class MainGameMPScene
{
    public static void Register() => Registry.Scene("MainGameMP", () => Create(), Shows);

    public static MainGameSystem Create()
    {
        var session = MainGameScene.Create();
        session.gameObject.name = "MainGameMP";
        session.isMultiplayer = true;
        session.gameScreens = Child(session.gameObject, "GameScreens");
        session.mpGameScreen = Child(session.gameScreens, "Screens").transform;
        session.MPLHSRT = new RenderTexture { name = "LeftScreen" };
        session.MPRHSRT = new RenderTexture { name = "RightScreen" };
        return session;
    }

    // A two-player session of the named games, handed on as MPMainMenu hands it: player 1 on the left screen, player 2
    // on the right.
    public static void Hand(string[] games, int iterations = 3, int timeBetween = 10)
    {
        MainGameScene.Hand(games, iterations, timeBetween);
        MainGameSystem.progressionScore = false;
        InputManager.Instance.leftControlNo = 0;
        InputManager.Instance.rightControlNo = 1;
        InputManager.Instance.screenToPlayerNoMP = new List<int> { 0, 1 };
    }

    // The session's line, then each player's score as the session counts it apart.
    static string Shows()
    {
        var session = MainGameSystem.Instance;
        if (session == null) return "";
        var im = InputManager.Instance;
        int Total(int player) => session.scoreTrackerMP.TryGetValue(player, out var games) ? games.Values.Sum() : 0;
        return MainGameScene.Shows() + $" p1={Total(im.leftControlNo)} p2={Total(im.rightControlNo)}";
    }
}
