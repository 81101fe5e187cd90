/*
 * Runs one session of short minigames and its HUD. Start takes its settings from gameplayListData
 * when it is set, or from the inspector test fields when it is not. It seeds Random, loads each
 * chosen game prefab through LoadPrefab (which also adds that game's score target to goldScore),
 * and builds gameRunOrder as shuffled rounds with a play speed for each entry. Update then runs a
 * state machine: Static shows the static screen with time frozen, Play counts down and calls
 * GoToNextGame, and EndSpeedRun waits before loading EndGame. SpawnNextGame moves idx forward and,
 * once the order is used up, reports the trackers and loads the end scene. The static fields carry
 * score, trophy and speedrun time to other scenes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static GameList;

public class MainGameSystem : InputListener
{
	/// <summary>
	/// Copied into the used* fields only when gameplayListData is null at Start.
	/// </summary>
	public int testRunIterations = 3;
    /// <summary>
    /// Becomes timeBetweenMin; Random.Range on ints leaves out the upper bound, so min 8 and max 10
    /// give a play timer of 8 or 9 seconds.
    /// </summary>
    public int testTimeBetweenMin = 8;
    public int testTimeBetweenMax = 10;
    public int testRunNumGames = 3;
    public string testGameRacing;
    public string[] testGameList;
    public int testGameScoreStart;
    /// <summary>
    /// World offset added to both x and y of the second player's copy in InstantiateGame.
    /// </summary>
    public float MPDistance = 10000;

    /// <summary>
    /// Filled and shuffled in Start only when curEvent is 101; SpawnNextGame then walks it in a
    /// loop, one fresh instance at a time.
    /// </summary>
    private List<string> insaneSpeedRun = new List<string>();
    
    public const int dailyChallengeLevel = 10;
    public static string returnGameScene;
    /// <summary>
    /// Reset to 0 in Start; Update reads it every frame to draw digits, pick the trophy tier and
    /// detect the speedrun target.
    /// </summary>
    public static long score;
    /// <summary>
    /// Tier from 0 (none) to 3 (gold), rewritten each Update; in speedrun events the time-based
    /// tier overwrites the score-based one.
    /// </summary>
    public static int trophyValue;
	/// <summary>
	/// When true, the race progress bar counts one more entry as done.
	/// </summary>
	public static bool finished;
    /// <summary>
    /// Summed by every LoadPrefab call, then scaled in Start and snapped into scoreTargets.
    /// </summary>
    public static int goldScore;
    /// <summary>
    /// Selects the mode: 100 and 101 use the speedrun HUD and time target, 101 also cycles
    /// insaneSpeedRun endlessly, 2 runs every round at 1.5 speed without racing, and 2, 3 and 4
    /// report a double score multiplier.
    /// </summary>
    public static int curEvent;
    public static bool rewardCoins;
    public static bool isDailyChallenge;
    public static bool isCelebrating;
    public static int extraCoins;
    public static bool isArcadeMode;
    public static bool progressionScore;
    /// <summary>
    /// When the list is deterministic, this seeds Random and becomes randomSeed, so equal values
    /// give the same racing pick, the same shuffles and the same per-game seed.
    /// </summary>
    public static int deterministicValue;

    /// <summary>
    /// Set once, from curTime, when score reaches speedRunTargetScore.
    /// </summary>
    public static float speedRunTimer;
    public static float speedRunTimeTarget;

	/// <summary>
	/// One entry of the play order. InsertGame copies the fields, so all entries for one game share
	/// the same scene objects but keep their own round index and speed.
	/// </summary>
	public class GameInstance
    {
        public string gameName;
        public float gameSpeed;
        public int runIdx;
        public GameObject instancedObj;
        public GameObject instancedObjP2;
    }

    /// <summary>
    /// Static shows the static screen with timeScale 0, Play runs the current game, and EndSpeedRun
    /// waits two real seconds before loading EndGame.
    /// </summary>
    public enum State
    {
        Static,
        Play,
        EndSpeedRun
    }

    /// <summary>
    /// When non-null at Start, supplies the game list, racing list, counts, timing, scoring scale
    /// and determinism.
    /// </summary>
    public static GameList.GameplayEntries gameplayListData;
    /// <summary>
    /// Built by PickSubGames as name-to-name pairs; LoadPrefab loads the mapped name.
    /// </summary>
    public static Dictionary<string, string> subgameSelection;

    public GameObject staticScreen;
    public GameObject mainCamera;
    public AudioSource staticAudio;
    public Image[] scoreImages;
    public Sprite[] scoreSprites;
    public Transform raceProgress;
    public Transform trophyProgress;
    public Transform speedRunRaceProgress;
    public Transform speedRunTrophyProgress;
    public Image trophyImage;
    public Image speedRunTrophyImage;
    public GameObject flashProgress;
    public GameObject flashProgress2;
    public GameObject srflashProgress;
    public GameObject srflashProgress2;
    public Image[] speedRunScoreImages;
    public Image[] speedRunTimerImages;
    public Sprite[] trophies;
    public PauseMenu pauseMenu;
    public GameObject canvas;
    public GameObject gameScreens;
    public RenderTexture MPLHSRT;
    public RenderTexture MPRHSRT;
    public Transform mpGameScreen;

    /// <summary>
    /// Bronze, silver and gold thresholds at indices 0, 1 and 2.
    /// </summary>
    private int[] scoreTargets;
    public bool isMultiplayer;
    public GameInstance racingInstancedObj;
    public GameInstance racingInstancedObjP2;
    /// <summary>
    /// Full sequence of plays; idx is the next entry to spawn and curIdx the one on screen.
    /// </summary>
    private List<GameInstance> gameRunOrder;
    private string usedRacingGame;
    private string[] usedList;
    private int usedRunIterations;
    private int usedNumGames;
    /// <summary>
    /// Bounds for Random.Range when a play starts; curEvent 101 forces both to 5.
    /// </summary>
    private int timeBetweenMin;
    private int timeBetweenMax;
    private bool isDeterministic;
    private float scoreScale;
    public GameList[] gameListPrefab;
    private Game currentGame;
    private Game currentGameP2;
    private int idx;
    private int curIdx;
    private State state;
    /// <summary>
    /// Static countdown (starts at 1.0 and falls twice as fast) or remaining play time, by state.
    /// </summary>
    private float timer;
    /// <summary>
    /// Real seconds spent in EndSpeedRun.
    /// </summary>
    private float timer2;
    /// <summary>
    /// Stays -1 for single player unless the deterministic seed replaces it; multiplayer draws a
    /// non-negative value so both players' copies get the same seed.
    /// </summary>
    private int randomSeed;
    private int speedRunTargetScore;
    private int timeTarget;
    /// <summary>
    /// Last aspect ratio relative to 16:9, so Update rescales only when it changes.
    /// </summary>
    private float prevAspect;
    private bool testList;
    private List<GameInstance> gameInstances;

    public static MainGameSystem Instance;
    /// <summary>
    /// Running totals per game name as mapped by InputManager.GetGameNameFromSub.
    /// </summary>
    public Dictionary<string, int> scoreTracker;
    /// <summary>
    /// Per-player totals keyed by control number, then by game name.
    /// </summary>
    public Dictionary<int, Dictionary<string, int>> scoreTrackerMP;

    public GameObject regularHUD;
    public GameObject speedRunHUD;
    public GameObject speedRunFinishHUD;
    public AudioClip finishAudio;

    /// <summary>
    /// Only in curEvent 101; destroyed before the next game is spawned.
    /// </summary>
    private Game lastSpeedRunInst;
    /// <summary>
    /// Passed to each curEvent 101 game as its play count and subgame; it goes up by one each time
    /// the list wraps.
    /// </summary>
    private int insaneRunNo;
    /// <summary>
    /// Play time accumulated in speedrun events until the target score is reached.
    /// </summary>
    private float curTime;

    public static string GetDailyLeaderboardName(int deterministicValue)
    {
        return MainArcadeSystem.GetDailyLeaderboardName(deterministicValue);
    }

    /// <summary>
    /// Runs before Start and flags GameProgression that play came from this scene.
    /// </summary>
    private void Awake()
    {
        GameProgression.FromMainGame = true;
        System.GC.Collect();
    }

    /// <summary>
    /// Order matters here: the list source and seed are chosen first, then PickSubGames, then
    /// prefab loads (which add to goldScore), then run order, then targets from the summed
    /// goldScore, and only then the first spawn.
    /// </summary>
    void Start ()
	{
		isArcadeMode = false;
		score = 0;
		finished = false;
		flashProgress.SetActive(false);
		flashProgress2.SetActive(false);
		Instance = this;
        scoreTracker = new Dictionary<string, int>();
        scoreTrackerMP = new Dictionary<int, Dictionary<string, int>>();

		// Both speedrun events swap in the speedrun HUD and point scoreImages and the flash fields
		// at its parts, so Update and GoToNextGame drive it without extra branching.
		if (curEvent == 100 ||
			curEvent == 101)
        {
            regularHUD.SetActive(false);
            speedRunHUD.SetActive(true);

            scoreImages = speedRunScoreImages;
            flashProgress = srflashProgress;
            flashProgress2 = srflashProgress2;

            //complete speedrun by 2 minutes
            speedRunTargetScore = 25000;
            timeTarget = 120;

            //INSANE SPEEDRUN COMPLETE BY 4 MINS!
            if (curEvent == 101)
            {
                speedRunTargetScore = 40000;
                timeTarget = 240;
                insaneRunNo = UnityEngine.Random.Range(0, 10000);
            }
        }

        //SETUP
        if (curEvent == 101)
        {
			// Level is 1-based; a game joins the list when its unlockLevel is at most this level
			// and it is not a Boss_, Long_ or Racing game.
			int level = InputManager.Instance.GetPlayerLevelIndex() + 1;
			foreach (var v in InputManager.Instance.progression)
			{
				if (level >= v.unlockLevel)
				{
					if( !v.gameName.StartsWith("Boss_") &&
						!v.gameName.StartsWith("Long_") &&
						v.genre != "Racing")
					{
						insaneSpeedRun.Add(v.gameName);
					}
				}
			}

			// Fisher-Yates shuffle: each position swaps with a random position from itself to the
			// end.
			for (int i = 0; i < insaneSpeedRun.Count; i++)
			{
				string tmp = insaneSpeedRun[i];
				int rand = UnityEngine.Random.Range(i, insaneSpeedRun.Count);
				insaneSpeedRun[i] = insaneSpeedRun[rand];
				insaneSpeedRun[rand] = tmp;
			}
		}

		pauseMenu.Init();

		if(mpGameScreen != null)
		{
			// Width over height divided by 16:9; a 4:3 screen gives 1.333 / 1.778 = 0.75, below
			// 0.98, so the screen is scaled to 0.75.
			float r = ((float)Screen.width / Screen.height);
			r = r / (16.0f/9.0f);
			prevAspect = r;
			
			Debug.Log("Aspect Ratio from 16:9: "+r);
			if( r < 0.98f)
			{
				//screen is too tall! apply hack here
				mpGameScreen.localScale = Vector3.one * r;
			}
		}

        //RANDOM
        UnityEngine.Random.InitState((int)System.DateTime.Now.Ticks);

        // Multiplayer needs one seed shared by both players' copies of each game.
        if (isMultiplayer)
        {
            randomSeed = UnityEngine.Random.Range(0, 73829783);
        }
        else
        {
            randomSeed = -1;
        }

        //OVERRIDE INIT
        if (gameplayListData != null)
        {
            usedList = new string[gameplayListData.maingameList.Length];
            for(int j = 0; j < gameplayListData.maingameList.Length; j++)
            {
                usedList[j] = gameplayListData.maingameList[j];
            }

            // An empty racing list means no racing game is added.
            if(gameplayListData.racingList.Length > 0)
            {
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
            // Test mode uses the inspector array directly and a scoring scale of 1.
            usedList = testGameList;
            usedRacingGame = testGameRacing;
            usedRunIterations = testRunIterations;
            usedNumGames = testRunNumGames;
            timeBetweenMin = testTimeBetweenMin;
            timeBetweenMax = testTimeBetweenMax;
            scoreScale = 1.0f;
            isDeterministic = false;
            testList = true;
        }

        if ( curEvent == 101 )
        {
            // Int Random.Range(5, 5) returns 5, so every play in this event lasts 5 seconds.
            timeBetweenMax = 5;
            timeBetweenMin = 5;
        }

        //SHUFFLE
        if (isDeterministic)
        {
            // The racing game is picked again after reseeding because the earlier pick used the
            // clock seed and would not repeat.
            UnityEngine.Random.InitState(deterministicValue);
            randomSeed = deterministicValue;
            if (gameplayListData != null && gameplayListData.racingList.Length > 0)
            {
                usedRacingGame = gameplayListData.racingList[UnityEngine.Random.Range(0, gameplayListData.racingList.Length)];
            }
        }
        else
        {
            // Millisecond gives only 1000 possible seeds.
            UnityEngine.Random.InitState(System.DateTime.Now.Millisecond);
        }

        // Must run before any LoadPrefab call, which reads subgameSelection.
        PickSubGames();
        // Cleared so only the games loaded below add their targets.
        goldScore = 0;
        gameInstances = new List<GameInstance>();
        int[] gameInstIdx = new int[usedList.Length];
        for (int i = 0; i < usedList.Length; i++)
        {
            gameInstIdx[i] = i;
        }

        // Only the first min(usedNumGames, usedList.Length) indices of the jumbled array are
        // instantiated.
        Utils.Jumble(gameInstIdx); //shuffle the games when selecting which ones to do

        for (int i = 0; i < Mathf.Min(usedNumGames, usedList.Length); i++)
        {
            GameInstance inst = InstantiateGame(usedList[gameInstIdx[i]]);
            gameInstances.Add(inst);
        }

        if (!string.IsNullOrEmpty(usedRacingGame))
        {
            // Loaded once and reused for each racing entry; its target also goes into goldScore.
            racingInstancedObj = InstantiateGame(usedRacingGame);
        }

        Debug.Log("Setup games: " + gameInstances.Count);

        gameRunOrder = new List<GameInstance>();
        // Reused each round as a permutation of gameInstances indices.
        int[] oldgame = new int[gameInstances.Count];

        // Last game of the previous round; the next round is reshuffled until it starts with
        // another game, so no game plays twice in a row across rounds.
        int lastgame = -1;

        // Kept between rounds: with 3 normal rounds the speeds are 1, 1 and 1.5; curEvent 101
        // gives 2.0 and curEvent 100 gives 1.0 to every round.
        float lastSpeed = 1.0f;
        for (int i = 0; i < usedRunIterations; i++)
        {
            if (i == usedRunIterations - 1 || curEvent == 2) //Last round, or speedrun mode
            {
                lastSpeed = 1.5f; //faster last round
            }

            if (curEvent == 101) 
            {
                lastSpeed = 2.0f; //INSANE SPEEDRUN START SPEED
            }

            if (curEvent == 100)
            {
                lastSpeed = 1.0f;
            }

            //shuffle the games
            for (int j = 0; j < oldgame.Length; j++)
            {
                oldgame[j] = j;
            }

            // With one game there is nothing to reorder, and the do-while loop would never end
            // because oldgame[0] always equals lastgame.
            if (oldgame.Length > 1)
            {
                do
                {
                    for (int j = 0; j < oldgame.Length; j++)
                    {
                        int tmp = oldgame[j];
                        int rand = UnityEngine.Random.Range(j, oldgame.Length);
                        oldgame[j] = oldgame[rand];
                        oldgame[rand] = tmp;
                    }
                }
                while (lastgame == oldgame[0]);

                lastgame = oldgame[oldgame.Length - 1];
            }

            // Each selected game is added once per round, tagged with round index i.
            for (int j = 0; j < gameInstances.Count; j++)
            {
                InsertGame(gameInstances[oldgame[j]], i, lastSpeed);
            }
        }

        // Racing entries go at the start, middle and end with rounds 0, 1 and 2. The middle index
        // is taken after the first insert: 9 games become 10, the second goes at 5, and the third
        // is appended, giving 12.
        if (racingInstancedObj != null &&
			curEvent != 2 &&
			curEvent != 100 &&
			curEvent != 101)
        {
            InsertGame(racingInstancedObj, 0, 1.0f, 0);
            InsertGame(racingInstancedObj, 1, 1.0f, gameRunOrder.Count / 2);
            InsertGame(racingInstancedObj, 2, 1.0f, -1);
        }

        Debug.Log("Instantiated games: " + gameRunOrder.Count);

        // Easier targets at low levels: level index 0 gives m = 0.7, 10 gives 0.85, and 20 or more
        // gives 1.0 because the clamp stops at 0.
        float m = 1.0f - (Mathf.Clamp01((20 - InputManager.Instance.GetPlayerLevelIndex()) / (20.0f)) * 0.3f); //this "difficulty" curve here is to make it easier to win early levels (heavily weights against 20 levels, could be changed)

        Debug.Log("Gold Score Scale: "+m);
		// The scoring scale is applied next, then a random offset of -500 to +400 in steps of 100.
		goldScore = (int)(m *  goldScore);

		//apply global score scaling factor (for more difficulty at later levels)
		goldScore = (int)(goldScore * scoreScale) + (UnityEngine.Random.Range(-5, 5) * 100);

        //setup
        idx = 0;
		curIdx = 0;

        // Silver and bronze are 75% and 50% of gold, then all three are cut down to hundreds: gold
        // 5430 gives 5400, 4072 gives 4000, and 2715 gives 2700.
        scoreTargets = new int[3];
        scoreTargets[2] = goldScore;
        scoreTargets[1] = ((int)(goldScore * 0.75f));
        scoreTargets[0] = ((int)(goldScore * 0.5f));

        //SNAP to 100s
        scoreTargets[2] = (scoreTargets[2] / 100) * 100;
        scoreTargets[1] = (scoreTargets[1] / 100) * 100;
        scoreTargets[0] = (scoreTargets[0] / 100) * 100;

        // Shows the first entry; idx and the targets must be set first because Update reads them.
        SpawnNextGame();
        Debug.Log("Gold score:" + goldScore + " " + m);

        // Registers for input callbacks such as PauseButtonPressed; OnDestroy removes it.
        InputManager.Instance.listeners.Add(this);
	}

    private void OnDestroy()
    {
        InputManager.Instance.listeners.Remove(this);
        Instance = null;
    }

    void PickSubGames()
    {
        // Dictionary.Add throws on a duplicate key, so a name listed twice, or the racing game
        // also in usedList, stops this method.
        subgameSelection = new Dictionary<string, string>();
        if (usedRacingGame != null)
        {
            subgameSelection.Add(usedRacingGame, usedRacingGame);
        }
        for (int i = 0; i < usedList.Length; i++)
        {
            subgameSelection.Add(usedList[i], usedList[i]);
        }
    }

    /// <summary>
    /// An orderIdx of -1 appends; any other value inserts there and shifts the later entries back
    /// by one.
    /// </summary>
    void InsertGame(GameInstance inst, int runIdx, float gameSpeed, int orderIdx = -1)
    {
        GameInstance newInst = new GameInstance();
        newInst.gameName = inst.gameName;
        newInst.instancedObj = inst.instancedObj;
        newInst.instancedObjP2 = inst.instancedObjP2;
        newInst.runIdx = runIdx;
        newInst.gameSpeed = gameSpeed;

        if (orderIdx == -1)
        {
            gameRunOrder.Add(newInst);
            return;
        }

        gameRunOrder.Insert(orderIdx, newInst);
    }

    /// <summary>
    /// Keys by the game on screen, so it is meant to be called while currentGame is set; repeated
    /// calls for the same game add up.
    /// </summary>
    public void AddScore(int score)
    {
        string gameName = GetActualGameName(currentGame.name);

        if (scoreTracker.ContainsKey(gameName))
        {
            scoreTracker[gameName] += score;
        }
        else
        {
            scoreTracker.Add(gameName, score);
        }
    }

    /// <summary>
    /// Always adds to the overall tracker; a negative playerNo adds nothing per player.
    /// </summary>
    public void AddScore(int playerNo, int score)
    {
        AddScore(score);

        if(playerNo >= 0)
        {
            string gameName = GetActualGameName(currentGame.name);
            if (!scoreTrackerMP.ContainsKey(playerNo))
            {
                scoreTrackerMP.Add(playerNo, new Dictionary<string, int>());
            }

            if (!scoreTrackerMP[playerNo].ContainsKey(gameName))
            {
                scoreTrackerMP[playerNo].Add(GetActualGameName(gameName), 0);
            }
            scoreTrackerMP[playerNo][GetActualGameName(gameName)] += score;
        }
    }

    string GetActualGameName(string subGameName)
    {
        return InputManager.Instance.GetGameNameFromSub(subGameName);
    }

    /// <summary>
    /// Every call raises goldScore by the game's target plus its saved modifier; a missing modifier
    /// is stored in the save data as 0.
    /// </summary>
    GameObject LoadPrefab(string gameName)
    {
        if (SaveSystem.Instance != null)
        {
            SaveSystem.GameData sd = SaveSystem.Instance.GetSaveData();
            if(sd.scoreModifiers == null)
            {
                sd.scoreModifiers = new Dictionary<string, int>();
            }

            if(!sd.scoreModifiers.ContainsKey(gameName))
            {
                sd.scoreModifiers.Add(gameName, 0);
            }

            goldScore += InputManager.Instance.GetScoreTarget(gameName, true) + sd.scoreModifiers[gameName];
        } else
        {
            goldScore += InputManager.Instance.GetScoreTarget(gameName, true);
        }

        // The target and modifier use the name as given; only the prefab path uses the mapped
        // name.
        if (subgameSelection.ContainsKey(gameName))
        {
            gameName = subgameSelection[gameName];
            Debug.Log("Loading subgame: " + gameName);
        }

        // Resources.Load returns null when no prefab exists at this path.
        return Resources.Load<GameObject>("Gamepacks/" + gameName);
    }

    GameInstance InstantiateGame(string gameName)
    {
        GameObject prefab = LoadPrefab(gameName);

        if (prefab == null)
        {
            Debug.LogError("ERROR: Unable to find game: " + gameName);
            return null;
        }

        Debug.Log("Load: " + gameName);

        // Times played comes from the save data and defaults to 0 when there is no save, no table
        // or no entry.
        int timesPlayed = 0;
        SaveSystem.GameData sd = SaveSystem.Instance != null ? SaveSystem.Instance.GetSaveData() : null;
        if(sd != null)
        {
            if(sd.eachGamePlayed != null)
            {
                if(sd.eachGamePlayed.ContainsKey(gameName))
                {
                    timesPlayed = sd.eachGamePlayed[gameName];
                }
            }
        }

        // The copy is placed at z = 0 and keeps the prefab's name without the "(Clone)" suffix.
        GameObject ret = Instantiate(prefab);
        Vector3 ogPos = ret.transform.position;
        ogPos.z = 0;
        ret.transform.position = ogPos;
        ret.name = prefab.name;

        GameInstance gi = new GameInstance();
        gi.gameName = gameName;
        gi.instancedObj = ret;

        // Kept inactive until its Static countdown ends; DontRequireReceiver lets prefabs without
        // a Presetup handler load without error.
        ret.SetActive(false);
        ret.SendMessage("Presetup", SendMessageOptions.DontRequireReceiver);

        Game g = ret.GetComponent<Game>();
        g.numThisGamePlayed = timesPlayed;
        g.SetSubgame(timesPlayed);

        Debug.Log(timesPlayed);

        // Zero entries are created for both control numbers so each player has a total for every
        // loaded game even if they never score.
        if (isMultiplayer)
        {
            //give player control number to it
            if(scoreTrackerMP == null)
            {
                scoreTrackerMP = new Dictionary<int, Dictionary<string, int>>();
            }

            if (!scoreTrackerMP.ContainsKey(InputManager.Instance.leftControlNo))
            {
                scoreTrackerMP.Add(InputManager.Instance.leftControlNo, new Dictionary<string, int>());
            }

            if (!scoreTrackerMP.ContainsKey(InputManager.Instance.rightControlNo))
            {
                scoreTrackerMP.Add(InputManager.Instance.rightControlNo, new Dictionary<string, int>());
            }

            if (!scoreTrackerMP[InputManager.Instance.leftControlNo].ContainsKey(gameName))
            {
                scoreTrackerMP[InputManager.Instance.leftControlNo].Add(gameName, 0);
            }

            if (!scoreTrackerMP[InputManager.Instance.rightControlNo].ContainsKey(gameName))
            {
                scoreTrackerMP[InputManager.Instance.rightControlNo].Add(gameName, 0);
            }



            g = ret.GetComponent<Game>();
            if (g != null)
            {
                g.mpPlayerNo = InputManager.Instance.leftControlNo;
                g.mpScreenNo = 0;
            }
            // The same seed goes to both copies so the two players get the same layout.
            g.SetSeed(randomSeed);
            g.numThisGamePlayed = timesPlayed;

            Game gameP1 = g;

            // The second copy is offset by MPDistance on x and y so it does not overlap the first,
            // and gets a _P2 suffix.
            ret = Instantiate(prefab);
            ogPos = ret.transform.position;
            ogPos.z = 0;
            ogPos.y += MPDistance;
            ogPos.x += MPDistance;
            Debug.Log("SET DIST P2");
            ret.transform.position = ogPos;
            ret.name = prefab.name + "_P2";

            gi.instancedObjP2 = ret;
            ret.SetActive(false);
            ret.SendMessage("Presetup", SendMessageOptions.DontRequireReceiver);

            g = ret.GetComponent<Game>();
            if (g != null)
            {
                g.mpPlayerNo = InputManager.Instance.rightControlNo;
                g.mpScreenNo = 1;
            }
            g.SetSeed(randomSeed);
            g.numThisGamePlayed = timesPlayed;
            g.SetSubgame(timesPlayed);

            // Each copy holds a reference to the other.
            g.otherGameMP = gameP1;
            gameP1.otherGameMP = g;
        }
        else
        {

            // randomSeed is non-negative here only when deterministic mode set it.
            if (randomSeed >= 0)
            {
                ret.GetComponent<Game>().SetSeed(randomSeed);
            }
        }

        return gi;
    }

    /// <summary>
    /// Always leaves the state as Static with timer 1.0; Update lowers the timer by twice the frame
    /// time, so the static screen shows for about half a second.
    /// </summary>
    void SpawnNextGame()
    {
        System.GC.Collect();
        InputManager.StopAllAudio();

        state = State.Static;

        staticAudio.Play();

        timer = 1.0f;

        // curEvent 101 ignores gameRunOrder and makes a new instance from insaneSpeedRun every
        // time.
        if (curEvent == 101)
        {
			// Wrapping back to the start also raises insaneRunNo, which is passed on as the play
			// count and subgame below.
			if( idx >= insaneSpeedRun.Count )
            {
                //loop back count games
                idx = 0;
                //and upgrade speedrun bonus
                insaneRunNo++;
            }

            //remove the previous speedrun game
            if (lastSpeedRunInst != null)
            {
                Destroy(lastSpeedRunInst.gameObject);
                lastSpeedRunInst = null;
            }

            Time.timeScale = 0.0f;
            state = State.Static;

            curIdx = idx;
            idx++;

            // Like every LoadPrefab call, this also adds the game's target to goldScore.
            GameObject prefab = LoadPrefab(insaneSpeedRun[curIdx]);
            Debug.Log("Speedrun Load: " + insaneSpeedRun[curIdx]);


            if (prefab == null)
            {
                Debug.LogError("ERROR: Unable to find game: " + insaneSpeedRun[curIdx]);
                return;
            }

            GameObject ret = Instantiate(prefab);
            Vector3 ogPos = ret.transform.position;
            ogPos.z = 0;
            ret.transform.position = ogPos;
            ret.name = prefab.name;

            GameInstance gi = new GameInstance();
            gi.gameName = insaneSpeedRun[curIdx];
            gi.instancedObj = ret;

            ret.SetActive(false);
            ret.SendMessage("Presetup", SendMessageOptions.DontRequireReceiver);

            currentGame = gi.instancedObj.GetComponent<Game>();

            ret.GetComponent<Game>().numThisGamePlayed = insaneRunNo;
            ret.GetComponent<Game>().SetSubgame(insaneRunNo);

            lastSpeedRunInst = currentGame;
            return;
        }

        // The run order is used up: curEvent 100 starts again, and other events report and end.
        if (idx >= gameRunOrder.Count)
        {
            if( curEvent == 100 )
            {
                //loop back count games
                idx = 0;
				// Skips leading entries that are the same Game as the final one, so the loop does
				// not play it twice in a row.
				Game last = gameRunOrder[gameRunOrder.Count - 1].instancedObj.GetComponent<Game>();
				while (gameRunOrder[idx].instancedObj.GetComponent<Game>() == last)
				{
					idx++;
				}
            } else
            {
                UnityEngine.Random.InitState((int)System.DateTime.Now.Ticks);
                ReportScores();

                if (isMultiplayer)
                {
                    InputManager.Instance.lastScoreTrackerMP = scoreTrackerMP;
                    SceneManager.LoadScene("EndGameMP");
                }
                else
                {
                    SceneManager.LoadScene("EndGame");
                }

                return;
            }
        }

        // Counts each switch in the save data when a save system exists.
        if(SaveSystem.Instance != null)
        {
            SaveSystem.Instance.GetSaveData().numGameSwitches++;
        }

        // Freezes game time until Update sets the entry's speed when the static ends.
        Time.timeScale = 0.0f;
        state = State.Static;

        curIdx = idx;
        Debug.Log("CurIdx: " + curIdx);
		idx++;
        
        currentGame = gameRunOrder[curIdx].instancedObj.GetComponent<Game>();
        if(currentGame != null)
        {
            Debug.Log("RUN ITER: " + gameRunOrder[curIdx].runIdx + " / " + (usedRunIterations - 1));
            // Passes the round index and whether it is the last round.
            currentGame.SetupNextIteration(gameRunOrder[curIdx].runIdx, gameRunOrder[curIdx].runIdx == usedRunIterations - 1);
        }

        //P2
        if (gameRunOrder[curIdx].instancedObjP2 != null)
        {
            currentGameP2 = gameRunOrder[curIdx].instancedObjP2.GetComponent<Game>();
            // Only player one's music plays.
            currentGameP2.bgm.gameObject.SetActive(false); //disable its music
            if(currentGameP2 != null)
            {
                Debug.Log("RUN ITER P2: " + gameRunOrder[curIdx].runIdx + " / " + (usedRunIterations - 1));
                currentGameP2.SetupNextIteration(gameRunOrder[curIdx].runIdx, gameRunOrder[curIdx].runIdx == usedRunIterations - 1);
            }
        }
    }

    /// <summary>
    /// True only for events 2, 3 and 4.
    /// </summary>
    public bool IsDoubleScoreMultiplier()
    {
        return curEvent == 2 ||
            curEvent == 3 ||
            curEvent == 4;
    }

    /// <summary>
    /// Hands the trackers to InputManager so the end scene can read them; multiplayer passes only
    /// the per-player tracker.
    /// </summary>
    public void ReportScores()
	{
        Debug.Log("SCORE RESULTS:" + scoreTracker.Count);
        foreach (var v in scoreTracker)
        {
            Debug.Log("SCORE: " + v.Key + " " + v.Value);
        }

        foreach (var v in scoreTrackerMP)
        {
            foreach (var v2 in v.Value)
            {
                Debug.Log("SCORE P+"+ v.Key + ": " + v2.Key + " " + v2.Value);
            }
        }

        if (isMultiplayer)
        {
            InputManager.Instance.lastScoreTrackerMP = scoreTrackerMP;
        }
        else
        {
            InputManager.Instance.lastScoreTracker = scoreTracker;
        }
    }

	/// <summary>
	/// Runs the state machine and then redraws the progress bars, trophies and digits every frame
	/// it is not paused.
	/// </summary>
	void Update ()
	{
		if( mpGameScreen != null)
		{
			//resize the main screen to fit the monitor's aspect ratio
			float r = ((float)Screen.width / Screen.height);
			r = r / (16.0f / 9.0f);
			// Rescales only when the ratio changes.
			if (Mathf.Abs(prevAspect - r) > float.Epsilon)
			{
				prevAspect = r;
				Debug.Log("Aspect Ratio change from 16:9: " + r);
				if (r < 0.98f)
				{
					//screen is too tall! apply hack here
					mpGameScreen.localScale = Vector3.one * r;
				}
			}
		}

		// While paused nothing advances, including the HUD.
		if ( pauseMenu.gameObject.activeSelf )
		{
			return;
		} 

		// Unscaled time is used because timeScale is 0 during Static; the 0.1 cap keeps a long
		// frame from skipping most of a countdown.
		float dt = Mathf.Min(0.1f, Time.unscaledDeltaTime);
		switch (state)
		{
			case State.Static:
				timer -= dt * 2;

				// The game is shown only once the countdown falls below zero; on the same frame
				// Play begins.
				bool active = timer < 0.0f;
				if (timer < 0.0f)
				{
					state = State.Play;
					timer = UnityEngine.Random.Range(timeBetweenMin, timeBetweenMax);

					if( curEvent == 101 )
                    {
						// Every curEvent 101 entry has speed 2.0, so entry 0 gives the speed for
						// each endless game.
						Time.timeScale = gameRunOrder[0].gameSpeed;
					}
					else
                    {
						Time.timeScale = gameRunOrder[curIdx].gameSpeed;
					}

					staticAudio.Stop();
				}

                // Set on every Static frame: the game is hidden and the static screen shown until
                // active turns true.
                if( curEvent == 101 )
                {
                    currentGame.gameObject.SetActive(active);
                } else
                {
					gameRunOrder[curIdx].instancedObj.SetActive(active);

					if (gameRunOrder[curIdx].instancedObjP2 != null)
					{
						gameRunOrder[curIdx].instancedObjP2.SetActive(active);
					}
				}
                staticScreen.SetActive(!active);

                // Multiplayer keeps the main camera on and toggles the split game screens; single
                // player turns the main camera off while the game plays.
                if(isMultiplayer)
                {
                    mainCamera.SetActive(true);
                    gameScreens.SetActive(active);
                }
                else
                {
                    mainCamera.SetActive(!active);
                }

                break;
			case State.Play:
				timer -= dt;

				// Time adds up only while score is below the target; reaching it freezes play,
				// stops the music and records the time.
				if(curEvent == 100 ||
            curEvent == 101 )
                {
                    if (score < speedRunTargetScore)
                    {
                        curTime += dt;
                        Debug.Log(curTime);
                    }
                    else
                    {
                        timer = 10;
                        timer2 = 0;
                        Time.timeScale = 0.0f;
                        currentGame.bgm.Stop();
                        state = State.EndSpeedRun;
                        InputManager.PlaySFX(finishAudio, true);
                        speedRunFinishHUD.SetActive(true);
                        speedRunTimer = curTime;
                        speedRunTimeTarget = timeTarget;
                    }
                }

				if (isMultiplayer)
				{
					if (timer < 2.0f && currentGame != null)
					{
						// (int)(timer * 3) % 2 switches every third of a second: timer 1.9 gives 5
						// (shown) and 1.6 gives 4 (hidden).
						flashProgress.SetActive( (int)(timer * 3) % 2 == 1 );
						flashProgress2.SetActive((int)(timer * 3) % 2 == 1);
					}

					// Moves on when time runs out, when either player forces it on the first
					// entry, or when both players force it.
					if (timer < 0.0f ||
						(currentGame != null && (currentGame.ForcedProceedToNextGame() || currentGameP2.ForcedProceedToNextGame()) && curIdx == 0) ||
						(currentGame != null && currentGame.ForcedProceedToNextGame() && currentGameP2.ForcedProceedToNextGame()))
					{
						GoToNextGame();
					}
				}
				else
				{
					if (timer < 2.0f && currentGame != null && currentGame.CanProceedToNextGame())
					{
						flashProgress.SetActive((int)(timer * 3) % 2 == 1);
						flashProgress2.SetActive((int)(timer * 3) % 2 == 1);
					}

					// Moves on when time is up and the game allows it, or at once when the game
					// forces it.
					if ((timer < 0.0f && (currentGame == null || currentGame.CanProceedToNextGame())) || (currentGame != null && currentGame.ForcedProceedToNextGame()))
					{
						GoToNextGame();
					}
				}
				break;
            case State.EndSpeedRun:
                {
                    // Unscaled time is used because timeScale was set to 0 on entering this state.
                    timer2 += Time.unscaledDeltaTime;
                    if(timer2 >= 2.0f)
                    {
                        SceneManager.LoadScene("EndGame");
                        Time.timeScale = 1.0f;
                    }
                }
                break;
		}

		// Share of entries already finished: idx 4 of 12 entries gives 3/12 = 0.25.
		raceProgress.localScale = new Vector3(Mathf.Clamp01((idx - 1 + (finished ? 1 : 0)) / (float)gameRunOrder.Count), 1, 1);

		float m = 1.0f;
		int t = 0;

		// m is the fill within the current tier: with targets 2700/4000/5400 and score 4700,
		// silver is reached and m = 700 / 1400 = 0.5.
		if ( score >= scoreTargets[2] )
        {
			trophyImage.sprite = trophies[2];
			trophyImage.enabled = true;
			m = 1.0f;
			t = 3;
		}
		else if ( score >= scoreTargets[1] )
        {
			trophyImage.sprite = trophies[1];
			trophyImage.enabled = true;
			m = (float)(score - scoreTargets[1]) / (scoreTargets[2] - scoreTargets[1]);
			t = 2;
		}
		else if ( score >= scoreTargets[0] )
        {
			trophyImage.sprite = trophies[0];
			trophyImage.enabled = true;

			m = (float)(score - scoreTargets[0]) / ( scoreTargets[1] - scoreTargets[0] );
			t = 1;
		}
		else
        {
			trophyImage.enabled = false;
			m = (float)(score) / (scoreTargets[0]);
		}

		trophyValue = t;

		trophyProgress.localScale = new Vector3(m, 1, 1);

        // Time tiers: within timeTarget is gold, up to 1.5x is silver, up to 2x is bronze, and
        // beyond that no trophy.
        if(curEvent == 100 || curEvent == 101)
        {
            float timerScale = 0;
            if (curTime <= timeTarget)
            {
                timerScale = curTime / (float)timeTarget;
                speedRunTrophyImage.sprite = trophies[2];
                t = 3;
                speedRunTrophyImage.enabled = true;
            }
            else if (curTime <= timeTarget * 1.5f)
            {
                // With timeTarget 120 and curTime 150, timerScale = 30 / 60 = 0.5, so the bar
                // shows half.
                timerScale = ((curTime - timeTarget) / ((float)timeTarget * 0.5f));
                speedRunTrophyImage.sprite = trophies[1];
                t = 2;
            }
            else if (curTime <= timeTarget * 2.0f)
            {
                timerScale = ((curTime - timeTarget * 1.5f) / ((float)timeTarget * 0.5f));
                speedRunTrophyImage.sprite = trophies[0];
                t = 1;
            }
            else
            {
                timerScale = 0;
                t = 0;
                speedRunTrophyImage.enabled = false;
            }

            trophyValue = t;

            speedRunTrophyProgress.localScale = new Vector3(1.0f - timerScale, 1, 1);
            speedRunRaceProgress.localScale = new Vector3(Mathf.Clamp01((float)score / speedRunTargetScore), 1, 1);

            // Packs the time as minutes and seconds in four digits: 125 seconds gives 5 + 2 * 100
            // = 205, shown as 02:05.
            int timer = ((int)curTime % 60) + (((int)curTime / 60) * 100);
            int i = 0;

            //4 digits
            if (timer > 9959)
            {
                // Caps the display at 99:59.
                timer = 9959;
            }

            long timeDigits = timer;

            // Image 0 takes the lowest digit; each step divides by ten.
            for (; i < speedRunTimerImages.Length; i++)
            {
                long digit = (timeDigits % 10);
                speedRunTimerImages[i].sprite = scoreSprites[digit];

                timeDigits /= 10;
            }
        }

        // Digits beyond the number of score images are not shown.
        long scoreDigits = score;
		for ( int i = 0; i < scoreImages.Length; i++)
		{
			long digit = (scoreDigits % 10); //scale 10, 100, 1000, 10,000
			scoreImages[i].sprite = scoreSprites[digit];

			scoreDigits /= 10;
		}
	}

	/// <summary>
	/// Hides the finished entry, freezes time and spawns the next one. The static screen and flash
	/// changes come after SpawnNextGame, on the same frame.
	/// </summary>
	void GoToNextGame()
	{
		InputManager.StopAllAudio();
		state = State.Static;


		timer = 1.0f;


        // curEvent 101 instances are destroyed in SpawnNextGame instead.
        if (curEvent != 101)
        {
            gameRunOrder[curIdx].instancedObj.SetActive(false);
            if (gameRunOrder[curIdx].instancedObjP2 != null)
            {
                gameRunOrder[curIdx].instancedObjP2.SetActive(false);
            }
        }

		Time.timeScale = 0.0f;

		SpawnNextGame();

		staticScreen.SetActive(true);
		flashProgress.SetActive(false);
		flashProgress2.SetActive(false);
	}

    /// <summary>
    /// Pauses only during Play and only when the menu is not already open; it passes the game
    /// camera to the menu and hides the HUD canvas.
    /// </summary>
    public override void PauseButtonPressed()
    {
        base.PauseButtonPressed();

        //if playing...
        if (state == State.Play && !pauseMenu.gameObject.activeSelf)
        {
            //PAUSE
            pauseMenu.Pause(gameObject, currentGame.cam.gameObject);
			currentGame.bgm.Pause();
			canvas.SetActive(false);
		}
    }

    /// <summary>
    /// Restores the music and HUD canvas that PauseButtonPressed turned off.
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
