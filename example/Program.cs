// The start: `dotnet run --project example -- [SCENE [GAME...]]`. It builds the game's first scene (InputManager,
// SaveSystem, player 1's GameInputHandler) with every scene and prefab registered, then loads SCENE (the first scene,
// SlotSelect, when none is named); `MainGame GAME...` hands the named games on to the session as the hub's pipes do; `MainArcade GAME` hands
// an arcade run of GAME on as the hall's cabinet does; `ArcadeMode GAME...` adds those games' cabinets to the
// save's.
// It then plays PlayerInput's part: each line typed on standard input (left, right, up, down, stop, button, pause,
// wait N, p2 LINE) becomes input to GameInputHandler, frames advance at 60 a second, and the state the player sees is
// printed whenever it changes, until the input ends or the game quits (Application.Quit). The save folder is
// $ARCADE_DATA, or a temporary folder.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

class Example
{
    static void Main(string[] args)
    {
        string dataPath = Environment.GetEnvironmentVariable("ARCADE_DATA");
        if (string.IsNullOrEmpty(dataPath)) dataPath = Path.Combine(Path.GetTempPath(), "arcade-example-" + Guid.NewGuid());
        Directory.CreateDirectory(dataPath);
        Debug.unityLogger.logHandler = new ErrorLog();

        var host = Host.Start(dataPath);
        string scene = args.Length > 0 ? args[0] : "SlotSelect";
        if (scene.StartsWith("MainGame")) MainGameScene.Hand(args.Skip(1).ToArray());
        if (scene == "MainArcade" && args.Length > 1) MainArcadeScene.Hand(args[1]);
        if (scene == "ArcadeMode" && args.Length > 1) ArcadeModeScene.Own(args.Skip(1).ToArray());
        SceneManager.LoadScene(scene);
        if (scene == "MainGameMP") MainGameMPScene.Hand(args.Skip(1).ToArray());

        string last = null;
        void Frames(int n)
        {
            for (int i = 0; i < n && !EngineHost.Quitting; i++)
            {
                EngineHost.Step();
                string state = Host.State();
                if (state != last) Console.WriteLine(last = state);
            }
        }
        Frames(1);
        string line;
        while (!EngineHost.Quitting && (line = Console.ReadLine()) != null)
            foreach (int frames in host.Command(line)) Frames(frames);
    }

    // The game's Debug output goes to standard error, so that standard output holds only the state.
    class ErrorLog : ILogHandler
    {
        public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args) =>
            Console.Error.WriteLine(format, args);
        public void LogException(Exception exception, UnityEngine.Object context) => Console.Error.WriteLine(exception);
    }
}
