// The log overlay scene (CustomLogger): a text on screen that CustomLoggerTestScript makes the log's target on waking
// (MyLogHandler), so that the game's Debug lines and exceptions show in it; its SetToDefaultLogHandler gives the log
// back. The state line shows the overlay's last line.
using System.Linq;
using UnityEngine;
using static Build;

public static class LogOverlayScene
{
    public static TMPro.TextMeshProUGUI text;
    public static CustomLoggerTestScript overlay;

    public static void Register() => Registry.Scene("CustomLogger", Create, () =>
        text == null ? "" : "log=" + (text.text ?? "").Split('\n').Where(l => l != "").DefaultIfEmpty("").Last());

    static void Create()
    {
        var root = new GameObject("CustomLogger");
        root.SetActive(false);
        Child<Camera>(root, "Camera");
        text = Child<TMPro.TextMeshProUGUI>(root, "Text");
        overlay = root.AddComponent<CustomLoggerTestScript>();
        typeof(CustomLoggerTestScript).GetField("text", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(overlay, text);
        root.SetActive(true);
    }
}
