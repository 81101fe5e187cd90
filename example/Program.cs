// Starts the game's first scene and the standalone Platformer level, then plays PlayerInput's part: each line typed
// on standard input (left, right, up, down, stop, button, pause, wait N) becomes input to GameInputHandler, frames advance
// at 60 per second, and the state the player sees is printed whenever it changes.
using System;
using System.IO;
using UnityEngine;

class Example
{
    static void Main(string[] args)
    {
        string dataPath = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "arcade-example");
        Directory.CreateDirectory(dataPath);
        Debug.unityLogger.logHandler = new ErrorLog();

        var level = PlatformerLevel.StartGame(dataPath);
        level.BuildPlatformer();
        string last = null;
        void Frames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                EngineHost.Step();
                string state = level.State();
                if (state != last) Console.WriteLine(last = state);
            }
        }
        Frames(1);
        string line;
        while ((line = Console.ReadLine()) != null)
            foreach (int frames in level.Command(line)) Frames(frames);
    }

    // The game's Debug output goes to standard error, so that standard output holds only the state.
    class ErrorLog : ILogHandler
    {
        public void LogFormat(LogType logType, UnityEngine.Object context, string format, params object[] args) =>
            Console.Error.WriteLine(format, args);
        public void LogException(Exception exception, UnityEngine.Object context) => Console.Error.WriteLine(exception);
    }
}
