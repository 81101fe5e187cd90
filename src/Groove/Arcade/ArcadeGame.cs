/*
 * Drives the screens of an arcade cabinet around a separate game: a title screen, a short coin
 * step that starts play through ArcadeSystem, a game-over screen that awards tickets, and a
 * ten-row high-score table. Initialize must run before ButtonPressed or FinishedGame, since it
 * supplies the system, the score lists and the tile positions that text is written to.
 * ButtonPressed spends a coin, FinishedGame grants tickets and inserts the score when a game ends,
 * and Update times each screen, going gameover → highScoreShown → titleScreen. The save is written
 * on destroy if a coin was spent.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class ArcadeGame : InputListener
{
    public Tilemap bg;
    public Tilemap title;
    public Tilemap insertCoin;
    public Tilemap hiScore;
    public Tilemap gameover;
    public Sprite life;
    public AudioClip gameoverClip;

    public enum State
    {
        titleScreen,
        insertCoin,
        highScoreShown,
        highScoreEnter,
        gameover
    }

    /// <summary>
    /// Tile positions of placeholder sprites found in Initialize: hsLoc holds two per table row
    /// (score, then initials), and ticketWin[0] anchors the ticket message.
    /// </summary>
    List<Utils.SpriteLocations> hsLoc;
    List<Utils.SpriteLocations> ticketWin;

    SaveSystem.ArcadeData aData;
    ArcadeSystem.ArcadeGameDef aDef;
    ArcadeSystem system;

    State state;
    float timer;
    int idx;
    /// <summary>
    /// Passed to system.pendingTickets only after the game-over screen has run its time.
    /// </summary>
    int numPendingTickets;
    /// <summary>
    /// Set when a coin is spent; OnDestroy saves only when it is set.
    /// </summary>
    bool savePending;

    List<string> initials;
    List<int> hiScores;

    // Start is called before the first frame update
    void Start()
    {
        MainGameSystem.isArcadeMode = true;
        InputManager.Instance.listeners.Add(this);
    }

    void OnDestroy()
    {
        InputManager.Instance.listeners.Remove(this);
        MainGameSystem.isArcadeMode = false;
        if (savePending)
        {
            SaveSystem.Instance.SaveGame();
        }
    }

    public override void ButtonPressed()
    {
        base.ButtonPressed();
        // Coins are spent only from the idle screens and only when at least one is left.
        if (state == State.titleScreen || state == State.highScoreShown)
        {
            if (SaveSystem.Instance.GetSaveData().arcadeCoins > 0)
            {
                InputManager.PlaySFX(system.coin, false);
                state = State.insertCoin;
                timer = 0;
                SaveSystem.Instance.GetSaveData().arcadeCoins--;
                savePending = true;
            }
        }
    }

    public void FinishedGame()
    {
        state = State.gameover;
        timer = 0;
        InputManager.PlaySFX(gameoverClip, true);
        // Tickets are the score in hundreds, rounded down: 1250 points gives 12. baseTickets keeps
        // the total from before the award.
        int numTickets = (int)(MainGameSystem.score / 100);
        Utils.OutputString(gameover, ticketWin[0].x, ticketWin[0].y, "YOU WON " + numTickets + "|!", 30, Color.white);
        numPendingTickets = numTickets;
        system.baseTickets = (int)SaveSystem.Instance.GetSaveData().numTickets;
        SaveSystem.Instance.GetSaveData().numTickets += numTickets;

        // First row the score strictly beats, so ties leave the older entry higher; -1 means no
        // entry. E.g. scores 5000, 4000, 3000 and a new 4000 give place 2.
        int place = hiScores.FindIndex(s => MainGameSystem.score > s);
        if (place >= 0)
        {
            string name = SaveSystem.Instance.GetSaveData().arcadeInitials;
            hiScores.Insert(place, (int)MainGameSystem.score);
            initials.Insert(place, string.IsNullOrEmpty(name) ? "AAA" : name);
            // The insert made eleven rows; dropping index 10 keeps both lists at the ten rows
            // UpdateHiScores writes.
            hiScores.RemoveAt(10);
            initials.RemoveAt(10);
            aData.highScores = hiScores.ToArray();
            aData.initials = initials.ToArray();
            UpdateHiScores();
        }
    }

    public void Initialize(SaveSystem.ArcadeData arcadeData, ArcadeSystem.ArcadeGameDef def, ArcadeSystem sys)
    {
        aData = arcadeData;
        aDef= def;
        system = sys;
        system.InstantiateGame();

        hsLoc = Utils.FindSprites(hiScore, InputManager.Instance.globalReplaceSprite);
        Utils.ReplaceSprites(hiScore, hsLoc, InputManager.Instance.globalBlankSprite);

        ticketWin = Utils.FindSprites(gameover, InputManager.Instance.globalReplaceSprite);
        Utils.ReplaceSprites(gameover, ticketWin, InputManager.Instance.globalBlankSprite);

        initials = new List<string>();
        // Saved lists are used only when both exist with exactly ten entries; otherwise the
        // definition's defaults are copied.
        if (arcadeData.highScores != null && arcadeData.initials != null && arcadeData.highScores.Length == 10 && arcadeData.initials.Length == 10)
        {
            initials = new List<string>(arcadeData.initials);
            hiScores = new List<int>(arcadeData.highScores);
        }
        else
        {
            initials = new List<string>(def.defaultInitials);
            hiScores = new List<int>(def.defaultHighScores);
        }
        UpdateHiScores();
    }

    // Update is called once per frame
    void Update()
    {
        // The timer advances here in every state, and insertCoin and gameover add Time.deltaTime
        // again, so their 0.5 and 3 thresholds pass after about 0.25 and 1.5 seconds.
        timer += Time.deltaTime;
        bool showInstruction = false;
        switch (state)
        {
            case State.insertCoin:
                timer += Time.deltaTime;
                if (timer > 0.5f)
                {
                    // timer is not reset, and the state returns to titleScreen while
                    // system.PlayGame takes over.
                    state = State.titleScreen;
                    system.PlayGame();
                }
                break;
            case State.titleScreen:
                title.gameObject.SetActive(true);
                hiScore.gameObject.SetActive(false);
                insertCoin.gameObject.SetActive(Utils.AlternateWithinTimer(timer, 0.25f));
                gameover.gameObject.SetActive(false);
                showInstruction = true;
                break;
            case State.highScoreShown:
                title.gameObject.SetActive(false);
                hiScore.gameObject.SetActive(true);
                insertCoin.gameObject.SetActive(false);
                gameover.gameObject.SetActive(false);
                if (timer > 5)
                {
                    state = State.titleScreen;
                    timer = 0;
                }
                showInstruction = true;
                break;
            case State.gameover:
                title.gameObject.SetActive(false);
                hiScore.gameObject.SetActive(false);
                insertCoin.gameObject.SetActive(false);
                gameover.gameObject.SetActive(true);
                timer += Time.deltaTime;
                if (timer >= 3)
                {
                    system.pendingTickets = numPendingTickets;
                    state = State.highScoreShown;
                    timer = 0;
                }
                break;
        }
        // Pushing down on the title or high-score screen loads the main menu.
        if (showInstruction && InputManager.Instance.movement.y < -0.5f)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
        }
    }
    void UpdateHiScores()
    {
        for (int i = 0; i < 10; i++)
        {
            // Row i writes its score at hsLoc[2i] and its initials at hsLoc[2i+1].
            Utils.OutputString(hiScore, hsLoc[i * 2].x, hsLoc[i * 2].y, hiScores[i].ToString(), 7, aDef.scoreColor);
            Utils.OutputString(hiScore, hsLoc[i * 2 + 1].x, hsLoc[i * 2 + 1].y, initials[i], 4, aDef.initialColor);
        }
    }
}
