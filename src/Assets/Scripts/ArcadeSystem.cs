/*
 * Runs one arcade session: Start picks the game name from the static gameName or, if that is
 * empty, testGameName, then loads that game's prefab from Resources. It also finds the matching
 * ArcadeGameDef and its save data and initializes that entry's ArcadeGame as the title screen.
 * Update moves between the title screen and play: PlayGame creates the game instance if none
 * exists and starts play, and once MainArcadeSystem.numLives drops to zero control goes back to
 * the title screen. Each frame it redraws the score, coin and ticket digits from sprite arrays and
 * pays out pending tickets one by one. The object registers with InputManager for pause handling
 * and unregisters on destroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
/// <summary>
/// Arcade system manages navigating the user through the arcade
/// </summary>
public class ArcadeSystem : InputListener
{
    [Serializable]
    public class ArcadeGameDef
    {
        public String gameName;
        public Int32 saveIndex;
        public ArcadeGame  arcadeGame;
        public Color scoreColor;
        public Color initialColor;
        public Int32[] defaultHighScores; //default high scores
        public String[] defaultInitials;
    }
    public enum State
    {
        TitleScreen,
        Play,
    }
    /// <summary>
    /// Read once in Start; a null or empty value makes Start use testGameName instead.
    /// </summary>
    public static String gameName;
    public String testGameName;

    public GameObject staticScreen;
    public GameObject mainCamera;
    public AudioSource staticAudio;
    public Image[] scoreImages;
    public Image[] timerImages;
    public Image[] coinImages;
    public Image[] ticketsImages;
    public Sprite[] scoreSprites;
    public ArcadeGameDef[] arcadeGames;
    private Int32[] scoreTargets;
    public PauseMenu pauseMenu;
    public GameObject canvas;

    private Game currentGame;

    public GameObject coinsBase;
    public GameObject ticketsBase;

    ArcadeGameDef def;
    SaveSystem.ArcadeData data;
    GameObject prefab;
    GameObject inst;

    State state;
    Single timer;

    public static ArcadeSystem Instance;

    public Dictionary<String, Int32> scoreTracker;

    public AudioClip coin;
    public AudioClip ticket;

    public Int32 baseTickets { get; set; }
    /// <summary>
    /// Update moves these into baseTickets one at a time, with a sound for each.
    /// </summary>
    public Int32 pendingTickets { get; set; }

    private Single pendingTicketTimer;

    //start - initialize system
    private void Start()
    {
        MainGameSystem.score = 0;
        MainGameSystem.finished = false;
        Instance = this;
        scoreTracker = new Dictionary<String, Int32>();


        pauseMenu.Init();
        // Seeds Unity's random generator with the current millisecond, so the seed is between 0
        // and 999.
        UnityEngine.Random.InitState(DateTime.Now.Millisecond);
        String name;
        if (String.IsNullOrEmpty(ArcadeSystem.gameName))
            name = testGameName;
        else
            name = ArcadeSystem.gameName;
       
        InstantiateGame(name);
        // The loop has no break, so if several entries share the name, the last one is used.
        for(Int32 i = 0; i < arcadeGames.Length; i++)
        {
            if(arcadeGames[i].gameName == name)
            {
                def = arcadeGames[i];
                data = SaveSystem.Instance.GetArcadeData(def.saveIndex);
            }
        }
        if(def == null)
            Debug.LogError("Unable to find Arcade Data: " + name);
        else
        {
            def.arcadeGame.gameObject.SetActive(true);
            def.arcadeGame.Initialize(data,def, this);
        }
        // Starts in the title-screen state; play begins only when PlayGame is called.
        SpawnNextGame();
        InputManager.Instance.listeners.Add(this);
      
        for (Int32 i = 0; i < timerImages.Length; i++)
        {
            timerImages[i].sprite = def.arcadeGame.life;
        }
    }
    private void OnDestroy()
    {
        InputManager.Instance.listeners.Remove(this);
        Instance = null;

    }
    //InstantiateGame - Load game prefab
    void InstantiateGame(String gameName)
    {
        // Looks for a prefab at Resources/Gamepacks/<name>; on failure the prefab field keeps its
        // old value.
        GameObject prefab = Resources.Load<GameObject>("Gamepacks/" + gameName);
        if (prefab == null)
        {
            Debug.LogError("ERROR: Unable to find game: " + gameName);
            return;
        }
        this.prefab = prefab;
    }
    //SpawnNextGame - Return to the title screen
    void SpawnNextGame()
    {
        state = State.TitleScreen;
        timer = 1f;
    }
    //ReportScores - Report scores
    public void ReportScores()
    {

        Debug.Log("SCORE RESULTS:" + scoreTracker.Count);
        foreach (KeyValuePair<String, Int32> n in scoreTracker)
        {
            Debug.Log("SCORE: " + n.Key + " " + n.Value);
        }

    }
    //Update - Main loop
    new void Update()
    {
        // While the pause menu is open, all of Update is skipped, including the ticket payout and
        // digit updates.
        if(pauseMenu.gameObject.activeSelf)
        {
            return;
        }
        
        
        switch (state)
        {
            
            case State.TitleScreen:
                mainCamera.SetActive(true);
                timer = 30f;
                break;
            case State.Play:
                for(Int32 i = 0; i < timerImages.Length; i++)
                {
                    // Life icon i is shown only if at least i+1 lives remain; for example, 2 lives
                    // with 3 icons shows the first two.
                    if (MainArcadeSystem.numLives >= (i + 1))
                        timerImages[i].gameObject.SetActive(true);
                    else
                        timerImages[i].gameObject.SetActive(false);
                }
                // Game over: hides the game, shows the title screen again, destroys the spawned
                // instance and tells the ArcadeGame the game has finished.
                if(MainArcadeSystem.numLives <= 0)
                {
                    currentGame.gameObject.SetActive(false);
                    def.arcadeGame.gameObject.SetActive(true);
                    if (inst != null)
                        Destroy(inst);
                    state = State.TitleScreen;
                    def.arcadeGame.FinishedGame();
                }
                break;
        }
        //update score sprites

        UpdateNum(scoreImages, (Int32)MainGameSystem.score);
        if (SaveSystem.Instance != null)
        {
            UpdateNum(coinImages, SaveSystem.Instance.GetSaveData().arcadeCoins);

        }
        // While tickets are pending, the ticket counter replaces the coin counter.
        if (pendingTickets > 0)
        {
            UpdateNum(ticketsImages, baseTickets);

            pendingTicketTimer -= Time.deltaTime;
            if(pendingTicketTimer < 0.0f)
            {
                // Adds 0.05 rather than resetting, so at most one ticket is paid per frame, about
                // twenty a second; 10 pending tickets take roughly half a second.
                pendingTicketTimer += 0.05f;
                InputManager.PlaySFX(this.ticket);
                pendingTickets--;
                this.baseTickets++;
            }


            coinsBase.SetActive(false);
            ticketsBase.SetActive(true);
        }
        else
        {
            coinsBase.SetActive(true);
            ticketsBase.SetActive(false);
        }

    }
    public void InstantiateGame()
    {
        // The instance is placed at z = 0, given the prefab's name and kept inactive until
        // PlayGame turns it on.
        GameObject inst = Instantiate(prefab);
        Vector3 pos = inst.transform.position;
        pos.z = 0.0f;
        inst.transform.position = pos;
        inst.name = prefab.name;
        inst.SetActive(false);
        // Any component with a Presetup method gets the message; if none has one, no error is
        // raised.
        inst.SendMessage("Presetup", SendMessageOptions.DontRequireReceiver);
        this.inst = inst;
        currentGame = inst.GetComponent<Game>();

    }
    //PlayGame - Start game
    public void PlayGame()
    {

        if (currentGame == null)
            InstantiateGame();
        MainGameSystem.score = 0;
        if (currentGame != null)
            currentGame.SetupNextIteration(0, false);
        // The life count for this round comes from the game component's own numLives setting.
        MainArcadeSystem.numLives = currentGame.numLives;
        currentGame.gameObject.SetActive(true);
        def.arcadeGame.gameObject.SetActive(false);
        state = State.Play;
        
        
    }
    //UpdateNum - Update an image list to display a given number.  This associates an image with a power of 10
    void UpdateNum(Image[] images, Int32 val)
    {
        // Digits are filled from the right: the last image shows the ones digit. For example, 305
        // on 4 images shows 0,3,0,5, and 12345 on 4 images shows 2345, so digits beyond the image
        // count are dropped.
        Int64 v = val;
        for (Int32 i = 0; i < images.Length; i++)
        {
            Int64 remainder = v % 10;
            images[images.Length - i - 1].sprite = scoreSprites[remainder];
            v = v / 10;
        }
    }
    //Process button events, UI controls
    public override void PauseButtonPressed()
    {
        base.PauseButtonPressed();
        // On the title screen the pause button returns to the main menu; during play it opens the
        // pause menu unless it is already open.
        if (state == State.TitleScreen)
        {
            //return to main menu

            SceneManager.LoadScene("MainMenu");
        }
        else if (state == State.Play)
        {
            //pause
            if (!(pauseMenu.gameObject.activeSelf))
            {
                pauseMenu.Pause(gameObject, currentGame.cam.gameObject);
                currentGame.bgm.Pause();
                // The HUD canvas is hidden while paused and shown again by Unpause.
                canvas.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Undoes the pause step: resumes the game's music and shows the canvas again.
    /// </summary>
    public void Unpause()
    {
        //unpause
        if(currentGame != null)
             currentGame.bgm.UnPause();
        canvas.SetActive(true);
    }
   
}
