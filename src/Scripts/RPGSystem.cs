/*
 * Runs a tile-based overworld RPG minigame: it builds a random island, walks the player across it
 * cell by cell, and runs turn-based battles when the player meets an enemy icon. Start builds the
 * world through GenerateMap. That step fills a height grid by midpoint displacement, sorts it into
 * water, grass, tree and mountain codes in srcData, and retries until a start point exists and
 * enough land can be reached. It then draws corner-aware tiles and places enemies, bosses, chests,
 * shops and inns on two overlay tilemaps that blink in turn. Update dispatches on a GameState
 * value, and ButtonPressed advances menu choices. Both share srcData, verifyMap, playX/playY, and
 * timer and idx, whose meaning depends on the current state.
 */
using System.Collections.Generic;
using TMPro;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;

/// <summary>
/// Receives button presses through the ButtonPressed override of InputListener. Start adds this
/// object to InputManager's listener list and OnDestroy removes it.
/// </summary>
public class RPGSystem : InputListener
{
    /***********PUBLIC*************/
    public int startingLevel = 5;
    /// <summary>
    /// Hidden after generation. The generated world is drawn into target, and movement, chest drops
    /// and the dog check compare target's tile sprites by reference against grass, trees and water.
    /// </summary>
    public Tilemap source;
    public Tilemap target;
    /// <summary>
    /// enemy1 and enemy2 hold tiles at the same cells, one per animation frame. UpdateMap flips
    /// their visibility every 0.5 s, and every gameplay lookup reads enemy1.
    /// </summary>
    public Tilemap enemy1;
    public Tilemap enemy2;
    /// <summary>
    /// Grass and trees are the only walkable sprites: MoveTo, OpenChest and the aggro check accept
    /// a target tile only when its sprite is one of these two.
    /// </summary>
    public Sprite grass, water, trees, treasureClosed, treasureOpened;
    /// <summary>
    /// Indexed by the item codes from OpenChest. Entries 0–2 give 50, 250 and 1000 points (1, 5 and
    /// 25 gems in arcade mode), and entry 3 gives 15 seconds in arcade mode. gems1 and gems2 must
    /// line up entry by entry.
    /// </summary>
    public Sprite[] gems1, gems2;
    public Sprite[] mountainCenter;
    /// <summary>
    /// FixCorners reads indices 0–11 of this array, so it needs at least twelve sprites.
    /// </summary>
    public Sprite[] mountainCorners;
    /// <summary>
    /// FixCorners reads indices 0–13 of this array, so it needs at least fourteen sprites.
    /// </summary>
    public Sprite[] waterCorners;
    /// <summary>
    /// Height cut-offs used by CreateMap, in increasing order. A height below waterPos is water,
    /// below treePos is grass, below mountainPos is trees, and anything else is mountain. With the
    /// defaults, a height of 3.2 becomes grass and 7 becomes trees.
    /// </summary>
    public float waterPos = -1f;
    public float treePos = 5f;
    public float mountainPos = 10f;
    /// <summary>
    /// Terrain codes indexed [x, y]; world cell = index − 64, because xc and yc stay 0. After the
    /// tiles are drawn, the placement code writes waterVal into cells it claims for enemies and
    /// bosses, so later placements skip those cells. This does not change the drawn tiles.
    /// </summary>
    public int[,] srcData;
    /// <summary>
    /// Entry 0 is the random range for the four corner heights. Entries 1–7 are the noise ranges
    /// for the seven DivideMap passes (step 64 down to 1), so at least eight values are needed.
    /// Smaller later entries give smoother terrain.
    /// </summary>
    public float[] heightMapValues;
    public SpriteRenderer playerRen;
    public Sprite playerV, playerH;
    public SpriteAnimation playerVAnim, playerHAnim;
    public Camera cam;
    public Transform player;
    /// <summary>
    /// Blank panels that cover the screen one by one when a battle starts and uncover it when the
    /// battle ends. ToMap hides entries 3 down to 0, and SetBattle resets entry 3, so at least four
    /// panels are expected.
    /// </summary>
    public GameObject[] transitions;
    public SpriteRenderer enemy;
    public SpriteRenderer playerBattle;
    public SpriteRenderer playerDead;
    public GameObject slash;
    public GameObject enemyCursor;
    public GameObject playerCursor;
    public GameObject hurtBG;
    public GameObject playerHeal;
    public GameObject enemyFire;
    public GameObject enemyIce;
    public GameObject bossShield;
    public GameObject umbrellaBoss;
    /// <summary>
    /// Boss cutscene anchors and props. The scenes move entry 0 from entry 4's position to entry 1
    /// and then to entry 2, and move umbrellaBoss from entry 1 to entry 3. BossWait raises and
    /// flickers entry 5.
    /// </summary>
    public GameObject[] bossStuff;
    public GameObject dog;
    public GameObject warning;

    public AudioClip enterSFX;
    public AudioClip winSFX;
    public AudioClip levelUpSFX;
    public AudioClip readySFX;
    public AudioClip healSFX;
    public AudioClip hitSFX;
    public AudioClip cursorSFX;
    public AudioClip hitSFXenemy;
    public AudioClip catSFX;
    public AudioClip openChest;
    public AudioClip gemCollect;
    public AudioClip virusHit;
    public AudioClip shieldSFX;
    /***********PRIVATE*************/
    private int xc, yc, playX, playY, playXTarget, playYTarget;
    /// <summary>
    /// Step progress. MoveTo sets it to 1 and UpdateMap lowers it to 0. It is the Lerp weight
    /// toward the old cell, so 1 means the player is drawn at the old cell and 0 means at the
    /// destination.
    /// </summary>
    private float moveTrans;
    /// <summary>
    /// Camera position at Start, where the battle screen sits. Transition panels are placed at
    /// blankOrigin plus the camera's current offset from this point, so they cover whatever the
    /// camera is showing.
    /// </summary>
    private Vector3 camOrigin;
    private Vector3 blankOrigin;


    public Tilemap battleVisualOverlay;
    public Tilemap battleVisualOverlayFade;
    public Tilemap battleOverlay;
    public Tilemap commandOverlay;
    public Tilemap magicOrItemOverlay;
    public Tilemap battleFinishedOverlay;

    /// <summary>
    /// Start finds the cells in each overlay that show cursor, remembers them as menu anchors, and
    /// then replaces them with blank.
    /// </summary>
    public Sprite cursor, blank;
    /// <summary>
    /// Anchor lists filled in Start. Text is written at fixed offsets from these anchors, and
    /// UpdateCursor moves battleCursor to them. Index 1 of battleFinishedCursorPos is the base row
    /// for every result message.
    /// </summary>
    public List<Utils.SpriteLocations> battleCursorPos;
    public List<Utils.SpriteLocations> commandCursorPos;
    public List<Utils.SpriteLocations> magicCursorPos;
    public List<Utils.SpriteLocations> battleFinishedCursorPos;
    public Transform battleCursor;
    public GameObject damageScore;
    public Sprite bossNormal;

    public GameObject shopOverlay;
    public RPGOverlayEntry[] shopEntries;
    public GameObject innOverlay;
    public RPGOverlayEntry[] innEntries;
    /// <summary>
    /// Arcade prices passed to the shop entries together with the purchase counters weaponIdx,
    /// armorIdx and timeIdx. innCosts is indexed by numHeals and clamped to its last entry, so inn
    /// prices stop rising at the end of the table.
    /// </summary>
    public int[] weaponCosts;
    public int[] armorCosts;
    public int[] timeCosts;
    public int[] innCosts;

    /// <summary>
    /// Arcade multipliers indexed by the purchase counters and clamped to the last entry.
    /// weaponIncrease scales the player's FIGHT damage, and armorIncrease scales the damage the
    /// enemy deals.
    /// </summary>
    public float[] weaponIncrease;
    public float[] armorIncrease;
    public TextMeshProUGUI innStats;
    public Sprite shopSprite;
    public Sprite innSprite;

    /// <summary>
    /// Terrain is 128×128, while the height grid is one larger, so midpoint displacement has grid
    /// points at both ends of every span (0 and 128).
    /// </summary>
    const int mapSize = 128;
    /// <summary>
    /// Labels shown in the boss battle's second spell slot, chosen by magicIdx and clamped to the
    /// last entry. For example, magicIdx 2 shows "CAT", which matches the fire branch that starts
    /// BossScene1 when magicIdx is 2.
    /// </summary>
    string[] bossMagicStrings = new string[] { "FIRE", "FIRE", "CAT", "FIRE" };
    bool bossSet = false;
    /// <summary>
    /// Raised when an arcade boss is defeated. Once it reaches 3, the next press on the results
    /// screen finishes the arcade run.
    /// </summary>
    int numBossesDefeated = 0;

    /// <summary>
    /// Terrain codes stored in srcData. TraverseMap and every placement routine treat grassVal and
    /// treeVal as walkable land.
    /// </summary>
    const int waterVal = 0;
    const int grassVal = 1;
    const int treeVal = 3;
    const int mountainVal = 4;
    [System.Serializable]
    public class EnemyData
    {
        public string enemyName;
        public Sprite smallIcon, smallIcon2;
        public Sprite largeSprite, largeSprite2;
        public int attack, numHP, score, loot;
        /// <summary>
        /// A non-boss enemy can be placed only where the Chebyshev distance from the start cell is
        /// between distPlayerStart and distPlayerEnd, both ends included.
        /// </summary>
        public int distPlayerStart;
        public int distPlayerEnd = 1000;
        public bool isBoss;

        /// <summary>
        /// Relative spawn weight among the enemies that are allowed at a given distance. Only the
        /// ratios matter.
        /// </summary>
        public float chanceWeight;
        //chance modifier

        public float startWeight { get; set; }
        public float endWeight { get; set; }
        /// <summary>
        /// Damage multipliers for the fire and ice spells. They default to 1 and are hidden in the
        /// inspector.
        /// </summary>
        [HideInInspector] public float iceDamageScale = 1f;
        [HideInInspector] public float fireDamageScale = 1f;
    }
    /// <summary>
    /// Flood-fill marks from TraverseMap. A cell is marked when the fill visits it, even if it then
    /// turns out to be water or mountain. FindBossPoint and PopulateTreasures read these marks and
    /// check srcData again for land. Row and column 128 are never marked.
    /// </summary>
    int[,] verifyMap = new int[mapSize + 1, mapSize + 1];
    /// <summary>
    /// Midpoint-displacement heights. CreateMap seeds the corners, DivideMap fills the rest, and
    /// the result is overwritten on every retry.
    /// </summary>
    float[,] newMap = new float[mapSize + 1, mapSize + 1];
    public EnemyData[] enemyData;

    public enum MoveState { Up, Left, Right, Down }
    MoveState moveState;
    EnemyData currentEnemy;
    /// <summary>
    /// Shared countdown or count-up whose meaning depends on the current state. Each state that
    /// uses it resets it when it is entered.
    /// </summary>
    float timer, timer2;
    /// <summary>
    /// In FromMap and ToMap, the index of the next transition panel. In Attacking, the sub-phase: 0
    /// is the player's action, 1 is the enemy's turn and 2 is recovery.
    /// </summary>
    int idx;
    Vector2 cursorPos;
    bool dogEnabled = false;
    /// <summary>
    /// Drives the switch in Update and ButtonPressed. It is public, so other components can read
    /// it.
    /// </summary>
    public GameState state;

    /// <summary>
    /// playerLevel indexes the stat tables. expLeft counts down to the next level and can go
    /// negative, and LevelUp carries any excess over.
    /// </summary>
    int playerLevel = 0, attackPower, numHP, totalHP, numMP, totalMP, enemyHP, expLeft;

    /***********STATES**************/
    public enum GameState {
        Map,
        FromMap,
        ToBattle,
        Attack,
        Magic,
        PickEnemy,
        Attacking,
        FromBattle,
        ToMap,
        BattleDone,
        EnemyDestroy,
        LevelUp,
        PlayerDead,
        BattleDonePlayerDead,
        CannotRun,
        BossScene1,
        BossScene2,
        BossWait,
        BossDone,
        EnemyAggro,
    };

    /***********BATTLE**************/

    public int[] HPByLevel;
    /// <summary>
    /// Indexed by playerLevel and clamped to the last entry in SetLevel. NextExpToLevel[n] is the
    /// experience needed to leave level n.
    /// </summary>
    public int[] MPByLevel;
    public int[] AttackByLevel;
    public int[] NextExpToLevel;

    Game game;
    GeneralArcade.SetupGamePackage package;
    /// <summary>
    /// Step in the scripted boss spell sequence. It moves forward only through the specific ice and
    /// fire casts handled in Attacking.
    /// </summary>
    int magicIdx;
    int rowNo, colNo;
    int magicRowNo, magicColNo;
    /// <summary>
    /// Edge trigger for stick input. A move counts only after the stick has returned to neutral, so
    /// holding it does not scroll every frame.
    /// </summary>
    bool cursorReleased;
    int innCursor;
    int shopCursor;
    /// <summary>
    /// Passed by reference to Utils.ButtonPressedThisFrame. The inn and shop set it to true when
    /// they open, so the press that was still held at that moment does not count.
    /// </summary>
    bool buttonHeld;
    /// <summary>
    /// Latch for the inn and shop cursor. A non-zero magnitude blocks further moves until the
    /// vertical input drops below 0.25. Opening a menu sets it to −1 to force a neutral stick
    /// first.
    /// </summary>
    float lastMove;
    int numHeals;
    int weaponIdx;
    int armorIdx;
    int timeIdx;
    /// <summary>
    /// Stick input from the previous map frame. A change of more than 0.1 counts as a new direction
    /// and uses the turn priority in UpdateMap.
    /// </summary>
    Vector2 lastDir;
    Vector2 curDir;
    /// <summary>
    /// Set when an enemy ambushes the player. ToBattle then skips the player's first turn and
    /// starts at the enemy-attack phase.
    /// </summary>
    bool aggroedAttack;
    Vector3Int aggroEnemyPos;

    /// <summary>
    /// Fetches Game here so it is ready before Start, which reads game immediately.
    /// </summary>
    private void Awake()
	{
        game = GetComponent<Game>();
    }
	// Use this for initialization
	void Start () 
    {
        // Both origins are captured before the player moves the camera. Every later transition
        // placement and the return in SetBattle rely on them.
        camOrigin = cam.transform.position;
        blankOrigin = transitions[0].transform.position;

        // Copies the Game's player number into playerNo.
        playerNo = game.mpPlayerNo;

        // Finds each cursor marker before blanking it. The found cells become the anchors for text
        // and the battle cursor, so this order cannot be swapped.
        battleCursorPos = Utils.FindSprites(battleOverlay, cursor);
        commandCursorPos = Utils.FindSprites(commandOverlay, cursor);
        magicCursorPos = Utils.FindSprites(magicOrItemOverlay, cursor);
        battleFinishedCursorPos = Utils.FindSprites(battleFinishedOverlay, cursor);

        Utils.ReplaceSprites(battleOverlay, battleCursorPos, blank);
        Utils.ReplaceSprites(commandOverlay, commandCursorPos, blank);
        Utils.ReplaceSprites(magicOrItemOverlay, magicCursorPos, blank);
        Utils.ReplaceSprites(battleFinishedOverlay, battleFinishedCursorPos, blank);

        // Command labels start three cells to the right of their cursor anchors. The three entries
        // match rowNo 0–2 in ButtonPressed.
        Utils.OutputString(commandOverlay, commandCursorPos[0].x + 3,  commandCursorPos[0].y, "FIGHT", 9, Color.white);
        Utils.OutputString(commandOverlay, commandCursorPos[1].x + 3,  commandCursorPos[1].y, "MAGIC", 9, Color.white);
        Utils.OutputString(commandOverlay, commandCursorPos[2].x + 3,  commandCursorPos[2].y, "RUN", 9, Color.white);
     
        // A boss battle skips map generation and enemy weighting, fights enemyData[0], and enters
        // ToBattle straight away.
        if (game.isBossBattle)
        {
            currentEnemy = enemyData[0];
            SetBattle();
        }
        else
        {
            // The dog appears only when this seeded random draw returns exactly 7.
            if (game.GetRandInt(0, 100, 0) == 7) dogEnabled = true;

            //calculate weights
            float totalChanceWeights = 0;
            // Sums the raw weights so each enemy's share can be normalised below.
            for (int i = 0; i < enemyData.Length; i++)
            {
                totalChanceWeights += enemyData[i].chanceWeight;
            }
            float currentStartWeight = 0;
            for (int i = 0; i < enemyData.Length; i++)
            {
                // Each enemy's share is weight ÷ total, stacked onto the previous end. With
                // weights 2, 2 and 4 (total 8), the ranges are [0, 0.25], [0.25, 0.5] and [0.5,
                // 1].
                float newWeight = enemyData[i].chanceWeight / totalChanceWeights;
                enemyData[i].startWeight = currentStartWeight;
                enemyData[i].endWeight = currentStartWeight + newWeight;
                currentStartWeight += enemyData[i].chanceWeight / totalChanceWeights;
            }

            GenerateMap();
        }
        // Starts at table level 0. expLeft is loaded from the first threshold before SetLevel
        // fills HP and MP.
        playerLevel = 0;

        expLeft = NextExpToLevel[0];
        SetLevel();
        UpdatePlayerStats();

        // Registration lets InputManager call ButtonPressed. OnDestroy removes the entry again.
        InputManager.Instance.listeners.Add(this);
    }

    public void SetupArcadeGame(GeneralArcade.SetupGamePackage package)
    {
        this.package = package;
    }

	/// <summary>
	/// Builds the overworld. It regenerates until a start area exists and the start connects to
	/// enough land, then draws the tiles and places all content.
	/// </summary>
	void GenerateMap()
    {
        srcData = new int[mapSize, mapSize];
        bool mapIsFine = false;

        // There is no retry limit. The loop ends only when both FindStartingPoint and VerifyMap
        // succeed. The flood fill runs only after a start has been found, because it starts from
        // playX and playY.
        while (!mapIsFine)
        {
            CreateMap();

            mapIsFine = FindStartingPoint();
            if (mapIsFine)
            {
                mapIsFine = VerifyMap();
            }
        }

        // Tiles are drawn before content is placed, because PopulateEnemies and FindBossPoint
        // write waterVal into srcData to reserve cells. Drawing afterwards would turn those cells
        // into water tiles.
        FixCorners();
        source.gameObject.SetActive(false);
        target.RefreshAllTiles();

        // Enemies and bosses claim cells in srcData first. Chest placement checks srcData for
        // land, so chests avoid enemy and boss cells.
        PopulateEnemies();
        PopulateTreasures();

        moveState = MoveState.Down;
        playerRen.sprite = playerV;
    }
    /// <summary>
    /// Clears the marks and flood-fills from the start cell. The map passes only when more than
    /// 2500 land cells, out of 16384, can be reached.
    /// </summary>
    bool VerifyMap()
    {
        for (int i = 0; i < mapSize + 1; i++)
        {
            for (int j = 0; j < mapSize + 1; j++)
            {
                verifyMap[i, j] = 0;
            }
        }
        // The returned count includes only grass and tree cells. Water and mountain cells are
        // marked but not counted.
        int nodes = TraverseMap(playX, playY);
        Debug.Log("Found nodes: " + nodes);
        return nodes > 2500;
    }
	/// <summary>
	/// Draws srcData into target. Each water and mountain cell gets a corner or edge sprite chosen
	/// from which of its eight neighbours share the same code.
	/// </summary>
	void FixCorners() 
    {
        // Neighbour flags filled by GetCornerData: 0 up-left, 1 up, 2 up-right, 3 left, 4 right, 5
        // down-left, 6 down, 7 down-right. Up means j + 1.
        bool[] data = new bool[8];
        List<Tile> cornerTiles = new List<Tile>();
        List<Tile> mountainTiles = new List<Tile>();

        for (int i = 0; i < waterCorners.Length; i++)
        {
            // One Tile instance per sprite is created here and shared by every cell that uses that
            // sprite.
            Tile newTile = ScriptableObject.CreateInstance<Tile>();
            newTile.sprite = waterCorners[i];
            cornerTiles.Add(newTile);
        }
        for (int i = 0; i < mountainCorners.Length; i++)
        {
            Tile newTile = ScriptableObject.CreateInstance<Tile>();
            newTile.sprite = mountainCorners[i];
            mountainTiles.Add(newTile);
        }
        Tile treeTile = ScriptableObject.CreateInstance<Tile>();
        treeTile.sprite = trees;
        Tile grassTile = ScriptableObject.CreateInstance<Tile>();
        grassTile.sprite = grass;
        Tile waterTile = ScriptableObject.CreateInstance<Tile>();
        waterTile.sprite = water;

        // The outermost ring is skipped so that GetCornerData's ±1 lookups stay inside the 128×128
        // array. Those cells are water from CreateMap's border and get no tile.
        for (int i = 1; i < mapSize - 1; i++)
        {
            for (int j = 1; j < mapSize - 1; j++)
            {
                int val = srcData[i, j];
                Tile tileV;
                if (val == waterVal)
                {
                    GetCornerData(data, waterVal, i, j);
                    // The first eight tests handle cells where at least one orthogonal side is not
                    // water. The next four handle cells whose four sides are all water but one
                    // diagonal is not. Then come one-cell-wide vertical and horizontal strips. For
                    // example, water only to the right and below (1 and 3 false, 4 and 6 true)
                    // picks cornerTiles[4].
                    if (!data[1] && !data[3] && data[4] && data[6])
                        tileV = cornerTiles[4];
                    else if (!data[1] && data[3] && !data[4] && data[6])
                        tileV = cornerTiles[5];
                    else if (data[1] && !data[3] && data[4] && !data[6])
                        tileV = cornerTiles[6];
                    else if (data[1] && data[3] && !data[4] && !data[6])
                        tileV = cornerTiles[7];
                    else if (data[1] && !data[3] && data[4] && data[6])
                        tileV = cornerTiles[8];
                    else if (data[1] && data[3] && !data[4] && data[6])
                        tileV = cornerTiles[9];
                    else if (!data[1] && data[3] && data[4] && data[6])
                        tileV = cornerTiles[10];
                    else if (data[1] && data[3] && data[4] && !data[6])
                        tileV = cornerTiles[11];
                    else if (!data[0] && data[1] && data[3])
                        tileV = cornerTiles[0];
                    else if (!data[2] && data[1] && data[4])
                        tileV = cornerTiles[1];
                    else if (!data[5] && data[6] && data[3])
                        tileV = cornerTiles[2];
                    else if (!data[7] && data[6] && data[4])
                        tileV = cornerTiles[3];
                    else if (!data[3] && !data[4]) 
                        tileV = cornerTiles[12];
                    else if (!data[1] && !data[6])
                        tileV = cornerTiles[13];
                    else
                        tileV = waterTile;
                }
                else if (val == mountainVal)
                {
                    GetCornerData(data, mountainVal, i, j);
                    // Uses the same tests as water, except that there are no strip cases. Any
                    // pattern not matched, including a fully surrounded mountain cell, uses
                    // mountainTiles[0].
                    if (!data[1] && !data[3] && data[4] && data[6])
                        tileV = mountainTiles[4];
                    else if (!data[1] && data[3] && !data[4] && data[6])
                        tileV = mountainTiles[5];
                    else if (data[1] && !data[3] && data[4] && !data[6])
                        tileV = mountainTiles[6];
                    else if (data[1] && data[3] && !data[4] && !data[6])
                        tileV = mountainTiles[7];
                    else if (data[1] && !data[3] && data[4] && data[6])
                        tileV = mountainTiles[8];
                    else if (data[1] && data[3] && !data[4] && data[6])
                        tileV = mountainTiles[9];
                    else if (!data[1] && data[3] && data[4] && data[6])
                        tileV = mountainTiles[10];
                    else if (data[1] && data[3] && data[4] && !data[6])
                        tileV = mountainTiles[11];
                    else if (!data[0] && data[1] && data[3])
                        tileV = mountainTiles[0];
                    else if (!data[2] && data[1] && data[4])
                        tileV = mountainTiles[1];
                    else if (!data[5] && data[6] && data[3])
                        tileV = mountainTiles[2];
                    else if (!data[7] && data[6] && data[4])
                        tileV = mountainTiles[3];
                    else
                        tileV = mountainTiles[0];
                }
                else if (val == grassVal)
                    tileV = grassTile;
                else
                    tileV = treeTile;

                // Array index minus 64 gives the tile cell, so the map spans cells −63 to 62 on
                // each axis.
                target.SetTile(new Vector3Int(xc + i - 64, yc + j - 64, 0), tileV);
            }
        }
    }

    /// <summary>
    /// Fills data with equality tests against the eight neighbours, in the index order listed at
    /// the top of FixCorners. The caller must keep i and j between 1 and 126.
    /// </summary>
    void GetCornerData(bool[] data, int spr, int i, int j)
    {
        data[0] = (srcData[i - 1, j + 1] == spr);
        data[1] = (srcData[i, j + 1] == spr);
        data[2] = (srcData[i + 1, j + 1] == spr);
        data[3] = (srcData[i - 1, j] == spr);
        data[4] = (srcData[i + 1, j] == spr);
        data[5] = (srcData[i - 1, j - 1] == spr);
        data[6] = (srcData[i, j - 1] == spr);
        data[7] = (srcData[i + 1, j - 1] == spr);
    }
    /// <summary>
    /// Recursive four-way flood fill in player coordinates, where x + 64 is the array index. It
    /// returns 0 when out of bounds or already visited. Otherwise it returns 1 for a land cell plus
    /// the counts of its four neighbours. Recursion depth can grow to the size of the connected
    /// region.
    /// </summary>
    int TraverseMap(int x, int y)
    {
        if (x + 64 < 0 || y + 64 < 0 || x + 64 >= mapSize || y + 64 >= mapSize)
            return 0;
        if (verifyMap[x + 64, y + 64] > 0)
            return 0;

        // The cell is marked before its terrain is checked, so each water or mountain cell is
        // examined once and still ends up marked.
        verifyMap[x + 64, y + 64] = 1;

        int val = srcData[x + 64, y + 64];
        if (val != treeVal && val != grassVal)
            return 0;

        // Only grass and tree cells spread the fill. Water and mountains stop it.
        return 1 + TraverseMap(x - 1, y) + TraverseMap(x + 1, y) + TraverseMap(x, y - 1) + TraverseMap(x, y + 1);
    }

    /// <summary>
    /// Writes the magic menu rows BACK, HEAL, and the two attack spells, in the order magicRowNo
    /// 0–3 uses in ButtonPressed and Attacking. Names are greyed when MP is below their cost. Boss
    /// rows hide the cost.
    /// </summary>
    void UpdateMagic()
    {
        Utils.OutputString(magicOrItemOverlay, magicCursorPos[0].x + 2,  magicCursorPos[0].y, "BACK", 6, Color.white);


        if (game.isBossBattle)
        {
            // The clamp keeps magicIdx values above 3 on the last label.
            string spellName = bossMagicStrings[Mathf.Min(magicIdx, bossMagicStrings.Length - 1)];
            Utils.OutputString(magicOrItemOverlay, magicCursorPos[1].x + 2,  magicCursorPos[1].y, "HEAL",  8, numMP >= 4 ? Color.white : new Color(0.474f, 0.474f, 0.474f));
            Utils.OutputString(magicOrItemOverlay, magicCursorPos[2].x + 2,  magicCursorPos[2].y, spellName, 8, numMP >= 5 ? Color.white : new Color(0.474f, 0.474f, 0.474f));
            Utils.OutputString(magicOrItemOverlay, magicCursorPos[3].x + 2,  magicCursorPos[3].y, "WATER", 8, numMP >= 5 ? Color.white : new Color(0.474f, 0.474f, 0.474f));
        }
        else
        {            
            Utils.OutputString(magicOrItemOverlay, magicCursorPos[1].x + 2,  magicCursorPos[1].y, "HEAL 4MP",  8, numMP >= 4 ? Color.white : new Color(0.474f, 0.474f, 0.474f));
            Utils.OutputString(magicOrItemOverlay, magicCursorPos[2].x + 2,  magicCursorPos[2].y, "FIRE 5MP", 8, numMP >= 5 ? Color.white : new Color(0.474f, 0.474f, 0.474f));
            Utils.OutputString(magicOrItemOverlay, magicCursorPos[3].x + 2,  magicCursorPos[3].y, "ICE 5MP", 8, numMP >= 5 ? Color.white : new Color(0.474f, 0.474f, 0.474f));
        }
    }

    private void OnDestroy()
    {
        InputManager.Instance.listeners.Remove(this);
    }

    /// <summary>
    /// Refills HP and MP to the level's maximum and sets attack power. It runs at Start, after a
    /// level-up, and when the map returns after the player has fallen, which is how defeat restores
    /// the hero. Levels past the end of the tables reuse the last entries.
    /// </summary>
    void SetLevel()
    {
        numHP = HPByLevel[Mathf.Min(HPByLevel.Length - 1, playerLevel)];
        totalHP = numHP;
        numMP = MPByLevel[Mathf.Min(MPByLevel.Length - 1, playerLevel)];
        totalMP = numMP;
        attackPower = AttackByLevel[Mathf.Min(HPByLevel.Length - 1, playerLevel)];
    }

    /// <summary>
    /// Redraws the hero's name or level, HP, MP and XP rows on the battle overlay from the current
    /// values. Boss battles take HP from BossGameSystem instead.
    /// </summary>
    void UpdatePlayerStats()
    {
        // In a boss battle, HP is owned by BossGameSystem's static value. This copy is only for
        // display.
        if (game.isBossBattle && BossGameSystem.Instance != null)
        {
            numHP = BossGameSystem.playerHP;
            totalHP = BossGameSystem.Instance.totalPlayerHP;
        }

        if (!game.isBossBattle)
        {
            int level = playerLevel + startingLevel;
            Utils.OutputString(battleOverlay, battleCursorPos[0].x - 1, battleCursorPos[0].y, "HERO LV" + level.ToString(), 20, Color.white);
        }
        else  
        {
            Utils.OutputString(battleOverlay, battleCursorPos[0].x, battleCursorPos[0].y, "HERO", 20, Color.white);
       
        }
        // HP turns red when it drops below a fifth of the maximum, using integer division. With
        // totalHP 48 the limit is 9, so 9 HP is white and 8 is red.
        Utils.OutputString(battleOverlay, battleCursorPos[0].x + 9, battleCursorPos[0].y, numHP.ToString() + "/" + totalHP.ToString() + "HP", 11, numHP < totalHP / 5 ? new Color(0.8588235f, 0.2509804f, 0.3803922f) : Color.white);

        if (!game.isBossBattle)
        {
            Utils.OutputString(battleOverlay, battleCursorPos[1].x, battleCursorPos[1].y, "         " + numMP.ToString() + "/" + totalMP.ToString() + "MP", 20, Color.white);
            if (playerLevel < NextExpToLevel.Length)
            {
                int nextExp = NextExpToLevel[playerLevel];
                // Shows the experience earned toward the current level. For example, nextExp 100
                // and expLeft 35 show "65/100XP".
                Utils.OutputString(battleOverlay, battleCursorPos[1].x, battleCursorPos[1].y - 2, "         " + (nextExp - expLeft).ToString() + "/" + nextExp.ToString() + "XP", 20, Color.white);
            }
            else
            {
                Utils.OutputString(battleOverlay, battleCursorPos[1].x, battleCursorPos[1].y - 2, "", 20, Color.white);
            }
        }

        battleOverlay.RefreshAllTiles();
    }
    /// <summary>
    /// Generates one candidate terrain grid. It seeds the corner heights, fills the grid, forces
    /// water near the edges, sorts heights into codes, and then smooths the result.
    /// </summary>
    void CreateMap()
    {
        // The four corners get random heights within ±heightMapValues[0]. DivideMap derives every
        // other grid point from them.
        newMap[0, 0] = game.GetRandFloat(-heightMapValues[0], heightMapValues[0]);
        newMap[0, mapSize] = game.GetRandFloat(-heightMapValues[0], heightMapValues[0]);
        newMap[mapSize, 0] = game.GetRandFloat(-heightMapValues[0], heightMapValues[0]);
        newMap[mapSize, mapSize] = game.GetRandFloat(-heightMapValues[0], heightMapValues[0]);

        // Starts at step 64 with noise index 1, which fills the midpoints of the whole 128-cell
        // square first.
        DivideMap(mapSize, mapSize, 1, 64);

        xc = 0;
        yc = 0;

        for (int i = 0; i < mapSize; i++)
        {
            for (int j = 0; j < mapSize; j++)
            {
                // A 10-cell ring on every side is always water, so the island never touches the
                // array edge.
                if (i < 10 || j < 10 || i >= mapSize - 10 || j >= mapSize - 10)
                {
                    srcData[i, j] = waterVal;
                }
                else
                {
                    // Between 10 and 14 cells from the edge, the height is blended toward −50. At
                    // dist 12, lerp is 0.8, so the height becomes 0.2 × −50 + 0.8 × h; with h = 5
                    // that is −6, which is water under the default waterPos.
                    int dist = Mathf.Min(new int[] { i, j, mapSize - i - 1, mapSize - j - 1 });
                    if (dist < 15)
                    {
                        float lerp = dist / 15f;
                        newMap[i, j] = Mathf.Lerp(-50f, newMap[i, j], lerp);    //tweak this value to change amount of land
                    }
                    float val = newMap[i, j];
                    // These tests run in order, so the thresholds must increase from waterPos to
                    // treePos to mountainPos.
                    if (val < waterPos)    //specifies amount of water
                        srcData[i, j] = waterVal;
                    else if (val < treePos)    //specifies amount of grass
                        srcData[i, j] = grassVal;
                    else if (val < mountainPos)    //specifies amount of tree
                        srcData[i, j] = treeVal;
                    else
                        srcData[i, j] = mountainVal;
                }
            }
        }

        // Five smoothing passes edit srcData in place, so a change is seen by cells scanned later
        // in the same pass. Because && binds tighter than ||, each test means both horizontal
        // neighbours OR both vertical neighbours.
        for (int ii = 0; ii < 5; ii++)
        {
            for (int i = 1; i < mapSize - 1; i++)
            {
                for (int j = 1; j < mapSize - 1; j++)
                {
                    int val = srcData[i, j];
                    if (val == waterVal)
                    {
                        // Removes one-cell-wide water with land on both sides along one axis,
                        // turning it into grass. The next rule does the same for mountain ridges,
                        // turning them into trees. The last two rules fill gaps: grass between
                        // water becomes water, and trees between mountains become mountain.
                        if (srcData[i + 1, j] != waterVal && srcData[i - 1, j] != waterVal || srcData[i, j + 1] != waterVal && srcData[i, j - 1] != waterVal)
                        {
                            srcData[i, j] = grassVal;
                        }
                    }
                    else if (val == mountainVal)
                    {
                        if (srcData[i + 1, j] != mountainVal && srcData[i - 1, j] != mountainVal || srcData[i, j + 1] != mountainVal && srcData[i, j - 1] != mountainVal)
                        {
                            srcData[i, j] = treeVal;
                        }
                    }
                    else if (val == grassVal)
                    {
                        if (srcData[i + 1, j] == waterVal && srcData[i - 1, j] == waterVal || srcData[i, j + 1] == waterVal && srcData[i, j - 1] == waterVal)
                        {
                            srcData[i, j] = waterVal;
                        }
                    }
                    else if (val == treeVal)
                    {
                        if (srcData[i + 1, j] == mountainVal && srcData[i - 1, j] == mountainVal || srcData[i, j + 1] == mountainVal && srcData[i, j - 1] == mountainVal)
                        {
                            srcData[i, j] = mountainVal;
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Picks a non-boss enemy by weighted draw among those allowed at the cell's Chebyshev distance
    /// from the player's cell. During generation that cell is the start. With eligible weights 2
    /// and 6, a draw of 0.3 × 8 = 2.4 is above 2, so the second enemy is picked.
    /// </summary>
    EnemyData GetRandomEnemy(int x, int y)
    {
        // Chebyshev distance from the player: the larger of the two axis gaps, which is the unit
        // for distPlayerStart and distPlayerEnd.
        int dist = Mathf.Max(Mathf.Abs(playX - x), Mathf.Abs(playY - y));
        float chanceWeights = 0;
        for (int i = 0; i < enemyData.Length; i++)
        {
            if (dist >= enemyData[i].distPlayerStart && dist <= enemyData[i].distPlayerEnd && !enemyData[i].isBoss)
            {
                chanceWeights += enemyData[i].chanceWeight;
            }
        }

        if (chanceWeights > 0)
        {
            // The weights are added up again in the same order, and the first enemy whose running
            // total reaches the draw is returned.
            float randVal = game.GetRandFloat(0, 1) * chanceWeights;
            chanceWeights = 0;
            for (int i = 0; i < enemyData.Length; i++)
            {
                if (dist >= enemyData[i].distPlayerStart && dist <= enemyData[i].distPlayerEnd && !enemyData[i].isBoss)
                {
                    chanceWeights += enemyData[i].chanceWeight;
                    if (randVal <= chanceWeights)
                    {
                        return enemyData[i];
                    }
                }
            }
        }
        
        // Reached when no enemy fits the distance band.
        return enemyData[0];
    }

    /// <summary>
    /// Scans verifyMap inward from a corner, in the direction given by xi and yi. revxy swaps which
    /// index the outer loop drives. The first marked cell becomes a reference. The first later
    /// marked cell that differs from it on both axes and is land is reserved and returned. The
    /// result is in array indices, and (0, 0) means nothing was found.
    /// </summary>
    Vector2Int FindBossPoint(int sx, int sy, int xi, int yi, bool revxy)
    {
        bool found1 = false;
        int y= sy;
        int bx = 0, by = 0;

        // A scan starting at 128 and stepping by −1 covers 128 down to 0. verifyMap is never
        // marked at index 128, so srcData is not read out of range.
        for (int ii = 0; ii < mapSize + 1; ii++)
        {
            int x = sx;
            for (int jj = 0; jj < mapSize + 1; jj++)
            {
                int xx = x;
                int yy = y;
                if (revxy)
                {
                    xx = y;
                    yy = x;
                }

                // Only cells the flood fill touched count. The land check below rules out the
                // water and mountain cells it also marked.
                if (verifyMap[xx, yy] != 0)
                {
                    if (!found1)
                    {
                        bx = xx;
                        by = yy;
                        found1 = true;
                    }
                    else if (xx != bx && yy != by)
                    {
                        // Writing waterVal reserves the cell, so enemy and chest placement and
                        // later boss scans pass over it.
                        int val = srcData[xx, yy];
                        if (val == grassVal || val == treeVal)
                        {
                            srcData[xx, yy] = waterVal;
                            return new Vector2Int(xx, yy);
                        }
                    }
                }

                x += xi;
            }
            y += yi;
        }
        // Signals that no suitable cell was found. SpawnEnemy would then use the array corner,
        // cell (−64, −64).
        return Vector2Int.zero;
    }

    /// <summary>
    /// Places an enemy's two icon frames at a cell given in array indices. Subtracting 64 converts
    /// the indices to tile cells.
    /// </summary>
    void SpawnEnemy(int x, int y, EnemyData e)
    {
        int nx = xc + x - 64;
        int ny = yc + y - 64;
        Tile newTile = ScriptableObject.CreateInstance<Tile>();
        newTile.sprite = e.smallIcon;
        enemy1.SetTile(new Vector3Int(nx, ny, 0), newTile);
        newTile = ScriptableObject.CreateInstance<Tile>();
        newTile.sprite = e.smallIcon2;
        enemy2.SetTile(new Vector3Int(nx, ny, 0), newTile);

        // Adds an empty child object, named after the enemy, at the centre of the cell.
        GameObject go = new GameObject(e.enemyName);
        go.transform.parent = transform;
        go.transform.position = enemy1.GetCellCenterWorld(new Vector3Int(nx, ny, 0));
    }

    /// <summary>
    /// Scatters regular enemies, one per 8×8 block. Each block gets up to eight random tries for a
    /// land cell more than four Manhattan cells from the start. Bosses are then placed far apart
    /// near the map's corners.
    /// </summary>
    void PopulateEnemies()
    {
        int dist = 8;
        for (int i = 0; i < mapSize; i += dist)
        {
            for (int j = 0; j < mapSize; j += dist)
            {
                bool created = false;
                // k only counts tries. The loop ends at the first placement, and after eight
                // failures the block stays empty.
                for (int k = dist; !created && k > 0; k--)
                {
                    int offx = game.GetRandInt(0, dist);
                    int offy = game.GetRandInt(0, dist);
                    int nx1 = xc + i - 64 + offx;
                    int ny1 = yc + j - 64 + offy;
                    // Keeps enemies out of the player's immediate surroundings. A cell exactly
                    // four cells away is rejected.
                    if (Mathf.Abs(nx1 - playX) + Mathf.Abs(ny1 - playY) > 4)
                    {
                        int val = srcData[i + offx, j + offy];

                        if (val == grassVal || val == treeVal)
                        {
                            EnemyData e = GetRandomEnemy(nx1, ny1);

                            Tile newTile = ScriptableObject.CreateInstance<Tile>();
                            newTile.sprite = e.smallIcon;
                            enemy1.SetTile(new Vector3Int(nx1, ny1, 0), newTile);
                            newTile = ScriptableObject.CreateInstance<Tile>();
                            newTile.sprite = e.smallIcon2;
                            enemy2.SetTile(new Vector3Int(nx1, ny1, 0), newTile);

                            created = true;
                            // Marks the cell as used so boss scans and chest placement do not
                            // reuse it.
                            srcData[i + offx, j + offy] = waterVal;
                        }
                    }
                }
            }
        }

        // One candidate per corner scan, each taken with FindBossPoint.
        List<Vector2Int> bossPositions = new List<Vector2Int>();
        bossPositions.Add(FindBossPoint(0, 0, 1, 1, true));
        bossPositions.Add(FindBossPoint(mapSize, 0, -1, 1, false));
        bossPositions.Add(FindBossPoint(0, mapSize, 1, -1, true));
        bossPositions.Add(FindBossPoint(mapSize, mapSize, -1, -1, false));

        // The first boss uses the point from the (0, 0) scan. Each later boss takes the remaining
        // candidate farthest from the previous boss. With three bosses, the second gets the
        // farthest of the other three points and the third gets the farther of the last two.
        int currentBossNo = 0;
        Vector2Int originPos = bossPositions[0];
        bossPositions.Remove(originPos);

        for (int i = 0; i < enemyData.Length; i++)
        {
            if (enemyData[i].isBoss)
            {
                if (currentBossNo > 0)
                {
                    float maxDist = 0;
                    Vector2Int furthestPoint = bossPositions[0];
                    for (int j = 0; j < bossPositions.Count; j++)
                    {
                        if ((bossPositions[j] - originPos).magnitude > maxDist)
                        {
                            maxDist = (bossPositions[j] - originPos).magnitude;
                            furthestPoint = bossPositions[j];
                        }
                    }
                    bossPositions.Remove(furthestPoint);
                    originPos = furthestPoint;
                }
                SpawnEnemy(originPos.x, originPos.y, enemyData[i]);
                currentBossNo++;
            }
        }
    }
    /// <summary>
    /// Places a shop or inn icon on both overlay layers at a random entry of locations. Entries are
    /// packed as x + y × 1000 in array indices, so 45067 decodes to index (67, 45), which is cell
    /// (3, −19).
    /// </summary>
    void SpawnBuilding(string name, List<int> locations, Sprite spr)
    {
        int loc = locations[game.GetRandInt(0, locations.Count)];
        // Decoding works because both indices are below 129, so x never reaches 1000.
        int nx = loc % 1000 - 64;
        int ny = loc / 1000 - 64;
        Tile newTile = ScriptableObject.CreateInstance<Tile>();
        newTile.sprite = spr;

        enemy1.SetTile(new Vector3Int(nx, ny, 0), newTile);
        enemy2.SetTile(new Vector3Int(nx, ny, 0), newTile);

        GameObject go = new GameObject(name);
        go.transform.parent = transform;
        go.transform.position = enemy1.GetCellCenterWorld(new Vector3Int(nx, ny, 0));
    }

    /// <summary>
    /// In arcade mode, places buildings on exact Manhattan rings around the start: a shop at
    /// distance 20, an inn at 30, a shop at 50 and an inn at 70. Chests are then scattered in both
    /// modes, one chance per 16×16 block.
    /// </summary>
    void PopulateTreasures()
    {
        if (MainGameSystem.isArcadeMode)
        {
            List<int> places20 = new List<int>();
            List<int> places30 = new List<int>();
            List<int> places50 = new List<int>();
            List<int> places70 = new List<int>();

            for (int i = 0; i < mapSize + 1; i++)
            {
                for (int j = 0; j < mapSize + 1; j++)
                {
                    int xx = i;
                    int yy = j;

                    // Considers only cells the flood fill marked. The land check below excludes
                    // marked water and mountain cells.
                    if (verifyMap[xx, yy] != 0)   //0 if unused
                    {
                        // The distance is measured from the start in tile cells, so an index
                        // converts by subtracting 64, as elsewhere.
                        if (Mathf.Abs(xx - 64 - playX) + Mathf.Abs(yy - 64 - playY) == 20)
                        {
                            int val = srcData[xx, yy];
                            if (val == grassVal || val == treeVal)
                            {
                                places20.Add(xx + yy * 1000);
                            }
                        }
                        if (Mathf.Abs(xx - 64 - playX) + Mathf.Abs(yy - 64 - playY) == 30)
                        {
                            int val = srcData[xx, yy];
                            if (val == grassVal || val == treeVal)
                            {
                                places30.Add(xx + yy * 1000);
                            }
                        }
                        if (Mathf.Abs(xx - 64 - playX) + Mathf.Abs(yy - 64 - playY) == 50)
                        {
                            int val = srcData[xx, yy];
                            if (val == grassVal || val == treeVal)
                            {
                                places50.Add(xx + yy * 1000);
                            }
                        }
                        if (Mathf.Abs(xx - 64 - playX) + Mathf.Abs(yy - 64 - playY) == 70)
                        {
                            int val = srcData[xx, yy];
                            if (val == grassVal || val == treeVal)
                            {
                                places70.Add(xx + yy * 1000);
                            }
                        }
                    }
                }
            }

            // A ring that has no land is skipped, so that building does not appear.
            if (places20.Count > 0)
                SpawnBuilding("SHOP", places20, shopSprite);
            if (places30.Count > 0)
                SpawnBuilding("INN", places30, innSprite);
            if (places50.Count > 0)
                SpawnBuilding("SHOP", places50, shopSprite);
            if (places70.Count > 0)
                SpawnBuilding("INN", places70, innSprite);
        }

        // Blocks are 16 cells wide with 8 placement tries each. Only cells more than 12 Manhattan
        // cells from the start qualify.
        int dist = 8*2;
        for (int i = 0; i < mapSize; i += dist)
        {
            for (int j = 0; j < mapSize; j += dist)
            {
                bool created = false;
                for (int k = 8; !created && k > 0; k--)
                {
                    int offx = game.GetRandInt(0, dist);
                    int offy = game.GetRandInt(0, dist);
                    int nx1 = xc + i - 64 + offx;
                    int ny1 = yc + j - 64 + offy;
                    // Chests do not reserve cells in srcData, so a chest can be placed on a cell
                    // that already holds a shop or inn tile and replace it.
                    if (Mathf.Abs(nx1 - playX) + Mathf.Abs(ny1 - playY) > 12)
                    {
                        int val = srcData[i + offx, j + offy];

                        if (val == grassVal || val == treeVal)
                        {

                            Tile newTile = ScriptableObject.CreateInstance<Tile>();
                            newTile.sprite = treasureClosed;
                            enemy1.SetTile(new Vector3Int(nx1, ny1, 0), newTile);
                            newTile = ScriptableObject.CreateInstance<Tile>();
                            newTile.sprite = treasureClosed;
                            enemy2.SetTile(new Vector3Int(nx1, ny1, 0), newTile);

                            created = true;
                        }
                    }
                }
            }
        }
    }

	/// <summary>
	/// Looks for the first cell in the central 43×43 window whose 5×5 neighbourhood is all grass or
	/// trees, and stores it as the player's start. For example, a hit at i = 50, j = 60 gives playX
	/// = −14 and playY = −4.
	/// </summary>
	bool FindStartingPoint()
    {
        // The ±2 neighbourhood around indices 42–84 stays within indices 40–86, so no bounds
        // checks are needed.
        for (int i = 42; i < 42 + 43; i++)
        {
            for (int j = 42; j < 42 + 43; j++)
            {
                bool found = false;
                for (int ii = -2; ii <= 2; ii++)
                {
                    for (int jj = -2; jj <= 2; jj++)
                    {
                        // found is set when any cell in the neighbourhood is not land, which
                        // rejects that centre.
                        switch (srcData[i + ii, j + jj])
                        {
                            case grassVal:
                            case treeVal:
                                {
                                    break;
                                }
                            default:
                                {
                                    found = true;
                                    break;
                                }
                        }
                    }
                }
                if (!found)
                {
                    Debug.Log("FOUND");
                    // Stored in tile coordinates. TraverseMap and the placement code add 64 back
                    // to get array indices.
                    playX = xc + i - 64;
                    playY = yc + j - 64;
                    return true;
                }
            }
        }
        return false;
	}
    /// <summary>
    /// One midpoint-displacement pass on the lattice spaced by step, recursing with half the step
    /// and the next noise range until step reaches 1. At step 64, newMap[64, 0] becomes the average
    /// of newMap[0, 0] and newMap[128, 0] plus noise. newMap[64, 64] is then the average of its
    /// four edge midpoints plus noise.
    /// </summary>
    void DivideMap(int maxX, int maxY, int idx, int step)
    { 
        float offset = heightMapValues[idx];
        for (int x = 0; x <= maxX / step; x++)
        {
            for (int y = 0; y <= maxY / step; y++)
            {
                // The first pass sets the edge midpoints: points odd along one axis and even along
                // the other take the mean of their two neighbours on that axis. Even-even points
                // already exist from the coarser pass.
                if (x % 2 == 1 && y % 2 == 0)
                {
                    float newVal = (newMap[(x - 1) * step, y * step] + newMap[(x + 1) * step, y * step]) / 2f + game.GetRandFloat(-offset, offset);
                    newMap[x * step, y * step] = newVal;
                }
                if (x % 2 == 0 && y % 2 == 1)
                {
                    float newVal = (newMap[x * step, (y - 1) * step] + newMap[x * step, (y + 1) * step]) / 2f + game.GetRandFloat(-offset, offset);
                    newMap[x * step, y * step] = newVal;
                }
            }
        }
        // The centre points (odd on both axes) need the edge midpoints, so they are set in a
        // second loop after the first loop has finished.
        for (int x = 0; x <= maxX / step; x++)
        {
            for (int y = 0; y <= maxY / step; y++)
            {
                if (x % 2 == 1 && y % 2 == 1)
                {
                    float newVal = (newMap[x * step, (y - 1) * step] + newMap[x * step, (y + 1) * step]
                                + newMap[(x - 1) * step, y * step] + newMap[(x + 1) * step, y * step]) / 4f +
                                    game.GetRandFloat(-offset, offset);
                    newMap[x * step, y * step] = newVal;
                }
            }
        }

        // Step 1 is the finest level. Here idx has reached 7, the last noise range read.
        if (step == 1) return;
        step /= 2;
        idx++;
        DivideMap(maxX, maxY, idx, step);
    }
    /// <summary>
    /// Enters a battle against currentEnemy. It resets the menu cursors, turns on the battle
    /// overlays at the camera origin, and loads the enemy's sprite and HP. The ToBattle state then
    /// fades the battle in.
    /// </summary>
    void SetBattle()
    {
        rowNo = 0;
        colNo = 0;
        magicRowNo = 0;
        magicColNo = 0;
        state = GameState.ToBattle;

        battleOverlay.gameObject.SetActive(true);
        commandOverlay.gameObject.SetActive(true);
        // The battle overlays sit at the original camera position, so the camera jumps back from
        // wherever the map view was.
        cam.transform.position = camOrigin;
        transitions[3].transform.position = blankOrigin;
        UpdateCursor(commandCursorPos, 3, 1, ref rowNo, ref colNo);
        idx=0;
        timer = 0;
        cursorReleased = false;
        enemy.sprite = currentEnemy.largeSprite;
        enemyHP = currentEnemy.numHP;
    }
    // Update is called once per frame
    void Update ()
    {
        // Each frame does the work of the current state only. Timers and idx are reset by
        // whichever code switches state.
        switch (state)
        {
            case GameState.Map:
                UpdateMap();
                break;
            // Ambush delay. The warning shows for the 0.5 s set when the ambush triggered, then
            // the enemy's icon is removed and the screen transition begins.
            case GameState.EnemyAggro:
                timer -= Time.deltaTime;
                if (timer < 0)
                {
                    state = GameState.FromMap;
                    idx = 0;
                    timer = 0;
                    enemy1.SetTile(aggroEnemyPos, null);
                    enemy2.SetTile(aggroEnemyPos, null);
                    enemy1.RefreshAllTiles();
                    enemy2.RefreshAllTiles();
                    InputManager.PlaySFX(enterSFX, false);
                }
                break;
            case GameState.FromMap:
                {
                    // Counts down 25 units a second and adds 1 each time it goes negative, so a
                    // new panel appears about every 0.04 s.
                    timer -= Time.deltaTime * 25;
                    if (timer < 0)
                    {
                        timer++;
                        if (idx >= transitions.Length)
                        {
                            SetBattle();
                            GetComponent<Game>().SwitchMusicState(Game.MusicMode.Extra);
                            return;
                        }

                        transitions[idx].SetActive(true);
                        // Each panel is placed at its original spot plus the camera's offset, so
                        // it covers the current view of the map.
                        transitions[idx].transform.position = blankOrigin + (cam.transform.position - camOrigin);
                        idx++;
                    }
                    break;
                }
            // Holds the cannot-run message for 1.5 s, then returns to the command menu.
            case GameState.CannotRun:
                {
                    timer += Time.deltaTime;
                    if (timer > 1.5f)
                    {
                        battleFinishedOverlay.gameObject.SetActive(false);
                        state = GameState.Attack;
                    }
                    break;
                }
            // A 0.15 s fade overlay runs before the battle scene and combatants are shown.
            case GameState.ToBattle:
                battleVisualOverlayFade.gameObject.SetActive(true);
                timer += Time.deltaTime;
                if (timer >= 0.15f)
                {
                    battleVisualOverlayFade.gameObject.SetActive(false);
                    battleVisualOverlay.gameObject.SetActive(true);
                    enemy.gameObject.SetActive(true);
                    playerBattle.gameObject.SetActive(true);
                    state = GameState.Attack;
                    // In an ambush, the turn starts at sub-phase 1, so the enemy attacks first.
                    if (aggroedAttack)
                    {
                        aggroedAttack = false;
                        idx = 1;
                        enemyCursor.gameObject.SetActive(false);
                        playerCursor.gameObject.SetActive(false);
                        magicOrItemOverlay.gameObject.SetActive(false);
                        timer = 0;
                        state = GameState.Attacking;
                    }
                    else
                    {
                        InputManager.PlaySFX(readySFX, true);
                    }
                }

                break;
            case GameState.Attack:
                UpdateCursor(commandCursorPos, 3, 1, ref rowNo, ref colNo);
                UpdatePlayerStats();
                break;
            case GameState.Magic:
                UpdateCursor(magicCursorPos, 4, 1, ref magicRowNo, ref magicColNo);
                UpdatePlayerStats();
                break;
            // Sub-phase 0 resolves the player's action in one frame. Sub-phase 1 waits 0.5 s and
            // then either wins the battle or has the enemy attack. Sub-phase 2 waits 0.5 s and
            // then either ends in defeat or returns to the menu.
            case GameState.Attacking:
                switch (idx)
                {
                    case 0:
                        {
                            // rowNo picks the command (0 FIGHT, 1 MAGIC) and magicRowNo picks the
                            // spell (1 heal, 2 the second slot, 3 the third slot). The values are
                            // still set from the menus when the action resolves.
                            if (rowNo == 1 && magicRowNo == 1)   //heal
                            {
                                playerBattle.GetComponent<RPGAttack>().SetState(RPGAttack.State.Attack);
                                playerHeal.gameObject.SetActive(true);
                                playerHeal.gameObject.GetComponent<SpriteAnimation>().Restart();

                                //update health
                                if (game.isBossBattle && BossGameSystem.Instance != null)
                                {
                                    // A boss-battle heal adds 100 to BossGameSystem's HP, capped
                                    // at its total. A normal heal adds half the maximum, so 10 of
                                    // 40 becomes 30, and 35 of 40 stops at 40.
                                    BossGameSystem.playerHP = Mathf.Min(BossGameSystem.playerHP + 100, BossGameSystem.Instance.totalPlayerHP);
                                }
                                else
                                {
                                    numHP = Mathf.Min(numHP + totalHP / 2, totalHP);
                                }

                                idx = 1;
                                UpdatePlayerStats();
                                InputManager.PlaySFX(healSFX, true);
                            }
                            else
                            {
                                bool replaceMusic = false;
                                AudioClip clip = hitSFX;

                                playerBattle.GetComponent<RPGAttack>().SetState(RPGAttack.State.Attack);
                                float damageScale = 1;
                                bool setScale = true;
                                if (rowNo == 1 && magicRowNo == 2)  //fire
                                {
                                    // On the third boss step, this spell starts the cutscene
                                    // instead of dealing damage. The −1 scale skips the damage and
                                    // score below, and setScale false keeps the shield hidden.
                                    if (game.isBossBattle && magicIdx == 2)
                                    {
                                        damageScale = -1;
                                        setScale = false;
                                        magicIdx++;
                                        state = GameState.BossScene1;
                                        timer = 0;
                                        InputManager.PlaySFX(catSFX, true);
                                    }
                                    else
                                    {
                                        InputManager.PlaySFX(clip, true);
                                        enemyFire.gameObject.SetActive(true);
                                        enemyFire.gameObject.GetComponent<SpriteAnimation>().Restart();
                                        damageScale = currentEnemy.fireDamageScale;
                                    }
                                }
                                else if (rowNo == 1 && magicRowNo == 3)   //ice
                                {
                                    bool effect = true;
                                    damageScale = currentEnemy.iceDamageScale;
                                    if (game.isBossBattle)
                                    {
                                        // The boss ice sequence, keyed by magicIdx. Case 0 is a
                                        // real hit (−450 enemy HP). Case 1 deals no damage and
                                        // moves on. Case 2 deals no damage and waits for the fire
                                        // step to advance. Case 3 is the final −450 hit and moves
                                        // to BossWait.
                                        switch(magicIdx)
                                        {
                                            case 0:
                                                replaceMusic = true;
                                                umbrellaBoss.SetActive(true);
                                                InputManager.PlaySFX(virusHit, true);
                                                magicIdx++;
                                                BossGameSystem.enemyHP -= 450;
                                                Utils.Spawn(damageScore, transform, enemy.transform.position).GetComponent<Score>().score = 183728;
                                                break;
                                            case 1:
                                                // Zero damage with setScale false means no damage,
                                                // no shield and no hurt animation. Only the ice
                                                // effect plays.
                                                damageScale = 0;
                                                setScale = false;
                                                magicIdx++;
                                                break;
                                            case 2:
                                                damageScale = 0;
                                                setScale = false;
                                                break;
                                            // The state change to BossWait here takes effect even
                                            // though idx is set to 1 afterwards, because Update
                                            // switches on state.
                                            case 3:
                                                {
                                                    replaceMusic = true;
                                                    BossGameSystem.enemyHP -= 450;
                                                    InputManager.PlaySFX(virusHit, true);
                                                    Utils.Spawn(damageScore, transform, enemy.transform.position).GetComponent<Score>().score = 182984;
                                                    magicIdx++;
                                                    state = GameState.BossWait;
                                                    timer = 0;
                                                    BossGameSystem.Instance.FinalBossFinishStage1Pre();
                                                    break;
                                                }
                                        }
                                    }
                                    else
                                    {
                                        InputManager.PlaySFX(clip, true);
                                    }
                                    if (effect)
                                    {
                                        enemyIce.gameObject.SetActive(true);
                                        enemyIce.gameObject.GetComponent<SpriteAnimation>().Restart();
                                        
                                    }
                                    
                                }
                                else
                                {
                                    slash.gameObject.SetActive(true);
                                    slash.gameObject.GetComponent<SpriteAnimation>().Restart();
                                    if (!game.isBossBattle)
                                        InputManager.PlaySFX(clip, true);
                                    else
                                        InputManager.PlaySFX(shieldSFX, true);
                                }
                                // The enemy's hurt animation plays on normal hits and on the two
                                // scripted boss hits. Any other boss attack shows the shield
                                // instead, unless setScale was turned off.
                                if (!game.isBossBattle || replaceMusic )
                                {
                                    enemy.GetComponent<RPGAttack>().SetState(RPGAttack.State.Hurt);
                                }
                                else
                                {
                                    if (setScale)
                                        bossShield.SetActive(true);
                                }
                                    

                                idx = 1;

                                // Damage is attack power plus up to ±5 noise, scaled and then
                                // truncated. For example, attackPower 20, noise 3.4 and scale 1.5
                                // give (int)34.1 = 34.
                                int attack = (int)((attackPower + game.GetRandFloat(-5, 5)) * damageScale);

                                // Bought weapon levels boost only FIGHT, not spells.
                                if (rowNo == 0 && MainGameSystem.isArcadeMode)
                                {
                                    float increase = weaponIncrease[Mathf.Min(weaponIdx, weaponIncrease.Length - 1)];

                                    attack = (int)(attack * increase);
                                }

                                // Boss HP drops only through the scripted −450 hits above, so
                                // every other boss action deals 0.
                                if (game.isBossBattle && !replaceMusic) attack = 0;

                                // A negative scale marks a cutscene trigger and skips damage.
                                // Otherwise the score gains twice the damage and enemy HP stops at
                                // 0.
                                if (damageScale >= 0)
                                {
                                    InputManager.Instance.AddScore(enemy.gameObject, attack * 2, true, false);

                                    enemyHP = Mathf.Max(0, enemyHP - attack);
                                }
                                UpdatePlayerStats();
                            }
                            break;
                        }
                    case 1:
                        {
                            timer += Time.deltaTime;
                            // After 0.5 s the shield is hidden. Victory is checked only outside
                            // boss battles, where the boss outcome is handled by BossGameSystem.
                            if (timer >= 0.5f)
                            {
                                if (bossShield != null)
                                    bossShield.SetActive(false);
                                // A non-boss enemy at 0 HP goes to EnemyDestroy. Otherwise the
                                // enemy attacks.
                                if (enemyHP <= 0 && !game.isBossBattle)
                                {
                                    state = GameState.EnemyDestroy;
                                    timer = 0;
                                }
                                else
                                {
                                    InputManager.PlaySFX(hitSFXenemy, true);
                                    enemy.sprite = currentEnemy.largeSprite2;
                                    enemy.GetComponent<RPGAttack>().SetState(RPGAttack.State.Attack);
                                    playerBattle.GetComponent<RPGAttack>().SetState(RPGAttack.State.Hurt);

                                    idx = 2;
                                    timer = 0;
                                    timer2 = 0;
                                    // Enemy damage is its attack plus integer noise, and bought
                                    // armor scales it in arcade mode. For example, attack 12,
                                    // noise −2 and armor 0.8 give (int)8.0 = 8.
                                    int val = currentEnemy.attack + game.GetRandInt(-5, 5);

                                    if (MainGameSystem.isArcadeMode)
                                    {
                                        float increase = armorIncrease[Mathf.Min(armorIdx, armorIncrease.Length - 1)];

                                        val = (int)(val * increase);
                                    }

                                    Utils.Spawn(damageScore, playerBattle.gameObject).GetComponent<Score>().score = val;
                                    if (game.isBossBattle )
                                        BossGameSystem.playerHP = Mathf.Max(0, BossGameSystem.playerHP - val);
                                    else
                                        numHP = Mathf.Max(0, numHP - val);
                                    UpdatePlayerStats();
                                }
                            }
                            break;
                        }
                    case 2:
                        {
                            timer += Time.deltaTime;
                            if (timer >= 0.5f)
                            {
                                enemy.sprite = currentEnemy.largeSprite;
                                hurtBG.SetActive(false);
                                // Defeat is possible only outside boss battles. Boss battles
                                // always return to the menu.
                                if (numHP <= 0 && !game.isBossBattle)
                                {
                                    playerBattle.gameObject.SetActive(false);
                                    playerDead.gameObject.SetActive(true);
                                    state = GameState.PlayerDead;
                                    timer = 0;
                                    GetComponent<Game>().SwitchMusicState(Game.MusicMode.Silent);
                                }
                                else
                                {
                                    state = GameState.Attack;
                                    InputManager.PlaySFX(readySFX, true);
                                }
                            }
                            break;
                        }
                }
                break;
            // The enemy sprite blinks on and off every 0.125 s. After 0.5 s, the results screen
            // shows the points and loot.
            case GameState.EnemyDestroy:
                {
                    timer += Time.deltaTime;
                    // (int)(timer × 8) goes up by one every 0.125 s, and its parity switches the
                    // sprite on and off.
                    enemy.gameObject.SetActive(((int)(timer * 8)) % 2 == 0);
                    if (timer > 0.5f)
                    {
                        GetComponent<Game>().SwitchMusicState(Game.MusicMode.Silent);
                        //fill out message
                        InputManager.PlaySFX(winSFX, true);
                        Debug.Log("WIN");

                        enemy.gameObject.SetActive(false);
                        battleFinishedOverlay.gameObject.SetActive(true);
                        // The enemy's score value is used both as points and as experience.
                        int gain = currentEnemy.score;
                        int loot = currentEnemy.loot;
                        ClearFinishOverlay();

                        if (MainGameSystem.isArcadeMode)
                        {
                            ArcadeBase.Quantity += loot;
                            Utils.OutputString(battleFinishedOverlay, battleFinishedCursorPos[1].x - 2, battleFinishedCursorPos[1].y - 3, "  AND " + loot.ToString() + " GEMS!", 23, Color.white);
                            if (currentEnemy.isBoss)
                            {
                                Utils.OutputString(battleFinishedOverlay, battleFinishedCursorPos[1].x - 2, battleFinishedCursorPos[1].y - 4, "  AND 60 SECONDS!", 23, Color.white);
                                package.generalArcade.arcadeBase.timer += 60;
                                numBossesDefeated++;
                            }
                            else
                            {
                                Utils.OutputString(battleFinishedOverlay, battleFinishedCursorPos[1].x - 2, battleFinishedCursorPos[1].y - 4, "                 ", 23, Color.white);
                            }
                        }

                        Utils.OutputString(battleFinishedOverlay, battleFinishedCursorPos[1].x - 2, battleFinishedCursorPos[1].y, "ENEMY DEFEATED!", 23, Color.white);
                        Utils.OutputString(battleFinishedOverlay, battleFinishedCursorPos[1].x - 2, battleFinishedCursorPos[1].y - 2, "YOU GAINED " + gain.ToString() +  " PTS!", 23, Color.white);

                        // A level-up needs expLeft to go below zero. With 10 left and a gain of
                        // 10, expLeft becomes 0 and there is no level-up yet. At the top level the
                        // LevelUp screen is skipped.
                        expLeft -= gain;
                        if (expLeft < 0 && playerLevel < NextExpToLevel.Length)
                        {
                            state = GameState.LevelUp;
                        }
                        else
                        {
                            state = GameState.BattleDone;
                        }

                        InputManager.Instance.AddScore(gameObject, gain, false, false);
                        UpdatePlayerStats();
                    }
                    break;
                }
            // Target confirmation. The button press is handled in ButtonPressed; here a fresh
            // downward push cancels back to the command menu.
            case GameState.PickEnemy:
                {
                    Vector2 movement = InputManager.Instance.GetMovement(game.mpPlayerNo);
                    if (movement.magnitude > 0.5f)
                    {
                        if (cursorReleased)
                        {
                            // Any push other than down just uses up the stick release without
                            // effect.
                            if (movement.y < -0.5f)
                            {
                                state = GameState.Attack;
                                magicOrItemOverlay.gameObject.SetActive(false);

                                InputManager.PlaySFX(cursorSFX, true);

                                enemyCursor.gameObject.SetActive(false);
                                playerCursor.gameObject.SetActive(false);
                                idx = 0;
                                timer = 0;
                            }
                            cursorReleased = false;
                        }
                    }
                    else
                    {
                        cursorReleased = true;
                    }
                }
                break;
            // After a 1 s pause the defeat message shows. The next press then leaves the battle
            // or, in arcade mode, ends the game.
            case GameState.PlayerDead:
                {
                    timer += Time.deltaTime;
                    if (timer > 1f)
                    {
                        battleFinishedOverlay.gameObject.SetActive(true);
                        ClearFinishOverlay();
                        Utils.OutputString(battleFinishedOverlay,
                            battleFinishedCursorPos[1].x - 2, battleFinishedCursorPos[1].y, 
                            "YOU HAVE BEEN DEFEATED...", 23, Color.white);
                        state = GameState.BattleDonePlayerDead;
                    }
                }
                break;
            // Hides the battle scene at once. After 0.15 s it removes the overlays, covers the map
            // view with all panels, and lets ToMap uncover them.
            case GameState.FromBattle:
                {
                    battleFinishedOverlay.gameObject.SetActive(false);
                    magicOrItemOverlay.gameObject.SetActive(false);
                    enemy.gameObject.SetActive(false);
                    playerBattle.gameObject.SetActive(false);
                    playerDead.gameObject.SetActive(false);
                    battleVisualOverlayFade.gameObject.SetActive(true);
                    battleVisualOverlay.gameObject.SetActive(false);
                    timer += Time.deltaTime;
                    if (timer >= 0.15f)
                    {
                        battleOverlay.gameObject.SetActive(false);
                       commandOverlay.gameObject.SetActive(false);
                        state = GameState.ToMap;
                        idx = 3;
                        // One map update moves the camera back to the player before the panels are
                        // placed at the camera's offset.
                        UpdateMap();
                        for (int i = 0; i < transitions.Length; i++)
                        {
                            transitions[i].transform.position = blankOrigin + (cam.transform.position - camOrigin);
                        }
                        timer = 0;
                        idx = 3;

                        // A player who fell is restored to full stats by SetLevel before returning
                        // to the map.
                        if (numHP <= 0)
                        {
                            SetLevel();
                        }
                    }
                    break;
                }
            // Removes one panel about every 0.04 s, from index 3 down, and returns to Map once idx
            // drops below 0.
            case GameState.ToMap:
                {
                    battleVisualOverlayFade.gameObject.SetActive(false);
                    timer -= Time.deltaTime * 25;
                    if (timer < 0)
                    {
                        timer++;
                        if (idx < 0)
                        {
                            state = GameState.Map;
                            return;
                        }
                        transitions[idx].SetActive(false);
                        idx--;
                    }
                    break;
                }
            // Moves bossStuff[0] from the entry-4 position to the entry-1 position over one
            // second, since timer is used directly as the Lerp factor.
            case GameState.BossScene1:
                {
                    timer += Time.deltaTime;
                    bossStuff[0].transform.position = Vector3.Lerp(bossStuff[4].transform.position, bossStuff[1].transform.position, timer);
                    if (timer >= 1f)
                    {
                        timer = 0;
                        state = GameState.BossScene2;
                        InputManager.PlaySFX(hitSFX, true);
                    }
                    break;
                }
            // The second one-second move, after which control returns to the command menu.
            case GameState.BossScene2:
                {
                    timer += Time.deltaTime;
                    bossStuff[0].transform.position = Vector3.Lerp(bossStuff[1].transform.position, bossStuff[2].transform.position, timer);
                    umbrellaBoss.transform.position = Vector3.Lerp(bossStuff[1].transform.position, bossStuff[3].transform.position, timer);

                    if (timer >= 1f)
                    {
                        timer = 0;
                        state = GameState.Attack;
                        InputManager.PlaySFX(readySFX, true);
                    }
                    break;
                }
            // For the first 0.5 s bossStuff[5] rises 1.5 units a second and flickers. It then
            // stays shown until 1.5 s.
            case GameState.BossWait:
                {
                    timer += Time.deltaTime;
                    if (timer < 0.5f)
                    {
                        bossStuff[5].transform.position += new Vector3(0, Time.deltaTime * 1.5f, 0);
                        bossStuff[5].SetActive(Utils.AlternateWithinTimer(timer, 0.1f));
                        enemy.sprite = bossNormal;
                    }
                    else
                    {
                        bossStuff[5].SetActive(true);
                    }
                    // BossDone has no case in Update or ButtonPressed, so this object waits for
                    // BossGameSystem.
                    if (timer >= 1.5f)
                    {
                        state = GameState.BossDone;
                        BossGameSystem.Instance.FinalBossFinishStage1();
                    }
                    break;
                }
        }
    }

    /// <summary>
    /// Writes empty strings on the four result rows, from the base row down to three below it, so
    /// that old messages do not show through.
    /// </summary>
    void ClearFinishOverlay()
    {
        Utils.OutputString(battleFinishedOverlay, battleFinishedCursorPos[1].x - 2, battleFinishedCursorPos[1].y, "", 23, Color.white);
        Utils.OutputString(battleFinishedOverlay, battleFinishedCursorPos[1].x - 2, battleFinishedCursorPos[1].y -1, "", 23, Color.white);
        Utils.OutputString(battleFinishedOverlay, battleFinishedCursorPos[1].x - 2, battleFinishedCursorPos[1].y -2, "", 23, Color.white);
        Utils.OutputString(battleFinishedOverlay, battleFinishedCursorPos[1].x - 2, battleFinishedCursorPos[1].y -3, "", 23, Color.white);
    }

    /// <summary>
    /// Handles a button press, using the current state to pick what the press does.
    /// </summary>
    public override void ButtonPressed()
    {
        base.ButtonPressed();
        switch (state)
        {
            case GameState.Attack:
                {
                    InputManager.PlaySFX(cursorSFX, true);
                    // The command cursor's row picks the action: 0 FIGHT opens enemy targeting, 1
                    // MAGIC opens the spell list, 2 RUN tries to escape.
                    switch (rowNo)
                    {
                        case 0:
                            idx = 0;
                            timer = 0;
                            state = GameState.PickEnemy;
                            battleCursor.gameObject.SetActive(false);
                            enemyCursor.gameObject.SetActive(true);
                            break;
                        case 1:
                            state = GameState.Magic;
                            UpdateMagic();
                            magicOrItemOverlay.gameObject.SetActive(true);
                            break;
                        case 2:
                            battleCursor.gameObject.SetActive(false);
                            // Escape is set as a success first, and the boss branches below
                            // replace it with CannotRun.
                            state = GameState.BattleDone;
                            battleFinishedOverlay.gameObject.SetActive(true);
                            ClearFinishOverlay();


                            // In a boss battle, or against a boss enemy, running always fails and
                            // the menu comes back after 1.5 s.
                            if (game.isBossBattle)
                            {
                                Utils.OutputString(battleFinishedOverlay, battleFinishedCursorPos[1].x - 2, battleFinishedCursorPos[1].y, "SORRY BUT YOU CANNOT", 23, Color.white);
                                Utils.OutputString(battleFinishedOverlay, battleFinishedCursorPos[1].x - 2, battleFinishedCursorPos[1].y - 1, "RUN AWAY FROM M.O.M.", 23, Color.white);
                                state = GameState.CannotRun;
                                timer = 0;
                            }
                            else if (currentEnemy.isBoss)
                            {
                                Utils.OutputString(battleFinishedOverlay, battleFinishedCursorPos[1].x - 2, battleFinishedCursorPos[1].y, "SORRY BUT YOU CANNOT", 23, Color.white);
                                Utils.OutputString(battleFinishedOverlay, battleFinishedCursorPos[1].x - 2, battleFinishedCursorPos[1].y - 1, "RUN AWAY.", 23, Color.white);
                                state = GameState.CannotRun;
                                timer = 0;
                            }
                            else
                            {
                                Utils.OutputString(battleFinishedOverlay, battleFinishedCursorPos[1].x - 2, battleFinishedCursorPos[1].y, "YOU HAVE SUCCESSFULLY", 23, Color.white);
                                Utils.OutputString(battleFinishedOverlay, battleFinishedCursorPos[1].x - 2, battleFinishedCursorPos[1].y - 1, "RAN FROM BATTLE.", 23, Color.white);
                            }
                            break;
                    }

                    break;
                }
            case GameState.Magic:
                {
                    if (game.isBossBattle)
                    {
                        // In boss battles MP is refilled on every press, so the scripted spells
                        // are never blocked.
                        numMP = 100;
                    }
                    InputManager.PlaySFX(cursorSFX, true);
                    if (magicRowNo == 0)    //back
                    {
                        magicOrItemOverlay.gameObject.SetActive(false);
                        state = GameState.Attack;
                    }
                    else if (magicRowNo == 1)   //heal
                    {
                        // Heal needs 4 MP and targets the player with playerCursor. MP is spent at
                        // selection, before the target is confirmed.
                        if (numMP >= 4)
                        {
                            playerCursor.gameObject.SetActive(true);
                            numMP -= 4;
                            state = GameState.PickEnemy;
                            battleCursor.gameObject.SetActive(false);
                        }
                    }
                    else    //spell
                    {
                        // Both attack spells cost 5 MP and target the enemy.
                        if (numMP >= 5)
                        {
                            enemyCursor.gameObject.SetActive(true);
                            numMP -= 5;
                            state = GameState.PickEnemy;
                            battleCursor.gameObject.SetActive(false);
                        }
                    }
                    break;
                }
            case GameState.PickEnemy:
                {
                    InputManager.PlaySFX(cursorSFX, true);
                    enemyCursor.gameObject.SetActive(false);
                    playerCursor.gameObject.SetActive(false);

                    magicOrItemOverlay.gameObject.SetActive(false);

                    idx = 0;
                    timer = 0;
                    state = GameState.Attacking;
                    break;
                }
            // Leaves the results screen and returns to the map, unless the arcade goal is met.
            case GameState.BattleDone:
                {
                    // After the third arcade boss, the press sets the arcade success flag instead
                    // of returning to the map.
                    if (MainGameSystem.isArcadeMode && numBossesDefeated >= 3)
                    {
                        MainArcadeSystem.arcadeSuccessFinish = true;
                    }
                    else
                    {
                        state = GameState.FromBattle;
                        timer = 0;
                        GetComponent<Game>().SwitchMusicState(Game.MusicMode.Normal);
                        InputManager.PlaySFX(null, true);
                    }
                    break;
                }
            // In arcade mode, a defeat ends the arcade game. Otherwise the player returns to the
            // map.
            case GameState.BattleDonePlayerDead:
                {
                    if (MainGameSystem.isArcadeMode)
                    {
                        package.generalArcade.SetGameOver();
                    }
                    else
                    {
                        state = GameState.FromBattle;
                        timer = 0;
                        GetComponent<Game>().SwitchMusicState(Game.MusicMode.Normal);
                        InputManager.PlaySFX(null, true);
                    }
                    break;
                }
            // Applies every level-up the last gain earned. With thresholds [100, 150, 200] and
            // expLeft −200 at level 0, it goes to level 1 (expLeft −50) and then level 2 (expLeft
            // 150).
            case GameState.LevelUp:
                {
                    ClearFinishOverlay();
                    state = GameState.BattleDone;
                    timer = 0;
                    // At the table's end playerLevel equals NextExpToLevel.Length and the loop
                    // stops even if expLeft is still negative.
                    while (expLeft < 0 && playerLevel < NextExpToLevel.Length)
                    {
                        playerLevel++;
                        if (playerLevel < NextExpToLevel.Length)
                        {
                            expLeft += NextExpToLevel[playerLevel];
                        }
                    }
                    
                    Utils.OutputString(battleFinishedOverlay, battleFinishedCursorPos[1].x - 2, battleFinishedCursorPos[1].y, "LEVEL UP!", 23, Color.white);
                    Utils.OutputString(battleFinishedOverlay, battleFinishedCursorPos[1].x - 2, battleFinishedCursorPos[1].y - 2, "YOU REACHED LEVEL " + (playerLevel + startingLevel) + "!", 23, Color.white);
                    InputManager.PlaySFX(levelUpSFX, true);

                    // The XP-to-next line is shown only while another level exists.
                    if (playerLevel < NextExpToLevel.Length)
                    {
                        Utils.OutputString(battleFinishedOverlay, battleFinishedCursorPos[1].x - 2, battleFinishedCursorPos[1].y - 3, "XP TO NEXT: " + expLeft, 23, Color.white);
                    }
                    // Refills HP and MP to the new level's maximum and redraws the stats.
                    SetLevel();
                    UpdatePlayerStats();
                    break;
                }
        }
    }
    /// <summary>
    /// Moves a battle-menu cursor with edge-triggered stick input and positions battleCursor on the
    /// selected anchor. It also collects any Collectable on physics layer 7 under playerCursor
    /// every time it runs.
    /// </summary>
    void UpdateCursor(List<Utils.SpriteLocations> sprLoc, int numRows, int numCols, ref int rowNo, ref int colNo)
    {
        // A 0.25 × 0.25 box at playerCursor on layer 7, the same query UpdateMap runs at the
        // player's position.
        Collider2D[] pinged = Physics2D.OverlapBoxAll(playerCursor.transform.position, new Vector2(0.25f, 0.25f), 0, 1 << 7);

        for (int i = 0; i < pinged.Length; i++)
        {
            Collectable col = pinged[i].gameObject.GetComponent<Collectable>();
            if (col != null)
            {
                col.Collect(gameObject);
            }
        }

        Vector2 movement = InputManager.Instance.GetMovement(game.mpPlayerNo);
        // Each move needs the stick to pass back through neutral, which the final else detects by
        // setting cursorReleased.
        if (movement.y < -0.5f)
        {
            if (cursorReleased)
            {
                InputManager.PlaySFX(cursorSFX, true);
                rowNo++;
                // With one column the rows wrap: pressing down on row 2 of 3 goes back to row 0.
                // With more columns the row clamps at the last one.
                if (rowNo >= numRows)
                {
                    if (numCols > 1)
                        rowNo = numRows - 1;
                    else
                        rowNo = 0;
                }

                cursorReleased = false;
            }
        }
        else if (movement.y > 0.5f)
        {
            if (cursorReleased)
            {
                InputManager.PlaySFX(cursorSFX, true);
                rowNo--;
                if (rowNo < 0)
                {
                    if (numCols > 1)
                        rowNo = 0;
                    else
                        rowNo = numRows - 1;
                }
                // Moving back to row 0 also resets the column, since row 0 cannot move sideways.
                if (rowNo == 0)
                    colNo = 0;

                cursorReleased = false;
            }
        }
        else if (movement.x > 0.5f)
        {
            if (cursorReleased)
            {
                InputManager.PlaySFX(cursorSFX, true);
                // Sideways moves need a row above 0 and stay within numCols.
                if (rowNo > 0 && colNo < numCols - 1)
                    colNo++;
                cursorReleased = false;
            }
        }
        else if (movement.x < -0.5f)
        {
            InputManager.PlaySFX(cursorSFX, true);
            if (cursorReleased)
            {
                if (rowNo > 0 && colNo > 0)
                    colNo--;
                cursorReleased = false;
            }
        }
        else
        {
            cursorReleased = true;
        }

        // The anchor index is rowNo + colNo. The menus here use one column, so colNo stays 0 and
        // the row picks the anchor.
        cursorPos = Utils.GetWorldPos(battleOverlay, sprLoc[rowNo + colNo].x, sprLoc[rowNo + colNo].y);
        battleCursor.gameObject.SetActive(true);
        battleCursor.position = cursorPos;
    }

    /// <summary>
    /// Forces the stick to return to neutral before the next menu move.
    /// </summary>
    public void NextIteration(int iterationNo)
    {
        cursorReleased = false;
    }

    /// <summary>
    /// Opens a chest at cell (x, y) and scatters its items on nearby land. A seed built from the
    /// cell, x + 37y, is passed to each random draw and incremented after each draw.
    /// </summary>
    void OpenChest(int x, int y)
    {
        // Each draw gets the next seed value, so the order of draws below matters.
        int seed = x + y * 37;
        List<int> items = new List<int>();
        int amt = game.GetRandInt(0, 5, seed++);
        // Item codes index gems1 and gems2. A roll of 0 gives four code-0 items, rolls 1–3 give
        // one code-1 and two code-0 items, and roll 4 draws again for a richer mix or a single
        // code-2 item.
        switch (amt)
        {
            case 0:
                items.Add(0);
                items.Add(0);
                items.Add(0);
                items.Add(0);
                break;
            case 1:
            case 2:
            case 3:
                items.Add(1);
                items.Add(0);
                items.Add(0);
                break;
            case 4:
                {
                    int type = game.GetRandInt(0, 10, seed++);
                    if (type == 7 || type == 5)
                    {
                        items.Add(1);
                        items.Add(1);
                        items.Add(0);
                    }
                    else if (type == 4)
                    {
                        items.Add(2);
                    }
                    else
                    {
                        items.Add(1);
                        items.Add(0);
                        items.Add(0);
                        items.Add(0);
                    }
                    break;
                }
        }
        // Arcade chests can also drop a code-3 item, which adds time.
        if (MainGameSystem.isArcadeMode)
        {
            if (game.GetRandInt(0, 2, seed++) == 0)
            {
                items.Add(3);
            }
        }

        for (int i = 0; i < items.Count; i++)
        {
            bool created = false;
            int count = 0;
            int nx = x;
            int ny = y;
            // Tries up to 1000 random offsets within ±2 for a cell exactly two steps away (sum of
            // axis gaps 2) that is grass or trees and has no enemy1 tile. If none is found, the
            // item is dropped.
            for (; !created && count < 1000; count++)
            {
                nx = x + game.GetRandInt(-2, 3, seed++);
                ny = y + game.GetRandInt(-2, 3, seed++);
                // For example, offsets (1, 1) and (2, 0) pass, while (1, 0) at distance 1 and (2,
                // 1) at distance 3 are rejected.
                if (Mathf.Abs(nx - x) + Mathf.Abs(ny - y) > 1)
                {
                    if (Mathf.Abs(nx - x) + Mathf.Abs(ny - y) < 3)
                    {
                        Tile tileVal = (Tile)target.GetTile(new Vector3Int(nx, ny, 0));
                        if (tileVal != null)
                        {
                            if (tileVal.sprite == grass || tileVal.sprite == trees)
                            {
                                if ((Tile)enemy1.GetTile(new Vector3Int(nx, ny, 0)) == null)
                                {
                                    created = true;
                                }
                            }
                        }
                    }
                }
            }
            // Each placed item fills its cell in enemy1, so the empty-cell test stops two items
            // from sharing a cell.
            if (created)
            { //open chest
                Tile newTile = ScriptableObject.CreateInstance<Tile>();
                newTile.sprite = gems1[items[i]];
                enemy1.SetTile(new Vector3Int(nx, ny, 0), newTile);
                newTile = ScriptableObject.CreateInstance<Tile>();
                newTile.sprite = gems2[items[i]];
                enemy2.SetTile(new Vector3Int(nx, ny, 0), newTile);
            }
        }
    }

    /// <summary>
    /// Runs the inn menu while it is open. Entry 0 buys a full HP and MP refill, the last entry
    /// closes the menu, and the price rises with each purchase until the end of innCosts.
    /// </summary>
    void UpdateInn()
    {
        // The price is chosen by how many heals have been bought. For example, with costs [5, 10,
        // 20], the fourth and later heals stay at 20.
        int numHealsCost = innCosts[Mathf.Min(numHeals, innCosts.Length - 1)];
        bool buyable = ArcadeBase.Quantity >= numHealsCost;

        bool start = Utils.ButtonPressedThisFrame(-1, ref buttonHeld);

        for (int i = 0; i < innEntries.Length; i++)
        {
            innEntries[i].cursor.SetActive(i == innCursor);
        }

        innEntries[0].SetBuyable(numHealsCost, buyable);

        // Returns the new cursor index. Moving down past the last entry wraps to 0.
        innCursor = UpdateCursor(innCursor, innEntries.Length);

        if (start && innCursor == innEntries.Length - 1)
        {
            innOverlay.SetActive(false);
        }

        // The stats line is refreshed every frame the inn is open, so a purchase shows at once.
        innStats.text = "HP:" + numHP + "/" + totalHP + "  MP:" + numMP + "/" + totalMP;
        // A heal needs enough gems. Buying closes the inn, and if there are not enough gems only a
        // refusal sound plays.
        if (start && innCursor == 0)
        {
            if (buyable)
            {
                innOverlay.SetActive(false);
                InputManager.PlaySFX(healSFX, true);
                ArcadeBase.Quantity -= numHealsCost;
                numHP = totalHP;
                numMP = totalMP;
                numHeals++;
            }
            else
            {
                InputManager.PlaySFX(catSFX, true);
            }
        }
    }

    /// <summary>
    /// Runs the shop menu while it is open. Entries 0–2 sell weapon levels, armor levels and 20
    /// extra seconds, and the last entry closes the shop. A purchase spends gems and raises the
    /// matching counter, which moves SetCost to the next price.
    /// </summary>
    void UpdateShop()
    {
        bool start = Utils.ButtonPressedThisFrame(-1, ref buttonHeld);

        for (int i = 0; i < shopEntries.Length; i++)
        {
            shopEntries[i].cursor.SetActive(i == shopCursor);
            switch (i)
            {
                case 0:
                    {
                        // The purchase needs SetCost to return true, the button to be pressed this
                        // frame, and the cursor on this entry. SetCost is called every frame for
                        // every entry, so the labels stay current.
                        if (shopEntries[i].SetCost("WEAPON LV{0}", weaponCosts, weaponIdx, out int cost) && start)
                        {
                            if (i == shopCursor)
                            {
                                ArcadeBase.Quantity -= cost;
                                weaponIdx++;
                                InputManager.PlaySFX(levelUpSFX, true);
                            }
                        }
                        else
                        {
                            if (start && i == shopCursor)
                            {
                                InputManager.PlaySFX(catSFX, true);
                            }
                        }
                        break;
                    }
                case 1:
                    {
                        if (shopEntries[i].SetCost("ARMOR LV{0}", armorCosts, armorIdx, out int cost) && start)
                        {
                            if (i == shopCursor)
                            {
                                ArcadeBase.Quantity -= cost;
                                armorIdx++;
                                InputManager.PlaySFX(levelUpSFX, true);
                            }
                        }
                        else
                        {
                            if (start && i == shopCursor)
                            {
                                InputManager.PlaySFX(catSFX, true);
                            }
                        }
                        break;
                    }
                case 2:
                    {
                        // Time purchases follow the same pattern, and each one adds 20 seconds.
                        if (shopEntries[i].SetCost("TIME +20 SEC", timeCosts, timeIdx, out int cost) && start)
                        {
                            if (i == shopCursor)
                            {
                                // Time is added and gems spent only while the arcade timer is not
                                // negative. Otherwise the press does nothing.
                                if (package.generalArcade.arcadeBase.timer >= 0)
                                {
                                    package.generalArcade.arcadeBase.timer += 20;
                                    ArcadeBase.Quantity -= cost;
                                    timeIdx++;
                                    InputManager.PlaySFX(readySFX, true);
                                }
                            }
                        }
                        else
                        {
                            if (start && i == shopCursor)
                            {
                                InputManager.PlaySFX(catSFX, true);

                            }
                        }
                        break;
                    }
            }

        }


        // The cursor moves after the entries are processed, so a press acts on the entry that was
        // highlighted when the frame began.
        shopCursor = UpdateCursor(shopCursor, shopEntries.Length);

        // The exit entry is the last index, one past the three priced entries when there are four
        // entries.
        if (start && shopCursor == shopEntries.Length - 1)
        {
            shopOverlay.SetActive(false);
        }

    }

    /// <summary>
    /// Vertical cursor for the inn and shop, with wrapping. After a move, lastMove blocks further
    /// moves until the vertical input drops below 0.25. For example, with len 3, pressing up at pos
    /// 0 goes to 2.
    /// </summary>
    int UpdateCursor(int pos, int len)
    {
        Vector2 movement = InputManager.Instance.GetMovement(-1);
        // While the latch is set, input is only checked for release. No move is made.
        if (Mathf.Abs(lastMove) > 0.5f)
		{
            if (Mathf.Abs(movement.y) < 0.25f)
			{
                lastMove = 0;
			}
		}
		else
		{
            // Moving down wraps with modulo; for example, pos 2 of 3 becomes 0.
            if (movement.y < -0.5f)
			{
                pos = (pos + 1) % len;
                lastMove = 1;
			}
            if (movement.y > 0.5f)
			{
                pos--;
                if (pos < 0)
				{
                    pos = len - 1;
				}
                lastMove = 1;
			}
		}
        return pos;
    }
    /// <summary>
    /// Runs one frame of the overworld. An open inn or shop takes over the frame. Otherwise it
    /// animates an ongoing step, runs arrival checks, handles the tile under a standing player,
    /// reads input for the next step, and moves the camera and sprite.
    /// </summary>
    void UpdateMap()
    {
        // While an inn or shop menu is open, all map movement and collection stop.
        if (MainGameSystem.isArcadeMode)
        {
            if (innOverlay.activeSelf)
            {
                UpdateInn();
                return;
            }

            if (shopOverlay.activeSelf)
            {
                UpdateShop();
                return;
            }
        }

        // Starts at the current cell's position. During a step it is blended toward the target
        // cell below.
        Vector3 move = target.CellToWorld(new Vector3Int(playX, playY, 0));
        Vector3 camPos = cam.transform.position;

        // Collectables on layer 7 overlapping the player are collected every map frame.
        Collider2D[] pinged = Physics2D.OverlapBoxAll(player.transform.position, new Vector2(0.25f, 0.25f), 0, 1 << 7);

        for (int i = 0; i < pinged.Length; i++)
        {
            Collectable col = pinged[i].gameObject.GetComponent<Collectable>();
            if (col != null)
            {
                col.Collect(gameObject);
            }
        }

        // Flips the two enemy layers every 0.5 s. enemy2 takes the opposite of enemy1's new state,
        // so exactly one of them shows.
        timer -= Time.deltaTime;
        if (timer < 0)
        {
            timer += 0.5f;
            enemy1.gameObject.SetActive(!enemy1.gameObject.activeSelf);
            enemy2.gameObject.SetActive(!enemy1.gameObject.activeSelf);
        }
        bool atLocation = false;
        // A step takes about 1/7 s, or about 1/14 s while the button is held. atLocation marks a
        // step in progress this frame, which lets an inn or shop open only on arrival.
        if (moveTrans > 0)
        {
            atLocation = true;
            if (InputManager.Instance.GetButton(game.mpPlayerNo))
                moveTrans = Mathf.Clamp01(moveTrans - Time.deltaTime * 14);
            else
                moveTrans = Mathf.Clamp01(moveTrans - Time.deltaTime * 7);
            // Lerp(target, current, moveTrans) places the player at the old cell when moveTrans is
            // 1 and at the target when it reaches 0.
            move = Vector3.Lerp(target.CellToWorld(new Vector3Int(playXTarget, playYTarget, 0)), move, moveTrans);
            // On arrival, before playX and playY change, nearby enemies may ambush a player who
            // stepped onto free land.
            if (moveTrans <= 0)
            {
                Tile tileVal = (Tile)target.GetTile(new Vector3Int(playXTarget, playYTarget, 0));
                Tile enemyVal = (Tile)enemy1.GetTile(new Vector3Int(playXTarget, playYTarget, 0));
                if (tileVal != null)
                {
                    if (tileVal.sprite == grass || tileVal.sprite == trees)
                    {
                        if (enemyVal == null || enemyVal.sprite == null)
                        {
                            bool aggroed = false;
                            // Scans the 7×7 area around the old cell. Only enemies one or two
                            // cells away can trigger, and only when the step moved the player away
                            // from them.
                            for (int i = -3; i <= 3; i++)
                            {
                                for (int j = -3; j <= 3; j++)
                                {
                                    for (int enemyToTry = 0; enemyToTry < enemyData.Length; enemyToTry++)
                                    {
                                        Tile tile = (Tile)enemy1.GetTile(new Vector3Int(playX + i, playY + j, 0));
                                        if (tile != null)
                                        {
                                            if (!aggroed && enemyData[enemyToTry].smallIcon == tile.sprite)
                                            {
                                                // preDist is the enemy's Manhattan distance from the
                                                // old cell and postDist its distance from the new
                                                // one. For example, an enemy at (+1, 0) and a step
                                                // to (−1, 0) give preDist 1 and postDist 2, so the
                                                // enemy is eligible.
                                                int preDist = Mathf.Abs(playX + i - playX) + Mathf.Abs(playY + j - playY);
                                                int postDist = Mathf.Abs((playX + i) - playXTarget) + Mathf.Abs((playY + j) - playYTarget);

                                                bool trigger = false;
                                                // At distance 1 an ambush needs a zero from
                                                // GetRandInt(0, 2), and at distance 2 a zero from
                                                // GetRandInt(0, 3). The aggroed flag keeps any later
                                                // enemy from overriding the first ambush.
                                                if (postDist > preDist && preDist == 1 && game.GetRandInt(0, 2) == 0)
                                                    trigger = true;
                                                if (postDist > preDist && preDist == 2 && game.GetRandInt(0, 3) == 0)
                                                    trigger = true;

                                                if (trigger)
                                                {
                                                    aggroEnemyPos = new Vector3Int(playX + i, playY + j, 0);
                                                    Utils.Spawn(warning, transform, enemy1.GetCellCenterWorld(aggroEnemyPos + new Vector3Int(0, 1, 0)));
                                                    state = GameState.EnemyAggro;
                                                    InputManager.PlaySFX(cursorSFX, false);
                                                    currentEnemy = enemyData[enemyToTry];
                                                    timer = 0.5f;
                                                    GetComponent<Game>().SwitchMusicState(Game.MusicMode.Silent);
                                                    aggroedAttack = true;
                                                    aggroed = true;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // The move is committed even when an ambush starts. The warning then counts down
                // in EnemyAggro and the input block below is skipped.
                playX = playXTarget;
                playY = playYTarget;
            }
        }
        // Runs only while standing still, both on the frame a step ends and on idle frames, so
        // enemies, gems and chests under the player are handled before the next step.
        if (moveTrans <= 0)
        {
            Vector3Int playerVec = new Vector3Int(playX, playY, 0);
            Tile enemyVal = (Tile)enemy1.GetTile(playerVec);
            // Whatever sits on enemy1 under the player is matched against enemy icons, gem
            // sprites, the closed chest and buildings, in that order.
            if (enemyVal != null)
            {
                for (int i = 0; i < enemyData.Length; i++)
                {
                    if (enemyData[i].smallIcon == enemyVal.sprite)
                    {
                        currentEnemy = enemyData[i];
                        // Stepping onto an enemy's icon, including a boss icon, removes the icon
                        // and starts the battle transition, with no ambush first strike.
                        state = GameState.FromMap;
                        idx = 0;
                        timer = 0;
                        enemy1.SetTile(new Vector3Int(playX, playY, 0), null);
                        enemy2.SetTile(new Vector3Int(playX, playY, 0), null);
                        enemy1.RefreshAllTiles();
                        enemy2.RefreshAllTiles();
                        GetComponent<Game>().SwitchMusicState(Game.MusicMode.Silent);
                        InputManager.PlaySFX(enterSFX, false);
                        aggroedAttack = false;
                    }
                }

                //treasure
                for (int i = 0; i < gems1.Length; i++)
                {
                    // A gem's index in gems1 sets its points and, in arcade mode, its gem count or
                    // time bonus. It is then removed from both layers.
                    if (enemyVal.sprite == gems1[i])
                    {
                        switch (i)
                        {
                            case 0:
                                InputManager.Instance.AddScore(player.gameObject, 50, false, false);
                                break;
                            case 1:
                                InputManager.Instance.AddScore(player.gameObject, 250, true, false);
                                break;
                            case 2:
                                InputManager.Instance.AddScore(player.gameObject, 1000, true, false);
                                break;
                            case 3:
                                break;
                        }

                        // Code 3 adds 15 seconds only while the arcade timer is not negative, but
                        // it always plays its sound.
                        if (MainGameSystem.isArcadeMode)
                        {
                            switch (i)
                            {
                                case 0:
                                    ArcadeBase.Quantity += 1;
                                    break;
                                case 1:
                                    ArcadeBase.Quantity += 5;
                                    break;
                                case 2:
                                    ArcadeBase.Quantity += 25;
                                    break;
                                case 3:
                                    {
                                        if (package.generalArcade.arcadeBase.timer >= 0)
                                        {
                                            package.generalArcade.arcadeBase.timer += 15;
                                        }
                                        InputManager.PlaySFX(readySFX, true);
                                        break;
                                    }
                            }
                        }

                        enemy1.SetTile(new Vector3Int(playX, playY, 0), null);
                        enemy2.SetTile(new Vector3Int(playX, playY, 0), null);
                        InputManager.PlaySFX(gemCollect, false);
                    }
                }
                // A chest opens by changing the sprite of its Tile on each layer and refreshing
                // the cell. After that it no longer matches treasureClosed and cannot be opened
                // again.
                if (enemyVal.sprite == treasureClosed)
                {
                    InputManager.PlaySFX(openChest, false);
                    // Each chest has its own Tile instances, created in PopulateTreasures, so
                    // changing the sprite here affects only this chest.
                    enemyVal.sprite = treasureOpened;
                    enemyVal = (Tile)enemy2.GetTile(new Vector3Int(playX, playY, 0));
                    enemyVal.sprite = treasureOpened;

                    enemy1.RefreshTile(new Vector3Int(playX, playY, 0));
                    enemy2.RefreshTile(new Vector3Int(playX, playY, 0));

                    OpenChest(playX, playY);
                }

                // Buildings open only on the frame a step ends on them, so a player standing on a
                // closed building does not reopen it every frame.
                if (atLocation && MainGameSystem.isArcadeMode)
                {
                    if (enemyVal.sprite == innSprite)
                    {
                        // The inn opens only when HP or MP is below its maximum.
                        if (numHP < totalHP || numMP < totalMP)
                        {
                            innOverlay.SetActive(true);
                            innCursor = 0;
                            lastMove = -1;
                            buttonHeld = true;
                            UpdateInn();
                        }
                    }

                    if (enemyVal.sprite == shopSprite)
                    {
                        shopOverlay.SetActive(true);
                        shopCursor = 0;
                        lastMove = -1;
                        buttonHeld = true;
                        UpdateShop();
                    }
                }

            }
            // The dog appears at most once, when water lies three cells above the player.
            if (dogEnabled)
            {
                Tile waterTile = (Tile)target.GetTile(new Vector3Int(playX, playY + 3, 0));
                if (waterTile != null)
                {
                    if (waterTile.sprite == water)
                    {
                        dog.SetActive(true);
                        Vector3 vec = enemy1.GetCellCenterWorld(new Vector3Int(playX, playY + 3, 0));
                        dog.transform.position = vec;
                        dogEnabled = false;
                    }
                }
            }

            // New movement is read only while still in Map. Any encounter, ambush or menu opened
            // above skips this frame's input.
            if (state == GameState.Map)
            {
                Vector2 movement = InputManager.Instance.GetMovement(game.mpPlayerNo);
                // A change in input of more than 0.1 counts as a new command, and turns win over
                // straight moves. Facing vertically tries left and right first, and facing
                // sideways tries up and down first, so a diagonal input turns the player.
                if ((movement - lastDir).magnitude > 0.1f)
                {
                    // Each MoveTo call is relative to the unchanged playX and playY, and
                    // movedAlready stops further attempts once one step has started.
                    if (moveState == MoveState.Down || moveState == MoveState.Up)
                    {
                        bool movedAlready = false;
                        if (movement.x < -0.5f && !movedAlready)
                        {
                            movedAlready =  MoveTo(-1, 0, MoveState.Left);
                        }
                        if (movement.x > 0.5f && !movedAlready)
                        {
                            movedAlready = MoveTo(1, 0, MoveState.Right);
                        }
                        if (movement.y < -0.5f && !movedAlready)
                        {
                            movedAlready = MoveTo(0, -1, MoveState.Down);
                        }
                        if (movement.y > 0.5f && !movedAlready)
                        {
                            movedAlready = MoveTo(0, 1, MoveState.Up);
                        }
                    }
                    else
                    {
                        // Facing left or right, vertical moves are tried first.
                        bool movedAlready = false;
                        if (movement.y < -0.5f && !movedAlready)
                        {
                            movedAlready = MoveTo(0, -1, MoveState.Down);
                        }
                        if (movement.y > 0.5f && !movedAlready)
                        {
                            movedAlready = MoveTo(0, 1, MoveState.Up);
                        }
                        if (movement.x < -0.5f && !movedAlready)
                        {
                            movedAlready = MoveTo(-1, 0, MoveState.Left);
                        }
                        if (movement.x > 0.5f && !movedAlready)
                        {
                            movedAlready = MoveTo(1, 0, MoveState.Right);
                        }
                    }
                }
                else if (movement.magnitude > 0.1f)
                {
                    // With steady input, the player keeps going only along an axis whose other
                    // axis is near zero, or in the direction already faced.
                    if (movement.y < -0.5f && (Mathf.Abs(movement.x) < 0.1f || moveState == MoveState.Down))
                        MoveTo(0, -1, MoveState.Down);
                    if (movement.y > 0.5f && (Mathf.Abs(movement.x) < 0.1f || moveState == MoveState.Up))
                        MoveTo(0, 1, MoveState.Up);
                    if (movement.x < -0.5f && (Mathf.Abs(movement.y) < 0.1f || moveState == MoveState.Left))
                        MoveTo(-1, 0, MoveState.Left);
                    if (movement.x > 0.5f && (Mathf.Abs(movement.y) < 0.1f || moveState == MoveState.Right))
                        MoveTo(1, 0, MoveState.Right);
                }
                // Stored every map frame so that the next frame can detect a change in direction.
                lastDir = movement;
            }
        }
        
        // While stepping, the walk animation for the facing axis runs and restarts only when the
        // axis changes. Left and right share one animation, mirrored by the sign of the x scale.
        if (moveTrans > 0)
        {
            switch (moveState)
            {
                case MoveState.Up:
                case MoveState.Down:
                    {
                        if (!playerVAnim.enabled)
                        {
                            playerVAnim.enabled = true;
                            playerHAnim.enabled = false;
                            playerVAnim.Restart();
                        }
                        break;
                    }
                case MoveState.Left:
                    {
                        // A negative x scale mirrors the horizontal sprite to face left.
                        playerRen.transform.localScale = new Vector3(-1, 1, 1);
                        if (!playerHAnim.enabled)
                        {
                            playerHAnim.enabled = true;
                            playerVAnim.enabled = false;
                            playerHAnim.Restart();
                        }
                        break;
                    }
                case MoveState.Right:
                    {
                        playerRen.transform.localScale = new Vector3(1, 1, 1);
                        if (!playerHAnim.enabled)
                        {
                            playerHAnim.enabled = true;
                            playerVAnim.enabled = false;
                            playerHAnim.Restart();
                        }
                        break;
                    }
            }
        }
        else
        {
            // When the player stops, both animations stop and the idle sprite for the facing
            // direction is shown.
            playerVAnim.enabled = false;
            playerHAnim.enabled = false;
            switch (moveState)
            {
                case MoveState.Up:
                case MoveState.Down:
                    {
                        playerRen.sprite = playerV;
                        break;
                    }
                case MoveState.Left:
                    {
                        playerRen.transform.localScale = new Vector3(-1, 1, 1);
                        playerRen.sprite = playerH;
                        break;
                    }
                case MoveState.Right:
                    {
                        playerRen.transform.localScale = new Vector3(1, 1, 1);
                        playerRen.sprite = playerH;
                        break;
                    }
            }
        }
        // The camera follows the player's x and y and keeps its own z.
        camPos.x = move.x;
        camPos.y = move.y;

        cam.transform.position = camPos;
        player.transform.position = move;
    }
    /// <summary>
    /// Starts a one-cell step when the neighbouring target tile is grass or trees. It returns
    /// whether the step started, which callers use to avoid trying a second direction in the same
    /// frame.
    /// </summary>
    bool MoveTo(int xs, int ys, MoveState ms)
    {
        Tile tileVal = (Tile)target.GetTile(new Vector3Int(playX + xs, playY + ys, 0));
        // Enemy, chest and building icons sit on land cells of the other layers, so stepping onto
        // them is allowed. UpdateMap handles what happens on arrival.
        if (tileVal.sprite == grass || tileVal.sprite == trees)
        {
            moveTrans = 1;
            playXTarget = playX + xs;
            playYTarget = playY + ys;
            moveState = ms;
            return true;
        }
        return false;
    }
}
