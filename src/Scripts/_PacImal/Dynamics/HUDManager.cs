/*
 * Keeps a tile-based HUD pinned to the camera, writes the level, score and coin count into it
 * every frame, and flies coin icons from the player to the HUD. It also runs a "closer" effect
 * that blackens the closer tilemap in an inward spiral, and it opens the pause menu. Start locates
 * marker sprites that anchor all text, then erases the closer markers. Update drains timed queues
 * into flies, moves flies, redraws scores and advances the closer. StartCloser and ClearCloser
 * depend on the corners found in Start, so they must run after it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class HUDManager : InputListener
{
    //HUD
    public Tilemap HUD;
    public Sprite coinHUD;
    public Sprite ticketHUD;

    public Sprite coinSprite;
    public Sprite coinXSprite;

    //CLOSER
    public Tilemap closer;
    public Sprite closerBounds;
    public Sprite closerBlack;

    public AudioClip pauseAudio;
    public AudioClip coinAudio;
    public AudioClip ticketAudio;

    //VERSION MARKER
    public Tilemap misc;
    public Sprite versionMarker;

    public GameObject coinFly;
    public GameObject ticketFly;
    public GameObject player;

    public Transform cam;

    /// <summary>
    /// Closer rectangle corners: bounds[0] is top-left (small x, large y) and bounds[1] is
    /// bottom-right. Update shrinks them after each lap, and boundsOrigin, filled by its own
    /// FindSprites call, keeps the starting values for ClearCloser.
    /// </summary>
    private List<Utils.SpriteLocations> bounds;
    private List<Utils.SpriteLocations> boundsOrigin;
    private Utils.SpriteLocations coin;
    private Utils.SpriteLocations ticket;
    private Vector3 camOrigin;
    private Vector3 hudOrigin;

    private bool closerOn;
    /// <summary>
    /// Direction of the spiral cursor: 0 right, 1 down, 2 left, 3 up.
    /// </summary>
    private int closerDir;
    private Vector2Int closerPos;
    private Tile blackTile;

    public AudioClip closerClip;

    public Score challengeScore;
    /// <summary>
    /// One delay per pending coin. Only the head entry counts down, so coins spawn 0.25 s apart.
    /// Pending entries are subtracted from the displayed coin count.
    /// </summary>
    private List<float> coinFlyTimer = new List<float>();
    private List<float> ticketFlyTimer = new List<float>();

    public PauseMenu pauseMenu;

    public AudioSource music;

    private float closerTimer;
    private float deductTimer;

    /// <summary>
    /// Counted down by 10 every 0.05 s in Update, with a ticket sound on each step.
    /// </summary>
    public static int numTicketsDeducted;

    /// <summary>
    /// Static, so it keeps its value across scene loads. It is written only in Awake, while still
    /// zero, and UpdateScores counts the shown score up from it to the saved total.
    /// </summary>
    private static long prevScore;
    private static long prevUnlockScore;
    /// <summary>
    /// Progress of that count-up, from 0 to 1.
    /// </summary>
    private float scoreInterp;
    private HUDMode hudMode = HUDMode.Play;

    public enum HUDMode
    {
        Play = 0,
        Multiplayer,
        Challege,
        Credits,
        Arcade
    }

    public bool isMainMenu;

    public bool isArcadeMode;

    public GameProgression gameProgression;

    public static HUDManager instance;
    /// <summary>
    /// A Fly is one icon moving from source to dest as trans goes from 0 to 1. ticketCount picks
    /// the arrival sound.
    /// </summary>
    [System.Serializable]

    public class Fly
    {
        public GameObject obj;
        public float trans;
        public Vector3 source;
        public Vector3 dest;
        public int coinCount;
        public int ticketCount;
    }

    private List<Fly> flies = new List<Fly>();

    /// <summary>
    /// Records the HUD-to-camera offset once, and only when a camera is assigned, so LateUpdate can
    /// keep it.
    /// </summary>
    private void Awake()
    {
        if(cam != null)
        {
            camOrigin = cam.transform.position;
            hudOrigin = this.transform.position;
        }
        if(SaveSystem.Instance != null && prevScore == 0)
        {
            var d = SaveSystem.Instance.GetSaveData();
            prevScore = d.totalScore;
            prevUnlockScore = d.unlockNextScore;
            scoreInterp = 0f;
        }

        instance = this;

    }

    

    bool pauseMenuEnabled = true;
    
    public void PauseMenuEnabled(bool enabled)
    {
        pauseMenuEnabled = enabled;
    }

    public void SetHUDMode(HUDMode mode)
    {
        this.hudMode = mode;
    }

    private void Start()
    {
        if(isMainMenu)
        {
            MainGameSystem.returnGameScene = "";
        }
        if(pauseMenu != null)
        {
            pauseMenu.Init();
        }
        // The tile the closer paints, built at runtime from the closerBlack sprite.
        blackTile = (Tile)ScriptableObject.CreateInstance("Tile");
        blackTile.sprite = closerBlack;
        
        // Registers for pause input and is removed again in OnDestroy.
        InputManager.Instance.listeners.Add(this);

        bounds = Utils.FindSprites(closer, closerBounds);
        // Both searches must run before the next line erases the marker sprites, or they would
        // find nothing.
        boundsOrigin = Utils.FindSprites(closer, closerBounds);
        Utils.ReplaceSprites(closer, closerBounds, null);

        // Needs at least one coin marker and one ticket marker in the HUD, since indexing an empty
        // result throws.
        coin = Utils.FindSprites(HUD, coinHUD)[0];
        ticket = Utils.FindSprites(HUD, ticketHUD)[0];

        if(misc != null)
        {
            var vMarker = Utils.FindSprites(misc, versionMarker);

            if(vMarker.Count > 0)
            {
                Utils.OutputString(misc, vMarker[0].x, vMarker[0].y, " v" + InputManager.Instance.GameVersion + "    ", 30,
                    new Color(255, 255, 255, 255));
            }
        }

        UpdateScores();

        bool save = false;
        
        // A pending progression score is committed once, the flag is cleared, and the save is
        // written at the end of Start.
        if(MainGameSystem.progressionScore)
        {
            MainGameSystem.progressionScore = false;
            gameProgression.Commit(MainGameSystem.score);
            save = true;
        }

        if(MainGameSystem.rewardCoins)
        {
            MainGameSystem.rewardCoins = false;
            var numExtra = MainGameSystem.extraCoins;

            Debug.Log("REWARD COIN " + numExtra);

            if(numExtra > 0)
            {
                Debug.Log("INCR COIN " + numExtra);
                IncrementCoins(numExtra, player.transform);
            }
        }
        // Reset even when no reward was pending, so leftover coins are not granted on a later
        // scene.
        MainGameSystem.extraCoins = 0;

        if(save)
        {
            SaveSystem.Instance.SaveGame();
        }
    }

    private void OnDestroy()
    {
        InputManager.Instance.listeners.Remove(this);
    }

    /// <summary>
    /// Ignored on the main menu. The menu opens only if it is not already open and has not been
    /// disabled through PauseMenuEnabled.
    /// </summary>
    public override void PauseButtonPressed()
    {
        if(!isMainMenu)
        {
            base.PauseButtonPressed();
            
            if(!pauseMenu.gameObject.activeSelf && pauseMenuEnabled)
            {
                pauseMenu.Pause(this.gameObject, cam.gameObject);
                music.Pause();
            }
        }
    }

    public void Unpause()
    {
        music.UnPause();
    }

    private void LateUpdate()
    {
        if(cam != null)
        {
            // Example: hudOrigin (0,0,10) and camOrigin (0,0,-10) give an offset of (0,0,20), so a
            // camera at (5,2,-10) puts the HUD at (5,2,10).
            transform.position = (hudOrigin - camOrigin) + cam.transform.position;
        }
    }

    private void Update()
    {
        // The coin queue has priority. Tickets advance only when no coins are pending or a
        // celebration is pausing coins.
        if(coinFlyTimer.Count > 0 && !MainGameSystem.isCelebrating)
        {
            coinFlyTimer[0] -= Time.deltaTime;
            if(coinFlyTimer[0] < 0f)
            {

                Debug.Log("SPAWN COIN");
                coinFlyTimer.RemoveAt(0);
                // Column +24 is where the coin count digits start (coin icon at +22, "x" at +23).
                SpawnFly(coinFly, new Vector3Int(coin.x + 24, coin.y, 0), 1, 0);
            }
        }
        else if(ticketFlyTimer.Count > 0)
        {
            ticketFlyTimer[0] -= Time.deltaTime;
            if(ticketFlyTimer[0] < 0f)
            {
                ticketFlyTimer.RemoveAt(0);
                SpawnFly(ticketFly, new Vector3Int(ticket.x, ticket.y, 0), 0, 1);
            }
        }

        // Iterating backwards keeps RemoveAt from skipping the next fly.
        for(int i=flies.Count-1;i>=0;i--)
        {
            var f = flies[i];

            // Advancing by twice the frame time gives a half-second flight.
            f.trans += Time.deltaTime * 2f;
            f.obj.transform.position = Vector3.Lerp(f.source, f.dest, f.trans);
            
            if(f.trans >= 1f)
            {
                if(flies[i].ticketCount > 0)
                {
                    InputManager.PlaySFX(ticketAudio, true);
                }
                else
                {
                    InputManager.PlaySFX(coinAudio, true);
                }
                
                Destroy(f.obj);
                flies.RemoveAt(i);
            }
        }

        UpdateScores();

        if(numTicketsDeducted > 0)
        {
            deductTimer -= Time.deltaTime;

            if(deductTimer < 0f)
            {
                // Adding to the timer instead of resetting it keeps a steady 0.05 s cadence.
                // Example: 35 goes to 25, 15, 5 and then 0 over four ticks, with four sounds.
                deductTimer += 0.05f;

                numTicketsDeducted -= 10;
                if(numTicketsDeducted < 0)
                {
                    numTicketsDeducted = 0;
                }
                InputManager.PlaySFX(ticketAudio, true);
            }
        }

        if(closerOn)
        {
            // Each 0.005 s of elapsed time paints one tile, so 200 tiles per second. The loop
            // catches up after a long frame.
            closerTimer += Time.deltaTime;

            while(closerTimer > 0f)
            {
                closer.SetTile(new Vector3Int(closerPos.x, closerPos.y, 0), blackTile);

                switch(closerDir)
                {
                    case 0:
                        closerPos += new Vector2Int(1, 0);
                        if(closerPos.x >= bounds[1].x)
                        {   
                            closerDir = 1;
                        }
                        
                    break;
                    case 1:
                        closerPos += new Vector2Int(0, -1);
                        if(closerPos.y <= bounds[1].y)
                        {
                            closerDir = 2;
                        }
                    break;
                    case 2:
                        closerPos += new Vector2Int(-1, 0);
                        if(closerPos.x <= bounds[0].x)
                        {
                            closerDir = 3;

                            // After the leftward pass the rectangle shrinks by one cell per side.
                            // Example: corners (0,10)/(20,0) become (1,9)/(19,1). The spiral stops
                            // once the top passes below the bottom and the left passes the right.
                            bounds[0].x++;
                            bounds[0].y--;

                            bounds[1].x--;
                            bounds[1].y++;

                            if(bounds[0].y < bounds[1].y && bounds[0].x > bounds[1].x)
                            {
                                closerOn = false;
                            }
                            
                        }
                    break;
                    case 3:
                        closerPos += new Vector2Int(0, 1);
                        if(closerPos.y >= bounds[0].y)
                        {
                            closerDir = 0;
                        }
                    break;
                }

                closerTimer -= 0.005f;
            }
        }
    }

    /// <summary>
    /// In arcade mode nothing spawns, although Update has already dequeued the timer entry. Flies
    /// start one unit above the player.
    /// </summary>
    void SpawnFly(GameObject obj, Vector3Int hudPos, int coinCount, int ticketCount)
    {
        if(isArcadeMode)
        {
            return;
        }
        var f = new Fly();
        f.obj = GameObject.Instantiate(obj);
        f.obj.SetActive(true);
        f.trans = 0f;
        f.source = player.transform.position + new Vector3(0f, 1f, 0f);
        f.dest = HUD.CellToWorld(hudPos);
        f.coinCount = coinCount;
        f.ticketCount = ticketCount;

        flies.Add(f);
    }

    void UpdateScores()
    {
        Color scoreColour = new Color(235/255f, 211/255f, 32/255f);
        if(isArcadeMode)
        {
            
            // Arcade mode shows the saved total and the next target, and blanks the NEXT row when
            // the target is zero.
            var total = SaveSystem.Instance.GetSaveData().totalScore;
            Utils.OutputStringTransparent(HUD, ticket.x, ticket.y, "SCORE:", 40, Color.white);
            Utils.OutputStringTransparent(HUD, ticket.x + 6, ticket.y, total.ToString() + " ", 40, scoreColour);

            if(ArcadeModeArcade.nextExpValue == 0)
            {
                Utils.OutputStringTransparent(HUD, coin.x, coin.y, " ", 20, Color.white);
            }
            else
            {
                Utils.OutputStringTransparent(HUD, coin.x, coin.y, "NEXT:", 20, Color.white);
                Utils.OutputStringTransparent(HUD, coin.x + 5, coin.y, ArcadeModeArcade.nextExpValue.ToString(), 20, scoreColour);
            }
            return;
        }
        if(SaveSystem.Instance != null)
        {
            var data = SaveSystem.Instance.GetSaveData();
            
            var total = data.totalScore;

            // The step is capped at 0.02 per frame, so the count-up takes at least 50 frames.
            // Example: prevScore 1000, saved total 2000 and scoreInterp 0.5 show 1500.
            scoreInterp = Mathf.Clamp01(scoreInterp + Mathf.Clamp(Time.deltaTime, 0f, 0.02f));

            if((prevScore != data.totalScore) && (scoreInterp < 1f))
            {
                total = (long)Mathf.Lerp(prevScore, data.totalScore, scoreInterp);
            }

            string levelTitle = "LEVEL: ";

            string level = (InputManager.Instance.GetPlayerLevelIndex() + 1).ToString();
            var nextScore = InputManager.Instance.GetNextScore();
            string numScoreStr = "";
            string nextNumScoreStr = "";
            
            // The NEXT label and value appear only in Play mode with a positive next score.
            if(nextScore > 0 && hudMode == HUDMode.Play)
            {
                nextNumScoreStr = "NEXT:";
                numScoreStr = nextScore.ToString();
            }
            if(hudMode != HUDMode.Play)
            {
                numScoreStr = "";
            }

            if(hudMode == HUDMode.Multiplayer)
            {
                // Multiplayer caps the shown level at MPMainMenu.maxLevel.
                level = Mathf.Min(MPMainMenu.maxLevel, InputManager.Instance.GetPlayerLevelIndex() + 1).ToString();
            }

            // Coins still queued or in flight are held back, so the counter rises as each fly
            // lands. Example: 12 saved, 3 queued and 1 flying show "08", since the "00" format
            // pads to two digits.
            var numCoins = SaveSystem.Instance.GetSaveData().arcadeCoins - coinFlyTimer.Count - flies.Count;
            
            Utils.OutputStringTransparent(HUD, coin.x, coin.y, levelTitle, 40, Color.white);
            Utils.OutputStringTransparent(HUD, coin.x + 6, coin.y, level, 3, scoreColour);
            Utils.OutputStringTransparent(HUD, coin.x + 10, coin.y, nextNumScoreStr, 20, Color.white);
            Utils.OutputStringTransparent(HUD, coin.x + 15, coin.y, numScoreStr, 20, scoreColour);
     
            Utils.OutputStringTransparent(HUD, ticket.x, ticket.y, "SCORE:", 40, Color.white);
            Utils.OutputStringTransparent(HUD, ticket.x + 6, ticket.y, total.ToString() + " ", 40, scoreColour);

            var xPos = coin.x + 22;
            
            Utils.ReplaceSprite(HUD, new Vector3Int(xPos, coin.y, 0), coinSprite);
            Utils.ReplaceSprite(HUD, new Vector3Int(xPos + 1, coin.y, 0), coinXSprite);

            Utils.OutputStringTransparent(HUD, xPos + 2, coin.y, numCoins.ToString("00"), 4, Color.white);
        }
        else
        {
            // With no save system, the coin row is blanked and the score shows 0.
            Utils.OutputStringTransparent(HUD, coin.x, coin.y, " ", 14, Color.white);
            
            Utils.OutputStringTransparent(HUD, ticket.x, ticket.y, "SCORE:", 40, Color.white);
            Utils.OutputStringTransparent(HUD, ticket.x + 6, ticket.y, "0", 40, scoreColour);
        }
    }

    public void IncrementCoins(int numCoins, Transform source)
    {
        // Each coin adds a 0.25 s delay to the queue that Update drains.
        for(int i=0;i<numCoins;i++)
        coinFlyTimer.Add(0.25f);
    }
    public void IncrementTickets(int numTickets, Transform source)
    {
    }

    /// <summary>
    /// Starts at the top-left corner heading right. The corners are not reset here, so a second run
    /// without ClearCloser spirals from the shrunken rectangle.
    /// </summary>
    public void StartCloser()
    {
        closerOn = true;
        closerDir = 0;

        closerPos = new Vector2Int(bounds[0].x, bounds[0].y);

        InputManager.PlaySFX(closerClip, true);
    }

    public void ClearCloser()
    {
        // Restores the original corners, then erases every tile in the rectangle, with x from left
        // to right and y from bottom to top.
        bounds[0].x = boundsOrigin[0].x;
        bounds[0].y = boundsOrigin[0].y;

        bounds[1].x = boundsOrigin[1].x;
        bounds[1].y = boundsOrigin[1].y;

        for(int x = bounds[0].x;x<= bounds[1].x;x++)
        for(int y = bounds[1].y;y<= bounds[0].y;y++)
        {
            closer.SetTile(new Vector3Int(x, y, 0), null);
        }
    }

    /// <summary>
    /// Also true before any closer has started.
    /// </summary>
    public bool IsCloserEnded()
    {
        return !closerOn;
    }

    public void SetLevelNameString(string level)
    {
        // Writes the level name one row above the coin marker and 21 cells to its left.
        Utils.OutputString(HUD, coin.x - 21, coin.y + 1, level, 30,
            new Color(255, 203, 186, 255));
    }

    public void SetHiScoreString(string hiScore)
    {
        // Writes the high score on the coin marker's row, 20 cells to its left.
        Utils.OutputString(HUD, coin.x - 20, coin.y, hiScore, 15, Color.white);
    }
}
