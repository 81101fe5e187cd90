/*
 * Runs one arcade session as a sequence of mini-games. Start picks a game list from the static
 * gameplayListData, or from the inspector test fields when that is null. It seeds the random
 * generator, instantiates each chosen game prefab once (inactive) and builds gameRunOrder, where
 * the same objects repeat across iterations and a racing game is inserted. SpawnNextGame activates
 * the current entry, reads its lives and seconds from the arcade data, and freezes time in
 * PreGame. Update then drives the state machine: wait for a tap, play an intro, count down Play,
 * show end panels, convert leftover time to score and load the EndGameArcade scene. Static fields
 * carry results to other systems.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Registers itself in InputManager.Instance.listeners at the end of Start and removes itself in
/// OnDestroy. PauseButtonPressed arrives through that list.
/// </summary>
public class MainArcadeSystem : InputListener
{
    /// <summary>
    /// These four test fields are used only when gameplayListData is null at Start.
    /// </summary>
    public int testRunIterations = 3;
    public int testTimeBetweenMin = 8;
    public int testTimeBetweenMax = 10;
    public int testRunNumGames = 3;

    /// <summary>
    /// Besides the leaderboard suffix, this value sets the final-countdown window in Update (timer
    /// below 10 - 4 = 6 seconds) and the panel thresholds in CheckTimerEnd. In test runs,
    /// SpawnNextGame also uses it to round fake scores down to multiples of 10.
    /// </summary>
    public const int dailyChallengeLevel = 10;
    public static string returnGameScene;
    public static int trophyValue;
    public static bool rewardCoins;
    public static bool isDailyChallenge;
    public static bool isCelebrating;
    public static int extraCoins;
    public static bool progressionScore;
    public static int deterministicValue;


    /// <summary>
    /// For example, deterministicValue 42 gives "daily_42_10".
    /// </summary>
    public static string GetDailyLeaderboardName(int deterministicValue)
    {
        return "daily_" + deterministicValue.ToString() + "_" + MainArcadeSystem.dailyChallengeLevel.ToString();
    }



    public static int totalLives;
    public static int numLives;
    public static bool pauseArcade;
    /// <summary>
    /// Set before this scene loads. If it is null, Start falls back to testGameList and the other
    /// test fields and sets testList.
    /// </summary>
    public static GameList.GameplayEntries gameplayListData;
    public string testGameRacing;
    public string[] testGameList;
    public int testGameScoreStart;
    public static long score;
    public static bool finished;
    /// <summary>
    /// Start resets this to 0 and scales that 0, so the final value is just Random.Range(-5, 5) *
    /// 100. Because the int maximum is exclusive, that is a multiple of 100 from -500 to 400.
    /// </summary>
    public static int goldScore;
    public static bool arcadeSuccessFinish;
    public float MPDistance = 10000.0f;
    public static InputManager.ArcadeData arcadeData;

    public GameObject mainCamera;
    public Image[] scoreImages, timerImages;
    public Sprite[] scoreSprites;
    public Transform raceProgress, trophyProgress;
    public Image trophyImage;
    public GameObject flashProgress, flashProgress2;
    public Sprite[] trophies;
    public PauseMenu pauseMenu;
    public GameObject canvas, gameScreens, freePlay;
    public RenderTexture MPLHSRT, MPRHSRT;
    public Transform mpGameScreen;
    public UnityEngine.Tilemaps.Tilemap freePlayText;

    public Transform arcadeTitles, arcadeLives;
    public GameObject[] arcadeStarts, arcadeTimers, arcadeEnds;
    public AudioClip getReadyAudio, goAudio, endAudio, scoreUpAudio;
    public AudioSource tickAudio;
    /// <summary>
    /// Holds 50%, 75% and 100% of goldScore, each truncated to a multiple of 100. For example,
    /// goldScore 300 gives 100, 200, 300.
    /// </summary>
    private int[] scoreTargets;
    public bool isMultiplayer;

    /// <summary>
    /// Start creates one of these per distinct game. InsertGame copies the object references into
    /// run-order entries, so several entries share one GameObject and differ only in runIdx and
    /// gameSpeed.
    /// </summary>
    public class GameInstance
    {
        public string gameName;
        public float gameSpeed;
        public int runIdx;

        public GameObject instancedObj;
        public GameObject instancedObjP2;
    }
    public GameInstance racingInstancedObj;
    public GameInstance racingInstancedObjP2;

    /// <summary>
    /// gameInstances has one entry per instantiated game. gameRunOrder is the full play sequence
    /// that idx walks through.
    /// </summary>
    private List<GameInstance> gameInstances, gameRunOrder;
    private string usedRacingGame;
    private string[] usedList;
    private int usedRunIterations;
    private int usedNumGames;
    private int timeBetweenMin;
    private int timeBetweenMax;
    private bool isDeterministic;
    private float scoreScale;

    public GameList[] gameListPrefab;
    private Game currentGame, currentGameP2;
    /// <summary>
    /// idx is the next gameRunOrder entry to spawn. curIdx is the entry now playing.
    /// </summary>
    private int idx, curIdx;

    /// <summary>
    /// Starts true so that a button already held when the scene opens must be released before it
    /// counts as a tap.
    /// </summary>
    private bool buttonHeld = true;

    public enum State
    {
        Title,
        PreGame,
        PreGameTransition60Sec,
        PreGameTransitionSingleScreen,
        Play,
        PostGame
    }

    private State state;
    /// <summary>
    /// In PreGameTransition60Sec this is the intro step (0 to 3). In Play it counts through the
    /// end-countdown panels: even values wait to show a panel, odd values wait to hide it, 10 waits
    /// for time-up and 11 means the end panel is shown.
    /// </summary>
    private int subState;
    /// <summary>
    /// timer counts down in Play and goes negative after time-up. totalTimer is the game length
    /// taken from an "NNSec" progression token, and 0 disables the timed ending. scoreTimer holds
    /// the seconds left when a game ends early.
    /// </summary>
    private float timer, scoreTimer, totalTimer;
    /// <summary>
    /// A value of -1 means InstantiateGame passes no seed to the games.
    /// </summary>
    private int randomSeed;
    private float gameOverTimer;
    private string pregameType, progressionType;
    private bool testList;
    /// <summary>
    /// Set by the "NegativeLives" progression token. With it set, the game only ends once numLives
    /// drops below zero, not when it reaches zero.
    /// </summary>
    private bool negativeLives;
    public static MainArcadeSystem Instance;
    private List<GameObject> lives;
    public Dictionary<string, int> scoreTracker;
    public Dictionary<int, Dictionary<string, int>> scoreTrackerMP;
    /// <summary>
    /// Set by SpawnNextGame so that the next Update calls SetupNextIteration on the new game.
    /// </summary>
    private bool initSpawnedGame;
    /// <summary>
    /// Accumulates scaled time, so frozen intro and end phases do not count. Update awards a coin
    /// only when this exceeds 45 seconds.
    /// </summary>
    private float totalTimePlayed = 0f;
    private void Awake()
    {
        // Force garbage collection in the hope of reducing memory loads between scenes 
        System.GC.Collect();
        GameProgression.FromMainGame = true;
    }
    /// <summary>
    /// Order matters here: the list and its settings are chosen first, then the generator is
    /// reseeded, so deterministic runs get the same game selection and order.
    /// </summary>
    private void Start()
    {
        MainGameSystem.isArcadeMode = true;
        score = 0;
        MainGameSystem.score = 0;
        arcadeSuccessFinish = false;
        finished = false;
        flashProgress.SetActive(false);
        flashProgress2.SetActive(false);
        MainArcadeSystem.Instance = this;
        scoreTracker = new Dictionary<string, int>();
        scoreTrackerMP = new Dictionary<int, Dictionary<string, int>>(); 
        pauseArcade = false;

        pauseMenu.Init();

        // Shrinks the multiplayer screen on displays narrower than 16:9. For example, 4:3 gives
        // 1.333 / 1.778 = 0.75, so the screen is scaled to 75%. Wider screens keep their scale.
        if (mpGameScreen != null)
        {
            // Preserve aspect size on non-16:9
            float aspect = (float) Screen.width / Screen.height;
            aspect /= (16f / 9f);
            Debug.Log("Aspect Ratio from 16:9: " + aspect);
            if (aspect < 0.98f)
            {
                mpGameScreen.localScale = mpGameScreen.localScale * aspect;
            }
        }


        UnityEngine.Random.InitState((int)DateTime.Now.Ticks);

        if (isMultiplayer)
        {
            // In multiplayer, this one seed goes to every game through SetSeed so both sides share
            // it.
            randomSeed = UnityEngine.Random.Range(0, 73829783);
        }
        else
        {
            randomSeed = -1;
        }

        if (gameplayListData != null)
        {
            usedList = new string[gameplayListData.maingameList.Length];
            for (int i = 0; i < gameplayListData.maingameList.Length; i++)
            {
                usedList[i] = gameplayListData.maingameList[i];
            }

            if (gameplayListData.racingList.Length > 0)
            {
                // This pick happens before the reseed below, so it draws from the clock-seeded
                // generator even in deterministic runs.
                usedRacingGame = gameplayListData.racingList[UnityEngine.Random.Range(0, gameplayListData.racingList.Length)];
            }
            else
            {
                usedRacingGame = null;
            }
            usedRunIterations = gameplayListData.numIterations;
            usedNumGames = gameplayListData.numGames;
            timeBetweenMin = gameplayListData.timeBetweenMin;
            timeBetweenMax = gameplayListData.timeBetweenMax;
            scoreScale = gameplayListData.scoringScale;
            isDeterministic = gameplayListData.deterministic;
        }
        else
        {
            usedList = testGameList;
            usedRacingGame = testGameRacing;
            usedRunIterations = testRunIterations;
            usedNumGames = testRunNumGames;
            timeBetweenMin = testTimeBetweenMin;
            timeBetweenMax = testTimeBetweenMax;
            scoreScale = 1f;
            isDeterministic = false;
            testList = true;
        }

        // Initialize state RNG after setting up the list, to ensure games and iteration no. are EXACTLY deterministic for each playthrough
        if (isDeterministic)
        {
            // deterministicValue also becomes randomSeed, so each game is seeded the same way on
            // every playthrough.
            UnityEngine.Random.InitState(deterministicValue);
            randomSeed = deterministicValue;
        }
        else
        {
            UnityEngine.Random.InitState(DateTime.Now.Millisecond);
        }

        goldScore = 0;


        gameInstances = new List<GameInstance>();
        // Builds the indices 0..n-1 and passes them to Utils.Jumble. The first Min(usedNumGames,
        // list length) entries then choose which games are instantiated.
        int[] gameOrderVals = new int[usedList.Length];

        for (int i = 0; i < usedList.Length; i++)
        {
            gameOrderVals[i] = i;
        }
        Utils.Jumble(gameOrderVals);

        for (int usedGameIndex = 0; usedGameIndex < Mathf.Min(usedNumGames, usedList.Length); usedGameIndex++)
        {
            GameInstance gi = InstantiateGame(usedList[gameOrderVals[usedGameIndex]]);
            gameInstances.Add(gi);
        }

        if (!string.IsNullOrEmpty(usedRacingGame))
        {
            racingInstancedObj = InstantiateGame(usedRacingGame);
        }

        Debug.Log("Setup games: " + gameInstances.Count);

        gameRunOrder = new List<GameInstance>();

        int[] gameOrder = new int[gameInstances.Count];
        int lastGame = -1;

        float curGameSpeed = 1f;

        // Each iteration appends every instance once, in a fresh order. Only the last iteration
        // runs at speed 1.5. For example, 3 games and 3 iterations give 9 entries, and the final
        // three are sped up.
        for (int i = 0; i < usedRunIterations; i++)
        {
            if (i == (usedRunIterations - 1))
            {
                curGameSpeed = 1.5f;
            }
            for (int j = 0; j < gameOrder.Length; j++)
            {
                gameOrder[j] = j;
            }
            if (gameOrder.Length > 1) // prevent infinite loop for single game mode
            {
                // This is an in-place Fisher–Yates shuffle. It repeats until the first game
                // differs from the last game of the previous iteration, so no game plays twice in
                // a row across the iteration boundary.
                do
                {
                    for (int t = 0; t < gameOrder.Length; t++)
                    {
                        int temp = gameOrder[t];
                        int r = UnityEngine.Random.Range(t, gameOrder.Length);
                        gameOrder[t] = gameOrder[r];
                        gameOrder[r] = temp;
                    }
                }
                while (lastGame == gameOrder[0]);
                lastGame = gameOrder[gameOrder.Length - 1];
            }


            for (int j = 0; j < gameInstances.Count; j++)
            {
                InsertGame(gameInstances[gameOrder[j]], i, curGameSpeed);
            }
        }

        if (racingInstancedObj != null)
        {
            // Inserts the racing game three times, with runIdx 0, 1 and 2. The middle position
            // uses the count after the first insert: 9 entries become 10, the second copy goes in
            // at index 5, and the third is appended, giving 12.
            InsertGame(racingInstancedObj, 0, 1f, 0);
            InsertGame(racingInstancedObj, 1, 1f, gameRunOrder.Count / 2);
            InsertGame(racingInstancedObj, 2, 1f);
        }

        Debug.Log("Instantiated games: " + gameRunOrder.Count);

        float tempscore = 1;

        goldScore = (int)(tempscore * goldScore);
        goldScore = (int)(goldScore * scoreScale) + UnityEngine.Random.Range(-5, 5) * 100;

        idx = 0; curIdx = 0;

        scoreTargets = new int[3];
        scoreTargets[2] = goldScore;
        scoreTargets[1] = (int)(goldScore * 0.75f);
        scoreTargets[0] = (int)(goldScore * 0.50f);
        // Integer division truncates each target to a multiple of 100. For example, 225 becomes
        // 200.
        for (int i = 0; i < 3; i++)
        {
            scoreTargets[i] = scoreTargets[i] / 100 * 100;
        }

        // Activates the first entry in the PreGame state before the input listener is registered.
        SpawnNextGame();

        Debug.Log("Gold score:" + goldScore + " " + tempscore);
        InputManager.Instance.listeners.Add(this);
    }
    private void OnDestroy()
    {
        InputManager.Instance.listeners.Remove(this);
        MainArcadeSystem.Instance = null;
    }
    /// <summary>
    /// An orderIdx of -1 appends the entry. Any other value inserts it at that position and shifts
    /// later entries back.
    /// </summary>
    private void InsertGame(GameInstance inst, int runIdx, float gameSpeed, int orderIdx = -1)
    {
        GameInstance gameInst = new GameInstance
        {
            gameName = inst.gameName,
            instancedObj = inst.instancedObj,
            instancedObjP2 = inst.instancedObjP2,
            runIdx = runIdx,
            gameSpeed = gameSpeed
        };

        if (orderIdx == -1)
        {
            gameRunOrder.Add(gameInst);
        }
        else
        {
            gameRunOrder.Insert(orderIdx, gameInst);
        }

    }

    public void AddScore(int score)
    {

    }
    public void AddScore(int playerNo, int score)
    {
        AddScore(score);
    }

    /// <summary>
    /// Returns the name from the arcadeData last chosen by LoadPrefab or SpawnNextGame; the
    /// argument does not change the result.
    /// </summary>
    private string GetActualGameName(string subGameName)
    {
        return arcadeData.gameName;
    }

    /// <summary>
    /// Makes sure the save data has a zero score-modifier entry for the game. It then maps the game
    /// name to its arcadePrefabName through InputManager's arcadeData; if several entries match,
    /// the last one wins. It also sets the static arcadeData, pregameType and progressionType as a
    /// side effect. Unmatched names are loaded directly from "Gamepacks/".
    /// </summary>
    private GameObject LoadPrefab(string gameName)
    {
        if (SaveSystem.Instance != null)
        {
            SaveSystem.GameData data = SaveSystem.Instance.GetSaveData();
            if (data.scoreModifiers == null)
            {
                data.scoreModifiers = new Dictionary<string, int>();
            }

            if (!data.scoreModifiers.ContainsKey(gameName))
            {
                data.scoreModifiers.Add(gameName, 0);
            }
        }
        for (int i = 0; i < InputManager.Instance.arcadeData.Count; ++i)
        {
            if (InputManager.Instance.arcadeData[i].gameName == gameName)
            {
                arcadeData = InputManager.Instance.arcadeData[i];
                gameName = InputManager.Instance.arcadeData[i].arcadePrefabName;
                pregameType = InputManager.Instance.arcadeData[i].pregameTransition;
                progressionType = InputManager.Instance.arcadeData[i].progression;

            }
        }
        return Resources.Load<GameObject>("Gamepacks/" + gameName);

    }

    /// <summary>
    /// Returns null when the prefab cannot be loaded. Otherwise it returns an inactive instance
    /// with its z position set to 0, its subgame set to 0 and its music stopped.
    /// </summary>
    private GameInstance InstantiateGame(string gameName)
    {
        Debug.Log("SPAWN GAME: " + gameName);

        var prefab = LoadPrefab(gameName);
        if (prefab == null)
        {
            Debug.LogError("ERROR: Unable to find game: " + gameName);
            return null;
        }
        Debug.Log("Load: " + gameName);

        GameObject obj1 = Instantiate<GameObject>(prefab);
        Vector3 offset = obj1.transform.position;

        offset.z = 0;

        obj1.transform.position = offset;
        Debug.Log("SET DIST P1");

        // Instantiate appends "(Clone)" to the name; this restores the plain prefab name.
        obj1.name = prefab.name;

        GameInstance gameInst = new GameInstance
        {
            gameName = gameName,
            instancedObj = obj1
        };
        obj1.SetActive(false);
        obj1.SendMessage("Presetup", SendMessageOptions.DontRequireReceiver);
        Game tmpGame = obj1.GetComponent<Game>();
        tmpGame.numThisGamePlayed = 0;
        tmpGame.SetSubgame(0);
        tmpGame.StopMusic();

        // Only multiplayer or deterministic runs set randomSeed to 0 or more.
        if (randomSeed >= 0)
        {
            tmpGame.SetSeed(randomSeed);
        }

        return (gameInst);
    }

    /// <summary>
    /// Prepares gameRunOrder[idx] and advances idx. It leaves time frozen in PreGame until Update
    /// sees a tap.
    /// </summary>
    private void SpawnNextGame()
    {
        InputManager.StopAllAudio();
        if (testList)
        {
            // Test runs fake a score inside this entry's share of goldScore * 4/3. For example,
            // goldScore 300 gives a target of 400. With 12 entries and idx 3, the score is drawn
            // from 100 to 132 and rounded down to a multiple of 10.
            int scoreTarget = goldScore + goldScore/3;
            int scoreMin = idx * scoreTarget / gameRunOrder.Count; //score floor
            int scoreMax = (idx + 1) * scoreTarget / gameRunOrder.Count; //score ceil
            score = UnityEngine.Random.Range(scoreMin, scoreMax) / dailyChallengeLevel * dailyChallengeLevel;
        }

        if (SaveSystem.Instance != null)
        {
            SaveSystem.Instance.GetSaveData().numGameSwitches++;
        }


        curIdx = idx;
        idx++;

        currentGame = gameRunOrder[curIdx].instancedObj.GetComponent<Game>();

        // This refresh is needed because LoadPrefab left these fields set for whichever game Start
        // instantiated last.
        for (int i = 0; i < InputManager.Instance.arcadeData.Count; ++i)
        {
            if (InputManager.Instance.arcadeData[i].gameName == gameRunOrder[curIdx].gameName)
            {
                arcadeData = InputManager.Instance.arcadeData[i];
                pregameType = InputManager.Instance.arcadeData[i].pregameTransition;
                progressionType = InputManager.Instance.arcadeData[i].progression;
            }
        }

        initSpawnedGame = true;

        // Reset before parsing, so a game with no "Sec" token keeps 0 and never runs the timed
        // ending.
        totalTimer = 0f;


        state = State.PreGame;
        // Time is frozen for the game while Update keeps running, because it uses unscaled time.
        Time.timeScale = 0f;

        gameRunOrder[curIdx].instancedObj.SetActive(true);
        mainCamera.SetActive(true);


        foreach (Transform t in arcadeTitles)
        {
            if (t.name.ToLower() == arcadeData.gameName.ToLower())
            {
                t.gameObject.SetActive(true);
            }
        }
        numLives = 0;
        totalLives = 0;
        lives = new List<GameObject>();

        // Reads space-separated tokens. For example, "3Lives 60Sec" gives 3 lives and 60 seconds.
        // "NegativeLives" is tested first because it also contains "Lives". Convert.ToInt32 throws
        // FormatException if the text left after removing the suffix is not a number.
        if (!string.IsNullOrEmpty(progressionType))
        {
            string[] parts = progressionType.Split(' ');
            foreach (string s in parts)
            {
                string part = s;
                if (part == "NegativeLives")
                {
                    negativeLives = true;
                }
                else if (part.Contains("Lives"))
                {
                    part = part.Replace("Lives", "");
                    totalLives = Convert.ToInt32(part);
                    numLives = totalLives;
                }
                else if (part.Contains("Sec"))
                {
                    part = part.Replace("Sec", "");
                    totalTimer = Convert.ToInt32(part);
                }
            }
        }

        // Clones the lives template whose name matches the game once per life, under the same
        // parent. Update destroys clones from the end as numLives falls.
        foreach (Transform t in arcadeLives)
        {
            if (t.name.ToLower() == arcadeData.gameName.ToLower())
            {
                for (int i = 0; i < totalLives; i++)
                {
                    GameObject life = Instantiate(t.gameObject, t.parent);
                    life.SetActive(true);
                    lives.Add(life);
                }
            }
        }

    }

    /// <summary>
    /// Hides the titles parent and then activates the child that matches the game. That child only
    /// becomes visible once the parent is active again.
    /// </summary>
    public void TitleScreenOn(int titleIdx)
    {
        arcadeTitles.gameObject.SetActive(false);
        foreach (Transform t in arcadeTitles)
        {
            if (t.name.ToLower() == arcadeData.gameName.ToLower())
            {
                t.gameObject.SetActive(true);
            }
        }
    }

    private void Update()
    {
        if (initSpawnedGame)
        {
            if (currentGame != null)
            {
                Debug.Log("RUN ITER: " + gameRunOrder[curIdx].runIdx + " / " + (usedRunIterations - 1));
                // Passes the entry's run iteration and whether it is the last one. Racing entries
                // carry runIdx 0 to 2, whatever usedRunIterations is.
                currentGame.SetupNextIteration(gameRunOrder[curIdx].runIdx, (gameRunOrder[curIdx].runIdx == (usedRunIterations - 1)));
            }
            initSpawnedGame = false;
        }
        // While the pause menu is open, everything is skipped, including button edge tracking.
        if (pauseMenu.gameObject.activeSelf == true)
        {
            return;
        }

        // tapped is true only on the frame the button goes down. Holding the button does not
        // repeat it.
        var tapped = false;
        if (!buttonHeld)
        {
            tapped = InputManager.Instance.GetButton();
            if (tapped)
            {
                buttonHeld = true;
            }
        }
        else
        {
            if (!InputManager.Instance.GetButton())
            {
                buttonHeld = false;
            }
        }
        // Uses unscaled time because timeScale is 0 during the intro and end phases. The 0.1 s cap
        // stops a long frame from skipping several steps at once.
        float deltaTime = Mathf.Min(0.1f, Time.unscaledDeltaTime);
        switch (state)
        {
            case State.PreGame:
                timer += deltaTime;
                if (tapped == false && Utils.AlternateWithinTimer(timer, 0.25f))
                {
                    freePlay.SetActive(true);
                }
                else
                {
                    freePlay.SetActive(false);
                }

                if (tapped)
                {
                    arcadeTitles.gameObject.SetActive(false);

                    switch (pregameType)
                    {
                        case "ReadySetGo":
                            state = State.PreGameTransition60Sec;
                            subState = 0;
                            // Gives a 0.25 s pause before the first intro panel.
                            timer = 0.25f;
                            break;
                        case "Platformer":
                            state = State.PreGameTransitionSingleScreen;
                            subState = 0;
                            timer = 2f;
                            arcadeStarts[3].SetActive(true);
                            break;
                        case "HShooter":
                            state = State.PreGameTransitionSingleScreen;
                            subState = 0;
                            timer = 2f;
                            arcadeStarts[4].SetActive(true);
                            break;
                        default:
                            // Any other pregameType starts play immediately.
                            timer = totalTimer; // Show full time on HUD
                            Time.timeScale = 1f;
                            state = State.Play;
                            currentGame.StartMusic();
                            break;
                    }
                }
                break;
            case State.PreGameTransition60Sec:
                timer -= deltaTime;
                // Each step waits 0.75 s. Steps 0 and 1 show the two ready panels, step 2 shows
                // the go panel, and step 3 starts play.
                const float delay = 0.75f;
                if (timer < 0)
                {
                    switch (subState)
                    {
                        case 0:
                            arcadeStarts[0].SetActive(true);
                            InputManager.PlaySFX(getReadyAudio);
                            timer = delay;
                            break;
                        case 1:
                            arcadeStarts[0].SetActive(false);
                            arcadeStarts[1].SetActive(true);
                            InputManager.PlaySFX(getReadyAudio);
                            timer = delay;
                            break;
                        case 2:
                            arcadeStarts[1].SetActive(false);
                            arcadeStarts[2].SetActive(true);
                            InputManager.PlaySFX(goAudio);
                            timer = delay;
                            break;
                        case 3:
                            arcadeStarts[2].SetActive(false);
                            timer = totalTimer; // Show full time on HUD
                            state = State.Play;
                            // Setting -1 here means the += 1 below leaves subState at 0, the first
                            // end-countdown step.
                            subState = -1;
                            Time.timeScale = 1f;
                            break;
                    }
                    subState += 1;

                }
                break;
            case State.PreGameTransitionSingleScreen:
                timer -= deltaTime;
                if (timer < 0)
                {
                    foreach (var go in arcadeStarts)
                    {
                        go.SetActive(false);
                    }

                    timer = totalTimer; // Show full time on HUD
                    subState = 0;
                    state = State.Play;
                    Time.timeScale = 1f;
                }
                break;
            case State.Play:
                totalTimePlayed += Time.deltaTime;

                if (totalLives > 0)
                {
                    // Destroys one life icon per frame until the icon count matches numLives.
                    if (numLives < lives.Count && lives.Count > 0)
                    {
                        Destroy(lives[lives.Count - 1]);
                        lives.RemoveAt(lives.Count - 1);
                    }
                }

                if (!pauseArcade)
                {
                    timer -= deltaTime;
                }

                // The final countdown runs only for timed games, once fewer than 6 seconds remain.
                if (timer < (dailyChallengeLevel - 4f) && currentGame != null)
                {
                    if (totalTimer > 0)
                    {
                        CheckTimerEnd(0);
                        CheckTimerEnd(1);
                        CheckTimerEnd(2);
                        CheckTimerEnd(3);
                        CheckTimerEnd(4);

                        // At time-up, shows the end panel, plays the end sound and freezes the
                        // game. Moving subState to 11 stops this from repeating.
                        if (timer < 0 && subState == 10)
                        {
                            arcadeEnds[6].SetActive(true);
                            tickAudio.clip = endAudio;
                            tickAudio.Play();
                            Time.timeScale = 0f;
                            subState++;
                        }
                    }
                }

                if (timer < -2f)
                {
                    if (totalTimer > 0)
                    {
                        // Each pass turns one second of leftover time into 100 points. Setting
                        // timer to -1.85 makes the next pass come 0.15 s later. For example,
                        // scoreTimer 3.4 gives four passes (3.4, 2.4, 1.4, 0.4), adding 400 points
                        // before the scene loads.
                        if (arcadeSuccessFinish && scoreTimer > 0f)
                        {
                            scoreTimer--;
                            timer = -1.85f;
                            MainGameSystem.score += 100;
                            InputManager.PlaySFX(scoreUpAudio);
                        }
                        else if (totalTimePlayed > 45f)
                        {
                            SaveSystem.GameData save = SaveSystem.Instance.GetSaveData();
                            int before = save.arcadeCoins;
                            // The coin count is capped at 99, and extraCoins records the actual
                            // gain, so it is 0 at the cap.
                            save.arcadeCoins = Mathf.Min(save.arcadeCoins + 1, 99);
                            MainGameSystem.extraCoins = save.arcadeCoins - before;
                            MainGameSystem.rewardCoins = true;
                        }
                        if (timer < -2f)
                        {
                            SceneManager.LoadScene("EndGameArcade");
                        }
                    }
                }

                // The game ends when lives are gone (zero, or below zero with NegativeLives) or
                // when arcadeSuccessFinish is set.
                if ((numLives <= 0 && totalLives > 0 && !negativeLives) || (numLives < 0 && totalLives > 0 && negativeLives) || arcadeSuccessFinish)
                {
                    gameOverTimer += deltaTime;

                    // After a 0.5 s grace period, any remaining time is moved to scoreTimer and
                    // play freezes. The timer then falls past -2 into the score-conversion block
                    // above.
                    if (gameOverTimer > 0.5f)
                    {
                        if (timer > 0)
                        {
                            scoreTimer = timer;
                            timer = 0;
                            arcadeEnds[6].SetActive(true);
                            tickAudio.clip = endAudio;
                            tickAudio.Play();
                            Time.timeScale = 0f;
                        }
                    }
                }

                break;
        }
        // Rounds the shown seconds up. For example, 4.2 shows 5 and 0 shows 0. The value is
        // clamped to the range 0 to 10000.
        long timer2 = (long)Mathf.Clamp((timer + 0.9999f), 0, 10000);

        if (arcadeSuccessFinish)
        {
            timer2 = (long)Mathf.Clamp((0.9999f + scoreTimer), 0, 10000);
        }

        switch (state)
        {
            case State.PreGame:
            case State.PreGameTransition60Sec:
            case State.PreGameTransitionSingleScreen:
                // Before play starts, the HUD shows the game's full length.
                timer2 = (long)totalTimer;
                break;
        }

        UpdateScoreAndTimer(timer2);
    }

    /// <summary>
    /// Writes the ones digit first, so image 0 is the rightmost digit. For example, 1234 on five
    /// images shows 4, 3, 2, 1, 0. Digits beyond the image count are dropped, and scoreSprites is
    /// indexed 0 to 9.
    /// </summary>
    private void UpdateScoreAndTimer(long timer)
    {
        long s = MainGameSystem.score;
        for (int i = 0; i < scoreImages.Length; ++i)
        {
            long digit = s % 10;
            scoreImages[i].sprite = scoreSprites[digit];
            s = s / 10;
        }

        for (int i = 0; i < timerImages.Length; ++i)
        {
            long digit = timer % 10;
            timerImages[i].sprite = scoreSprites[digit];
            timer = timer / 10;
        }

    }

    /// <summary>
    /// numPanels is twice the remaining time, truncated. Panel p appears when the timer falls below
    /// 5 - p seconds and hides half a second later. For example, panel 0 shows at 5.0 s and hides
    /// at 4.5 s, and panel 4 shows at 1.0 s and hides at 0.5 s, which leaves subState at 10.
    /// </summary>
    private void CheckTimerEnd(int panelIdx)
    {
        int numPanels = (int)(timer * 2f);

        if (numPanels < (dailyChallengeLevel - (panelIdx * 2)) && subState == (panelIdx * 2))
        {
            tickAudio.Play();
            arcadeEnds[subState / 2].SetActive(true);
            subState += 1;
        }
        if (numPanels < 9 - (panelIdx * 2) && subState == (panelIdx * 2 + 1))
        {
            arcadeEnds[subState / 2].SetActive(false);
            subState += 1;
        }
    }

    /// <summary>
    /// Deactivates the current game's objects and spawns the next entry. SpawnNextGame then
    /// replaces the Play state set here with PreGame.
    /// </summary>
    private void GoToNextGame()
    {
        InputManager.StopAllAudio();
        state = State.Play;
        timer = 1;

        gameRunOrder[curIdx].instancedObj.SetActive(false);
        if (gameRunOrder[curIdx].instancedObjP2 != null)
            gameRunOrder[curIdx].instancedObjP2.SetActive(false);

        Time.timeScale = 0;

        SpawnNextGame();
        
    }

    /// <summary>
    /// Only pauses during Play when the menu is not already open. It pauses the game music and
    /// hides the HUD canvas.
    /// </summary>
    public override void PauseButtonPressed()
    {
        base.PauseButtonPressed();
        if (state == State.Play && pauseMenu.gameObject.activeSelf == false)
        {
            pauseMenu.Pause(gameObject, currentGame.cam.gameObject);
            currentGame.bgm.Pause();
            canvas.SetActive(false);
        }
    }
    /// <summary>
    /// Resumes the game music and shows the HUD canvas again. It does not close pauseMenu.
    /// </summary>
    public void Unpause()
    {
        if (currentGame != null)
        {
            currentGame.bgm.UnPause();
        }
        canvas.SetActive(true);
    }
}
