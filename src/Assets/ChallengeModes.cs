/*
 * Runs a daily-challenge hub object. A character jumping up into it goes up a pipe, and one second
 * later either a fixed scene loads or a game list seeded by the day number is built and the main
 * game scene starts. It also shows today's stored score and a countdown to the next day boundary,
 * and it submits the day's best score to a Steam leaderboard when the player returns from a run.
 * Showing a leaderboard is a chain of Steam call results: find the board, download the top or
 * friends rows, then (for the global view) find it again and download the rows around the player,
 * and finally draw everything into one of two tilemaps. All callbacks share the mode, board name
 * and entry lists held in fields, and Update drives input, the load timer and the countdown.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using Steamworks;

public class ChallengeModes : Collectable
{
	/// <summary>
	/// Passed to GetChallengeGameList together with the day number to choose the day's games.
	/// </summary>
	public int challengeLevelNo = 10;
	/// <summary>
	/// Only used when sceneToLoad is set and this value is 0 or more; it is then written to
	/// WorldMapManager with level 0 just before loading.
	/// </summary>
	public int worldNo = -1;

	public GameProgression gameProgression;
	public GameList playList;
	public GameList.GameplayEntries gameplayListData;
	/// <summary>
	/// When the timer runs out, a non-empty sceneToLoad wins over playList. An empty value sends
	/// control to StartGame instead, as long as playList is set.
	/// </summary>
	public string sceneToLoad;
	public bool isDailyChallenge;
	public Score score;
	/// <summary>
	/// Template renderer for the countdown. UpdateValues clones it seven times, giving eight
	/// sprites laid out as HH:MM:SS.
	/// </summary>
	public SpriteRenderer digit;
    /// <summary>
    /// Rows and header slots in both boards are tiles holding the separator sprite, found once in
    /// Start.
    /// </summary>
    public Tilemap leaderboard;
    public Tilemap leaderboardFriends;
    /// <summary>
    /// Shown while a leaderboard request is in flight and hidden by ShowLeaderboard once something
    /// is drawn.
    /// </summary>
    public GameObject pleaseWait;
    public Sprite separator;
    public Sprite blank;
    public Sprite left;
    public Sprite right;
    public Sprite up;
    public Sprite down;
    public PlatformerCharacter character;
	public GameObject leaderboardButton;
	public bool useUniqueDaily;

	/// <summary>
	/// Seconds left before the scene load that follows entering the pipe; 0 or less means no load
	/// is pending.
	/// </summary>
	float timer = 0.0f;

    /// <summary>
    /// While set, Collect ignores further characters, so only one pipe trip starts until
    /// ClearCharacterInPipe resets it.
    /// </summary>
    PlatformerCharacter inPipeChar;
    /// <summary>
    /// Stays null until UpdateValues builds it; its presence is what turns on the countdown in
    /// Update.
    /// </summary>
    List<SpriteRenderer> digits;

    /// <summary>
    /// Set true when a board opens, so the button press that opened it has to be released before a
    /// later press can close it.
    /// </summary>
    bool buttonHeld = false;

    /// <summary>
    /// serverDateTime and localDateTime are captured together, so the current server time can be
    /// estimated as serverDateTime plus the local time elapsed since then.
    /// </summary>
    DateTime serverDateTime;
    DateTime localDateTime;

    /// <summary>
    /// Makes the next Update call UpdateValues and CheckSubmitScore once, then clears itself.
    /// </summary>
    bool updateNext;

    public class LeaderboardEntry
    {
        public ulong id;
        public string name;
        public int rank;
        public int score;
    }

    List<Utils.SpriteLocations> lbdLoc;
    List<Utils.SpriteLocations> lbdLocFriends;
    List<LeaderboardEntry> leaderboardList;
    List<LeaderboardEntry> playerLeaderboardList;
    /// <summary>
    /// Also picks the tilemap, the slot list and the row counts: 10 top rows plus 5 around-player
    /// rows for global, and 18 rows for friends.
    /// </summary>
    int leaderboardMode = 0; // 0 global, 1 friends
        
    /// <summary>
    /// Name of the board being shown or uploaded. Callbacks read it after the async call returns,
    /// and the dated daily view splits it on underscores.
    /// </summary>
    string leaderboardToDisplay;

    /// <summary>
    /// Static so it survives the load of the main game scene. StartGame sets it, and
    /// CheckSubmitScore clears it after handing it to SubmitLeaderboardScore.
    /// </summary>
    public static string challengeLeaderboardName;
    /// <summary>
    /// Score read from save data at upload time; it is copied into the last-uploaded pair only when
    /// the upload succeeds.
    /// </summary>
    int leaderboardValue;

    SteamLeaderboard_t leaderboardID;

    private CallResult<LeaderboardFindResult_t> findResult = new CallResult<LeaderboardFindResult_t>();
    private CallResult<LeaderboardScoreUploaded_t> uploadResult = new CallResult<LeaderboardScoreUploaded_t>();
    private CallResult<LeaderboardScoresDownloaded_t> downloadResult = new CallResult<LeaderboardScoresDownloaded_t>();
    /// <summary>
    /// A separate CallResult for the around-player download, so it has its own handler apart from
    /// the top-rows download.
    /// </summary>
    private CallResult<LeaderboardScoresDownloaded_t> downloadResult2 = new CallResult<LeaderboardScoresDownloaded_t>();

    bool showingLeaderboard;

    /// <summary>
    /// The last successful upload's board and value. Being static, they persist across scene loads,
    /// so the same score for the same board is not uploaded twice in one session.
    /// </summary>
    static string lastLeaderboardScoreUploadedName = "";
    static int lastLeaderboardScoreUploadedValue = 0;

    private void Awake()
    {
        // On return states 3 or 4 the first Update refreshes today's score and checks for a
        // pending submission.
        if (MainMenuManager.returnState == 3 || MainMenuManager.returnState == 4)
        {
            updateNext = true;
        }
    }

    void Start()
    {
        if (leaderboardButton != null)
        {
            // Hidden until UpdateValues finds a positive score for today.
            leaderboardButton.SetActive(false);
        }

        // list of spots for score digits.
        lbdLoc = Utils.FindSprites(leaderboard, separator);
        // ShowLeaderboard indexes these lists directly: slots 0 to 2 are the left arrow, the title
        // and the right arrow, and rows start at slot 3. The global board therefore needs slots up
        // to 17 and the friends board up to 20.
        lbdLocFriends = Utils.FindSprites(leaderboardFriends, separator);
    }

    public void UpdateLeaderboardSubmission()
    {
        // Defers the refresh and submission check to the next Update rather than running them
        // here.
        updateNext = true;
    }

    public void ClearCharacterInPipe()
    {
        inPipeChar = null;
    }

    /// <summary>
    /// Starts a pipe trip when a character touches this object.
    /// </summary>
    public override void Collect(GameObject character)
    {
        // Only a character moving upward counts, so standing on or falling onto the object does
        // nothing.
        if (character.GetComponent<PlatformerCharacter>().GetJumpVelocity() > 0.0f)
        {
            if (inPipeChar == null)
            { 
                character.GetComponent<PlatformerCharacter>().GoUpPipe(transform.position.x);

                inPipeChar = character.GetComponent<PlatformerCharacter>();
                // One second for the pipe animation before Update performs the load.
                timer = 1.0f;
            }
        }
    }

    /// <summary>
    /// Mode and name are stored before the async call because every callback in the chain reads
    /// them. Any exception from the Steam call is swallowed and nothing is drawn, so pleaseWait
    /// stays as the caller left it.
    /// </summary>
    public void Displayleaderboard(string leaderboardName, int leaderboardType)
    {
        try
        {
            leaderboardMode = leaderboardType;
            leaderboardToDisplay = leaderboardName; 
            SteamAPICall_t findleaderboard = SteamUserStats.FindOrCreateLeaderboard(leaderboardName, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);
            findResult.Set(findleaderboard, OnLeaderboardFindResult);
        }
        catch (Exception)
        {
            return;
        }
    }

    private void OnLeaderboardFindResult(LeaderboardFindResult_t pCallback, bool failure)
    {
        if (failure)
        {
            Debug.LogError("Leaderboard Failure!");
            // Empty lists are needed because ShowLeaderboard reads their counts even when it only
            // draws the error text.
            leaderboardList = new List<LeaderboardEntry>();
            playerLeaderboardList = new List<LeaderboardEntry>();
            ShowLeaderboard(InputManager.Instance.GetLoc("LeaderboardErrorGet"));
        }
        else
        {
            Debug.Log("Leaderboard: " + pCallback.m_hSteamLeaderboard + " " + pCallback.m_bLeaderboardFound);
            leaderboardID = pCallback.m_hSteamLeaderboard;

            leaderboardList = new List<LeaderboardEntry>();
            playerLeaderboardList = new List<LeaderboardEntry>();

            // Get human leaderboard entries.
            SteamAPICall_t leaderboardScores = SteamUserStats.DownloadLeaderboardEntries(
                leaderboardID, leaderboardMode == 0 ? ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal :
                ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends,
                0,
                leaderboardMode == 0 ? 9 : 17);
            downloadResult.Set(leaderboardScores, OnDownloadResult);
        }
    }

    /// <summary>
    /// Records the uploaded pair, then downloads the rows for the current mode exactly as a display
    /// request does, so the board shows the new score.
    /// </summary>
    private void OnLeaderboardUploadResult(LeaderboardScoreUploaded_t pCallback, bool failure)
    {
        if (!failure)
        {
            lastLeaderboardScoreUploadedName = leaderboardToDisplay;
            lastLeaderboardScoreUploadedValue = leaderboardValue;

            SteamAPICall_t leaderboardScores = SteamUserStats.DownloadLeaderboardEntries(
                leaderboardID, leaderboardMode == 0 ? ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobal :
                ELeaderboardDataRequest.k_ELeaderboardDataRequestFriends,
                0,
                leaderboardMode == 0 ? 9 : 17);
            downloadResult.Set(leaderboardScores, OnDownloadResult);
        }
        else
        {
            ShowLeaderboard(InputManager.Instance.GetLoc("LeaderboardErrorGet"));
        }
    }

    private void OnDownloadResult(LeaderboardScoresDownloaded_t pCallback, bool failure)
    {
        if (!failure)
        {
            // Reads up to 10 or 18 indices. Indices the call does not fill are skipped, so the
            // list can be shorter, down to empty.
            int detailcount = leaderboardMode == 0 ? 10 : 18;
            for (int ii = 0; ii < detailcount; ii++)
            {
                LeaderboardEntry_t leaderboardEntry;
                if (SteamUserStats.GetDownloadedLeaderboardEntry(pCallback.m_hSteamLeaderboardEntries, ii, out leaderboardEntry, null, 0))
                {
                    LeaderboardEntry entry = new LeaderboardEntry();
                    entry.id = leaderboardEntry.m_steamIDUser.m_SteamID;
                    entry.score = leaderboardEntry.m_nScore;
                    entry.rank = leaderboardEntry.m_nGlobalRank;

                    leaderboardList.Add(entry);
                }
            }

            // Only friends mode resolves persona names. Global entries keep a null name and are
            // drawn without one.
            if (leaderboardMode == 1)
            {
                for (int ii = 0; ii < leaderboardList.Count; ii++)
                {
                    CSteamID playerId = new CSteamID(leaderboardList[ii].id);
                    leaderboardList[ii].name = SteamFriends.GetFriendPersonaName(playerId);
                }

                ShowLeaderboard();
            }
            else
            {
                // The global view finds the same board a second time to fetch the player's
                // neighbourhood before drawing.
                SteamAPICall_t findleaderboard = SteamUserStats.FindOrCreateLeaderboard(leaderboardToDisplay, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);
                findResult.Set(findleaderboard, OnLeaderboardFindResult2);
            }
        }
        else
        {
            ShowLeaderboard(InputManager.Instance.GetLoc("LeaderboardErrorGet"));
        }
    }

    private void OnLeaderboardFindResult2(LeaderboardFindResult_t pCallback, bool failure)
    {
        if (failure)
        {
            // On failure nothing is drawn and pleaseWait is not hidden.
            Debug.LogError("Leaderboard Failure!");
        }
        else
        {
            Debug.Log("Find Result 2");
            leaderboardID = pCallback.m_hSteamLeaderboard;
            SteamAPICall_t leaderboardScores = SteamUserStats.DownloadLeaderboardEntries(
                leaderboardID, ELeaderboardDataRequest.k_ELeaderboardDataRequestGlobalAroundUser,
                -2,
                2);
            downloadResult2.Set(leaderboardScores, OnDownloadResult2);
        }
    }

    private void OnDownloadResult2(LeaderboardScoresDownloaded_t pCallback, bool failure)
    {
        Debug.Log("Download Result 2");
        if (!failure)
        {

            for (int ii = 0; ii < 10; ii++)
            {
                LeaderboardEntry_t leaderboardEntry;
                if (SteamUserStats.GetDownloadedLeaderboardEntry(pCallback.m_hSteamLeaderboardEntries, ii, out leaderboardEntry, null, 0))
                {
                    LeaderboardEntry entry = new LeaderboardEntry();
                    entry.id = leaderboardEntry.m_steamIDUser.m_SteamID;
                    entry.score = leaderboardEntry.m_nScore;
                    entry.rank = leaderboardEntry.m_nGlobalRank;

                    playerLeaderboardList.Add(entry);
                }
            }
        }

        // Runs on failure too; playerLeaderboardList is then empty and the player section shows
        // the no-entries text.
        ShowLeaderboard();
    }

    // Challenge Mode Helpers
    private int GetDailyIndex(out int numEntries)
    {
        numEntries = 0;
        int idx = 0;

        var saveData = SaveSystem.Instance.GetSaveData();
        if (saveData != null && saveData.dailyChallengeHighScore != null)
        {
            foreach (KeyValuePair<string, int> pair in saveData.dailyChallengeHighScore)
            {
                if (pair.Key == leaderboardToDisplay)
                {
                    idx = numEntries;
                }

                if (pair.Key.ToLower().Contains("daily"))
                {
                    numEntries = numEntries + 1;
                }
            }
        }

        return idx;
    }

    /// <summary>
    /// Inverse of GetDailyIndex: returns the idx-th saved key containing "daily" in the same order,
    /// or an empty string when idx is past the end.
    /// </summary>
    private string GetDailyEntry(int idx)
    {
        int index = 0;
        var saveData = SaveSystem.Instance.GetSaveData();
        if (saveData != null && saveData.dailyChallengeHighScore != null)
        {
            foreach (KeyValuePair<string, int> pair in saveData.dailyChallengeHighScore)
            {
                if (pair.Key.ToLower().Contains("daily"))
                {
                    if (idx == index)
                    {
                        return pair.Key;
                    }
                    index++;
                }
            }
        }
        return "";
    }

    public bool IsLeaderboardShown()
    {
        return showingLeaderboard;
    }

    void ShowLeaderboard(string errorMessage="")
    {
        // Freezes the player while a board is on screen; Update gives control back when the board
        // is closed.
        character.DisableInput = true;
        pleaseWait.SetActive(false);
        showingLeaderboard = true;

        if (leaderboardMode == 0)
        {
            leaderboard.gameObject.SetActive(true);
        }
        else
        {
            leaderboardFriends.gameObject.SetActive(true);
        }
        buttonHeld = true;

        int numEntries = leaderboardMode == 0 ? 10 : 18;
        List<Utils.SpriteLocations> loc = leaderboardMode == 0 ? lbdLoc : lbdLocFriends;
        Tilemap board = leaderboardMode == 0 ? leaderboard : leaderboardFriends;
        // Width used to clear and write a whole row.
        int maxLen = 29;
        var subStrings = leaderboardToDisplay.Split('_');

        // Clear out messages
        Utils.ReplaceSprites(board, separator, blank);

        // Daily boards other than plain "daily" show a date instead of a title. The second
        // underscore-separated part must be an integer day count from the 2000-01-01 UTC epoch; a
        // value of 10, for example, shows the date ten days after it.
        if (leaderboardToDisplay.ToLower().Contains("daily") && leaderboardToDisplay.ToLower() != "daily")
        {
            DateTime unixEpoch = DateTime.SpecifyKind(new DateTime(2000, 1, 1, 0, 0, 0, 0), DateTimeKind.Utc);
            unixEpoch = unixEpoch.Add(new TimeSpan(Convert.ToInt32(subStrings[1]), 0, 0, 0));
            string dateString = unixEpoch.ToShortDateString();            
            Utils.OutputString(board, loc[1].x, loc[1].y, dateString, 16);
            int numSave = 0;
            int index = GetDailyIndex(out numSave);

            if (useUniqueDaily)
            {
                // The left arrow appears when an earlier saved daily exists, and the right arrow
                // when a later one does. With index 1 of 2 saved, only the left arrow shows.
                Utils.ReplaceSprite(board, new Vector3Int(loc[0].x, loc[0].y, 0), numSave > 0 && index > 0 ? left : blank);
                Utils.ReplaceSprite(board, new Vector3Int(loc[2].x, loc[2].y, 0), numSave > 0 && index < numSave - 1 ? right : blank);
            }
        }
        else
        {
            // Other boards show a localised title with underscores turned into spaces, and both
            // arrows are blanked.
            Utils.OutputString(board, loc[1].x, loc[1].y, InputManager.Instance.GetLoc(leaderboardToDisplay).Replace("_", " "), 16);
            Utils.ReplaceSprite(board, new Vector3Int(loc[0].x, loc[0].y, 0), blank);
            Utils.ReplaceSprite(board, new Vector3Int(loc[2].x, loc[2].y, 0), blank);
        }

        ulong playerID = SteamUser.GetSteamID().m_SteamID;

        for (int ii = 0; ii < numEntries; ii++)
        {
            int index = ii + 3;

            // Each row is blanked to full width first, so a shorter new value leaves no characters
            // from the previous board.
            Utils.OutputString(board, loc[index].x, loc[index].y, "", maxLen);

            if (errorMessage == "" && ii < leaderboardList.Count)
            {
                OutputLeaderboardEntry(loc[index].x, loc[index].y, leaderboardList[ii], playerID);
            }
        }

        if (errorMessage != "")
        {
            // The error text is written over the first row, because the loop above left every row
            // blank when an error was passed.
            Utils.OutputString(board, loc[3].x, loc[3].y, errorMessage, maxLen);
        }
        else if (leaderboardList.Count == 0)
        {
            Utils.OutputString(board, loc[3].x, loc[3].y, InputManager.Instance.GetLoc("LeaderboardNoEntries"), maxLen);
        }

        // Leaderboard Player
        if (leaderboardMode == 0)
        {
            // Global mode only: the five around-player rows go into slots 13 to 17 below the top
            // ten.
            for (int ii = 0; ii < 5; ii++)
            {
                int index = ii + 13;

                Utils.OutputString(board, loc[index].x, loc[index].y, "", maxLen);

                if (errorMessage == "" && ii < playerLeaderboardList.Count)
                {
                    OutputLeaderboardEntry(loc[index].x, loc[index].y, playerLeaderboardList[ii], playerID);
                }
            }

            if (playerLeaderboardList.Count == 0)
            {
                Utils.OutputString(board, loc[13].x, loc[13].y, InputManager.Instance.GetLoc("LeaderboardNoEntries"), maxLen);
            }
        }
    }

    /// <summary>
    /// Copies the static name into leaderboardToDisplay before the async find, because the upload
    /// callback reads that field. Exceptions from the Steam call are swallowed.
    /// </summary>
    public void SubmitLeaderboardScore()
    {
        try
        {
            string leaderboardName = challengeLeaderboardName;
            leaderboardToDisplay = leaderboardName;
            SteamAPICall_t findleaderboard = SteamUserStats.FindOrCreateLeaderboard(leaderboardName, ELeaderboardSortMethod.k_ELeaderboardSortMethodDescending, ELeaderboardDisplayType.k_ELeaderboardDisplayTypeNumeric);
            findResult.Set(findleaderboard, OnLeaderboardFindResultUploadOnly);
        }
        catch (Exception)
        {
            return;
        }
    }

    /// <summary>
    /// Uploads only when the saved score for this board is above 0 and differs from the last
    /// successful upload. Submitting 1200 twice for the same board sends it once; after it rises to
    /// 1500, it is sent again.
    /// </summary>
    private void OnLeaderboardFindResultUploadOnly(LeaderboardFindResult_t pCallback, bool failure)
    {
        if (failure)
        {
            Debug.LogError("Leaderboard Failure!");
        }
        else
        {
            Debug.Log("Leaderboard: " + pCallback.m_hSteamLeaderboard + " " + pCallback.m_bLeaderboardFound);
            leaderboardID = pCallback.m_hSteamLeaderboard;

            leaderboardList = new List<LeaderboardEntry>();
            playerLeaderboardList = new List<LeaderboardEntry>();

            // Load Side Data
            SaveSystem.GameData saveData = SaveSystem.Instance.GetSaveData();


            if (saveData != null && saveData.dailyChallengeHighScore != null)
            {
                if (saveData.dailyChallengeHighScore.ContainsKey(leaderboardToDisplay))
                {
                    leaderboardValue = saveData.dailyChallengeHighScore[leaderboardToDisplay];
                    if (leaderboardValue > 0)
                    {
                        if (lastLeaderboardScoreUploadedName != leaderboardToDisplay || lastLeaderboardScoreUploadedValue != leaderboardValue)
                        {
                            Debug.Log("Submit Score to Steam: " + leaderboardID + " " + leaderboardValue);

                            // No detail values are sent with the score.
                            int[] details = new int[0];
                            SteamAPICall_t uploadScore = SteamUserStats.UploadLeaderboardScore(leaderboardID, ELeaderboardUploadScoreMethod.k_ELeaderboardUploadScoreMethodKeepBest + 1, leaderboardValue, details, 0);
                            uploadResult.Set(uploadScore, OnLeaderboardUploadOnlyResult);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The pair is recorded only on success, so a failed upload is attempted again on the next
    /// submission.
    /// </summary>
    private void OnLeaderboardUploadOnlyResult(LeaderboardScoreUploaded_t pCallback, bool failure)
    {
        if (!failure)
        {
            lastLeaderboardScoreUploadedName = leaderboardToDisplay;
            lastLeaderboardScoreUploadedValue = leaderboardValue;
        }
    }

    /// <summary>
    /// Draws one row. Friends mode draws the name in 15 cells at x, the rank at x+16 and the score
    /// at x+24. Global mode draws "YOU" for the player's own row at x, the rank at x+4 and the
    /// score at x+12. The player's row uses the second color in both modes.
    /// </summary>
    void OutputLeaderboardEntry(int x, int y, LeaderboardEntry entry, ulong playerID)
    {
        Tilemap board = leaderboardMode == 0 ? leaderboard : leaderboardFriends;
        if (leaderboardMode == 1)
        {
            Color color = new Color(1.0f, 0.9529412f, 0.572549f, 1.0f);
            if (!string.IsNullOrEmpty(entry.name))
            {
                if (playerID == entry.id)
                {
                    color = new Color(1.0f, 0.4745098f, 0.1882353f, 1.0f);
                }
                Utils.OutputString(board, x, y, entry.name, 15, color);
            }
            else
            {
                if (playerID == entry.id)
                {
                    color = new Color(1.0f, 0.4745098f, 0.1882353f, 1.0f);
                    Utils.OutputString(board, x, y, "YOU", 4, color);
                }
            }

            Utils.OutputString(board, x + 16, y, entry.rank.ToString(), 6, color);
            Utils.OutputString(board, x + 24, y, entry.score.ToString(), 7, color);            
        }
        else
        {
            Color color = new Color(1.0f, 0.9529412f, 0.572549f, 1.0f);
            if (playerID == entry.id)
            {
                color = new Color(1.0f, 0.4745098f, 0.1882353f, 1.0f);

                Utils.OutputString(board, x, y, "YOU", 4, color);
            }
            Utils.OutputString(board, x + 4, y, entry.rank.ToString(), 6, color);
            Utils.OutputString(board, x + 12, y, entry.score.ToString(), 12, color);
        }
    }

	void Update () {
        if (showingLeaderboard)
        {
            // A press closes the board only after the button has been seen released once since the
            // board opened.
            if (InputManager.Instance.GetButton(-1))
            {
                if (!buttonHeld)
                {
                    leaderboard.gameObject.SetActive(false);
                    leaderboardFriends.gameObject.SetActive(false);
                    character.DisableInput = false;
                    showingLeaderboard = false;
                }
            }
            else
            {
                buttonHeld = false;
            }

            Vector2 vert = InputManager.Instance.GetMovement(-1);
            // Pushing down on the global board reloads it as the friends board, and pushing up on
            // the friends board reloads it as the global board. Each switch hides both tilemaps
            // and waits for the new callbacks.
            if (leaderboardMode == 0 && vert.y < -0.5f)
            {
                pleaseWait.SetActive(true);
                showingLeaderboard = false;
                leaderboard.gameObject.SetActive(false);
                leaderboardFriends.gameObject.SetActive(false);
                Displayleaderboard(leaderboardToDisplay, 1);
            }
            else if (leaderboardMode == 1 && vert.y > 0.5f)
            {
                pleaseWait.SetActive(true);
                showingLeaderboard = false;
                leaderboard.gameObject.SetActive(false);
                leaderboardFriends.gameObject.SetActive(false);
                Displayleaderboard(leaderboardToDisplay, 0);
            }

            // On dated daily boards, left and right step to the previous or next saved daily board
            // in the same order as GetDailyIndex, keeping the current mode.
            if (leaderboardToDisplay.ToLower().Contains("daily") && useUniqueDaily && leaderboardToDisplay.ToLower() != "daily")
            {
                if (vert.x < -0.5f)
                {
                    int numSave = 0;
                    int index = GetDailyIndex(out numSave);

                    if (numSave > 0 && index > 0)
                    {
                        string dailyLeaderboard = GetDailyEntry(index - 1);
                        pleaseWait.SetActive(true);
                        showingLeaderboard = false;
                        leaderboard.gameObject.SetActive(false);
                        leaderboardFriends.gameObject.SetActive(false);
                        Displayleaderboard(dailyLeaderboard, leaderboardMode);
                    }
                }
                if (vert.x > 0.5f)
                {
                    int numSave = 0;
                    int index = GetDailyIndex(out numSave);
                    if (numSave > 0 && index < numSave - 1)
                    {
                        string dailyLeaderboard = GetDailyEntry(index + 1);
                        pleaseWait.SetActive(true);
                        showingLeaderboard = false;
                        leaderboard.gameObject.SetActive(false);
                        leaderboardFriends.gameObject.SetActive(false);
                        Displayleaderboard(dailyLeaderboard, leaderboardMode);
                    }
                }
            }
        }

        // Cleared before the calls, so the refresh runs once per request.
        if (updateNext)
        {
            updateNext = false;
            UpdateValues();
            CheckSubmitScore();
        }

        if (timer > 0.0f)
		{
			timer -= Time.deltaTime;
			if(timer <= 0.0f)
			{
                Debug.Log("LOAD");
                
                // Load choice after the pipe: a named scene first, otherwise the seeded daily
                // game, otherwise nothing.
                if (!string.IsNullOrEmpty(sceneToLoad))
                {
                    if (worldNo >= 0)
                    {
                        WorldMapManager.worldNo = worldNo;
                        WorldMapManager.levelNo = 0;
                    }

                    SceneManager.LoadScene(sceneToLoad);
                }
                else if (playList != null)
                {
                    StartGame();
                }
            }
		}

        if (digits != null)
        {
            // The current server time is estimated as the captured server time plus the local time
            // elapsed since the capture.
            DateTime curServerTime = serverDateTime + (DateTime.Now - localDateTime);
            DateTime unixEpoch = DateTime.SpecifyKind(new DateTime(2000, 1, 1, 0, 0, 0, 0), DateTimeKind.Utc);
            TimeSpan checkSpan = curServerTime - unixEpoch;

            // When the estimate crosses into a new day, the anchor is reset and UpdateValues reads
            // the new day's board score instead of drawing the clock.
            if (serverDateTime.Day != curServerTime.Day)
            {
                serverDateTime = curServerTime;
                localDateTime = DateTime.Now;
                UpdateValues();
            }
            else
            {
                // Time left until the next day boundary. With 18:30:15 elapsed in the current day,
                // the display shows 05:29:44. Slots 2 and 5 are the colons and are never redrawn
                // here.
                int hours = 23 - checkSpan.Hours;
                int minutes = 59 - checkSpan.Minutes;
                int seconds = 59 - checkSpan.Seconds;

                digits[0].sprite = InputManager.Instance.smallNumbers[hours / 10];
                digits[1].sprite = InputManager.Instance.smallNumbers[hours % 10];
                digits[3].sprite = InputManager.Instance.smallNumbers[minutes / 10];
                digits[4].sprite = InputManager.Instance.smallNumbers[minutes % 10];
                digits[6].sprite = InputManager.Instance.smallNumbers[seconds / 10];
                digits[7].sprite = InputManager.Instance.smallNumbers[seconds % 10];
            }

        }
	}

    /// <summary>
    /// Submits once after a run: the static name is cleared after the call, so later refreshes skip
    /// it. SubmitLeaderboardScore has already copied the name into leaderboardToDisplay by then.
    /// </summary>
    void CheckSubmitScore()
    {
        if (SaveSystem.Instance != null)
        {
            SaveSystem.GameData saveData = SaveSystem.Instance.GetSaveData();
            if (saveData != null)
            {
                Debug.Log("Check Submit Score");
                if (saveData.dailyChallengeHighScore != null && !String.IsNullOrEmpty(challengeLeaderboardName))
                {
                    Debug.Log("Valid Leaderboard: " + challengeLeaderboardName);
                    if (saveData.dailyChallengeHighScore.ContainsKey(challengeLeaderboardName))
                    {
                        Debug.Log("Found key.");
                        int score = saveData.dailyChallengeHighScore[challengeLeaderboardName];
                        if (score > 0)
                        {
                            Debug.Log("Got Score. Submitting:" + score);
                            SubmitLeaderboardScore();
                            challengeLeaderboardName = "";
                        }
                    }
                }
            }
        }
    }
    public void UpdateValues()
    {
		// Reset first so the button shows only when a positive score for today is found below.
		leaderboardButton.SetActive(false);

        if (SaveSystem.Instance != null)
        {
            SaveSystem.GameData saveData = SaveSystem.Instance.GetSaveData();
            if (saveData != null)
            {
                if (saveData.dailyChallengeHighScore != null)
                {
                    // Today's board name comes from the same day number that StartGame uses, so it
                    // matches the name stored when the run began.
                    string dailyLeaderboardName = MainGameSystem.GetDailyLeaderboardName(GetDeterministicValue());
                    if (saveData.dailyChallengeHighScore.ContainsKey(dailyLeaderboardName))
                    {
                        if (score != null)
                        {
                            score.score = saveData.dailyChallengeHighScore[dailyLeaderboardName];
                            score.SetScore();
						
							leaderboardButton.SetActive(score.score > 0);
                        }
                    }
                }
            }
        }

        if (digits == null)
        {
            if (digit != null)
            {
                digits = new List<SpriteRenderer>();
                digits.Add(digit);
                Vector3 loc = digit.transform.position;
                
                // Seven clones join the template to make eight sprites. Clones 2 and 5 (sprites 3
                // and 6) sit half a step after the colon; the others sit a full step apart. Clones
                // 1 and 4 become the colon slots 2 and 5 and get the sprite at index 11.
                for (int ii = 0; ii < 7; ii++)
                {
                    SpriteRenderer c = UnityEngine.Object.Instantiate(digit);

                    if (ii == 2 || ii == 5)
                    {
                        loc += new Vector3(0.083325f, 0.0f, 0.0f);
                    }
                    else
                    {
                        loc += new Vector3(0.16665f, 0.0f, 0.0f);
                    }
                    
                    c.transform.position = loc;
                    
                    if (ii == 1 || ii == 4)
                    {
                        c.sprite = InputManager.Instance.smallNumbers[11];
                    }
                    
                    digits.Add(c);
                }

                // Anchors the countdown: server time now, paired with local time now.
                serverDateTime = InputManager.Instance.GetCurDateTime();
                localDateTime = DateTime.Now;
            }
        }
    }

    /// <summary>
    /// Whole days elapsed since 2000-01-01 UTC, truncated; ten and a quarter days gives 10. This
    /// value seeds the day's games and names its board.
    /// </summary>
    public int GetDeterministicValue()
    {
        DateTime serverTime = InputManager.Instance.GetCurDateTime();
        DateTime unixEpoch = DateTime.SpecifyKind(new DateTime(2000, 1, 1, 0, 0, 0, 0), DateTimeKind.Utc);
        TimeSpan dayTime = serverTime - unixEpoch;

        return (int)dayTime.TotalDays;
    }

    /// <summary>
    /// Builds a one-off gameplay list for today from the day number and hands it to the main game
    /// through static fields.
    /// </summary>
    private void StartGame()
    {
        int deterministicDay = GetDeterministicValue();

        string racingGame = "";
        var areaList = gameProgression.GetChallengeGameList(out racingGame, deterministicDay, challengeLevelNo);
        Debug.Log("Deterministic: " + deterministicDay);

        GameList.GameplayEntries gameplayEntries = new GameList.GameplayEntries();

        gameplayEntries.maingameList = new string[areaList.Length];
        
        for (int ii = 0; ii < areaList.Length; ii++)
        {
            gameplayEntries.maingameList[ii] = areaList[ii];
            Debug.Log("Game: " + areaList[ii]);
        }


        gameplayEntries.racingList = new string[1];
        // The racing list holds only the single racing game returned for the day.
        gameplayEntries.racingList[0] = racingGame;

        gameplayEntries.numGames = areaList.Length;
        // Three iterations, with a fixed 10 between games (minimum and maximum are equal), and the
        // day value as the deterministic seed.
        gameplayEntries.numIterations = 3;
        gameplayEntries.scoringScale = 1.0f; // difficulty
        gameplayEntries.timeBetweenMax = 10;
        gameplayEntries.timeBetweenMin = 10;
        gameplayEntries.deterministic = true;
        gameplayEntries.deterministicValue = deterministicDay;

        // Stored statically so that, after returning to the menu, CheckSubmitScore knows which
        // board to submit to.
        challengeLeaderboardName = MainGameSystem.GetDailyLeaderboardName(deterministicDay);

        MainGameSystem.deterministicValue = deterministicDay;

        MainGameSystem.gameplayListData = gameplayEntries;
        // Marks the run as a daily challenge and sets the main menu as its return scene.
        MainGameSystem.returnGameScene = "MainMenu";
        MainGameSystem.rewardCoins = true;
        MainGameSystem.progressionScore = true;
        MainGameSystem.isDailyChallenge = true;

        SceneManager.LoadScene("MainGame");
    }
}
