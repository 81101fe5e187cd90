/*
 * Runs the shared HUD and flow for an arcade round: it registers with InputManager for pause
 * presses, drives Time.timeScale and a countdown from a FullArcadeState value that other code
 * sets, and redraws score, timer and quantity as digit sprites every frame. Initialize leaves the
 * round in GamePaused, and the caller later picks a playing state; SetGame must run before any
 * pause because pausing uses the game's camera and messages the arcade object. At the end,
 * DepleteTimerForScore turns leftover seconds into points, GameFinished records the win in save
 * data and Steam stats, and EndArcadeGame leaves arcade mode and loads the end scene.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Steamworks;

public class ArcadeBase : InputListener
{


    public GameObject[] toEnable;

    public Image[] scoreImages;
    public Image[] timerImages;
    public Image[] qtyImages;

    public Sprite[] scoreSprites;

    public AudioSource tickAudio;
    public AudioClip scoreUpAudio;

    public GameObject livesHUD;
    public GameObject livesIcon;
    public GameObject scoreHUD;
    public GameObject timerHUD;
    public GameObject canvas;
    public GameObject HUD;

    public PauseMenu pauseMenu;


    /// <summary>
    /// Spawned life icons; UpdateGameplayHUD moves their count toward MainArcadeSystem.numLives by
    /// at most one icon per call.
    /// </summary>
    List<GameObject> lives = new List<GameObject>();

    public float timer { get; set; }

    FullArcadeState state;

    /// <summary>
    /// Unscaled seconds left until the next step that turns leftover time into points.
    /// </summary>
    float depleteTimer;
    /// <summary>
    /// Progress through the final-seconds tick sequence, two steps per tick; SetTimer resets it to
    /// 0.
    /// </summary>
    int subState;

    /// <summary>
    /// Static so other scripts can set it; reset to 0 in Awake and drawn clamped at 0.
    /// </summary>
    public static int Quantity;

    public bool gamePaused { get; set; }

    public enum FullArcadeState
    {
        None,
        GamePaused,
        GamePlayingNoTimer,
        GamePlayingTimerCount,
        GamePlayingTimerCountWithCounter,
        DepleteTimerForScore,
        TimerDepleteDone,
        GameEnded
    }

    private void Awake()
    {
        gamePaused = false;
        HUD.SetActive(false);
        MainGameSystem.isArcadeMode = true;
        MainGameSystem.score = 0;
        Quantity = 0;
        // Removed again in OnDestroy, so input callbacks stop once this object is gone.
        InputManager.Instance.listeners.Add(this);
    }

    private void OnDestroy()
    {
        InputManager.Instance.listeners.Remove(this);
    }

    public void Initialize(int lives, bool score, bool timer)
    {
        foreach (GameObject obj in toEnable)
        {
            obj.SetActive(true);
        }

        // Update sets Time.timeScale to 0 while in GamePaused, so the round stays frozen until
        // another state is set.
        SetState(FullArcadeState.GamePaused);
        livesHUD.SetActive(lives > 0);
        scoreHUD.SetActive(score);
        timerHUD.SetActive(timer);
        MainArcadeSystem.numLives = lives;
        MainArcadeSystem.totalLives = lives;
    }

    /// <summary>
    /// Works in half-seconds: for tickIdx k it plays a tick when the timer falls below 5 - k
    /// seconds, then advances once more below 4.5 - k. With k from 0 to 4 this gives ticks at 5, 4,
    /// 3, 2 and 1 seconds left. Each step fires only when subState holds its expected value, so
    /// ticks come in order and only once per SetTimer.
    /// </summary>
    void CheckTimerEnd(int tickIdx)
    {
        int t = (int)(timer * 2);
        if (t < 10 - tickIdx*2 && subState == tickIdx*2)
        {
            tickAudio.Play();
            subState++;
        }
        if (t < 9 - tickIdx * 2 && subState == tickIdx * 2 + 1)
        {
            subState++;
        }
    }

    public void SetState(FullArcadeState state)
    {
        this.state = state;
    }

    public void SetHUDState(bool enabled)
    {
        HUD.SetActive(enabled);
    }

    public FullArcadeState GetState()
    {
        return state;
    }

    public void SetTimer(int timer)
    {
        this.timer = timer;
        subState = 0;
    }

    public void SetLives(int lives)
    {
        MainArcadeSystem.numLives = lives;
    }
    Game currentGame;
    GameObject arcadeObject;

    public void SetGame(Game game, GameObject arcadeObject)
    {
        currentGame = game;
        this.arcadeObject = arcadeObject;
        pauseMenu.cam = currentGame.cam.transform; 
        pauseMenu.Init();
    }
    override public void PauseButtonPressed()
    {
        // Pausing is ignored before play starts and after the round ends.
        if (state == FullArcadeState.GamePaused || state == FullArcadeState.GameEnded)
        {
            return;
        }

        base.PauseButtonPressed();

        // Only the first press opens the menu and hides the HUD canvas; the arcade object gets a
        // PauseGame message so it can pause its own logic.
        if (!pauseMenu.gameObject.activeSelf)
        {
            pauseMenu.Pause(gameObject, currentGame.cam.gameObject);
            arcadeObject.SendMessage("PauseGame");
            canvas.SetActive(false);
        }

        gamePaused = true;
    }

    public void Unpause()
    {
        if (currentGame != null)
        {
            arcadeObject.SendMessage("UnpauseGame");
        }
        canvas.SetActive(true);
        gamePaused = false;
    }

    void Update()
    {
        // While the pause menu shows, this script leaves timeScale, the timer and the HUD
        // untouched.
        if (pauseMenu.gameObject.activeSelf)
        {
            return;
        }

        // Rounds the timer up for display, read before this frame's countdown: 4.2 shows 5, 4.0
        // shows 4, and negative values clamp to 0.
        int intTimer = (int)Mathf.Clamp(timer + 0.9999f, 0, 10000);

        switch (state)
        {
            case FullArcadeState.GamePaused:
                Time.timeScale = 0;
                UpdateGameplayHUD();
                break;
            case FullArcadeState.GamePlayingNoTimer:
                Time.timeScale = 1;
                UpdateGameplayHUD();
                break;
            case FullArcadeState.GamePlayingTimerCount:
                Time.timeScale = 1;
                timer -= Time.deltaTime;
                UpdateGameplayHUD();
                break;
            case FullArcadeState.GamePlayingTimerCountWithCounter:
                Time.timeScale = 1;
                timer -= Time.deltaTime;
                // Ticks are only checked in the final six seconds.
                if (timer < 6)
                {
                    CheckTimerEnd(0);
                    CheckTimerEnd(1);
                    CheckTimerEnd(2);
                    CheckTimerEnd(3);
                    CheckTimerEnd(4);
                }
                UpdateGameplayHUD();
                break;
            case FullArcadeState.DepleteTimerForScore:
                // Gameplay stays frozen, so the conversion steps on unscaled time.
                Time.timeScale = 0;

                depleteTimer -= Time.unscaledDeltaTime;
                // At most one step per frame, spaced 0.05 s apart, each turning one second into 50
                // points. From 3.4 s the steps leave 2.4, 1.4, 0.4 and -0.6, giving 200 points
                // before TimerDepleteDone.
                if (depleteTimer < 0)
                {
                    depleteTimer += 0.05f;

                    timer -= 1;
                    MainGameSystem.score += 50;
                    InputManager.PlaySFX(scoreUpAudio);

                    if (timer < 0)
                    {
                        state = FullArcadeState.TimerDepleteDone;
                    }
                }

                UpdateGameplayHUD();
                break;
            case FullArcadeState.TimerDepleteDone:
                UpdateGameplayHUD();
                break;
            case FullArcadeState.GameEnded:
            default:
                break;
        }



        UpdateScoreAndTimer(intTimer);
    }

    void UpdateGameplayHUD()
    {
        // Icons are only removed when the round was set up with lives.
        if (MainArcadeSystem.totalLives > 0 && MainArcadeSystem.numLives < lives.Count && lives.Count > 0)
        {
            Destroy(lives[lives.Count - 1]);
            lives.RemoveAt(lives.Count - 1);
        }

        if (lives.Count < MainArcadeSystem.numLives)
        {
            // Icons are clones of the template under the same parent; the template itself is not
            // in the list.
            GameObject newLife = Instantiate(livesIcon, livesIcon.transform.parent);
            newLife.SetActive(true);
            lives.Add(newLife);
        }
    }

    public void SetImageNo(Image img, int no)
    {
        img.sprite = scoreSprites[no];
    }

    /// <summary>
    /// Fills each digit row from its rightmost image leftward, padding with zero sprites and
    /// dropping digits beyond the row's length: score 1234 on six images shows 001234. scoreSprites
    /// is indexed by digit, so it needs ten entries.
    /// </summary>
    void UpdateScoreAndTimer(long timer)
    {
        long digits = MainGameSystem.score;
        long curDigit;
        int curImage = 0;

        while (curImage < scoreImages.Length)
        {
            curDigit = digits % 10;
            scoreImages[scoreImages.Length - curImage - 1].sprite = scoreSprites[curDigit];
            digits /= 10;
            curImage++;
        }

        curImage = 0;

        // Caps the shown time at three digits.
        timer = Mathf.Min((int)timer, 999);

        // The timer digits flash orange every quarter second of the real timer when the shown
        // value is under 6, and only in the counter state.
        Color col = timer < 6 && Utils.AlternateWithinTimer(this.timer, 0.25f) && state == FullArcadeState.GamePlayingTimerCountWithCounter ? new Color(0.8901961f, 0.31764707f, 0) : Color.white;

        while(curImage < timerImages.Length)
        {
            long curTime = timer % 10;
            timerImages[timerImages.Length - curImage - 1].sprite = scoreSprites[curTime];
            timerImages[timerImages.Length - curImage - 1].color = col;
            timer /= 10;
            curImage++;
        }

        col = Color.white;

        if (qtyImages != null)
        {
            curImage = 0;
            long qty = Mathf.Max(0, Quantity);
            while (curImage < qtyImages.Length)
            {
                long curQtyDigit = qty % 10;
                qtyImages[qtyImages.Length - curImage - 1].sprite = scoreSprites[curQtyDigit];
                qtyImages[qtyImages.Length - curImage - 1].color = col;
                qty /= 10;
                curImage++;
            }
        }
    }

    /// <summary>
    /// Adds the arcade's name to the save's beaten list only if absent, then pushes the list size
    /// and a per-game flag to Steam stats; any exception from Steam is swallowed.
    /// </summary>
    public void GameFinished()
    {
        if (MainArcadeSystem.arcadeData != null)
        {
            SaveSystem.GameData gameData = SaveSystem.Instance.GetSaveData();
            if (gameData.arcadesBeaten == null)
            {
                gameData.arcadesBeaten = new List<string>();
            }

            if (!gameData.arcadesBeaten.Contains(MainArcadeSystem.arcadeData.gameName))
            {
                gameData.arcadesBeaten.Add(MainArcadeSystem.arcadeData.gameName);
            }

            try
            {
                SteamUserStats.SetStat("arcades_beaten", gameData.arcadesBeaten.Count);
                SteamUserStats.SetStat("arcade_beat_" + MainArcadeSystem.arcadeData.gameName, 1);
                SteamUserStats.StoreStats();
            } catch (System.Exception)
            {

            }
        }
    }

    public void EndArcadeGame()
    {
        // Arcade mode is cleared before the end scene loads.
        MainGameSystem.isArcadeMode = false;
        SceneManager.LoadScene("EndGameArcade");
    }
}
