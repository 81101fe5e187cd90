/*
 * Runs a horizontally scrolling arcade shooter as a per-frame state machine in Update, moving
 * through title, a timed intro sequence, play, restart, death, game over, level completion and an
 * end screen. Awake generates the first level's tilemap from a random seed and spawns the player.
 * SetupGame moves to a new level with a fresh seed and a new player, while RestartGame reuses the
 * stored seed to rebuild the current level. Lives and the level-success flag are static
 * MainArcadeSystem fields that other code changes and this class checks every frame. All timers
 * use unscaled delta time.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;

public class HShooterArcade : MonoBehaviour
{
    public ArcadeBase arcadeBase;

    /// <summary>
    /// Per-stage settings. The stage number goes on the start banner, and a null music clip keeps
    /// whatever track was last set.
    /// </summary>
    [System.Serializable]
    public class HShooterLevel
    {
        public int stageNo;
        public GenerateTilemaps tilemap;
        public int timer;
        public AudioClip music;
        public float scrollSpeed;
    }
    public List<HShooterLevel> levels;
    public Game game;
    public Camera cam;
    public GameObject titleScreen;
    public GameObject startScreen;
    public GameObject endScreen;
    public TextMeshProUGUI stageText;
    public AudioSource music;
    public GameObject playerBase;
    public GameObject gameOver;
    public AudioClip gameOverMusic;
    public AudioClip finishLevelMusic;
    public AudioSource startPressed;
    public AudioSource startMusic;
    public AudioSource speedBoost;
    public UIFlashing flashing;
    public GameObject[] NISObjects;
    public AudioClip lifeUpAudio;

    int numLives = 3;

    public GameObject canvasOverlay;

    GameState state;
    HShooterLevel level;
    /// <summary>
    /// The level whose tilemap is currently generated. SetupGame compares it with level to decide
    /// whether a rebuild is needed.
    /// </summary>
    HShooterLevel levelSetup;
    GameObject player;

    /// <summary>
    /// Shared by several states. It counts down in StartPressed, IntroScreen and the Playing
    /// banner, and counts up in ToRestart, Dead, GameOver and FinishedLevel.
    /// </summary>
    float timer;
    /// <summary>
    /// Kept so RestartGame can reseed the game with the same value and regenerate the level from
    /// that seed.
    /// </summary>
    int randSeed;

    Vector3 camOrigin;

    AudioClip curMusic;

    int curLevel;

    /// <summary>
    /// Scroll offset of the intro background, wrapped every 2 * 1.333332 units.
    /// </summary>
    float nisOfs;

    /// <summary>
    /// Passed by ref to Utils.ButtonPressedThisFrame, so its value carries over between frames.
    /// </summary>
    bool held = true;

    void Awake()
    {
        // Clears the static success flag so a value left set from earlier cannot end the first
        // level at once.
        MainArcadeSystem.arcadeSuccessFinish = false;
        game.subGameNo = -1;
        curMusic = music.clip;
        InputManager.Instance.SetGameplayLevelIndex(100);
        camOrigin = cam.transform.position;

        arcadeBase.Initialize(3, true, false);
        arcadeBase.SetTimer(90);
        startScreen.SetActive(false);
        titleScreen.SetActive(true);

        curLevel = 0;
        // Only the first level's tilemap stays active.
        for (int i = 0; i < levels.Count; i++)
        {
            levels[i].tilemap.gameObject.SetActive(i == curLevel);
        }
        level = levels[curLevel];
        // The seed is set and the random index reset before GenerateMap, so the map is built from
        // this seed.
        randSeed = Random.Range(0, 78329832);
        game.SetSeed(randSeed);
        game.ResetRandomIndex();
        level.tilemap.GenerateMap();
        level.tilemap.gameObject.SetActive(true);

        levelSetup = level;

        // Clones the playerBase template under the same parent and at the same position.
        player = Utils.Spawn(playerBase, playerBase.transform.parent, playerBase.transform.position);
        player.GetComponent<HShooterPlayer>().scrollSpeed = level.scrollSpeed;
        game.player = player;

        arcadeBase.SetGame(game, gameObject);
    }
    /// <summary>
    /// Pausing stops the music and hides the canvas overlay, and UnpauseGame restores both.
    /// </summary>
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
    /// Update has empty cases for StartScreen and GameoverScreen, so those states do nothing per
    /// frame.
    /// </summary>
    public enum GameState { TitleScreen, StartPressed, IntroScreen, StartScreen, GameoverScreen, Playing, ToRestart, Dead, GameOver, FinishedLevel, EndScreen }
    /// <summary>
    /// Shows the stage banner and starts the level music, then switches straight to Playing. The
    /// 1.5 s timer is counted down in Playing to hide the banner again.
    /// </summary>
    void SetupStartScreen()
    {
        level = levels[curLevel];

        state = GameState.StartScreen;
        startScreen.SetActive(true);
        titleScreen.SetActive(false);
        // For example, stageNo 2 displays "STAGE 002".
        stageText.text = "STAGE 00" + level.stageNo.ToString();

        // A level without its own clip replays curMusic, the last clip set.
        if (level.music != null)
        {
            music.clip = level.music;
            curMusic = level.music;
        }
        else
        {
            music.clip = curMusic;
        }
        timer = 1.5f;
        state = GameState.Playing;
        arcadeBase.SetState(ArcadeBase.FullArcadeState.GamePlayingNoTimer);
        music.loop = true;
        music.Play();

        arcadeBase.SetHUDState(true);
    }


    void SetupGame()
    {
        level = levels[curLevel];

        // Only rebuilds when the current level differs from the one already generated.
        if (level != levelSetup && levelSetup != null)
        {
            // Raises lives to at least 3: 1 becomes 3, while 5 stays 5.
            MainArcadeSystem.numLives = Mathf.Max(3, MainArcadeSystem.numLives);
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
            player.GetComponent<HShooterPlayer>().foregroundMaps = new Tilemap[1];
            // The level's tilemap object needs a child named ForegroundGen with a Tilemap
            // component, or this lookup fails.
            player.GetComponent<HShooterPlayer>().foregroundMaps[0] = level.tilemap.transform.Find("ForegroundGen").GetComponent<Tilemap>();
            player.GetComponent<HShooterPlayer>().scrollSpeed = level.scrollSpeed;
            game.player = player;
            
            cam.transform.position = camOrigin;

            // Destroys the previous level's tilemap object, so a level is generated only when it
            // is reached.
            Destroy(levelSetup.tilemap.gameObject);
            randSeed = Random.Range(0, 78329832);
            game.SetSeed(randSeed);
            game.ResetRandomIndex();
            level.tilemap.GenerateMap();
            level.tilemap.gameObject.SetActive(true);

            levelSetup = level;
            MainArcadeSystem.arcadeSuccessFinish = false;
        }
    }

    /// <summary>
    /// Respawns the player and rebuilds the current level from the stored randSeed. ClearAll runs
    /// before GenerateMap so the old tiles are removed first.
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
        player.GetComponent<HShooterPlayer>().foregroundMaps = new Tilemap[1];
        player.GetComponent<HShooterPlayer>().foregroundMaps[0] = level.tilemap.transform.Find("ForegroundGen").GetComponent<Tilemap>();
        player.GetComponent<HShooterPlayer>().scrollSpeed = level.scrollSpeed;
        game.player = player;

        MainArcadeSystem.arcadeSuccessFinish = false;
        level.tilemap.ClearAll();
        level.tilemap.GenerateMap();
    }


    /// <summary>
    /// Called from Update when the success flag is seen, and also public. The Playing check makes
    /// repeated calls do nothing. Setting timer to 0 tells the FinishedLevel case to run its
    /// one-time life award.
    /// </summary>
    public void FinishLevel()
    {
        if (state == GameState.Playing)
        {
            player.GetComponent<HShooterPlayer>().ArcadeFinish();
            state = GameState.FinishedLevel;
            timer = 0;
            music.clip = finishLevelMusic;
            music.loop = false;
            music.Play();
            arcadeBase.SetState(ArcadeBase.FullArcadeState.GamePlayingNoTimer);
            stageText.text = "STAGE COMPLETE";
            startScreen.SetActive(true);
        }
    }

    void Update()
    {
        // Read once per frame and shared by every state that waits for input.
        bool press = Utils.ButtonPressedThisFrame(-1, ref held);
        switch (state)
        {
            case GameState.TitleScreen:
                titleScreen.SetActive(true);
                if (press)
                {
                    startPressed.Play();
                    // Gives the title 1.2 s of faster flashing before the intro begins.
                    timer = 1.2f;
                    state = GameState.StartPressed;
                    flashing.timeBetween = 0.1f;
                }
                break;
            case GameState.StartPressed:
                timer -=  Time.unscaledDeltaTime;
                if (timer < 0)
                {
                    titleScreen.SetActive(false);
                    state = GameState.IntroScreen;
                    NISObjects[0].SetActive(true);
                    timer = 5.0f;
                    startMusic.Play();
                }
                break;
            case GameState.IntroScreen:
                // The intro lasts 5 s. The background moves left at 15 units/s and wraps every
                // 2.666664 units: after 3 units, nisOfs -3 becomes -0.333336 and the object jumps
                // right by 2.666664, so the scroll loops.
                float NumScreenScrollsPerSec = 15.0f;
                float oldTimer = timer;
                timer -= Time.unscaledDeltaTime;
                nisOfs -= Time.unscaledDeltaTime * NumScreenScrollsPerSec;
                NISObjects[1].transform.position -= new Vector3(Time.unscaledDeltaTime * NumScreenScrollsPerSec, 0, 0);
                while (nisOfs < -2 * 1.333332f)
                {
                    nisOfs += 2 * 1.333332f;
                    NISObjects[1].transform.position += new Vector3(2 * 1.333332f, 0, 0);
                }
                // With 2.5 s left, NIS object 2 speeds up from 4 to 15 units/s and objects 3 and 4
                // swap visibility.
                if (timer < 2.5f)
                {
                    NISObjects[2].transform.position += new Vector3(Time.unscaledDeltaTime * 15.0f, 0, 0);
                    NISObjects[3].SetActive(false);
                    NISObjects[4].SetActive(true);
                }
                else
                {
                    NISObjects[2].transform.position += new Vector3(Time.unscaledDeltaTime * 4.0f, 0, 0);
                    NISObjects[3].SetActive(true);
                    NISObjects[4].SetActive(false);
                }
                // Plays the boost sound only on the frame the timer crosses 2.5.
                if (oldTimer > 2.5f && timer <= 2.5f)
                {
                    speedBoost.Play();
                }

                // A press skips the intro; otherwise it ends once the timer drops below 1, about 4
                // s after it started.
                if (press || timer < 1.0f)
                {
                    NISObjects[0].SetActive(false);
                    SetupStartScreen();
                    startMusic.Stop();
                    state = GameState.Playing;
                    arcadeBase.SetState(ArcadeBase.FullArcadeState.GamePlayingNoTimer);
                    music.loop = true;
                    music.Play();
                }
                break;
            case GameState.Playing:
                // Counts down the banner time set in SetupStartScreen and hides the banner when it
                // runs out.
                if (timer > 0)
                {
                    timer -= Time.unscaledDeltaTime;
                    if (timer <= 0)
                    {
                        startScreen.SetActive(false);
                    }
                }

                // When the arcade clock runs out, the player times out and the level restarts. The
                // lives check comes after it, so reaching zero lives in the same frame sends the
                // game to Dead instead.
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
                if (MainArcadeSystem.arcadeSuccessFinish)
                {
                    // The flag is cleared before FinishLevel so it is handled only once.
                    MainArcadeSystem.arcadeSuccessFinish = false;
                    FinishLevel();
                }
                break;
            case GameState.ToRestart:
                timer += Time.unscaledDeltaTime;
                // Waits 1.2 s, then rebuilds the level and shows the banner again.
                if (timer >= 1.2f)
                {
                    RestartGame();
                    music.Stop();

                    SetupStartScreen();
                }
                break;
            case GameState.Dead:
                timer += Time.unscaledDeltaTime;
                // After 1.2 s shows the game-over screen with its own music and hides the player
                // and the level.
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
                }
                break;
            case GameState.GameOver:
                timer += Time.unscaledDeltaTime;
                // Holds the game-over screen for 3.5 s before handing back to the arcade system.
                if (timer >= 3.5f)
                {
                    arcadeBase.EndArcadeGame();
                }
                break;
            case GameState.FinishedLevel:
                // Runs on the first frame after FinishLevel, which set timer to 0. It adds a life
                // when below 3, so 2 lives become 3. Setting timer to a tiny positive value keeps
                // this from repeating.
                if (timer <= 0)
                {
                    if (MainArcadeSystem.numLives < 3)
                    {
                        MainArcadeSystem.numLives++;
                        InputManager.PlaySFX(lifeUpAudio, true);
                    }
                    timer = 0.0001f;
                }
                timer += Time.unscaledDeltaTime;
                // After 4 s moves on to the next level. Past the last level it shows the end
                // screen and adds a 10000 score bonus.
                if (timer >= 4)
                {
                    curLevel++;
                    if (curLevel >= levels.Count)
                    {
                        arcadeBase.SetHUDState(false);
                        music.Stop();
                        startMusic.Play();
                        startScreen.SetActive(false);
                        state = GameState.EndScreen;
                        endScreen.SetActive(true);
                        arcadeBase.GameFinished();
                        InputManager.Instance.AddScore(-1, null, 10000);
                    }
                    else
                    {
                        // SetupGame builds the new level before SetupStartScreen shows its banner
                        // and starts its music.
                        SetupGame();
                        SetupStartScreen();
                    }
                }
                break;
            case GameState.EndScreen:
                // The end screen stays up until a button is pressed.
                if (press)
                {
                    arcadeBase.EndArcadeGame();
                }
                break;
            case GameState.StartScreen:
                break;
            case GameState.GameoverScreen:
                    break;

        }
    }
}
