/*
 * Types text into the TMP_Text on the same object, one character per 0.02 s of frame time; nothing
 * shows until SetText finds the label.
 */
using TMPro;
using UnityEngine;

public class TextBox : MonoBehaviour
{
    public string text;

    float shown;
    TMP_Text label;

    public void SetText()
    {
        label = GetComponent<TMP_Text>();
        shown = 0;
        Show();
    }

    public bool IsTextDone()
    {
        return text == null || shown >= text.Length;
    }

    public void FinishText()
    {
        shown = text.Length;
        Show();
    }

    // Update is called once per frame
    void Update()
    {
        if (!IsTextDone())
        {
            // At 60 fps this is about 0.83 characters per frame; a long frame counts as 0.05 s and
            // adds at most 2.5.
            shown += Mathf.Min(Time.deltaTime, 0.05f) / 0.02f;
            Show();
        }
    }

    void Show()
    {
        if (label != null && text != null)
            label.text = text.Substring(0, Mathf.Min(text.Length, (int)shown));
    }
}
