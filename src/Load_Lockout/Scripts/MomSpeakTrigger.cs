/*
 * When a character collects it, shows a line through the linked Speak component, doing nothing if
 * that Speak is already active. Generic shows speakText. Arcade switches to speakText2 once the
 * saved arcadesBought count reaches the number of available arcades. ArcadeMode either shows the
 * fixed "ArcadeNewUnlock" key or cycles through the "ArcadeTalk" localized list.
 */
using System.Collections.Generic;
using UnityEngine;

public class MomSpeakTrigger : Collectable
{
    public enum SpeakType
    {
        Generic,
        Arcade,
        ArcadeMode,
    }

    public Speak speak;
    public SpeakType speakType;
    public string speakText;
    public string speakText2;
    public bool arcadeModeCelebrate;

    public override void Collect(GameObject character)
    {
        if (speak.IsActive())
            return;

        int textIdx = 0;
        switch (speakType)
        {
            case SpeakType.Arcade:
                {
                    SaveSystem.GameData gd = SaveSystem.Instance.GetSaveData();
                    List<InputManager.ArcadeData> arcades = InputManager.Instance.GetAvailableArcadeData();
                    // Example: 3 available arcades and 3 bought gives textIdx 1 and speakText2. A
                    // null list keeps speakText.
                    if (gd.arcadesBought != null && gd.arcadesBought.Count >= arcades.Count)
                    {
                        textIdx = 1;
                    }
                }
                break;
            case SpeakType.ArcadeMode:
                {
                    if (arcadeModeCelebrate)
                    {
                        speak.SetText("ArcadeNewUnlock");
                        return;
                    }
                    string key = "ArcadeTalk";
                    SaveSystem.GameData gd = SaveSystem.Instance.GetSaveData();
                    string text = InputManager.Instance.GetLocIndex(key, gd.arcadeSpeakIdx);
                    // The index lives in shared save data and wraps by the list size, so size 4
                    // and index 3 go back to 0.
                    gd.arcadeSpeakIdx = (gd.arcadeSpeakIdx + 1) % InputManager.Instance.GetLocSize(key);
                    speak.SetText(text);
                }
                return;
        }

        if (textIdx == 0)
        {
            speak.SetText(speakText);
        }
        else
        {
            speak.SetText(speakText2);
        }
    }

    void Update()
    {
    }
}
