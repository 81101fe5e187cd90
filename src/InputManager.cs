/*
 * Keeps one persistent instance that gathers each player's input, plays sound effects, routes
 * score and answers questions about the player's level and localised text. Input handlers receive
 * a player index, grow the per-player lists on demand and recompute the combined movement and
 * buttonHeld fields. A fresh button press or a pause press goes to the enabled, active listeners
 * bound to that player or to playerNo -1. Score picks the player from the Game on or above the
 * source, then feeds MainGameSystem, MainArcadeSystem and, when asked, a score popup. Level
 * queries compare the SaveSystem data with the progression list, and localisation parses an
 * embedded text file on first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;

public class InputManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake to run; the static sound helpers return quietly while it is null.
    /// </summary>
    public static InputManager Instance;
    /// <summary>
    /// Summed from Time.deltaTime, so it is scaled time: it stops while Time.timeScale is 0 and is
    /// never reset here.
    /// </summary>
    public static float globalTimer;

    [Serializable]
    public class ArcadeData
    {
        public string gameName;
        public string arcadePrefabName;
        public int topScore;
        public int gameplayLevel;
        public string pregameTransition;
        public string progression;
    }

    [Serializable]
    public class GameProgression
    {
        public string gameName;
        public string genre;
        public int unlockLevel;
    }

    [Serializable]
    public class GameIcons
    {
        public string gameName;
        public Sprite sprite;
        public Sprite arcade;
        public Sprite arcadeScreen1;
        public Sprite arcadeScreen2;
    }

    [Serializable]
    public class FontSprite
    {
        public char character;
        public Sprite sprite;
        public int len;
    }

    public string GameVersion = "1.0";

    public List<InputListener> listeners = new List<InputListener>();
    public Vector2 movement;
    public bool buttonHeld;
    public int leftControlNo = 0;
    public int rightControlNo = 1;
    public List<int> screenToPlayerNoMP;

    public GameObject scorePrefab;
    public AudioClip coinClip;
    public Dictionary<string, int> lastScoreTracker;
    public Dictionary<int, Dictionary<string, int>> lastScoreTrackerMP;

    public List<GameProgression> progression = new List<GameProgression>();
    public List<ArcadeData> arcadeData = new List<ArcadeData>();
    public GameIcons[] gameIcons;

    public Sprite[] numbers;
    public Sprite[] numbersTransparent;
    public Sprite[] smallNumbers;
    public Sprite[] letters;
    public Sprite[] lettersTransparent;
    public Sprite[] smallLetters;
    public FontSprite[] additionalFonts;
    public FontSprite[] additionalSmallFonts;
    public Sprite globalBlankSprite;
    public Sprite globalReplaceSprite;

    // score the player banks towards the next level, and the gold target of a micro-game before the player's own modifier
    const int levelUpScore = 10000;
    const int goldScoreTarget = 3000;

    int gameplayLevelIndex = 20;
    /// <summary>
    /// Two sources, so a noise effect never stops the clip on sfxSource, nor the reverse;
    /// prioritySound records whether that clip was started as priority.
    /// </summary>
    AudioSource sfxSource;
    AudioSource noiseSource;
    bool prioritySound;
    /// <summary>
    /// Null until the first lookup, then filled once and kept for the rest of the run.
    /// </summary>
    Dictionary<string, List<string>> loc;

    /// <summary>
    /// Parallel lists indexed by player index; AddPlayer grows all five together, so an index valid
    /// in one is valid in each.
    /// </summary>
    List<Vector2> playerMovement = new List<Vector2>();
    List<bool> playerButton = new List<bool>();
    List<bool> playerLeft = new List<bool>();
    List<bool> playerRight = new List<bool>();
    List<bool> playerActive = new List<bool>();

    private void Awake()
    {
        // A copy in a later scene destroys itself before adding sources, leaving the first
        // instance and its state; DontDestroyOnLoad keeps that one across scene loads.
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        sfxSource = gameObject.AddComponent<AudioSource>();
        noiseSource = gameObject.AddComponent<AudioSource>();
        DontDestroyOnLoad(gameObject);
    }

    void Update()
    {
        globalTimer += Time.deltaTime;
    }

    // INPUT
    void AddPlayer(int playerIndex)
    {
        // Grows to playerIndex + 1 entries and never shrinks: index 2 on empty lists adds three
        // players, each active with no input; known indices are left alone.
        while (playerActive.Count < playerIndex + 1)
        {
            playerMovement.Add(Vector2.zero);
            playerButton.Add(false);
            playerLeft.Add(false);
            playerRight.Add(false);
            playerActive.Add(true);
        }
    }

    List<InputListener> GetListeners(int playerIndex)
    {
        List<InputListener> ret = new List<InputListener>();
        // Builds a new list, so a listener may add or remove itself from listeners while a press
        // is being dispatched.
        foreach (InputListener l in listeners)
        {
            if (l != null && l.enabled && l.gameObject.activeInHierarchy && (l.playerNo == -1 || l.playerNo == playerIndex))
                ret.Add(l);
        }
        return ret;
    }

    public void OnMoveIdx(InputValue value, int playerIndex)
    {
        AddPlayer(playerIndex);
        playerMovement[playerIndex] = value.Get<Vector2>();
        movement = GetMovement(-1);
    }

    public void OnButtonIdx(InputValue value, int playerIndex)
    {
        AddPlayer(playerIndex);
        // Only the change from up to down counts, so holding the button fires once; each listener
        // gets ButtonPressed, then ButtonPressedSystem.
        bool pressed = value.isPressed && !playerButton[playerIndex];
        playerButton[playerIndex] = value.isPressed;
        buttonHeld = GetButton(-1);
        if (pressed)
        {
            foreach (InputListener l in GetListeners(playerIndex))
            {
                l.ButtonPressed();
                l.ButtonPressedSystem();
            }
        }
    }

    public void OnPauseIdx(InputValue value, int playerIndex)
    {
        AddPlayer(playerIndex);
        // Unlike the button, this has no check against the previous state.
        if (value.isPressed)
        {
            foreach (InputListener l in GetListeners(playerIndex))
                l.PauseButtonPressed();
        }
    }

    public void OnLeftKeyboardIdx(InputValue value, int playerIndex)
    {
        AddPlayer(playerIndex);
        playerLeft[playerIndex] = value.isPressed;
    }

    public void OnRightKeyboardIdx(InputValue value, int playerIndex)
    {
        AddPlayer(playerIndex);
        playerRight[playerIndex] = value.isPressed;
    }

    public void OnDeviceLost(int playerIndex)
    {
        AddPlayer(playerIndex);
        // Zeroing stick and button stops a lost device from steering or holding; the left and
        // right keyboard flags keep their values.
        playerActive[playerIndex] = false;
        playerMovement[playerIndex] = Vector2.zero;
        playerButton[playerIndex] = false;
        movement = GetMovement(-1);
        buttonHeld = GetButton(-1);
    }

    public void OnDeviceRegained(int playerIndex)
    {
        AddPlayer(playerIndex);
        // Only the flag changes; input resumes with the device's next value.
        playerActive[playerIndex] = true;
    }

    public Vector2 GetMovement(int playerNo = -1)
    {
        if (playerNo >= 0)
            return playerNo < playerMovement.Count ? playerMovement[playerNo] : Vector2.zero;

        // Sums every player, then clamps each axis: (0.8, 0) and (0.6, 0.5) give (1.4, 0.5),
        // returned as (1, 0.5). An unknown player number gives zero.
        Vector2 ret = Vector2.zero;
        foreach (Vector2 v in playerMovement)
            ret += v;
        return new Vector2(Mathf.Clamp(ret.x, -1f, 1f), Mathf.Clamp(ret.y, -1f, 1f));
    }

    public Vector2 GetNormalizedMovement(int playerNo)
    {
        Vector2 m = GetMovement(playerNo);
        // Caps the length at 1: (1, 1) becomes about (0.707, 0.707); shorter vectors stay as they
        // are.
        return m.magnitude > 1f ? m.normalized : m;
    }

    public bool GetButton(int playerNo = -1)
    {
        if (playerNo >= 0)
            return playerNo < playerButton.Count && playerButton[playerNo];
        // Any negative number asks whether any player holds the button; the keyboard getters below
        // work the same way.
        return playerButton.Contains(true);
    }

    public bool GetLeftKeyboard(int playerNo)
    {
        if (playerNo >= 0)
            return playerNo < playerLeft.Count && playerLeft[playerNo];
        return playerLeft.Contains(true);
    }

    public bool GetRightKeyboard(int playerNo)
    {
        if (playerNo >= 0)
            return playerNo < playerRight.Count && playerRight[playerNo];
        return playerRight.Contains(true);
    }

    public List<bool> GetPlayerActiveList()
    {
        return new List<bool>(playerActive);
    }

    // SOUND
    public static void PlaySFX(AudioClip clip, bool priority = false)
    {
        // A normal clip is dropped while a priority clip still plays, while a priority clip
        // replaces whatever plays. The flag then records the new clip's kind.
        if (Instance == null || (Instance.prioritySound && Instance.sfxSource.isPlaying && !priority))
            return;
        Instance.Play(Instance.sfxSource, clip);
        Instance.prioritySound = priority;
    }

    public static void PlayInterruptablePrioritySFX(AudioClip clip)
    {
        if (Instance == null)
            return;
        // Plays past any priority clip, then clears the flag so the next PlaySFX may cut this one
        // off.
        Instance.Play(Instance.sfxSource, clip);
        Instance.prioritySound = false;
    }

    public static void PlayNoiseSFX(AudioClip clip)
    {
        if (Instance != null)
            Instance.Play(Instance.noiseSource, clip);
    }

    public static void StopAllAudio()
    {
        if (Instance == null)
            return;
        Instance.sfxSource.Stop();
        Instance.noiseSource.Stop();
        Instance.prioritySound = false;
    }

    void Play(AudioSource source, AudioClip clip)
    {
        if (SaveSystem.Instance != null && SaveSystem.Instance.GetSaveData().sfxDisabled)
            return;
        // Stopping first restarts from the beginning, even when the same clip is given again.
        source.Stop();
        source.clip = clip;
        source.Play();
    }

    // SCORE
    public void AddScore(GameObject source, int score, bool spawnScore = true, bool isBlackColorScore = false)
    {
        // GetComponentInParent checks the source itself, then its parents; no source or no Game
        // gives player -1.
        Game game = source != null ? source.transform.GetComponentInParent<Game>() : null;
        AddScore(game != null ? game.mpPlayerNo : -1, source, score, spawnScore, isBlackColorScore);
    }

    public void AddScore(int playerNo, GameObject source, int score, bool spawnScore = true, bool isBlackColorScore = false)
    {
        // the events that promise it (MainGameSystem.IsDoubleScoreMultiplier) double the points
        if (MainGameSystem.Instance != null && MainGameSystem.Instance.IsDoubleScoreMultiplier())
            score *= 2;
        // The static total gets the points even when no MainGameSystem instance exists; with
        // doubling, 100 becomes 200 here, in both systems and in the popup.
        MainGameSystem.score += score;
        if (MainGameSystem.Instance != null)
            MainGameSystem.Instance.AddScore(playerNo, score);
        if (MainArcadeSystem.Instance != null)
            MainArcadeSystem.Instance.AddScore(playerNo, score);
        if (spawnScore && source != null)
            SpawnScoreHUD(playerNo, source, score, isBlackColorScore);
    }

    public void AddScore(GameObject source, Vector3 position, int score, bool spawnScore = true)
    {
        // Passing false counts the points once without the default popup; the popup goes at
        // position under source, so source must not be null when one is spawned.
        AddScore(source, score, false);
        if (spawnScore && scorePrefab != null)
            SetupScore(Utils.Spawn(scorePrefab, source.transform, position), score, false);
    }

    public void SpawnScoreHUD(int playerNo, GameObject source, int score, bool isBlackColorScore)
    {
        if (scorePrefab != null)
            SetupScore(Utils.Spawn(scorePrefab, source), score, isBlackColorScore);
    }

    void SetupScore(GameObject obj, int score, bool isBlack)
    {
        Score s = obj.GetComponent<Score>();
        s.score = score;
        s.isBlack = isBlack;
    }

    public int GetScoreTarget(string gameName, bool gold)
    {
        // Gold is 3000 points, otherwise half of that, 1500.
        return gold ? goldScoreTarget : goldScoreTarget / 2;
    }

    // PLAYER LEVEL
    SaveSystem.GameData GetData()
    {
        // Without a SaveSystem each call builds a new GameData, so changes made through it, as in
        // LevelUp, are not kept.
        return SaveSystem.Instance != null ? SaveSystem.Instance.GetSaveData() : new SaveSystem.GameData();
    }

    public int GetMaxLevelIndex()
    {
        // The highest unlockLevel minus one, never below 0: unlock levels up to 25 give 24, and an
        // empty progression gives 0.
        int max = 1;
        foreach (GameProgression p in progression)
            max = Mathf.Max(max, p.unlockLevel);
        return max - 1;
    }

    public int GetPlayerLevelIndex()
    {
        return Mathf.Min(GetData().unlockIndex, GetMaxLevelIndex());
    }

    public bool AtEndGame()
    {
        return GetPlayerLevelIndex() >= GetMaxLevelIndex();
    }

    public int GetNextScore()
    {
        if (AtEndGame())
            return 0;
        // Points still needed: an unlockNextScore of 7500 leaves 2500, and 12000 leaves 0.
        return (int)Math.Max(0, levelUpScore - GetData().unlockNextScore);
    }

    public bool CanLevelUp()
    {
        return !AtEndGame() && GetNextScore() == 0;
    }

    public void LevelUp()
    {
        SaveSystem.GameData data = GetData();
        // Subtracting keeps any surplus, so 12000 becomes 2000 towards the next level. CanLevelUp
        // is not checked here.
        data.unlockNextScore -= levelUpScore;
        data.unlockIndex++;
    }

    // the game unlocked by the level the player reached, until a session at that level is committed
    public string GetUnlockedLevelName()
    {
        SaveSystem.GameData data = GetData();
        if (data.levelUpIndex == data.unlockIndex)
            return null;
        foreach (GameProgression p in progression)
        {
            // unlockLevel counts from 1 while the level index counts from 0, hence the + 1.
            if (p.unlockLevel == GetPlayerLevelIndex() + 1)
                return p.gameName;
        }
        return null;
    }

    public string GetGameNameFromSub(string subGameName)
    {
        string ret = subGameName;
        foreach (GameProgression p in progression)
        {
            // The longest progression name that equals the sub-game name or prefixes it with '_'
            // wins: with Race and Race_Night, Race_Night_3 gives Race_Night in either order. No
            // match returns the input.
            if ((subGameName == p.gameName || subGameName.StartsWith(p.gameName + "_")) && (ret == subGameName || p.gameName.Length > ret.Length))
                ret = p.gameName;
        }
        return ret;
    }

    public int GetGameplaylevelIndex()
    {
        return gameplayLevelIndex;
    }

    public void SetGameplayLevelIndex(int idx)
    {
        gameplayLevelIndex = idx;
    }

    // one game may be disabled for every 5 levels; the star that always includes a game comes with the first
    public int GetNoDisables()
    {
        // Level index 0–4 gives 0, 5–9 gives 1, and 12 gives 2.
        return GetPlayerLevelIndex() / 5;
    }

    public int GetNoStarIcons()
    {
        return Mathf.Min(1, GetNoDisables());
    }

    public List<ArcadeData> GetAvailableArcadeData()
    {
        List<ArcadeData> ret = new List<ArcadeData>();
        foreach (ArcadeData a in arcadeData)
        {
            bool locked = false;
            foreach (GameProgression p in progression)
            {
                // A game unlocking up to one level past the player's is listed: at index 3,
                // unlockLevel 4 shows and 5 is hidden. Arcade entries with no progression entry
                // are always listed.
                if (p.gameName == a.gameName && p.unlockLevel > GetPlayerLevelIndex() + 1)
                    locked = true;
            }
            if (!locked)
                ret.Add(a);
        }
        return ret;
    }

    public DateTime GetCurDateTime()
    {
        return DateTime.Now;
    }

    // LOCALISATION: Localisation.txt holds "Key=Text" lines; a key given again adds another text for GetLocIndex
    List<string> GetLocList(string key)
    {
        if (loc == null)
        {
            loc = new Dictionary<string, List<string>>();
            // The file is read as a resource embedded in this assembly.
            using (StreamReader reader = new StreamReader(typeof(InputManager).Assembly.GetManifestResourceStream("Localisation.txt")))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    int eq = line.IndexOf('=');
                    // Lines with no '=' or an empty key are skipped; only the first '=' splits, so
                    // the text may itself contain '='.
                    if (eq <= 0)
                        continue;
                    string k = line.Substring(0, eq);
                    if (!loc.ContainsKey(k))
                        loc.Add(k, new List<string>());
                    loc[k].Add(line.Substring(eq + 1));
                }
            }
        }
        // An unknown key stands for itself: GetLoc returns the key and GetLocSize gives 1.
        return loc.ContainsKey(key) ? loc[key] : new List<string> { key };
    }

    public string GetLoc(string key)
    {
        return GetLocList(key)[0];
    }

    public int GetLocSize(string key)
    {
        return GetLocList(key).Count;
    }

    public string GetLocIndex(string key, int i)
    {
        List<string> list = GetLocList(key);
        return i >= 0 && i < list.Count ? list[i] : key;
    }
}
