/*
 * Runs the single-player results screen. Start reads the round's outcome from MainGameSystem's
 * static fields and the save data, picks which opponent, player and trophy sprites to show, and
 * fills the gold, silver, bronze and player boxes with scores, or with times for events 100 and
 * 101. Update plays about a second of static, blinks the tilemap between two colours, starts the
 * win or try-again music once, and then waits for a fresh button press before loading
 * MainGameSystem.returnGameScene. Save data is changed in both methods, but SaveGame is called
 * only from Update, just before the scene change, and only when CanLevelUp returns false.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class EndGame : MonoBehaviour
{
    public GameObject congrats;
    public GameObject tryAgain;
    public AudioSource music;
    public AudioSource tryAgainmusic;
    public AudioSource staticAudio;
    public Color color1;
    public Color color2;
    public UnityEngine.Tilemaps.Tilemap tileMap;
    public GameObject staticScreen;
    /// <summary>
    /// Counts down from 5; the static screen ends and exit input is accepted once it falls below 4.
    /// </summary>
    private float timer;
    /// <summary>
    /// Seconds left before the next tilemap colour swap; it is reset to 0.5 after each swap.
    /// </summary>
    private float colorTimer;
    private bool toggle;
    /// <summary>
    /// Becomes true once the button is seen released after the static ends, so a press still held
    /// from the previous scene cannot leave this screen at once.
    /// </summary>
    private bool holdCheck;
    /// <summary>
    /// Makes sure the music starts only once, even though Update keeps passing the timer check
    /// every frame.
    /// </summary>
    private bool musicPlayed;

    /// <summary>
    /// Indexed by trophy value 0 to 3; Start reads four entries from each array and never toggles
    /// opponents[0].
    /// </summary>
    public GameObject[] opponents;
    public GameObject[] players;

    public Score scoreGold;
    public Score scoreSilver;
    public Score scoreBronze;
    public Score playerScore;

    public GameObject props;

    public GameObject mainScore;
    public GameObject mainTime;
    public GameObject challengeScore;
    public Score prevScore;
    public Score nextScore;

    /// <summary>
    /// Turns seconds into an "MM:SS" string and caps it at 99:59; for example, 125.7 truncates to
    /// 125, giving t = 5 + 2 * 100 = 205 and the text "02:05".
    /// </summary>
    string GetTimeString(float ctime)
    {
        int t = (int)ctime % 60 + ((int)ctime / 60) * 100;

        if (t > 99 * 100 + 59)
        {
            t = 99 * 100 + 59;
        }

        return (t / 100).ToString("00") + ":" + (t % 100).ToString("00");
    }

    void Start()
    {
        props.SetActive(false);
        Time.timeScale = 1;
        timer = 5f;
        colorTimer = 0.5f;
        staticScreen.SetActive(true);

        var save = SaveSystem.Instance.GetSaveData();

        // Hides the opponent that matches the trophy won and shows only the player sprite for that
        // trophy.
        for (int i=0; i<4; i++)
        {
            if (i > 0)
            {
                opponents[i].gameObject.SetActive(MainGameSystem.trophyValue != i);
            }
            players[i].gameObject.SetActive(MainGameSystem.trophyValue == i);

            // Hides a player's "Bonus" child when the coin count plus i+1 would pass 99; with 97
            // coins, i = 2 gives 100 and the child is hidden.
            if (save.arcadeCoins+ i+1 > 99)
            {
                var t=players[i].transform.Find("Bonus");
                if (t != null)
                {
                    t.gameObject.SetActive(false);
                }
            }
        }

        // A trophy value of 0 means no trophy: only the try-again panel is shown, and Update plays
        // the try-again music.
        congrats.SetActive(MainGameSystem.trophyValue>0);
        tryAgain.SetActive(MainGameSystem.trophyValue == 0);

        var goldScore=MainGameSystem.goldScore;

        // Thresholds are 100%, 75% and 50% of goldScore, rounded down to a multiple of 100; for
        // goldScore 12345 they are 12300, 9200 (9258 rounded down) and 6100 (6172 rounded down).
        scoreGold.score = (goldScore / 100) * 100;
        scoreGold.SetScore();

        scoreSilver.score = (goldScore*3/4 / 100) * 100;
        scoreSilver.SetScore();

        scoreBronze.score = (goldScore / 2 / 100) * 100;
        scoreBronze.SetScore();

        playerScore.score = (int)MainGameSystem.score;
        playerScore.SetScore();

        // Events 100 and 101 are timed runs, so the boxes show times in place of the scores set
        // above.
        if (MainGameSystem.curEvent == 100 || MainGameSystem.curEvent== 101)
        {
            // Gold is the target time, silver allows 1.5 times it and bronze twice it.
            scoreGold.SetString(GetTimeString(MainGameSystem.speedRunTimeTarget));
            scoreSilver.SetString(GetTimeString(MainGameSystem.speedRunTimeTarget*1.5f));
            scoreBronze.SetString(GetTimeString(MainGameSystem.speedRunTimeTarget*2));

            playerScore.SetString(GetTimeString(MainGameSystem.speedRunTimer));

            if (save.speedrunChallengeHighScore == null)
            {
                save.speedrunChallengeHighScore = new Dictionary<string, float>();
            }

            string name = "speedRun";
            if (MainGameSystem.curEvent == 101)
            {
                name = "intenseSpeedRun";
            }

            // Lower times are better, so a stored entry is replaced only by a smaller timer value.
            if (!save.speedrunChallengeHighScore.ContainsKey(name))
            {
                save.speedrunChallengeHighScore.Add(name, MainGameSystem.speedRunTimer);
            }
            else if (save.speedrunChallengeHighScore[name] > MainGameSystem.speedRunTimer)
            {
                save.speedrunChallengeHighScore[name] = MainGameSystem.speedRunTimer;
            }

            mainTime.gameObject.SetActive(true);
            mainScore.gameObject.SetActive(false);
            // Returning here means a timed run never reaches the daily-challenge branch below.
            return;
        }

        if (MainGameSystem.isDailyChallenge)
        {
            if (save.dailyChallengeHighScore == null)
            {
                save.dailyChallengeHighScore = new Dictionary<string, int>();
            }

            if (!save.dailyChallengeHighScore.ContainsKey(ChallengeModes.challengeLeaderboardName))
            {
                save.dailyChallengeHighScore.Add(ChallengeModes.challengeLeaderboardName, 0);
            }

            // The previous and new score panels appear only when an earlier score above 0 exists;
            // this method adds a 0 entry but does not store the new score.
            if (save.dailyChallengeHighScore[ChallengeModes.challengeLeaderboardName]>0)
            {
                playerScore.gameObject.SetActive(false);
                nextScore.gameObject.SetActive(true);
                prevScore.gameObject.SetActive(true);
                mainScore.gameObject.SetActive(false);
                challengeScore.gameObject.SetActive(true);
                nextScore.score= (int)MainGameSystem.score;
                nextScore.SetScore();

                prevScore.score = save.dailyChallengeHighScore[ChallengeModes.challengeLeaderboardName];
                prevScore.SetScore();
            }
        }
    }

    void Update()
    {
        // Clamps each frame's step to 0.1 seconds, so one long frame cannot skip most of the
        // one-second static phase.
        float d = Mathf.Min(0.1f, Time.deltaTime);

        timer-= d;
        colorTimer -= d;
        if (colorTimer< 0)
        {
            tileMap.color = toggle ? color1 : color2;
            toggle = !toggle;
            colorTimer = .5f;
        }

        // This block runs on every frame after the static phase, but musicPlayed limits the audio
        // switch to the first such frame.
        if (timer<4)
        {
            staticScreen.SetActive(false);
            props.SetActive(true);
            if (!musicPlayed)
            {
                staticAudio.Stop();
                if (MainGameSystem.trophyValue == 0)
                {
                    tryAgainmusic.Play();
                }
                else
                {
                    music.Play();
                }
                musicPlayed = true;
            }
        }

        if (timer<4 && !InputManager.Instance.buttonHeld)
        {
            holdCheck = true;
        }

        if (timer < 4 && !string.IsNullOrEmpty(MainGameSystem.returnGameScene) && InputManager.Instance.buttonHeld && holdCheck)
        {
            // Only when returning to an "Intro" scene does this update session counts, the total
            // score, coins and per-game play counts.
            if (MainGameSystem.returnGameScene.Contains("Intro"))
            {
                Debug.Log("Intro Score");

                SaveSystem.GameData save = SaveSystem.Instance.GetSaveData();

                save.gamesSinceBonus++;
                save.numSessionsPlayed++;

                long score = MainGameSystem.score;
                save.totalScore += score;
                var arcade = save.arcadeCoins;
                // Awards trophyValue + 2 coins, capped at 99; extraCoins records what was really
                // added, so with 98 coins and a trophy value of 1 the count becomes 99 and
                // extraCoins is 1.
                save.arcadeCoins = Mathf.Min(save.arcadeCoins + MainGameSystem.trophyValue+2, 99);
                MainGameSystem.extraCoins = save.arcadeCoins - arcade;
                MainGameSystem.rewardCoins = true;

                if (save.eachGamePlayed == null)
                {
                    save.eachGamePlayed = new Dictionary<string, int>();
                }

                if (InputManager.Instance.lastScoreTracker == null)
                {
                    InputManager.Instance.lastScoreTracker = new Dictionary<string, int>();
                }

                // Adds one play to every game key in lastScoreTracker, starting any new key at 0.
                foreach (var value in InputManager.Instance.lastScoreTracker)
                {
                    if (!save.eachGamePlayed.ContainsKey(value.Key))
                    {
                        save.eachGamePlayed.Add(value.Key, 0);

                    }
                    save.eachGamePlayed[value.Key]+=1;
                }
            }

            // SaveGame is called only when CanLevelUp returns false; the scene loads either way.
            if (InputManager.Instance.CanLevelUp() == false)
            {
                SaveSystem.Instance.SaveGame();
            }
            SceneManager.LoadScene(MainGameSystem.returnGameScene);
        }
    }
}
