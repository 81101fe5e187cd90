/*
 * Records a finished run's score in the save data and Steam stats, draws a high-score table on a
 * tilemap, and lets the player enter up to three initials. Start runs once and does all the saving
 * and table building. It reads row positions from marker sprites, updates the bests, tops the
 * table up to eight rows and inserts the new score if it ranks. Update turns held-button and
 * vertical input into one-shot clicks and repeating scroll steps, cycles the letter under the
 * cursor, and on later clicks commits the initials or saves and loads the return scene.
 */
using Steamworks;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class EndGameArcade : MonoBehaviour
{
    public AudioSource music;
    public AudioSource scoreTick;
    public AudioSource staticAudio;
    public Color color1;
    public Color color2;
    public UnityEngine.Tilemaps.Tilemap tileMap;
    private float timer;
    private float timer2;
    private bool toggle;
    /// <summary>
    /// Starts true so a button already held when the scene opens only counts as a click after it
    /// has been released once.
    /// </summary>
    private bool holdCheck = true;
    private float moveTimer;
    /// <summary>
    /// Starts true for the same reason: a stick already pushed on entry does not scroll until it is
    /// released.
    /// </summary>
    private bool moveCheck = true;
    private bool musicPlayed;

    private float scoreTimer;
    private int scoreIdx;
    private float scoreCounter;

    public UnityEngine.Tilemaps.Tilemap scoreTileMap;
    public UnityEngine.Tilemaps.Tilemap scoreBGTileMap;
    public Sprite scoreTileMapPos;
    public Sprite scoreTileMapBlank;
    public Sprite yourScoreBG;

    public GameObject leftPlayer;
    public GameObject rightPlayer;
    public GameObject enterInitials;
    public GameObject playerGoldA;
    public GameObject playerGoldB;
    public GameObject playerRejected;
    public GameObject winLeft;
    public GameObject winRight;
    public GameObject tie;
    public GameObject buttonLeft;
    public GameObject buttonRight;
    public SpriteRenderer gameIcon;
    public GameProgression gameProgression;
    public Vector3 iconOfs;

    private int totalLeft;
    private int totalRight;

    private char curChar = 'A';

    public string[] hiScoreNames;

    /// <summary>
    /// Cursor into the initials being edited; editing stops once it reaches 3.
    /// </summary>
    int initialIdx;
    float initialTimer;
    /// <summary>
    /// Entry whose initials are being edited; it stays null when the score did not place, so the
    /// first click saves and leaves.
    /// </summary>
    SaveSystem.ArcadeScoreData initialData;

    /// <summary>
    /// Tile positions of the marker sprite, one per table row, in the order Utils.FindSprites
    /// returns; the table drawing indexes rows 0 to 7.
    /// </summary>
    List<Utils.SpriteLocations> locations;
    Vector2Int initialPos;

    void Start()
    {
        // Update's timers use Time.deltaTime, which is scaled, so time must run at normal speed
        // here.
        Time.timeScale = 1;
        timer = 5f;
        timer2 = 0.5f;

        // Positions are collected before the markers are swapped for blanks, since they could not
        // be found afterwards.
        locations=Utils.FindSprites(scoreTileMap, scoreTileMapPos);
        Utils.ReplaceSprites(scoreTileMap, scoreTileMapPos, scoreTileMapBlank);

        var save=SaveSystem.Instance.GetSaveData();

        // With a challenge leaderboard name set, the per-challenge best is created at 0 if missing
        // and raised only when this score beats it.
        if (!string.IsNullOrEmpty(ChallengeModes.challengeLeaderboardName))
        {
            if (save.dailyChallengeHighScore == null)
            {
                save.dailyChallengeHighScore = new Dictionary<string, int>();
            }

            if (!save.dailyChallengeHighScore.ContainsKey(ChallengeModes.challengeLeaderboardName))
            {
                save.dailyChallengeHighScore.Add(ChallengeModes.challengeLeaderboardName, 0);
            }

            if (save.dailyChallengeHighScore[ChallengeModes.challengeLeaderboardName] < MainGameSystem.score)
            {
                save.dailyChallengeHighScore[ChallengeModes.challengeLeaderboardName] = (int)MainGameSystem.score;
            }
        }
        else if (MainGameSystem.score==0)
        {
            MainGameSystem.score = 15000; //Fallback
        }

        // Every run adds to the running total, challenge runs included.
        save.totalScore+= MainGameSystem.score;

        // Any exception from the Steam calls is swallowed so the scene still continues.
        try
        {
            SteamUserStats.SetStat("total_score", SaveSystem.Instance.GetTotalTotalScore());
            SteamUserStats.StoreStats();
        }
        catch (System.Exception)
        {
        }

        // With no game chosen, the first arcade entry from InputManager is used.
        if (MainArcadeSystem.arcadeData==null)
        {
            MainArcadeSystem.arcadeData = InputManager.Instance.arcadeData[0];
        }

        var name = MainArcadeSystem.arcadeData.gameName;

        if (save.arcadeHighScores == null)
        {
            save.arcadeHighScores = new Dictionary<string, int>();
        }

        if (!string.IsNullOrEmpty(name))
        {
            if (!save.arcadeHighScores.ContainsKey(name))
            {
                save.arcadeHighScores.Add(name, 0);
            }

            if (save.arcadeHighScores[name] < MainGameSystem.score)
            {
                save.arcadeHighScores[name] = (int)MainGameSystem.score;
            }
        }

        if (save.arcadeScoreData == null)
        {
            save.arcadeScoreData = new Dictionary<string, List<SaveSystem.ArcadeScoreData>>();
        }

        //No high score, instant
        if (MainArcadeSystem.arcadeData.topScore == 0)
        {
            // With no reference top score, only the player's score is drawn on the first row and
            // four cells are cleared for initials; this entry is edited but never added to
            // arcadeScoreData.
            Utils.OutputStringTransparent(scoreTileMap, locations[0].x, locations[0].y, MainGameSystem.score.ToString(), 12, Color.white);
            Utils.OutputStringTransparent(scoreTileMap, locations[0].x+10, locations[0].y, "", 4, Color.white);
            initialPos=new Vector2Int(locations[0].x + 10, locations[0].y);

            SaveSystem.ArcadeScoreData addData=new SaveSystem.ArcadeScoreData();
            // Previously saved initials are reused, else "A"; Update appends letters as the cursor
            // moves past the end.
            addData.initials = string.IsNullOrEmpty(save.initialData) ? "A" : save.initialData;
            addData.score = (int)MainGameSystem.score;
            initialData = addData;
            enterInitials.SetActive(true);
            return;
        }

        int numScores = 8;
        if (!save.arcadeScoreData.ContainsKey(name))
        {
            save.arcadeScoreData.Add(name, new List<SaveSystem.ArcadeScoreData>());
        }

        int idx = 0;
        // Fills the table with descending default scores, entry idx getting topScore*(12-idx)/12
        // in integer math; for example, topScore 12000 gives 12000, 11000, 10000 down to 5000 for
        // the eighth.
        while (save.arcadeScoreData[name].Count<numScores)
        {
            SaveSystem.ArcadeScoreData addData = new SaveSystem.ArcadeScoreData();

            addData.initials = hiScoreNames[idx];
            addData.score = MainArcadeSystem.arcadeData.topScore * (12-idx) / 12 *100/100;
            save.arcadeScoreData[name].Add(addData);
            idx++;
        }

        enterInitials.SetActive(false);

        int placed = -1;

        // The new score goes in front of the first entry it strictly beats, so ties rank below
        // existing entries; the insert pushes the others down and only the first eight rows are
        // drawn.
        for (int i = 0; i < numScores; i++)
        {
            if (MainGameSystem.score > save.arcadeScoreData[name][i].score)
            {
                SaveSystem.ArcadeScoreData addData = new SaveSystem.ArcadeScoreData();
                addData.initials = string.IsNullOrEmpty(save.initialData) ? "A" : save.initialData;
                addData.score = (int)MainGameSystem.score;
                save.arcadeScoreData[name].Insert(i, addData);
                initialData = addData;
                placed = i;

                enterInitials.SetActive(true);
                break;
            }
        }

        // Each row shows its score in 12 cells starting two tiles right of the marker, then its
        // initials in 4 cells at offset 14.
        for (int i = 0; i < numScores; i++)
        {
            Utils.OutputStringTransparent(scoreTileMap, locations[i].x + 2, locations[i].y, save.arcadeScoreData[name][i].score.ToString(), 12, Color.white);
            Utils.OutputStringTransparent(scoreTileMap, locations[i].x + 14, locations[i].y, save.arcadeScoreData[name][i].initials, 4, Color.white);

            if (i == placed)
            {
                initialPos = new Vector2Int(locations[i].x + 14, locations[i].y);

                // Highlights the player's row with 34 background tiles, from 7 left of the marker
                // to 26 right.
                for (int u=-7; u<-7+34; u++)
                {
                    Utils.ReplaceSprite(scoreBGTileMap, new Vector3Int(locations[i].x + u, locations[i].y, 0), yourScoreBG);
                }
            }
        }
    }

    /// <summary>
    /// Returns a red tone when myscore is lower, a green tone when it is higher, and white on a
    /// tie.
    /// </summary>
    private Color GetColor(int myscore, int otherscore)
    {
        if (myscore < otherscore)
        {
            return new Color(219, 65, 97);
        }
        else if (myscore > otherscore)
        {
            return new Color(154, 235, 0);
        }

        return Color.white;
    }

    void Update()
    {
        // The step is capped at 0.1 s so one long frame cannot jump the timers far ahead.
        float d = Mathf.Min(0.1f, Time.deltaTime);
        timer -= d;

        bool newButtonClick = false;
        // Reports a click only on the first frame the button is held; releasing it re-arms
        // detection.
        if (InputManager.Instance.buttonHeld && !holdCheck)
        {
            newButtonClick = true;
            holdCheck = true;
        }
        else if (InputManager.Instance.buttonHeld == false)
        {
            holdCheck = false;
        }

        float newScroll = 0;

        // A push past 0.5 scrolls at once and then waits 0.35 s; holding it repeats every 0.15 s,
        // so holding for 0.65 s gives three steps.
        if (Mathf.Abs(InputManager.Instance.movement.y)>0.5 && !moveCheck)
        {
            newScroll = InputManager.Instance.movement.y;
            moveCheck = true;
            moveTimer = 0.35f;
        }
        else if (Mathf.Abs(InputManager.Instance.movement.y) < 0.5f)
        {
            moveCheck = false;
        }
        else if (Mathf.Abs(InputManager.Instance.movement.y) > 0.5f)
        {
            moveTimer -= d;
            if (moveTimer<0)
            {
                newScroll = InputManager.Instance.movement.y;
                moveTimer = 0.15f;
            }
        }

        if (initialData != null && initialIdx<3)
        {
            // Down cycles the letter A, B, and so on to Z, then to _ and back to A; up runs the
            // same cycle in reverse.
            if (newScroll < -0.5f)
            {
                StringBuilder builder = new StringBuilder(initialData.initials);
                if (builder[initialIdx] < 'Z')
                {
                    builder[initialIdx] =(char)(builder[initialIdx] + 1);
                }
                else if (builder[initialIdx] == 'Z')
                {
                    builder[initialIdx] = '_';
                }
                else if (builder[initialIdx] == '_')
                {
                    builder[initialIdx] = 'A';
                }

                initialData.initials = builder.ToString();
                // Zeroing the timer restarts the blink phase after every change.
                initialTimer = 0;
            }

            if (newScroll > 0.5f)
            {
                StringBuilder builder = new StringBuilder(initialData.initials);

                if (builder[initialIdx] == '_')
                {
                    builder[initialIdx] = 'Z';
                }
                else if (builder[initialIdx] > 'A')
                {
                    builder[initialIdx] = (char)(builder[initialIdx] - 1);
                }
                else if (builder[initialIdx] == 'A')
                {
                    builder[initialIdx] = '_';
                }

                initialData.initials = builder.ToString();
                initialTimer = 0;
            }

            string outStr = "";
            for (int i=0; i<initialData.initials.Length; i++)
            {
                // Blanks the letter under the cursor whenever Utils.AlternateWithinTimer with a
                // 0.25 period returns false, giving a blinking cursor.
                if (i == initialIdx && !Utils.AlternateWithinTimer(initialTimer, 0.25f))
                {
                    outStr += " ";
                }
                else
                {
                    outStr += initialData.initials[i].ToString();
                }
            }

            Utils.OutputStringTransparent(scoreTileMap, initialPos.x, initialPos.y, outStr, 4, Color.white);
        }
        initialTimer+=d;

        if (newButtonClick)
        {
            // While editing, a click moves to the next letter; after the third, the initials are
            // stored as the default for later runs and redrawn without blinking.
            if (initialData != null && initialIdx<3)
            {
                initialIdx++;

                if (initialIdx>=3)
                {
                    var save = SaveSystem.Instance.GetSaveData();
                    save.initialData = initialData.initials;
                    enterInitials.SetActive(false);

                    Utils.OutputStringTransparent(scoreTileMap, initialPos.x, initialPos.y, initialData.initials, 4, Color.white);
                }
                else
                {
                    //Add a new char
                    if (initialData.initials.Length < initialIdx + 1)
                    {
                        // Saved initials shorter than the cursor position get an "A" appended, so
                        // the indexer above stays in range.
                        initialData.initials+= "A";
                    }
                    initialTimer = 0;
                }
                // Returning here means leaving the scene always needs one more click after the
                // initials are done.
                return;
            }
          
            // Reached on the click after entry ends, or on the first click when no entry was made.
            SaveSystem.Instance.SaveGame();
            SceneManager.LoadScene(MainGameSystem.returnGameScene);
        }   
    }
}
