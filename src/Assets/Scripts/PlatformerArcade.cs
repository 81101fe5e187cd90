/*
 * Runs a platformer arcade mode as a state machine in Update: a title, a 2 s start card showing
 * world, level and lives, and timed play. A completed level leads to a sequence that drains the
 * remaining timer into score before the next level. Awake generates the first level from a random
 * seed and spawns the player. SetupGame swaps in a new level's tilemap and player, and RestartGame
 * rebuilds the current level from the stored seed after a timeout. FinishLevel is public and is
 * the only path into the finishing states.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using UnityEngine.UI;


public class PlatformerArcade : MonoBehaviour
{
    public ArcadeBase arcadeBase;
    
    [System.Serializable]
    public class PlatformerLevel
    {
        public int worldNo;
        public int levelNo;
        public GenerateTilemaps tilemap;
        public int timer;
        public AudioClip music;
    }
    public List<PlatformerLevel> levels;
    public Game game;
    public Camera cam;
    public GameObject titleScreen;
    public GameObject startScreen;
    public GameObject endScreen;
    public Image worldNo;
    public Image levelNo;
    public Image livesNo;
    public AudioSource music;
    public GameObject playerBase;
    public PlatformerCharacter character;
    public GameObject gameOver;
    public AudioClip gameOverMusic;
    public AudioClip finishLevelMusic;

    public GameObject canvasOverlay;

    int numLives = 3;
    GameState state;
    PlatformerLevel level;
    /// <summary>
    /// The level whose tilemap is currently generated; SetupGame compares against it before
    /// rebuilding.
    /// </summary>
    PlatformerLevel levelSetup;
    GameObject player;

    /// <summary>
    /// Counts down on the start card and counts up in the restart, death, game-over and finishing
    /// states.
    /// </summary>
    float timer;
    /// <summary>
    /// Stored so a restart regenerates the same layout.
    /// </summary>
    int randSeed;

    Vector3 camOrigin;

	/// <summary>
	/// The last non-null level music, reused for levels without a clip and looped on the end
	/// screen.
	/// </summary>
	AudioClip curMusic;

    int curLevel;

    bool held=true;

    void Awake()
    {
		curMusic = music.clip;
        InputManager.Instance.SetGameplayLevelIndex(100);
        camOrigin = cam.transform.position;

        arcadeBase.Initialize(3, true, true);
        arcadeBase.SetTimer(60);
        startScreen.SetActive(false);
        titleScreen.SetActive(true);

        curLevel = 0;
        for (int i = 0; i < levels.Count; i++)
        {
            levels[i].tilemap.gameObject.SetActive(i == curLevel);
        }
        level = levels[curLevel];
        // Seeding and resetting the random index before GenerateMap makes the layout depend only
        // on randSeed.
        randSeed = Random.Range(0, 78329832);
        game.SetSeed(randSeed);
        game.ResetRandomIndex();
        level.tilemap.GenerateMap();
        level.tilemap.gameObject.SetActive(true);

        levelSetup = level;

        player = Utils.Spawn(playerBase, playerBase.transform.parent, playerBase.transform.position);
        arcadeBase.SetGame(game, gameObject);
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

    public enum GameState { TitleScreen, StartScreen, GameoverScreen, Playing, ToRestart, Dead, GameOver, FinishedLevel, FinishedLevelTimeCount, EndScreen }
    /// <summary>
    /// Shows the card with world, level and current lives, loads the level's time limit into
    /// ArcadeBase and pauses it there. The music is chosen but not started; the StartScreen case
    /// starts it after 2 s.
    /// </summary>
    void SetupStartScreen()
    {
        level = levels[curLevel];

        state = GameState.StartScreen;
        startScreen.SetActive(true);
        titleScreen.SetActive(false);
        arcadeBase.SetImageNo(worldNo, level.worldNo);
        arcadeBase.SetImageNo(levelNo, level.levelNo);
        arcadeBase.SetImageNo( livesNo, MainArcadeSystem.numLives);
        arcadeBase.SetTimer(level.timer);
        if (level.music != null)
        {
            music.clip = level.music;
            curMusic = level.music;
        }
        else
        {
            music.clip = curMusic;
        }
        timer = 2.0f;
		arcadeBase.SetState(ArcadeBase.FullArcadeState.GamePaused);
    }


    void SetupGame()
    {
        level = levels[curLevel];

        // Rebuilds only when the level changed; tilemaps already destroyed by earlier transitions
        // are skipped by the null check.
        if (level != levelSetup && levelSetup != null)
        {
            for (int i = 0; i < levels.Count; i++)
            {
                if (levels[i].tilemap != null)
                {
                    levels[i].tilemap.gameObject.SetActive(i == curLevel);
                }
            }
            if (player != null)
            {
                Destroy(player);
            }
            player = Utils.Spawn(playerBase, playerBase.transform.parent, playerBase.transform.position);
            cam.transform.position = camOrigin;

            // The previous level's tilemap object is destroyed, not just hidden, before the new
            // map is generated from a fresh seed.
            Destroy(levelSetup.tilemap.gameObject);
            randSeed = Random.Range(0, 78329832);
            game.SetSeed(randSeed);
            game.ResetRandomIndex();
            level.tilemap.GenerateMap();
            level.tilemap.gameObject.SetActive(true);

            levelSetup = level;
        }
    }

    /// <summary>
    /// Same seed and reset random index before ClearAll and GenerateMap, so the retried level
    /// matches the failed one.
    /// </summary>
    void RestartGame()
    {
        if (player != null)
        {
            Destroy(player);
        }
        cam.transform.position = camOrigin;

        game.SetSeed(randSeed);
        game.ResetRandomIndex();
        player = Utils.Spawn(playerBase, playerBase.transform.parent, playerBase.transform.position);
        level.tilemap.ClearAll();
        level.tilemap.GenerateMap();
    }


    /// <summary>
    /// Guarded on Playing so repeated calls are ignored. Disabling the character component stops
    /// the player while the finish music plays.
    /// </summary>
    public void FinishLevel()
    {
        if (state == GameState.Playing)
        {
            player.GetComponent<PlatformerCharacter>().enabled = false;
            state = GameState.FinishedLevel;
            timer = 0;
            music.clip = finishLevelMusic;
            music.loop = false;
            music.Play();
			arcadeBase.SetState(ArcadeBase.FullArcadeState.GamePlayingNoTimer);
        }
    }

    void Update()
    {
        bool press = Utils.ButtonPressedThisFrame(-1, ref held);
        switch (state)
        {
            case GameState.TitleScreen:
                titleScreen.SetActive(true);
                // A press opens the first start card and turns the HUD on.
                if (press)
                {
                    SetupStartScreen();
					arcadeBase.SetHUDState(true);
                }
                break;
            case GameState.StartScreen:
                timer -= Time.unscaledDeltaTime;
                if (timer < 0)
                {
                    state = GameState.Playing;
                    startScreen.SetActive(false);
					// Play begins: ArcadeBase is switched to the counting-timer state and the
					// level music loops.
					arcadeBase.SetState(ArcadeBase.FullArcadeState.GamePlayingTimerCountWithCounter);
					music.loop = true;
					music.Play();
				}
				break;
            case GameState.Playing:
				// On timeout the character gets TimeOut(1) and the level restarts after 1.2 s. The
				// lives check below runs in the same frame and wins if lives reach 0.
				if (arcadeBase.timer <= 0)
				{
					player.GetComponent<PlatformerCharacter>().TimeOut(1);
					state = GameState.ToRestart;
					timer = 0;
				}
				if (MainArcadeSystem.numLives <= 0)
                {
                    state = GameState.Dead;
                    timer = 0;
                }
                break;
            case GameState.ToRestart:
                timer += Time.unscaledDeltaTime;
                if (timer >= 1.2f)
                {
                    RestartGame();
                    SetupStartScreen();

                    music.Stop();
                }
                break;
            case GameState.Dead:
                timer += Time.unscaledDeltaTime;
                // After 1.2 s the HUD, player and map are hidden and gameOverMusic plays once.
                if (timer >= 1.2f)
                {
                    arcadeBase.SetHUDState(false);

                    gameOver.SetActive(true);
                    music.Stop();
                    music.clip = gameOverMusic;
                    music.loop = false;
                    music.Play();
                    timer = 0;
                    state = GameState.GameOver;
                    player.gameObject.SetActive(false);
                    level.tilemap.gameObject.SetActive(false);
					arcadeBase.SetHUDState(false);
				}
                break;
            case GameState.GameOver:
                timer += Time.unscaledDeltaTime;
                // The game-over screen is held 3.5 s before control returns to ArcadeBase.
                if (timer >= 3.5f)
                {
                    arcadeBase.EndArcadeGame();
                }
                break;
            case GameState.FinishedLevel:
                timer += Time.unscaledDeltaTime;
                // After 3.5 s of finish music, ArcadeBase is told to drain the remaining time into
                // score.
                if (timer >= 3.5f)
                {
					arcadeBase.SetState(ArcadeBase.FullArcadeState.DepleteTimerForScore);
					state = GameState.FinishedLevelTimeCount;
                    timer = 0;
                }
                break;
            case GameState.FinishedLevelTimeCount:
				// Waits for ArcadeBase to report the drain is done, then 1 more second before
				// advancing.
				if (arcadeBase.GetState() == ArcadeBase.FullArcadeState.TimerDepleteDone)
                {
					timer += Time.unscaledDeltaTime;
					if (timer >= 1)
					{
						curLevel++;
						// Past the last level it shows the end screen and awards a 10000-point
						// bonus; otherwise it builds the next level and shows its start card.
						if (curLevel >= levels.Count)
						{
							music.loop = true;
							music.clip = curMusic;
							music.Play();
							startScreen.SetActive(false);
							state = GameState.EndScreen;
							endScreen.SetActive(true);
							arcadeBase.GameFinished();
							InputManager.Instance.AddScore(-1, null, 10000);
						}
						else
						{
							SetupGame();
							SetupStartScreen();
						}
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
}
