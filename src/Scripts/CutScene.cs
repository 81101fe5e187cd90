/*
 * Plays a cutscene as an ordered list of entries, one at a time, with csIdx pointing at the
 * current one. ProcessEntry starts an entry: it reloads timer from the entry's time, plays its
 * audio and applies the type's start action. Types that finish at once call IncrementEntry right
 * away, which starts the next entry in turn. Timed entries are ended by Update once timer drops
 * below zero, TextBox entries by a button press, and scene loads end the run. IsDone reports when
 * every entry has been passed.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;

public class CutScene : InputListener
{
    public enum CutSceneType
    {
        SwitchGameObject,
        TextBox,
        PlayGame,
        SwitchToScene,
        SetCutsceneSaveData,
        SwitchToCutScene,
        MoveObject,
        EnableObject,
        Delay,
        SpriteSet,
        SpriteFlash,
        DisableObject,
        SaveGame,
        ObjectFlash,
        SendMessage,
        SpriteAnimation,
        PlayTimeline,
    }

    /// <summary>
    /// One step of the cutscene; which fields matter depends on cutsceneType, e.g. objToEnable is
    /// the object acted on, objTarget only the MoveObject destination, and paramStr a scene name,
    /// message name or text key.
    /// </summary>
    [System.Serializable]
    public class CutSceneEntry
    {
        public CutSceneType cutsceneType;
        public GameObject objToEnable;
        public GameObject objTarget;
        public Sprite objSprite;
        public AudioClip audioClip;
        public float time;
        public string paramStr;
    }

    /// <summary>
    /// Seconds left in the current entry, reloaded from the entry's time at each new entry, so any
    /// overshoot below zero is dropped.
    /// </summary>
    float timer;
    /// <summary>
    /// Index of the current entry; equals entries.Length once the cutscene has finished.
    /// </summary>
    int csIdx = 0;
    Sprite sprCache;
    Sprite sprCache2;
    /// <summary>
    /// Start point of the current MoveObject interpolation, taken when that entry began.
    /// </summary>
    Vector3 posCache;
    /// <summary>
    /// When set, timers use unscaled time, so the cutscene still advances while Time.timeScale is
    /// zero.
    /// </summary>
    public bool useUnscaledTime;
    public CutSceneEntry[] entries;

    public GameList.GameplayEntries gameplayListData;

    void Start()
    {
        ProcessEntry();
    }

    void OnDestroy()
    {
    }

    bool pressed;
    void Update()
    {
        // The press is handled before the timer step, so an entry started by a press already
        // counts down in this same frame.
        if (Utils.ButtonPressedThisFrame(-1, ref pressed))
        {
            ButtonPressed();
        }

        if (csIdx < entries.Length)
        {
            if (useUnscaledTime)
            {
                timer -= Time.unscaledDeltaTime;
            }
            else
            {
                timer -= Time.deltaTime;
            }

            switch (entries[csIdx].cutsceneType)
            {
                // No per-frame work: TextBox waits for ButtonPressed, and the others either load a
                // scene or have already advanced inside ProcessEntry.
                case CutSceneType.TextBox:
                    break;
                case CutSceneType.PlayGame:
                    break;
                case CutSceneType.SwitchToScene:
                    break;
                case CutSceneType.SetCutsceneSaveData:
                    break;
                case CutSceneType.SwitchToCutScene:
                    break;
                case CutSceneType.EnableObject:
                    break;
                case CutSceneType.SwitchGameObject:
                case CutSceneType.Delay:
                case CutSceneType.SpriteSet:
                    if (timer < 0)
                    {
                        IncrementEntry();
                    }
                    break;
                case CutSceneType.MoveObject:
                    {
                        // Progress runs from 0 to 1 as timer falls: with time 2 and timer 0.5, t
                        // is 0.75. Vector3.Lerp clamps t, so on the overshooting last frame the
                        // object lands exactly on the target.
                        float t = 1.0f - (timer / entries[csIdx].time);
                        entries[csIdx].objToEnable.transform.position = Vector3.Lerp(posCache, entries[csIdx].objTarget.transform.position, t);
                        if (timer < 0)
                        {
                            IncrementEntry();
                        }
                    }
                    break;
                case CutSceneType.SpriteFlash:
                    // Switches between the flash sprite and the cached original as
                    // Utils.AlternateWithinTimer decides, and puts the original back when the time
                    // is up.
                    entries[csIdx].objToEnable.GetComponent<SpriteRenderer>().sprite = Utils.AlternateWithinTimer(timer, 0.1f) ? entries[csIdx].objSprite : sprCache;
                    if (timer < 0)
                    {
                        entries[csIdx].objToEnable.GetComponent<SpriteRenderer>().sprite = sprCache;
                        IncrementEntry();
                    }
                    break;
                case CutSceneType.ObjectFlash:
                    {
                        entries[csIdx].objToEnable.SetActive(Utils.AlternateWithinTimer(timer, 0.1f));
                        if (timer < 0)
                        {
                            // Leaves the object visible whichever phase the blinking stopped in.
                            entries[csIdx].objToEnable.SetActive(true);
                            IncrementEntry();
                        }
                    }
                    break;
            }
        }
    }

    public bool IsDone()
    {
        return csIdx >= entries.Length;
    }

    public override void ButtonPressed()
    {
        base.ButtonPressed();
        if (csIdx < entries.Length)
        {
            switch (entries[csIdx].cutsceneType)
            {
                case CutSceneType.TextBox:
                    // A press on unfinished text only completes it; a press on finished text moves
                    // on.
                    if (entries[csIdx].objToEnable.GetComponent<TextBox>().IsTextDone())
                    {
                        IncrementEntry();
                    }
                    else
                    {
                        entries[csIdx].objToEnable.GetComponent<TextBox>().FinishText();
                    }
                    break;
            }
        }
    }

    void IncrementEntry()
    {
        // A SwitchGameObject entry shows its object only for its duration: activated in
        // ProcessEntry, hidden here.
        if (entries[csIdx].objToEnable != null)
        {
            if (entries[csIdx].cutsceneType == CutSceneType.SwitchGameObject)
            {
                entries[csIdx].objToEnable.SetActive(false);
            }
        }

        csIdx++;
        // Past the last entry nothing starts, so Update stops and IsDone turns true.
        if (csIdx < entries.Length)
        {
            ProcessEntry();
        }
    }

    void ProcessEntry()
    {
        timer = entries[csIdx].time;
        if (entries[csIdx].audioClip != null)
        {
            InputManager.PlaySFX(entries[csIdx].audioClip, true);
        }

        Debug.Log("PROCESS: " + csIdx.ToString());

        switch (entries[csIdx].cutsceneType)
        {
            case CutSceneType.SwitchGameObject:
                {
                    if (entries[csIdx].objToEnable != null)
                    {
                        entries[csIdx].objToEnable.SetActive(true);
                    }
                    timer = entries[csIdx].time;
                }
                break;
            case CutSceneType.SendMessage:
                entries[csIdx].objToEnable.SendMessage(entries[csIdx].paramStr);
                // Immediate types advance here, so a run of them is processed recursively within
                // one call.
                IncrementEntry();
                break;
            case CutSceneType.SpriteAnimation:
                {
                    var spriteAnim = entries[csIdx].objToEnable.GetComponent<SpriteAnimation>();
                    spriteAnim.enabled = true;
                    spriteAnim.Restart();
                    IncrementEntry();
                }
            break;
            case CutSceneType.PlayTimeline:
                {
                    entries[csIdx].objToEnable.GetComponent<PlayableDirector>().Play();
                    IncrementEntry();
                }
            break;
            case CutSceneType.TextBox:
                // The localised string wins; when the lookup returns null the raw paramStr is
                // shown.
                string str = InputManager.Instance.GetLoc(entries[csIdx].paramStr);
                {
                    entries[csIdx].objToEnable.SetActive(true);

                    if (str != null)
                    {
                        entries[csIdx].objToEnable.GetComponent<TextBox>().text = str;
                    }
                    else
                    {
                        entries[csIdx].objToEnable.GetComponent<TextBox>().text = entries[csIdx].paramStr;
                    }
                    entries[csIdx].objToEnable.GetComponent<TextBox>().SetText();
                }
                break;
            case CutSceneType.SwitchToScene:
                    // No IncrementEntry follows, since loading a scene replaces the current one.
                    MainMenuManager.returnState = 0;
                    SceneManager.LoadScene(entries[csIdx].paramStr);
                break;
            case CutSceneType.PlayGame:
                    // Static fields carry the gameplay list and the scene to return to across the
                    // scene load.
                    MainGameSystem.gameplayListData = gameplayListData;
                    MainGameSystem.returnGameScene = entries[csIdx].paramStr;
                    SceneManager.LoadScene("MainGame");
                break;
            case CutSceneType.SetCutsceneSaveData:
                    if (SaveSystem.Instance != null)
                    {
                        // The step advances even when no SaveSystem exists, only skipping the
                        // save.
                        SaveSystem.Instance.gameData.watchedIntro = 1;
                        SaveSystem.Instance.SaveGame();
                        Debug.Log("WATCHED INTRO");
                    }
                    IncrementEntry();
                break;
            case CutSceneType.SwitchToCutScene:
                    // Hiding this object stops its Update; the following IncrementEntry still runs
                    // within this call.
                    gameObject.SetActive(false);

                    entries[csIdx].objToEnable.SetActive(true);
                    IncrementEntry();
                break;
            case CutSceneType.EnableObject:
                    entries[csIdx].objToEnable.SetActive(true);
                    IncrementEntry();
                break;
            case CutSceneType.DisableObject:
                    entries[csIdx].objToEnable.SetActive(false);
                    IncrementEntry();
                break;
            case CutSceneType.SpriteSet:
                    {
                        // Set once; Update then holds this entry for its time.
                        entries[csIdx].objToEnable.GetComponent<SpriteRenderer>().sprite = entries[csIdx].objSprite;
                    }
                    break;
            case CutSceneType.SpriteFlash:
                    {
                        sprCache = entries[csIdx].objToEnable.GetComponent<SpriteRenderer>().sprite;
                        entries[csIdx].objToEnable.GetComponent<SpriteRenderer>().sprite = entries[csIdx].objSprite;
                    }
                    break;
                case CutSceneType.MoveObject:
                    {
                        posCache = entries[csIdx].objToEnable.transform.position;
                    }
                    break;
                case CutSceneType.SaveGame:
                    {
                        if (SaveSystem.Instance != null)
                        {
                            SaveSystem.Instance.SaveGame();
                        }
                        IncrementEntry();
                    }
                    break;
            }
    }
}
