// Stand-in for Unity's Time, Debug, Application, Screen, Resources and SceneManager (the engine is not available here).
using System;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1;
    }

    /// <summary>
    /// Only three of Unity's log types are defined here, with the same values as Unity's; Unity
    /// also has Assert and Exception.
    /// </summary>
    public enum LogType { Error, Warning = 2, Log }

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);
        void LogException(Exception exception, Object context);
    }

    public interface ILogger
    {
        ILogHandler logHandler { get; set; }
    }

    public static class Debug
    {
        sealed class Logger : ILogger
        {
            public ILogHandler logHandler { get; set; }
        }

        sealed class ConsoleLogHandler : ILogHandler
        {
            public void LogFormat(LogType logType, Object context, string format, params object[] args) =>
                Console.WriteLine(logType == LogType.Log ? format : logType + ": " + format, args);
            public void LogException(Exception exception, Object context) => Console.WriteLine("Exception: " + exception);
        }

        public static ILogger unityLogger { get; } = new Logger { logHandler = new ConsoleLogHandler() };

        public static void Log(object message) => unityLogger.logHandler?.LogFormat(LogType.Log, null, "{0}", message);
        public static void LogWarning(object message) => unityLogger.logHandler?.LogFormat(LogType.Warning, null, "{0}", message);
        public static void LogError(object message) => unityLogger.logHandler?.LogFormat(LogType.Error, null, "{0}", message);
    }

    public static class Application
    {
        public static string persistentDataPath => EngineHost.DataPath;
        public static void Quit() => EngineHost.Quitting = true;
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1920 by 1080 in this stub; Unity reports the real window or screen
        /// size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => EngineHost.resources.TryGetValue(path, out Object o) ? o as T : null;
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name => EngineHost.activeScene;
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => EngineHost.pendingScene = sceneName;
        public static Scene GetActiveScene() => new Scene();
    }
}
