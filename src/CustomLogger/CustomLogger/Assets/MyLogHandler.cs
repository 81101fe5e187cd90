/*
 * Appends Unity log messages and exceptions, one per line, to a TextMeshPro label.
 */
using TMPro;
using UnityEngine;

public class MyLogHandler : ILogHandler
{
    readonly TextMeshProUGUI text;

    public MyLogHandler(TextMeshProUGUI text)
      { this.text = text; }

    /// <summary>
    /// Log type and context are dropped; only the formatted text is appended.
    /// </summary>
    public void LogFormat(LogType logType, Object context, string format, params object[] args)
      { text.text += string.Format(format, args) + "\n"; }

    public void LogException(System.Exception exception, Object context)
      { text.text += "EXC: " + exception + "\n"; }
}
