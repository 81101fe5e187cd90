/*
 * Shows a character's speech bubble on a hub screen, built letter by letter from sprites, and
 * plays a level-up celebration. On the first Update after a Start with MainMenuManager.returnState
 * of 0, it picks one line by priority (boss beaten, unlock, end game, then neutral talk), grants
 * one-off free coins and lays the text out. A short initial delay then either starts a
 * three-second level-up sequence or shows the dialog, and the characters are revealed over time
 * before the bubble hides. Per-category message positions, stat rotation, event rotation and
 * arcade tutorial counters live in the save data, so choices carry across visits. The isEvil flag,
 * set by an unlock or by a random roll at high levels, suppresses the celebration and the leave
 * dialog.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Steamworks;
using UnityEngine.Playables;

public class MOMSpeak : MonoBehaviour
{
    /// <summary>
    /// Each value's integer is used as an index into the save data's messageIndex list, so
    /// reordering or inserting values would shift every stored position.
    /// </summary>
    public enum SpeakIndex
    {
        Neutral,
        Trophy_Gold,
        Unlock_Game,
        Unlock_Stage,
        Unlock_Boss,
        Leaving,
        Beaten_Boss,
        EndGame,
        BadTalk,
    }
    public GameProgression gameProgression;
    public GameObject baseGameObject;
    public SpriteRenderer digit;
    
    public GameObject baseDialog;
    public AudioSource dialogsfx;
    /// <summary>
    /// Inactive sprite objects for the current text, in reading order; Update activates them one by
    /// one using curChar.
    /// </summary>
    List<GameObject> characters = new List<GameObject>();
    public AudioSource levelUpSFX;
    public GameObject playreCelebrate;

    public SpriteRenderer momFace;
    public Sprite momEvilFace;
    public GameObject[] disableWhenEvil;

    public AudioSource mainMusic;

    /// <summary>
    /// curChar is the count of characters already shown, charTimer the reveal time not yet spent,
    /// and disappearTimer the seconds since the reveal finished; OutputString resets all three.
    /// </summary>
    int curChar;
    float charTimer;
    float disappearTimer;

    /// <summary>
    /// Counts down from 3 seconds during the level-up celebration; while above zero, Update returns
    /// before the text reveal.
    /// </summary>
    float levelupTimer;
    /// <summary>
    /// Set to 0.1 after the first line is output; its expiry is the single point where a pending
    /// level-up is checked.
    /// </summary>
    float initialTimer;
    Vector3 levelUpSrc;
    /// <summary>
    /// True only after a Start with MainMenuManager.returnState of 0, and cleared once the opening
    /// line has been chosen.
    /// </summary>
    bool setupDialog;
    float confettiTimer;
    /// <summary>
    /// Once set, the leave dialog is skipped and a level-up only pauses the music instead of
    /// celebrating.
    /// </summary>
    bool isEvil;

    public GameObject levelUpObject;
    public GameObject levelUpDest;
    public GameObject momTalkLight;
    public GameObject momBodyNormal;
    public GameObject momBodyArmUp;
    public GameObject levelUpBGA;
    public GameObject levelUpBGB;

    public GameObject confetti;
    public Transform confettiStart;
    public Transform confettiEnd;

    public PlatformerCharacter player;
    public SpriteAnimation momAnim;

    public Color[] confettiColors;

    /// <summary>
    /// Looped during the celebration and stopped by switching to no extrapolation; StartEvent also
    /// plays the one whose index matches the event number.
    /// </summary>
    public PlayableDirector[] celebrationDirectors;

    public MapSystem mapSystem;

    public EventSystem eventSystem;

    void Awake()
    {
        // Reset before any Update runs, so other systems see a celebration state and no active
        // event from the start.
        MainGameSystem.isCelebrating = true;
        MainGameSystem.curEvent = 0;
    }


    void Start()
    {
        if (MainMenuManager.returnState == 0)
        {
            setupDialog = true;
        }
        baseDialog.SetActive(false);

    }

    /// <summary>
    /// Returns the line stored at this category's saved position under the given localisation key,
    /// then advances that position. The list is padded with zeros so the category index exists.
    /// With loop, the position wraps by the key's entry count (three entries: 0,1,2,0); without it,
    /// the position keeps growing so callers can detect exhaustion.
    /// </summary>
    string Select(SpeakIndex sidx, string message, bool loop = true)
    {
        int idx = (int)sidx;
        SaveSystem.GameData gd = SaveSystem.Instance.GetSaveData();

        if(gd.messageIndex == null)
        {
            gd.messageIndex = new List<int>();
        }
        while (gd.messageIndex.Count < idx + 1)
        {
            gd.messageIndex.Add(0);
        }

        string s = InputManager.Instance.GetLocIndex(message, gd.messageIndex[idx]);
        if (loop)
        {
            gd.messageIndex[idx] = (gd.messageIndex[idx] + 1) % InputManager.Instance.GetLocSize(message);
        }
        else
        {
            gd.messageIndex[idx]++;
        }
        return s;
    }

    /// <summary>
    /// Destroys the current letter objects before building the leave line so they do not stay on
    /// screen alongside the new text, and raises the arm pose.
    /// </summary>
    public void DontExit()
    {
        if (isEvil)
            return;
        foreach (GameObject obj in characters)
        {
            Destroy(obj);
        }
        baseDialog.SetActive(true);
        string message = Select(SpeakIndex.Leaving, "Leave");
        OutputString(message);
        momBodyNormal.SetActive(false);
        momBodyArmUp.SetActive(true);
    }

    /// <summary>
    /// A boss unlock at exactly three beaten bosses turns evil, hides the base object and pauses
    /// music, leaving message unchanged. Other boss unlocks get a boss line. Long_ unlocks only
    /// hide the base object, and anything else gets the new-game line.
    /// </summary>
    void SelectUnlockMessage(string unlock, ref string message)
    {
        if (unlock.StartsWith("Boss_"))
        {
            if (SaveSystem.Instance.GetSaveData().bossesBeaten == null)
            {
                SaveSystem.Instance.GetSaveData().bossesBeaten = new List<string>();
            }
            if (SaveSystem.Instance.GetSaveData().bossesBeaten.Count == 3)
            {
                baseGameObject.SetActive(false);
                isEvil = true;
                mainMusic.Pause();
                foreach (GameObject go in disableWhenEvil)
                {
                    go.SetActive(false);
                }
            }
            else
            {
                message = Select(SpeakIndex.Unlock_Boss, "Boss");
            }
        }
        else if (unlock.StartsWith("Long_"))
        {
            baseGameObject.SetActive(false);
        }
        else
        {
            message = Select(SpeakIndex.Unlock_Game, "NewGame");
        }

    }

    // Update is called once per frame
    void Update()
    {
        // Cleared every frame and set again below only while levelupTimer runs, so the flag tracks
        // the celebration frame by frame.
        MainGameSystem.isCelebrating = false;

        if (setupDialog)
        {
            SaveSystem.GameData gd = SaveSystem.Instance.GetSaveData();


            string message = "";
            string unlock = InputManager.Instance.GetUnlockedLevelName();
            if (MainGameSystem.curEvent > 0)
            {
                // Any event left running from an earlier visit is cancelled before a new line is
                // chosen.
                eventSystem.CancelEvent();
            }
            MainGameSystem.curEvent = 0;
            if(gd != null && !gd.freeCoinsGiven)
            {
                if(gd.arcadeCoins == 0)
                {
                    // Only when no coins are held: five per level index, capped at 99, so index 7
                    // gives 35 and index 25 gives 99 instead of 125.
                    gd.arcadeCoins = Mathf.Min(99, InputManager.Instance.GetPlayerLevelIndex() * 5);
                }
                gd.freeCoinsGiven = true;
            }

            if (gd.lastBossDefeated)
            {
                SaveSystem.Instance.GetSaveData().lastBossDefeated = false;
                message = Select(SpeakIndex.Beaten_Boss, "BossBeaten");
            }
            else if (unlock != null)
            {
                // When a level-up is pending the message stays empty here; the unlock line is
                // produced after LevelUp in the initialTimer branch.
                if (!InputManager.Instance.CanLevelUp())
                {
                    SelectUnlockMessage(unlock, ref message);
                }
            }
            else if (InputManager.Instance.AtEndGame())
            {
                int idx = (int)SpeakIndex.EndGame;
                // Reaching a higher level than last recorded restarts the end-game lines from the
                // first entry and records that level.
                if (gd.endGameLevelNoCheck < InputManager.Instance.GetPlayerLevelIndex())
                {
                    if (gd.messageIndex == null)
                    {
                        gd.messageIndex = new List<int>();
                    }
                    while (gd.messageIndex.Count < idx + 1)
                    {
                        gd.messageIndex.Add(0);
                    }
                    gd.messageIndex[idx] = 0;
                    gd.endGameLevelNoCheck = InputManager.Instance.GetPlayerLevelIndex();
                }

                int size = InputManager.Instance.GetLocSize("EndLevel");

                // End-game lines play once each, without wrapping, until the position passes the
                // entry count; after that, neutral talk takes over.
                if (gd.messageIndex[idx] < size)
                {
                    message = Select(SpeakIndex.EndGame, "EndLevel", false);
                }                
                else
                {
                    message = CheckNeutralTalk();
                }
                
            }
            else if (MainGameSystem.trophyValue == 3)
            {
                message = CheckNeutralTalk();
            }
            else
            {
                message = CheckNeutralTalk();
            }
            Debug.Log("message: " + message);
            OutputString(message);
            initialTimer = 0.1f;
            setupDialog = false;
        }

        if (initialTimer > 0.0f)
        {
            // Delta is capped at 0.05 seconds, so this 0.1-second delay always spans at least two
            // frames.
            initialTimer -= Mathf.Min(Time.deltaTime, 0.05f);
            if (initialTimer <= 0.0f)
            {
                SaveSystem.GameData gd = SaveSystem.Instance.GetSaveData();
                if (InputManager.Instance.CanLevelUp())
                {
                    InputManager.Instance.LevelUp();
                    string unlock = InputManager.Instance.GetUnlockedLevelName();
                    string message = "";
                    if (!string.IsNullOrEmpty(unlock))
                    {
                        SelectUnlockMessage(unlock, ref message);
                    }
                    OutputString(message);
                    // The stat is reported one-based (index 0 becomes level 1); any exception from
                    // the Steam calls is swallowed so the celebration still proceeds.
                    int level = InputManager.Instance.GetPlayerLevelIndex()+1;
                    try
                    {
                        SteamUserStats.SetStat("level_reached", level);
                        SteamUserStats.StoreStats();
                    }
                    catch (System.Exception)
                    {

                    }
                    if (!isEvil)
                    {
                        // Only this path sets levelupTimer, so when evil the celebration block
                        // below never runs and only the music is paused.
                        levelupTimer = 3.0f;
                        levelUpSFX.Play();
                        mainMusic.Pause();
                        player.enabled = false;
                        player.gameObject.SetActive(false);
                        playreCelebrate.SetActive(true);
                    }
                    else
                    {
                        mainMusic.Pause();
                    }
                    levelUpObject.SetActive(true);
                    // Start point for the lerp toward levelUpDest in the celebration block.
                    levelUpSrc = levelUpObject.transform.position;
                    momAnim.timeBetween = 0.1f;
                    foreach (PlayableDirector pd in celebrationDirectors)
                    {
                        if (pd != null)
                        {
                            pd.extrapolationMode = DirectorWrapMode.Loop;
                            pd.Play();
                        }
                    }
                }
                else
                {
                    baseDialog.SetActive(true);
                    levelUpObject.SetActive(false);
                }


            }
        }

        float delay = 0.5f;
        if(levelupTimer > delay)
        {
            levelUpBGA.SetActive(true);
            // The flashing background runs only while more than 0.5 seconds of celebration remain.
            levelUpBGB.SetActive(Utils.AlternateWithinTimer(levelupTimer, 0.4f));
        }
        else
        {
            levelUpBGA.SetActive(false);
            levelUpBGB.SetActive(false);
        }


        if (levelupTimer > 0.0f)
        {
            MainGameSystem.isCelebrating = true;
            // Uses the uncapped delta, unlike levelupTimer, so confetti keeps a real-time rate of
            // one piece per 0.2 seconds.
            confettiTimer -= Time.deltaTime;
            float oldTimer = levelupTimer;
            levelupTimer -= Mathf.Min(Time.deltaTime, 0.05f);
            // The lerp factor is elapsed time (3 minus remaining); Vector3.Lerp clamps it to 1, so
            // the object arrives after one second and stays there.
            levelUpObject.transform.position = Vector3.Lerp(levelUpSrc, levelUpDest.transform.position, 3.0f - levelupTimer);
            momTalkLight.SetActive(Utils.AlternateWithinTimer(levelupTimer, 0.05f));
            momBodyArmUp.SetActive(Utils.AlternateWithinTimer(levelupTimer, 0.2f));
            momBodyNormal.SetActive(!Utils.AlternateWithinTimer(levelupTimer, 0.2f));

            if (confettiTimer < 0.0f)
            {
                confettiTimer += 0.2f;
                GameObject confettiObj = Instantiate(confetti);
                confettiObj.transform.position = Vector3.Lerp(confettiStart.position, confettiEnd.position, Random.value);
                confettiObj.GetComponent<SpriteRenderer>().color = confettiColors[Random.Range(0, confettiColors.Length)];
                confettiObj.SetActive(true);
            }

            if (levelupTimer <= 0.5f)
            {
                levelUpObject.SetActive(false);
            }
            // Fires on the single frame the timer crosses 0.5, so the map starts exactly once per
            // celebration.
            if(levelupTimer <= delay && oldTimer > delay)
            {
                mapSystem.StartMap();
            }
            // Final frame of the celebration: restores music, poses, player and animation speed,
            // and stops the directors from looping.
            if (levelupTimer <= 0.0f)
            {                
                mainMusic.Play();
                momBodyArmUp.SetActive(false);
                momBodyNormal.SetActive(true);                
                momTalkLight.SetActive(false);
                baseDialog.gameObject.SetActive(true);
                player.enabled = true;
                player.gameObject.SetActive(true);
                playreCelebrate.SetActive(false);
                momAnim.timeBetween = 0.25f;
                foreach (PlayableDirector pd in celebrationDirectors)
                {
                    if (pd != null)
                    {
                        pd.extrapolationMode = DirectorWrapMode.None;
                    }
                }
            }

            // Skips the text reveal while celebrating, so letters only start appearing once the
            // celebration ends.
            return;
        }


        if (curChar < characters.Count && initialTimer <= 0.0f)
        {
            charTimer += Mathf.Min(Time.deltaTime, 0.05f);
            // Reveals one character per 0.02 seconds of capped time, catching up several per frame
            // if needed; the sound plays on characters 0, 4, 8 and so on.
            while (charTimer > 0.02f && curChar < characters.Count)
            {
                characters[curChar].SetActive(true);
                charTimer -= 0.02f;
                if (curChar % 4 == 0)
                {
                    dialogsfx.Play();
                }
                curChar++;
            }
            momTalkLight.SetActive(Utils.AlternateWithinTimer(curChar * 0.02f, 0.05f));
        }
        else
        {


            // After the last character, the bubble stays for four seconds of uncapped time and
            // then hides; disappearTimer stops growing at 4 until the next OutputString.
            if (disappearTimer < 4.0f)
            {
                momTalkLight.SetActive(false);
                momBodyNormal.SetActive(true);
                momBodyArmUp.SetActive(false);
                disappearTimer += Time.deltaTime;
                if (disappearTimer >= 4.0f)
                {
                    baseDialog.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Returns the stat line for the current StatIndex and advances it, recursing while a line is
    /// empty because its threshold is not met. Index 7 or higher hits default, resets to 0 and
    /// becomes 1. For example, index 3 with 12 local games gives nothing, then 4, 5 and 6 may also
    /// pass, until default wraps to the played-seconds line.
    /// </summary>
    string GetStatString()
    {
        string s = "";
        SaveSystem.GameData gd = SaveSystem.Instance.GetSaveData();
        switch (gd.StatIndex)
        {
            case 1:
                {

                    string g = ((int)gd.totalGameTimePlayed).ToString();
                    s = InputManager.Instance.GetLoc("Stat_Gameplayed_Sec").Replace("{0}", g);
                }
                break;
            case 2:
                {
                    s = InputManager.Instance.GetLoc("Stat_Games_Switched").Replace("{0}", gd.numGameSwitches.ToString());
                }
                break;
            case 3:
                {
                    int games = gd.mpLeftSideWon + gd.mpNumTies + gd.mpRightSideWon;
                    if (games > 20)
                    {
                        s = InputManager.Instance.GetLoc("Stat_Local_MP_Played").Replace("{0}", games.ToString());
                    }
                }
                break;
            case 4:
                {
                    int mins = (int)gd.totalGameTimePlayed/60;
                    if (mins > 1000)
                    {
                        s = InputManager.Instance.GetLoc("Stat_Gameplayed_Min").Replace("{0}", mins.ToString());
                    }
                }
                break;
            case 5:
                {
                    int num = gd.numSessionsPlayed;
                    if (num > 50)
                    {
                        s = InputManager.Instance.GetLoc("Stat_Game_Sessions_Played").Replace("{0}", num.ToString());
                    }
                }
                break;
            case 6:
                {
                    int num = gd.goldTrophiesWon;
                    if (num > 20)
                    {
                        s = InputManager.Instance.GetLoc("Stat_Gold_Trophies_Won").Replace("{0}", num.ToString());
                    }
                }
                break;
            default:
                gd.StatIndex = 0;
                break;

        }
        gd.StatIndex++;
        if (string.IsNullOrEmpty(s))
        {
            return GetStatString();
        }
        // Random.Range with ints excludes the maximum, so the next stat line comes after 5 to 9
        // neutral talks.
        gd.StatGameRemain = Random.Range(5, 10);
        return s;
    }

    string StartEvent() {
        SaveSystem.GameData gd = SaveSystem.Instance.GetSaveData();
        string s = "";
        switch (gd.nextEventIdx)
        {
            case 0:
                s = "event_rock";
                break;
            case 1:
                s = "event_cat";
                break;
            case 2:
                s = "event_spider";
                break;
            case 3:
                s = "event_virus";
                break;
        }
        // curEvent is stored one-based so that 0 means no event is running.
        MainGameSystem.curEvent = gd.nextEventIdx+1;
        if(gd.nextEventIdx < celebrationDirectors.Length)
        {
            PlayableDirector pd = celebrationDirectors[gd.nextEventIdx];
            
                pd.extrapolationMode = DirectorWrapMode.Loop;
                pd.Play();

        }

        // Events rotate only through as many slots as bosses beaten, so with two bosses the
        // sequence is rock, cat, rock, cat.
        gd.nextEventIdx = (gd.nextEventIdx + 1) % gd.bossesBeaten.Count;
        // The next event follows after 5 or 6 further neutral talks, since the integer maximum is
        // exclusive.
        gd.timeToNextEvent = UnityEngine.Random.Range(5, 7);
        eventSystem.StartEvent();
        return InputManager.Instance.GetLoc(s);

    }

    /// <summary>
    /// Stops looping directors by removing their extrapolation rather than stopping them, then
    /// resets the event state.
    /// </summary>
    public void CancelEvent() {
        if(MainGameSystem.curEvent >= 0)
        {
            foreach (PlayableDirector pd in celebrationDirectors)
            {
                if (pd != null)
                {
                    pd.extrapolationMode = DirectorWrapMode.None;
                }
            }
            eventSystem.CancelEvent();
            MainGameSystem.curEvent = 0;
        }
    }

    /// <summary>
    /// Chooses the neutral-category line in priority order: a due event, a random evil turn, a due
    /// stat line, an arcade purchase hint, then the rotating neutral line. Each call also advances
    /// the countdowns kept in save data.
    /// </summary>
    string CheckNeutralTalk()
    {
        SaveSystem.GameData gd = SaveSystem.Instance.GetSaveData();

        // Events only begin once at least one boss is beaten; the countdown drops by one on each
        // neutral talk.
        if (gd.bossesBeaten != null && gd.bossesBeaten.Count > 0)
        {
            if (gd.timeToNextEvent <= 0)
            {
                return StartEvent();
            }
            gd.timeToNextEvent--;
        }

        int levelIndex = InputManager.Instance.GetPlayerLevelIndex();

        if(levelIndex >= 22 && levelIndex <= 27)
        {
            // Evil chance rises linearly from 1/6 at level index 22 to 6/6 at 27, where it is
            // certain.
            float chance = (levelIndex - 21) / 6.0f;
            if (UnityEngine.Random.Range(0.0f, 1.0f) < chance)
            {
                momFace.sprite = momEvilFace;
                isEvil = true;
                momBodyNormal.GetComponent<SpriteAnimation>().enabled = false;
                foreach (GameObject go in disableWhenEvil)
                {
                    go.SetActive(false);
                }
                return Select(SpeakIndex.BadTalk, "BadTalk");
            }
        }

        // The first neutral talk only arms the stat rotation; later calls count StatGameRemain
        // down to the next stat line.
        if (gd.StatIndex == 0)
        {
            gd.StatIndex = 1;
            gd.StatGameRemain = UnityEngine.Random.Range(5, 10);
        }
        else
        {

            gd.StatGameRemain--;
            if (gd.StatGameRemain <= 0)
            {
                return GetStatString();
            }
        }

        List<InputManager.ArcadeData> arcades = InputManager.Instance.GetAvailableArcadeData();
        bool buyArcade = gd.arcadeCoins >= 25;
        // The first hint needs 25 coins and level index 4; arcadeTutorial then becomes 1.
        if (buyArcade && InputManager.Instance.GetPlayerLevelIndex() >= 4 && gd.arcadeTutorial <= 0)
        {
            gd.arcadeTutorial = 1;
            return InputManager.Instance.GetLoc("BuyArcades");
        }
        else if (gd.arcadesBought == null && gd.arcadeCoins >= 99 && InputManager.Instance.GetPlayerLevelIndex() >= 4 && gd.arcadeTutorial > 0)
        {
            // With 99 coins and nothing bought, the hint repeats every fifth qualifying call:
            // after showing, the counter is set to 5 and drops 5, 4, 3, 2 to 1 before the hint
            // shows again.
            if(gd.arcadeTutorial <= 1)
            {
                gd.arcadeTutorial = 5;
                return InputManager.Instance.GetLoc("BuyArcades");
            }
            else if(gd.arcadeTutorial > 1)
            {
                gd.arcadeTutorial--;
            }
        }
        else if (gd.arcadesBought != null && gd.arcadeCoins >= 99 && (gd.arcadesBought.Count < arcades.Count) && gd.arcadeTutorial > 0)
        {
            if (gd.arcadeTutorial <= 1)
            {
                gd.arcadeTutorial = 5;
                return InputManager.Instance.GetLoc("BuyArcades");
            }
            else if (gd.arcadeTutorial > 1)
            {
                gd.arcadeTutorial--;
            }
        }

        return Select(SpeakIndex.Neutral, "NeutralTalk");
    }

    /// <summary>
    /// Wraps the text into lines at most 50 width units wide, breaking only at spaces, and builds
    /// one inactive sprite per drawable character for Update to reveal. Empty input hides the
    /// dialog instead.
    /// </summary>
    void OutputString(string str)
    {
        if (string.IsNullOrEmpty(str))
        {
            baseDialog.SetActive(false);
            return;
        }

        List<string> strList = new List<string>();
        string curWord = "";
        string curStr = "";
        int cursize = 0;
        const int LIMIT = 50;

        for (int i = 0; i < str.Length; i++)
        {

            if(str[i] == ' ') 
            {
                if(cursize == 0)
                {
                    curStr = curWord;
                    curWord = "";
                    cursize = GetSpriteSize(curStr);
                }
                else
                {
                    // The appended width includes the space's own 2 units. For example, after "ab"
                    // (6 units), adding "cd" costs 2+6, giving 14.
                    int newSize = cursize + GetSpriteSize(" " + curWord);

                    if (newSize > LIMIT)
                    {
                        strList.Add(curStr);
                        curStr = curWord;
                        curWord = "";
                        cursize = GetSpriteSize(curStr);
                    }
                    else
                    {
                        curStr = curStr + " " +curWord;
                        curWord = "";
                        cursize = newSize;
                    }
                }
            }
            else
            {
                curWord += str[i];
            }

            
        }

        // The word still in progress at the end of the string has no trailing space, so it is
        // placed here by the same width rule.
        if (cursize == 0)
        {
            curStr = curWord;
        }
        else
        {
            if (cursize + GetSpriteSize(" " + curWord) > LIMIT)
            {
                strList.Add(curStr);
                curStr = curWord;
            }
            else
            {
                curStr = curStr + " " + curWord;
            }
        }

        if (!string.IsNullOrEmpty(curStr))
        {
            strList.Add(curStr);
        }



        characters = new List<GameObject>();
        
        curChar = 0;
        charTimer = 0.0f;
        disappearTimer = 0.0f;

        Vector3 offset = Vector3.zero;

        for (int j = 0; j < strList.Count; j++)
        {
            str = strList[j];
            // Each line sits half a unit below the previous one.
            offset = new Vector3(0, -j * (4) / 8.0f, 0);

            for (int i = 0; i < str.Length; i++)
            {
                Sprite sprite = GetSprite(str[i]);
                if (sprite != null)
                {
                    SpriteRenderer spr = Instantiate(digit, digit.transform.position + offset, digit.transform.rotation, transform);
                    spr.gameObject.SetActive(false);
                    spr.sprite = sprite;
                    characters.Add(spr.gameObject);
                }
                // Characters without a sprite, such as a space, still move the pen. The advance is
                // (width + 0.5) / 12, so a 3-unit letter moves 3.5/12.
                offset += new Vector3((GetSpriteSize(str[i]) + 0.5f) / 12.0f, 0, 0);
            }
        }

    }

    /// <summary>
    /// Upper and lower case share the same letter sprites; other characters are looked up in the
    /// extra font table, and null means nothing is drawn.
    /// </summary>
    Sprite GetSprite(char c)
    {
        if (c >= 'a' && c <= 'z')
        {
            return InputManager.Instance.smallLetters[c - 'a'];
        }
        else if (c >= 'A' && c <= 'Z')
        {
            return InputManager.Instance.smallLetters[c - 'A'];
        }
        else
        {
            for (int i = 0; i < InputManager.Instance.additionalSmallFonts.Length; i++)
            {
                if (InputManager.Instance.additionalSmallFonts[i].character == c)
                {
                    return InputManager.Instance.additionalSmallFonts[i].sprite;
                }
            }
        }
        return null;
    }

    int GetSpriteSize(string s)
    {
        int len = 0;
        for(int i = 0; i < s.Length; i++)
        {
            len += GetSpriteSize(s[i]);
        }
        return len;
    }
    int GetSpriteSize(char c)
    {
        switch (c)
        {
            case 'M':
            case 'V':
            case 'W':
            case 'm':
            case 'v':
            case 'w':
                return 5;
            case 'G':
            case 'N':
            case 'Q':
            case 'g':
            case 'n':
            case 'q':
                return 4;
            case ' ':
                return 2;
            case 'I':
            case 'i':
                return 1;
            default:
                for (int i = 0; i < InputManager.Instance.additionalSmallFonts.Length; i++)
                {
                    if (InputManager.Instance.additionalSmallFonts[i].character == c)
                    {
                        return InputManager.Instance.additionalSmallFonts[i].len;
                    }
                }
                return 3;
        }
    }
}
