/*
 * Runs an arcade-style run of levels as a state machine stepped once per frame: title screen,
 * optional intro, start screen, play, death and game over, level finish with a time-to-score
 * count, and an end screen after the last level. Awake sets up the game and arcadeBase, and Update
 * advances `state`, doing nothing further while arcadeBase reports a pause. SetupGame builds a
 * level only when the current entry differs from the last one built, spawning a player copy,
 * seeding the game's random source and sending a SetupGamePackage. SetupStartScreen then chooses
 * screens, arcade state and music by progressionType, while lives and the success flag are shared
 * through MainArcadeSystem statics.
 */
using UnityEngine;
using TMPro;

public class GeneralArcade : MonoBehaviour
{
	/// <summary>
	/// The value held in `state` selects which branch of Update's switch runs each frame.
	/// </summary>
	public enum GameState
	{
		TitleScreen,
		TitleScreenWaitSFX,
		StartScreen,
		IntroScreen,		
		GameoverScreen,
		Playing,
		PlayingNoMusic,
		ToRestart,
		Dead,
		GameOver,
		FinishedLevel,
		FinishedLevelTimeCount,
		EndScreen
	};

	/// <summary>
	/// Chooses how SetupStartScreen leads into play: the intro is shown only on the first screen,
	/// the paused variant holds play until the start-screen timer runs out, and the last skips the
	/// start screen and builds the level at once.
	/// </summary>
	public enum ProgressionType
	{
		PreGameScreenPaused,
		IntroAndPreGameScreen,		
		StartGameRightAway
	};

	public bool PlayStartMusicAfterLevelComplete = true;
	public bool PauseWhenStageComplete = true;
	public bool hideHUDOnGameOver = true;
	public bool timerEndsPlayer = true;

	public float startScreenTime = 3.0f;
	public float introScreenTime = 2.0f;
	public float finishLevelTime = 3.0f;
	public float gameOverTime = 3.5f;

	public int maxLives = 5;
    public int startingLives = 3;
    private int numLives = 3;
    public float deadTimerWait = 1.2f;
    public bool gameOverOnNoLives = true;

	public int bonusFinishScore = 10000;

	public ProgressionType progressionType;

	[System.Serializable]
	public class Level
	{
		public string levelName;
		public int gameLevelIdx;	// is passed to the game
		public int param1;
		public int param2;
		public int param3;
		public GameObject objToEnable;
		public int timer;
		/// <summary>
		/// Defaults to 20, the same index Awake hands to InputManager before any level is built.
		/// </summary>
		public int gameplayLevelIdx = 20;
		public AudioClip music;
		public AudioClip fastmusic;
		public bool giveHeartOnFinish;
	};
	/// <summary>
	/// SendMessage carries a single argument, so the level fields, this component and the spawned
	/// player are bundled here.
	/// </summary>
	public class SetupGamePackage
	{
		public GeneralArcade generalArcade;
		public GameObject player;
		public int levelIdx;
		public int levelNo;
		public int param1;
		public int param2;
		public int param3;
		public int timer;
	};

	public ArcadeBase arcadeBase;

	public System.Collections.Generic.List<Level> levels;

	public Game game;

	public Camera cam;

	public UIFlashing freePlayFlashing;

	public GameObject titleScreen;
	public GameObject introScreen;
	public GameObject startScreen;
	public GameObject levelCompleteScreen;
	public GameObject endScreen;

	public AudioSource music;

	public GameObject playerBase;

	public GameObject gameOver;

	public AudioClip pressStartSFX;
	public AudioClip startLevelMusic;
	public bool startLevelMusicLooping;
	public AudioClip gameOverMusic;
	public AudioClip finishLevelMusic;
	public AudioClip finishGameMusic;

	public AudioClip lifeUpAudio;

	public TextMeshProUGUI levelName;
	public TextMeshProUGUI additionalText1;
	public TextMeshProUGUI additionalText2;

	public GameObject additionalText2Display;

	public CutScene introCutscene;

	public AudioSource musicToReflect;

	public bool QuantityFinishesGame = false;

    public GameObject canvasOverlay;

	GameState state;
	/// <summary>
	/// `level` is the entry for curLevel; `levelSetup` is the last entry SetupGame actually built,
	/// used as its rebuild guard and for timer checks.
	/// </summary>
	Level level;
	Level levelSetup;
	GameObject player;

	/// <summary>
	/// Shared by whichever screen state is active: it counts down on intro, start and title-wait,
	/// and counts up in the dead, game-over, restart and finish states.
	/// </summary>
	float timer;

	/// <summary>
	/// Kept so RestartGame can reseed with the same value and replay the same random sequence.
	/// </summary>
	int randSeed;

	Vector3 camOrigin;

	/// <summary>
	/// Remembers the last level track, used as the fallback for levels without their own music.
	/// </summary>
	AudioClip curMusic;

	int curLevel;

	float text2duration;

	/// <summary>
	/// Set only when Update itself paused playing music, so only music that was playing gets
	/// resumed.
	/// </summary>
	private bool restartMusicFromPause = false;

	/// <summary>
	/// Starts on the title screen at level 0 with the player template hidden, so only the copies
	/// made by SetupGame are active players.
	/// </summary>
	void Awake()
	{
		game.SetSubgame(0);
		game.subGameNo = 0;
		curMusic = music.clip;

		InputManager.Instance.SetGameplayLevelIndex(20);

		camOrigin = cam.transform.position;

		arcadeBase.Initialize(startingLives, true, true);
		arcadeBase.SetTimer(60);

		startScreen.SetActive(false);
		titleScreen.SetActive(true);

		curLevel = 0;

		if (playerBase != null)
			playerBase.SetActive(false);

		arcadeBase.SetGame(game, this.gameObject);
    }

    public void PauseGame()
    {
    	music.Pause();
    	canvasOverlay.SetActive(false);
    }

    public void UnpauseGame()
    {
    	music.Play();
    	canvasOverlay.SetActive(true);
    }

	/// <summary>
	/// Update counts the duration down and hides the text early once the state leaves Playing.
	/// </summary>
	public void SetAdditionalText2Text(string text, float duration = 2.0f)
	{
		additionalText2.text = text;
		additionalText2Display.SetActive(true);
		text2duration = duration;
	}

	/// <summary>
	/// firstScreen is false after restarts and level changes; with IntroAndPreGameScreen and
	/// firstScreen true, the intro shows for introScreenTime (2.0 s by default).
	/// </summary>
	void SetupStartScreen(bool firstScreen = true)
	{
		if (levelCompleteScreen != null)
			levelCompleteScreen.SetActive(false);

		level = levels[curLevel];

		state = GameState.StartScreen;
		startScreen.SetActive(true);
		titleScreen.SetActive(false);

		arcadeBase.SetTimer(level.timer);

		if (levelName != null)
			levelName.text = level.levelName;

		timer = startScreenTime;

		switch (progressionType)
		{
			case ProgressionType.IntroAndPreGameScreen:
				if (firstScreen)
				{
					state = GameState.IntroScreen;
					arcadeBase.SetState(ArcadeBase.FullArcadeState.GamePaused);
					introScreen.SetActive(true);
					startScreen.SetActive(false);
					timer = introScreenTime;
				} else {
					state = GameState.StartScreen;
					introScreen.SetActive(false);
					startScreen.SetActive(true);
					timer = startScreenTime;
					// get from state of whether or not there's a timer going

					if (levelSetup.timer <= 0)
						arcadeBase.SetState(ArcadeBase.FullArcadeState.GamePlayingNoTimer);
					else 
						arcadeBase.SetState(ArcadeBase.FullArcadeState.GamePlayingTimerCountWithCounter);
				}
				break;
			case ProgressionType.PreGameScreenPaused:
				arcadeBase.SetState(ArcadeBase.FullArcadeState.GamePaused);
				break;
			case ProgressionType.StartGameRightAway:
				startScreen.SetActive(false);
				state = GameState.Playing;
				SetupGame();

				if (levelSetup.timer <= 0)
					arcadeBase.SetState(ArcadeBase.FullArcadeState.GamePlayingNoTimer);
				else 
					arcadeBase.SetState(ArcadeBase.FullArcadeState.GamePlayingTimerCountWithCounter);

				StartGameMusic();
				break;
		}


		// On the first screen, or when PlayStartMusicAfterLevelComplete is set, the start jingle
		// replaces any level music chosen above.
		if (firstScreen || PlayStartMusicAfterLevelComplete)
		{
			music.loop = startLevelMusicLooping;
			music.clip = startLevelMusic;
			music.Play();
		} else {
			StartGameMusic();
		}
	}	

    /// <summary>
    /// From the title with StartGameRightAway, SetupStartScreen calls this and the title branch
    /// calls it again; the guard below makes the second call do nothing.
    /// </summary>
    void SetupGame()
    {
    	level = levels[curLevel];

    	if (level != levelSetup)
    	{
	    	for (int i = 0; i < levels.Count; i ++)
	    	{
	    		// Enables only the current level's object and disables every other level's object.
	    		if (levels[i].objToEnable != null)
		    		levels[i].objToEnable.SetActive(i == curLevel);
		    }

	    	if (player != null)
	    		Destroy(player);

	    	if (playerBase != null)
	    	{
	    		player = Utils.Spawn(playerBase, playerBase.transform.parent, playerBase.transform.position);
	    		player.SetActive(true);
	    		playerBase.SetActive(false);
	    	}

	    	cam.transform.position = camOrigin;

			randSeed = Random.Range(0, 78329832);
			game.SetSeed(randSeed);
			game.ResetRandomIndex();

			levelSetup = level;

			SetupGamePackage package = new SetupGamePackage();

			package.generalArcade = this;
			package.player = player;
			package.levelIdx = level.gameLevelIdx;
			package.levelNo = curLevel;
			package.param1 = level.param1;
			package.param2 = level.param2;
			package.param3 = level.param3;
			package.timer = level.timer;

			InputManager.Instance.SetGameplayLevelIndex(level.gameplayLevelIdx);

			// DontRequireReceiver keeps this from raising an error when nothing on the game object
			// handles the message.
			game.gameObject.SendMessage("SetupArcadeGame", package, SendMessageOptions.DontRequireReceiver);

			// Clears the flag so a finish left over from the previous level cannot end the new one
			// on its first frame.
			MainArcadeSystem.arcadeSuccessFinish = false;
		}
    }

    /// <summary>
    /// Returns without calling Play when the wanted clip is already assigned, so a running track is
    /// not restarted.
    /// </summary>
    void StartGameMusic()
    {
		music.loop = true;
		if (level.music != null)
		{
			if (music.clip == level.music)
				return;
			music.clip = level.music;
			curMusic = level.music;
		} else {
			if (music.clip == curMusic)
				return;
			music.clip = curMusic;
		}
		music.Play();
	}

	/// <summary>
	/// Called every frame under 30 seconds; the clip comparison keeps the fast track from
	/// restarting each frame.
	/// </summary>
	void CheckFastGameMusic()
	{
		if (level.fastmusic != null)
		{
			if (music.clip != level.fastmusic)
			{
				music.clip = level.fastmusic;
				music.loop = true;
				music.Play();
			}
		}
	}

	/// <summary>
	/// Rebuilds the same level in place with the saved seed, without going through SetupGame's
	/// rebuild guard.
	/// </summary>
	void RestartGame()
    {
    	if (player != null)
    		Destroy(player);
    	cam.transform.position = camOrigin;
		game.SetSeed(randSeed);
		game.ResetRandomIndex();
    	if (playerBase != null)
    	{
    		player = Utils.Spawn(playerBase, playerBase.transform.parent, playerBase.transform.position);
    	}
	}

   /// <summary>
   /// Acts only from the playing states, so repeated calls, such as Quantity staying at zero, take
   /// effect once before `state` moves to FinishedLevel.
   /// </summary>
   public void FinishLevel()
    {
    	if (state == GameState.Playing || state == GameState.PlayingNoMusic)
    	{
    		if (PauseWhenStageComplete)
    			arcadeBase.SetState(ArcadeBase.FullArcadeState.GamePaused);
    		else
    			arcadeBase.SetState(ArcadeBase.FullArcadeState.GamePlayingNoTimer);


	    	state = GameState.FinishedLevel;
	    	timer = 0.0f;
			music.clip = finishLevelMusic;
			music.loop = false;
	    	music.Play();

			if (levelCompleteScreen != null)
				levelCompleteScreen.SetActive(true);
		}
    }

    #region life up

    /// <summary>
    /// Capped at maxLives: with maxLives 5 and 5 lives, nothing changes and no sound plays.
    /// </summary>
    public void LifeUp()
    {
    	if (MainArcadeSystem.numLives < maxLives)
    	{
    		MainArcadeSystem.numLives ++;
            InputManager.PlaySFX(lifeUpAudio, true);
    	}
    }

    #endregion

    #region Stop music, Start Music

    /// <summary>
    /// In PlayingNoMusic, Update keeps the music stopped each frame and skips the level-music
    /// restart.
    /// </summary>
    public void StopMusicStopTimer()
    {
    	music.clip = null;
		music.Stop();
        arcadeBase.SetState(ArcadeBase.FullArcadeState.GamePlayingNoTimer);
    	state = GameState.PlayingNoMusic;
    }

    public void PlayStartMusic()
    {
    	music.Stop();
		music.clip = startLevelMusic;
		music.loop = false;
    	music.Play();
    }

    #endregion

    void Update()
    {
    	// While paused, nothing else in Update runs, including every screen timer.
    	if (arcadeBase.gamePaused)
    	{
    		if (music.isPlaying)
	    	{
	    		restartMusicFromPause = true;
				music.Pause();  		
	    	}
    		return;
    	}

    	if (restartMusicFromPause)
    	{
			music.UnPause();  		
			restartMusicFromPause = false;
    	}

    	if (text2duration > 0)
    	{
    		text2duration -= Time.deltaTime;
    		// PlayingNoMusic also counts as not Playing, so the text is hidden at once there.
    		if (state != GameState.Playing || text2duration <= 0)
    			additionalText2Display.SetActive(false);
    	}

		// held is kept in a field and passed by reference so the helper can carry button state
		// across frames.
		bool press = Utils.ButtonPressedThisFrame(-1, ref held);

    	switch (state)
    	{
    		case GameState.TitleScreen:
    			titleScreen.SetActive(true);
    			if (press)
    			{
    				if (pressStartSFX != null)
    				{
    					// Gives the start sound one second before leaving the title, and speeds up
    					// the flashing text meanwhile.
    					timer = 1.0f;
	    				InputManager.PlaySFX(pressStartSFX, false);

	    				freePlayFlashing.timeBetween = 0.1f;

	    				state = GameState.TitleScreenWaitSFX;
					} else {
						SetupStartScreen();
						SetupGame(); // preload in the case of a RestartGame()
	    				arcadeBase.SetHUDState(true);	    				
					}
    			}
				break;

			case GameState.TitleScreenWaitSFX:
				// Unscaled time keeps the screen timers running regardless of Time.timeScale.
				timer -= Time.unscaledDeltaTime;
				if (timer < 0)
				{
					SetupStartScreen();
					SetupGame(); // preload in the case of a RestartGame()
    				arcadeBase.SetHUDState(true);
				}
				break;

    		case GameState.IntroScreen:
    			timer -= Time.unscaledDeltaTime;
				if (press) // skip over the cut scene
					timer = -0.01f;

    			// When introCutscene is set, only IsDone ends the intro, so the timer and the skip
    			// press have no effect.
    			if ((introCutscene != null && introCutscene.IsDone()) ||
    				(introCutscene == null && timer < 0))
    			{
	    			state = GameState.StartScreen;
					introScreen.SetActive(false);
					startScreen.SetActive(true);
		    		timer = startScreenTime;
		    		// get from state of whether or not there's a timer going
					if (levelSetup.timer <= 0)
						arcadeBase.SetState(ArcadeBase.FullArcadeState.GamePlayingNoTimer);
					else 
						arcadeBase.SetState(ArcadeBase.FullArcadeState.GamePlayingTimerCountWithCounter);

		    		StartGameMusic();
		    	}
				break;

    		case GameState.StartScreen:
	    		timer -= Time.unscaledDeltaTime;
    			if (timer < 0)
    			{
 	    			state = GameState.Playing;
    				startScreen.SetActive(false);
    				// is there a timer?
					if (levelSetup.timer <= 0)
						arcadeBase.SetState(ArcadeBase.FullArcadeState.GamePlayingNoTimer);
					else if (!timerEndsPlayer)
						arcadeBase.SetState(ArcadeBase.FullArcadeState.GamePlayingTimerCount);
					else 
						arcadeBase.SetState(ArcadeBase.FullArcadeState.GamePlayingTimerCountWithCounter);

					// The other progression types already started level music when entering the
					// start screen.
					if (progressionType == ProgressionType.PreGameScreenPaused)
		    			StartGameMusic();
    			}
				break;
    		case GameState.Playing:
   			case GameState.PlayingNoMusic:
    			// A timeout ends the player only for levels with a timer and only when
    			// timerEndsPlayer is set.
    			if (arcadeBase.timer <= 0 && levelSetup.timer > 0 && timerEndsPlayer)
    			{
	     			game.gameObject.SendMessage("ArcadeTimeOver", null, SendMessageOptions.DontRequireReceiver);
					state = GameState.Dead;
	    			timer = 0.0f;
	    		}

	    		if (levelSetup.timer > 0 && arcadeBase.timer < 30)
	    		{
	    			CheckFastGameMusic();
	    		}

	    		if (MainArcadeSystem.numLives <= 0 && gameOverOnNoLives)
	    		{
					state = GameState.Dead;
	    			timer = 0.0f;
    			}

    			if (state == GameState.PlayingNoMusic)
    			{
					if (music.isPlaying)
						music.Stop();
    			} else {
					if (!music.isPlaying)
						StartGameMusic();

					// Mirrors another audio source: whenever its clip differs, this source
					// switches to it and plays.
					if (musicToReflect != null)
					{
						if (musicToReflect.clip != music.clip)
						{
							music.Stop();
							music.clip = musicToReflect.clip;
							music.Play();
						}
					}
				}

	    		if (QuantityFinishesGame)
	    		{
	    			if (ArcadeBase.Quantity <= 0)
	    				FinishLevel();
	    		}

	    		// The flag is consumed here so it triggers one finish.
	    		if (MainArcadeSystem.arcadeSuccessFinish)
	    		{
	    			MainArcadeSystem.arcadeSuccessFinish = false;
	    			FinishLevel();
	    		}


				break;

			// Waits a fixed 1.2 seconds, then rebuilds the level and shows the start screen
			// without the intro.
			case GameState.ToRestart:
				timer += Time.unscaledDeltaTime;
				if (timer >= 1.2f)
				{
    				RestartGame();
    				SetupStartScreen(false);
    				music.Stop();
				}

	    		break;

			// After deadTimerWait, switches to the game-over music and hides the player and the
			// level's object before counting toward gameOverTime.
			case GameState.Dead:
				timer += Time.unscaledDeltaTime;
				if (timer >= deadTimerWait)
				{
					arcadeBase.SetHUDState(!hideHUDOnGameOver);
					gameOver.SetActive(true);

					music.Stop();
					music.clip = gameOverMusic;
					music.loop = false;
					music.Play();

					timer = 0.0f;
					state = GameState.GameOver;

					if (player != null)
						player.gameObject.SetActive(false);

					if (level.objToEnable != null)
						level.objToEnable.SetActive(false);
				}
				break;

 			case GameState.GameOver:
 				arcadeBase.SetState(ArcadeBase.FullArcadeState.GamePaused);
				timer += Time.unscaledDeltaTime;
				if (timer >= gameOverTime)
				{
					arcadeBase.EndArcadeGame();
				}
				break;


			// With finishLevelTime 3, after 3 seconds a timed level with timerEndsPlayer goes to
			// the timer count, and any other level advances.
			case GameState.FinishedLevel:
				timer += Time.unscaledDeltaTime;
				if (timer >= finishLevelTime)
				{
					if (level.timer > 0 && timerEndsPlayer)
					{
						arcadeBase.SetState(ArcadeBase.FullArcadeState.DepleteTimerForScore);
						state = GameState.FinishedLevelTimeCount;
						timer = 0;
					} else
						NextLevel();
				}
				break;

			case GameState.FinishedLevelTimeCount:
				if (arcadeBase.GetState() == ArcadeBase.FullArcadeState.TimerDepleteDone)
				{
					// A timer of zero marks the first frame after depletion: the heart is given
					// once, and setting 0.0001 keeps it from repeating before the one-second wait.
					if (timer <= 0)
					{
						if (level.giveHeartOnFinish && MainArcadeSystem.numLives < maxLives)
						{
							MainArcadeSystem.numLives ++;
                   			InputManager.PlaySFX(lifeUpAudio, true);
						}
						timer = 0.0001f;

					}
					// Lives below zero are reset to 1 before moving on.
					if (MainArcadeSystem.numLives < 0)
						MainArcadeSystem.numLives = 1;
					timer += Time.unscaledDeltaTime;
					if (timer >= 1)
					{
						NextLevel();
					}
				}
				break;

			case GameState.EndScreen:
				if (press)
				{
					arcadeBase.EndArcadeGame();
				}
				break;

			case GameState.GameoverScreen:
				break;
			}
	}

	/// <summary>
	/// With 3 levels and curLevel 2, curLevel becomes 3, which is at least Count, so the end screen
	/// shows and the bonus score is added.
	/// </summary>
	void NextLevel()
	{
		curLevel ++;
		if (curLevel >= levels.Count)
		{
			music.clip = finishGameMusic;
			music.loop = false;
			music.Play();
			startScreen.SetActive(false);
			state = GameState.EndScreen;
			endScreen.SetActive(true);
			arcadeBase.SetHUDState(false);
			arcadeBase.GameFinished();
			InputManager.Instance.AddScore(-1, null, bonusFinishScore, false, false);
		} else {
			SetupGame();
			SetupStartScreen(false);
		}
	}

	/// <summary>
	/// Only reacts in Playing, so a call during PlayingNoMusic or any screen state changes nothing.
	/// </summary>
	public void SetGameOver()
	{
		if (state == GameState.Playing)
		{
			state = GameState.Dead;
			timer = 0;
		}
	}

	/// <summary>
	/// Starts true, so the button counts as already held on the first frame.
	/// </summary>
	private bool held = true;
}
