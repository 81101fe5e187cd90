/*
 * Saves Unity's original log handler on Awake, then installs one that writes to the text label;
 * the public methods switch between the two.
 */
using TMPro;
using UnityEngine;

public class CustomLoggerTestScript : MonoBehaviour
{
    [SerializeField]
    TextMeshProUGUI text;
    ILogHandler defaultLogHandler;

    void Awake()
    {
        // This must be read before the swap, or the original handler is lost.
        defaultLogHandler = Debug.unityLogger.logHandler;
        SetToMyLogHandler();
    }

    public void SetToDefaultLogHandler()
    { Debug.unityLogger.logHandler = defaultLogHandler; }

    public void SetToMyLogHandler()
    { Debug.unityLogger.logHandler = new MyLogHandler(text); }
}
