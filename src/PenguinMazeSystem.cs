/*
 * Runs a tile-based maze game where a penguin moves one grid step at a time across a Tilemap,
 * bounces off wall sprites, picks up items, completes 6x6 picture puzzles by collecting the gems
 * on their edges, and avoids or destroys moving enemies. A level is built in one of two ways.
 * CreateLevel paints 15-tile sections and scatters puzzles, pickups and spikes when no arcade is
 * assigned. SetupArcadeGame instead reads marker sprites from a prebuilt level, blanks them and
 * spawns objects in their place. Both fill puzzleData and the enemies list, which Update then
 * drives each frame through UpdatePlayer followed by UpdateEnemies. Overlap checks in UpdatePlayer
 * dispatch on object names and pass gems to Collect, which looks up the owning puzzle by its
 * puzzleNo index into puzzleData.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class PenguinMazeSystem : MonoBehaviour
{
    /// <summary>
    /// Supplies the random numbers, the player number for input and score, and the music mode
    /// switches.
    /// </summary>
    public Game game;

    /// <summary>
    /// Maze tilemap that every wall, position and marker lookup goes through; SetupArcadeGame
    /// replaces it with the chosen arcade level, so it must be set before any lookup.
    /// </summary>
    public Tilemap source;
    /// <summary>
    /// Strip of 6x6 puzzle pictures laid side by side; picture N starts six columns after picture
    /// N-1, counted from the bounds that GetPuzzleBounds finds.
    /// </summary>
    public Tilemap puzzle6x6; 
    /// <summary>
    /// Followed by the camera each frame, and used by UpdateEnemies to decide whether an enemy is
    /// near enough to move.
    /// </summary>
    public Camera cam;
    public Transform player;
    public SpriteRenderer playerRen;
    public GameObject enemy;
    public GameObject collisionExplosion;
    public GameObject puzzleBase;

    /// <summary>
    /// Prefabs cloned for gems on horizontal cell edges ("H"), gems on vertical cell edges ("V")
    /// and the picture tiles themselves ("F").
    /// </summary>
    public PenguinMazeCollect puzzleH;
    public PenguinMazeCollect puzzleV;
    public PenguinMazeCollect puzzleFill;

    /// <summary>
    /// Pickup and enemy prefabs spawned through SpawnObj; their object names, not their components,
    /// decide how UpdatePlayer treats them.
    /// </summary>
    public GameObject collectSmall, collectMedium, collectLarge, collectStar;
    public GameObject enemySpikeObj;

    public AudioSource audioSource;

    public AudioClip penguinDeath;
    public AudioClip penguinGemGet;
    public AudioClip penguinTreasureFind;
    public AudioClip penguinPuzzleDone;
    public AudioClip penguinBounce;
    public AudioClip eneDestroy;

    /// <summary>
    /// Index 0 is the standing frame, 1 and 2 alternate while walking, and 3 onward play during a
    /// bounce; the invulnerable set is indexed the same way, so both arrays need matching layouts.
    /// </summary>
    public Sprite[] playerSprites;
    public Sprite[] playerSpritesInvul;
    public Sprite[] enemySpike;

    public Tilemap[] arcadeLevels;

    public Sprite bar;
    public Sprite fill;

    public Sprite[] corners;
    public Sprite[] sides;

    /// <summary>
    /// Any maze tile whose sprite is in this list blocks the player and enemies and makes them
    /// bounce or turn.
    /// </summary>
    public List<Sprite> wallSprites;

    /// <summary>
    /// Compared as GetRandInt(0, 64) == 0 when CreateLevel scatters pickups; madeLarge also caps
    /// the large pickup at one per level.
    /// </summary>
    private const int largeCollectableOdds = 64;

    public GameObject collectable;
    public GameObject bigCollectable;
    public GameObject bestCollectable;

    /// <summary>
    /// Parent of every spawned pickup, gem, tile and enemy, so SetupArcadeGame can clear a previous
    /// level by destroying its children.
    /// </summary>
    public Transform baseCollectable;

    public GameObject enemyBounce;
    public GameObject enemyBomb;
    public GameObject[] enemyShooter;
    public Sprite[] enemyShooterSprite;

    int playX, playY;
    int playXTarget, playYTarget;
    /// <summary>
    /// Progress from 0 to 1 through the current step, also reused as bounce animation progress; a
    /// value of 0 means the player stands on a grid point and new input is read.
    /// </summary>
    float moveTrans;
    /// <summary>
    /// starPower holds the seconds of star power left; picking up a star sets it to 5.
    /// </summary>
    float invincible, starPower;

    /// <summary>
    /// deathTimer counts up during the death animation, which ends and restores control after 2
    /// seconds.
    /// </summary>
    bool death;
    float deathTimer;
    float invulTimer;

    /// <summary>
    /// Stays true after a priority clip starts, so PlaySFX drops non-priority clips until that
    /// audio stops.
    /// </summary>
    bool prioritySound;

    Vector3 deathPos;

    List<Sprite> driveableSprites;
     
    public AudioClip normalMusic;
    public AudioClip fastMusic;
    public AudioClip invNormalMusic;
    public AudioClip invFastMusic;

    public GeneralArcade arcade;

    /// <summary>
    /// Every moving or idle enemy; entries whose object has been destroyed stay in the list and are
    /// skipped.
    /// </summary>
    List<EnemyStorage> enemies = new List<EnemyStorage>();

    /// <summary>
    /// Section grid of mapSize by mapSize; CreateLevel fills every cell with 2 and treats a value
    /// of 1 as a closed section when painting floors, edges and corners.
    /// </summary>
    int[,] map = new int[mapSize, mapSize];

    /// <summary>
    /// Six sections per side of the maze, also the width and height of one puzzle picture.
    /// </summary>
    const int mapSize = 6;
    /// <summary>
    /// Tiles per section side; one movement step spans 3 tiles, so a section is 5 steps wide.
    /// </summary>
    const int secTiles = 15;

    /// <summary>
    /// Enemy state in step coordinates. dir 1 to 4 follow GetDir; 0 asks FindNewEneDirection for a
    /// new heading; -1 (spikes) moves nowhere until trans first reaches 1, after which the spike
    /// gets 0 and starts choosing directions.
    /// </summary>
    public class EnemyStorage
    {
        public int enemyType;   // 0=normal,1=bounce
        public int x, y, dir;
        public GameObject obj;
        /// <summary>
        /// Progress from 0 to 1 toward the next step; UpdateEnemies adds it to the drawn position.
        /// </summary>
        public float trans;
        /// <summary>
        /// followingPlayer is set while chasing and speeds movement; canFollowTimer is a cooldown
        /// that blocks chasing after a chase runs into an obstacle.
        /// </summary>
        public bool followingPlayer;
        public float canFollowTimer;
    }

    /// <summary>
    /// A puzzle counts as done when numCollect reaches gems.Count; mainTiles are the picture tiles
    /// that flash on completion.
    /// </summary>
    public class PuzzleData
    {
        public List<PenguinMazeCollect> mainTiles;
        public List<PenguinMazeCollect> gems;
        public int numCollect;
        public Vector3 scorePos;
    }

    public enum MoveState
    {
        Up,
        Left,
        Right,
        Down
    }

    MoveState moveState;

    float moveTimer;
    bool moveShake;

    float speedup;

    int scoreIncrease;


    /// <summary>
    /// Indexed by PenguinMazeCollect.puzzleNo, so gems must carry the index of the entry they were
    /// built for.
    /// </summary>
    PuzzleData[] puzzleData;

    /// <summary>
    /// Marker sprites painted into arcade levels; SetupArcadeGame finds them, spawns the matching
    /// object and paints them over with arcadeBlank.
    /// </summary>
    public Sprite arcadePuzzle;
    public Sprite arcadeHiddenItem;
    public Sprite arcadeSpike;
    public Sprite arcadeBlank;
    public Sprite arcadeBounceH;
    public Sprite arcadeBounceV;

    /// <summary>
    /// Scans every cell in the tilemap's cellBounds and keeps the bounding box of the non-null
    /// tiles. It returns the lower-left cell in x and y, and in z the number of whole 6-wide
    /// pictures. For example, tiles spanning columns 10 to 33 give a width of 24 and z = 4; a
    /// partial width is dropped by integer division.
    /// </summary>
    Vector3Int GetPuzzleBounds(Tilemap tm)
    {
        int xMin = int.MaxValue, yMin = int.MaxValue, xMax = int.MinValue, yMax = int.MinValue;
        for (int x = tm.cellBounds.xMin; x < tm.cellBounds.xMax; x++)
        {
            for (int y = tm.cellBounds.yMin; y < tm.cellBounds.yMax; y++)
            {
                TileBase tile = tm.GetTile(new Vector3Int(x, y, 0));
                if (tile != null)
                {
                    xMin = Mathf.Min(xMin, x);
                    yMin = Mathf.Min(yMin, y);
                    xMax = Mathf.Max(xMax, x);
                    yMax = Mathf.Max(yMax, y);
                }
            }
        }
        return new Vector3Int(xMin, yMin, (xMax - xMin + 1) / 6);
    }

    /// <summary>
    /// A priority clip cannot be cut off by a non-priority one while it is still playing. For
    /// example, the death clip (priority) starts and sets the flag, and a gem sound requested
    /// meanwhile returns early. Once the source stops, the next call plays and resets the flag to
    /// that clip's priority.
    /// </summary>
    void PlaySFX(AudioClip clip, bool priority)
    {
        if (prioritySound && audioSource.isPlaying && priority == false) return;

        audioSource.Stop();
        audioSource.clip = clip;
        audioSource.Play();
        prioritySound = priority;
    }

    /// <summary>
    /// Sets the starting facing and the drivable sprite list; with an arcade assigned, level
    /// building is left to SetupArcadeGame.
    /// </summary>
    void Start()
    {
        Debug.Log("SETUP");
        moveState = MoveState.Right;
        driveableSprites = new List<Sprite>();
        driveableSprites.Add(fill);

        playX = 0;
        playY = 0;

        // Only builds the procedural level when no arcade is assigned.
        if (arcade == null)
            CreateLevel();
    }

    public GeneralArcade.SetupGamePackage package { get; set; }

    /// <summary>
    /// numArcadePuzzles counts puzzles not yet finished; Collect decrements it, and UpdatePlayer
    /// signals arcade success 1.5 seconds after it reaches 0.
    /// </summary>
    int numArcadePuzzles;
    float arcadePuzzleDelay;

    /// <summary>
    /// Builds an arcade level from marker sprites in the chosen level tilemap, then resets player
    /// and enemy state and creates puzzles, pickups and enemies at the marker cells.
    /// </summary>
    public void SetupArcadeGame(GeneralArcade.SetupGamePackage package)
    {
        numArcadePuzzles = 0;
        arcadePuzzleDelay = 0;

        // Clears objects from a previous run; Unity defers Destroy to the end of the frame.
        foreach(Transform c in baseCollectable)
        {
            if(c != null)
                Destroy(c.gameObject);
        }

        this.package = package;
        // Only the level matching package.levelIdx stays active, and source points at it for every
        // lookup that follows.
        for(int i = 0; i<arcadeLevels.Length; i++)
        {
            arcadeLevels[i].gameObject.SetActive(i == package.levelIdx);
            if (i == package.levelIdx)
                source = arcadeLevels[i];
        }

        // Player state is reset here because a new arcade round can start while a previous one
        // left the player mid-step, bouncing or dying.
        death = false;
        moveTrans = 0;
        playerDir = 0;
        lastPressDir = new Vector3(0,0,0);
        bounce = false;
        playerPos = Vector3Int.zero;

        enemies = new List<EnemyStorage>();

        // Marker positions are read first, then the markers are painted over with the blank sprite
        // so they are not drawn in the maze.
        List<Utils.SpriteLocations> arcadePuzzles = Utils.FindSprites(source, arcadePuzzle);
        List<Utils.SpriteLocations> arcadeHiddenItems = Utils.FindSprites(source, arcadeHiddenItem);
        List<Utils.SpriteLocations> arcadeSpikes = Utils.FindSprites(source, arcadeSpike);
        List<Utils.SpriteLocations> arcadeBouncesH = Utils.FindSprites(source, arcadeBounceH);
        List<Utils.SpriteLocations> arcadeBouncesV = Utils.FindSprites(source, arcadeBounceV);

        Utils.ReplaceSprites(source, arcadePuzzle, arcadeBlank);
        Utils.ReplaceSprites(source, arcadeHiddenItem, arcadeBlank);
        Utils.ReplaceSprites(source, arcadeSpike, arcadeBlank);
        Utils.ReplaceSprites(source, arcadeBounceH, arcadeBlank);
        Utils.ReplaceSprites(source, arcadeBounceV, arcadeBlank);

        List<int> puzzlesUsed = new List<int>();
        // z of the bounds is how many pictures CreatePuzzle can choose from.
        Vector3Int puzzles = GetPuzzleBounds(puzzle6x6);
        int numPuzzles = puzzles.z;

        List<PuzzleData> pds = new List<PuzzleData>();
        for(int i = 0; i<arcadePuzzles.Count; i++)
        {
            // Marker cells are shifted one column right before conversion to a world position; the
            // same shift is used for every marker kind.
            Vector3 pos = source.CellToWorld(new Vector3Int(arcadePuzzles[i].x + 1, arcadePuzzles[i].y));
            pds.Add(CreatePuzzle(i, numPuzzles, pos, puzzles, puzzlesUsed));
            numArcadePuzzles++;
        }

        // Each value is an upper bound for a GetRandInt roll that must come out 0, so larger
        // numbers make that spawn rarer; 10000 on the first level all but removes bombs.
        int randSpawn_Med = 6;
        int randSpawn_Star = 9;
        int randSpawn_Bomb = 9;

        switch(package.levelIdx)
        {
            case 0:     // level 1
                randSpawn_Bomb = 10000;
                break;
            case 1:     // level 2
                break;
            case 2:     // level 3
                randSpawn_Star = 9;
                randSpawn_Bomb = 6;
                break;
            case 3:     // level 4
                randSpawn_Star = 14;
                randSpawn_Bomb = 5;
                break;
            case 4:     // level 5
                randSpawn_Star = 20;
                randSpawn_Bomb = 4;
                break;
            case 5:     // level 6
                randSpawn_Star = 50;
                randSpawn_Bomb = 3;
                break;
            case 6:     // level 7
                randSpawn_Star = 100;
                randSpawn_Bomb = 2;
                break;
            default:    // levels 8 onwards
                randSpawn_Star = 100000;
                randSpawn_Bomb = 1;
                break;
        }


        // Each hidden item rolls in order: star, then bomb, then medium pickup, falling through to
        // a small pickup; every test uses a fresh roll.
        for(int i = 0; i<arcadeHiddenItems.Count; i++)
        {
            Vector3 pos = source.CellToWorld(new Vector3Int(arcadeHiddenItems[i].x + 1, arcadeHiddenItems[i].y));

            if (game.GetRandInt(0, randSpawn_Star) == 0)
            {
                SpawnObj(collectStar, pos, "Star");
            }
            else if (game.GetRandInt(0, randSpawn_Bomb) == 0)
                SpawnObj(enemyBomb, pos, "C");
            else if (game.GetRandInt(0, randSpawn_Med) == 0)
                SpawnObj(collectMedium, pos, "C");
            else
                SpawnObj(collectSmall, pos, "C");
        }

        for(int i = 0; i<arcadeSpikes.Count; i++)
        {
            Vector3 pos = source.CellToWorld(new Vector3Int(arcadeSpikes[i].x + 1, arcadeSpikes[i].y));
            GameObject obj = SpawnObj(enemySpikeObj, pos, "ENE");
            EnemyStorage es = new EnemyStorage();

            // Converts the marker tile to enemy step coordinates: a spike marker at tile (5, 7)
            // gives step ((5+1)/3, (7-1)/3) = (2, 2), drawn later at tile (6, 6).
            es.x = (arcadeSpikes[i].x + 1) / 3;
            es.y = (arcadeSpikes[i].y - 1) / 3;
            es.obj = obj;
            es.dir = -1;
            enemies.Add(es);
        }
        for (int i = 0; i < arcadeBouncesH.Count; i++)
        {
            Vector3 pos = source.CellToWorld(new Vector3Int(arcadeBouncesH[i].x + 1, arcadeBouncesH[i].y));
            GameObject obj = SpawnObj(enemyBounce, pos, "ENE");
            EnemyStorage es = new EnemyStorage();

            // Type 1 moves faster and reverses at walls instead of choosing new directions.
            es.enemyType = 1;

            es.x = (arcadeBouncesH[i].x + 1) / 3;
            es.y = (arcadeBouncesH[i].y - 1) / 3;

            es.obj = obj;
            // Horizontal bouncers start left (1) or right (2) at random.
            es.dir = game.GetRandInt(0, 2) == 0 ? 1 : 2;
            enemies.Add(es);
        }
        for (int i = 0; i < arcadeBouncesV.Count; i++)
        {
            Vector3 pos = source.CellToWorld(new Vector3Int(arcadeBouncesV[i].x + 1, arcadeBouncesV[i].y));
            GameObject obj = SpawnObj(enemyBounce, pos, "ENE");
            EnemyStorage es = new EnemyStorage();

            es.enemyType = 1;

            es.x = (arcadeBouncesV[i].x + 1) / 3;
            es.y = (arcadeBouncesV[i].y - 1) / 3;

            es.obj = obj;
            // Vertical bouncers start up (3) or down (4) at random.
            es.dir = game.GetRandInt(0, 2) == 0 ? 3 : 4;
            enemies.Add(es);
        }

        // Array order matches the i passed to CreatePuzzle as puzzleNo, which Collect uses as the
        // index.
        puzzleData = pds.ToArray();

    }

    /// <summary>
    /// Picks an unused picture from puzzle6x6, copies its tiles as "F" objects at pos, and puts
    /// gems on every edge where the picture changes. It needs numPuzzles to be greater than the
    /// number already in puzzlesUsed, otherwise the rejection loop below cannot find a free
    /// picture.
    /// </summary>
    PuzzleData CreatePuzzle(int puzzIdx, int numPuzzles, Vector3 pos, Vector3Int puzzles, List<int> puzzlesUsed)
    {
        PuzzleData pd = new PuzzleData();
        pd.mainTiles = new List<PenguinMazeCollect>();
        pd.gems = new List<PenguinMazeCollect>();

        // Rejection sampling: rolls again until the picture index has not been used for this
        // level.
        int randPuzz = game.GetRandInt(0, numPuzzles);
        while (puzzlesUsed.Contains(randPuzz))
        {
            randPuzz = game.GetRandInt(0, numPuzzles);
        }
        puzzlesUsed.Add(randPuzz);

        // Records the sprite in each cell, with null for empty cells, so the edge passes below can
        // tell where the picture changes.
        Sprite[,] spr = new Sprite[mapSize, mapSize];

        for (int x = 0; x < mapSize; x++)
        {
            for (int y = 0; y < mapSize; y++)
            {
                // Picture randPuzz starts randPuzz * 6 columns right of the strip's lower-left
                // corner.
                Tile tile = (Tile)puzzle6x6.GetTile(new Vector3Int(puzzles.x + x + randPuzz * 6, puzzles.y + y));
                if (tile != null)
                {
                    PenguinMazeCollect col = Instantiate(puzzleFill);
                    col.gameObject.name = "F";
                    col.gameObject.transform.parent = baseCollectable;
                    col.gameObject.SetActive(true);
                    col.transform.position = pos + new Vector3(x, y, 0);
                    col.ren.sprite = tile.sprite;
                    spr[x, y] = tile.sprite;
                    pd.mainTiles.Add(col);
                }
            }
        }
        // Column pass: a gem goes on the lower edge of every cell whose sprite differs from the
        // cell below (last starts null, so an occupied bottom cell gets one), and on the top edge
        // of an occupied top cell. For a column A, A, B, empty, empty, empty this gives gems below
        // y0, below y2 and below y3 (the top of B), three in all.
        for (int x = 0; x < mapSize; x++)
        {
            Sprite last = null;

            for (int y = 0; y < mapSize; y++)
            {
                if (y == mapSize - 1 && spr[x, y] != null)
                {
                    PenguinMazeCollect col = Instantiate(puzzleH);
                    col.puzzleNo = puzzIdx;
                    col.transform.parent = baseCollectable;
                    col.gameObject.name = "H";
                    col.gameObject.SetActive(true);
                    col.transform.position = pos + new Vector3(x, y + 0.499995f, 0);

                    pd.gems.Add(col);
                }
                if (spr[x, y] != last)
                {
                    PenguinMazeCollect col = Instantiate(puzzleH);
                    col.puzzleNo = puzzIdx;
                    col.transform.parent = baseCollectable;
                    col.gameObject.name = "H";
                    col.gameObject.SetActive(true);
                    col.transform.position = pos + new Vector3(x, y - 0.499995f, 0);

                    pd.gems.Add(col);
                }
                last = spr[x, y];
            }
        }
        // Row pass, the same rule sideways: "V" gems go on the left edge where the sprite changes
        // from the previous cell, and on the right edge of an occupied last cell.
        for (int y = 0; y < mapSize; y++)
        {
            Sprite last = null;

            for (int x = 0; x < mapSize; x++)
            {
                if (x == mapSize - 1 && spr[x, y] != null)
                {
                    PenguinMazeCollect col = Instantiate(puzzleV);
                    col.puzzleNo = puzzIdx;
                    col.transform.parent = baseCollectable;
                    col.gameObject.name = "V";
                    col.gameObject.SetActive(true);
                    col.transform.position = pos + new Vector3(x + 0.499995f, y, 0);

                    pd.gems.Add(col);
                }
                if (spr[x, y] != last)
                {
                    PenguinMazeCollect col = Instantiate(puzzleV);
                    col.puzzleNo = puzzIdx;
                    col.transform.parent = baseCollectable;
                    col.gameObject.name = "V";
                    col.gameObject.SetActive(true);
                    col.transform.position = pos + new Vector3(x - 0.499995f, y, 0);

                    pd.gems.Add(col);
                }
                last = spr[x, y];
            }
        }

        return pd; 
    }

    /// <summary>
    /// Builds the procedural level. It paints floor, edge and corner tiles for every section,
    /// places the player, then puts up to nine puzzles on anchor sections with pickups and at most
    /// one spike around each, and finally hides the puzzle strip.
    /// </summary>
    void CreateLevel()
    {
        Debug.Log("BOUNDS:" + puzzle6x6.cellBounds.size);

        Vector3Int puzzles = GetPuzzleBounds(puzzle6x6);
        int numPuzzles = puzzles.z;

        List<Vector2Int> poses = new List<Vector2Int>();

        // Anchor sections are those with both coordinates even, (0,0) through (4,4), nine in all;
        // puzzles are placed on them in list order.
        for (int x = 0; x < mapSize; x++)
        {
            for (int y = 0; y < mapSize; y++)
            {
                map[x, y] = 2;
                if (x % 2 == 0 && y % 2 == 0)
                {
                    poses.Add(new Vector2Int(x, y));
                }
            }
        }

        // Tiles are created at runtime from the assigned sprites so SetTile can paint them.
        Tile FILL = new Tile(); 
        Tile BAR = new Tile();
        Tile[] SIDES = new Tile[4];
        Tile[] CORNERS = new Tile[10];

        FILL.sprite = fill;

        BAR.sprite = bar;

        for (int i = 0; i < 4; i++)
        {
            SIDES[i] = new Tile();
            SIDES[i].sprite = sides[i];
        }

        for (int i = 0; i < 10; i++)
        {
            CORNERS[i] = new Tile();
            CORNERS[i].sprite = corners[i];
        }

        // Starts at -1 so the border row and column just outside the map also get their edges and
        // corners painted.
        for (int i = -1; i < mapSize; i++)
        {
            for (int j = -1; j < mapSize; j++)
            {
                // Get nearest 4

                if (i >= 0 && j >= 0 && map[i, j] != 1)
                {
                    // Fills the 15x15 section; tiles whose offsets are both 2 mod 3 (2, 5, 8, 11,
                    // 14) get the bar sprite, one per 3x3 step block.
                    int x = i * secTiles;
                    int y = j * secTiles;
                    for (int xx = 0; xx < secTiles; xx++)
                    {
                        for (int yy = 0; yy < secTiles; yy++)
                        {
                            if (xx % 3 == 2 && yy % 3 == 2)
                                source.SetTile(new Vector3Int(x + xx, y + yy, 0), BAR);
                            else
                                source.SetTile(new Vector3Int(x + xx, y + yy, 0), FILL);

                        }
                    }
                }

                // Open or closed state of this section (cp), the one above (cpU), to the right
                // (cpR) and up-right (cpRU); the boundary checks count positions past the map edge
                // as closed before the array is read.
                bool cpU = i < 0 || j == mapSize - 1 || map[i, j + 1] == 1;
                bool cpR = j < 0 || i == mapSize - 1 || map[i + 1, j] == 1;
                bool cpRU = i == mapSize - 1 || j == mapSize - 1 || map[i + 1, j + 1] == 1;
                bool cp = i < 0 || j < 0 || map[i, j] == 1;

                // Draw Sides

                if (cpU && !cp)
                {
                    for (int xx = 0; xx < secTiles; xx++)
                    {
                        source.SetTile(new Vector3Int(i * secTiles + xx, j * secTiles + 14, 0), SIDES[3]);
                    }
                }
                if (cpR && !cp)
                {
                    for (int yy = 0; yy < secTiles; yy++)
                    {
                        source.SetTile(new Vector3Int(i * secTiles + 14, j * secTiles + yy, 0), SIDES[0]);
                    }
                }

                if (!cpU && cp)
                {
                    for (int xx = 0; xx < secTiles; xx++)
                    {
                        source.SetTile(new Vector3Int(i * secTiles + xx, j * secTiles + 14, 0), SIDES[2]);
                    }
                }
                if (!cpR && cp)
                {
                    for (int yy = 0; yy < secTiles; yy++)
                    {
                        source.SetTile(new Vector3Int(i * secTiles + 14, j * secTiles + yy, 0), SIDES[1]);
                    }
                }

                // Draw Corners


                if (!cp && !cpU && cpR && !cpRU)
                {
                    source.SetTile(new Vector3Int(i * secTiles + 14, j * secTiles + 14, 0), CORNERS[0]);
                }
                if (cp && !cpU && !cpR && !cpRU)
                {
                    source.SetTile(new Vector3Int(i * secTiles + 14, j * secTiles + 14, 0), CORNERS[1]);
                }
                if (!cp && !cpU && !cpR && cpRU)
                {
                    source.SetTile(new Vector3Int(i * secTiles + 14, j * secTiles + 14, 0), CORNERS[2]);
                }
                if (!cp && cpU && !cpR && !cpRU)
                {
                    source.SetTile(new Vector3Int(i * secTiles + 14, j * secTiles + 14, 0), CORNERS[3]);
                }

                // -----

                if (cp && cpU && !cpR && cpRU)
                {
                    source.SetTile(new Vector3Int(i * secTiles + 14, j * secTiles + 14, 0), CORNERS[7]);
                }
                if (!cp && cpU && cpR && cpRU)
                {
                    source.SetTile(new Vector3Int(i * secTiles + 14, j * secTiles + 14, 0), CORNERS[6]);
                }
                if (cp && cpU && cpR && !cpRU)
                {
                    source.SetTile(new Vector3Int(i * secTiles + 14, j * secTiles + 14, 0), CORNERS[5]);
                }
                if (cp && !cpU && cpR && cpRU)
                {
                    source.SetTile(new Vector3Int(i * secTiles + 14, j * secTiles + 14, 0), CORNERS[4]);
                }

                // ----

                if (cp && !cpU && !cpR && cpRU)
                {
                    source.SetTile(new Vector3Int(i * secTiles + 14, j * secTiles + 14, 0), CORNERS[8]);
                }
                if (!cp && cpU && cpR && !cpRU)
                {
                    source.SetTile(new Vector3Int(i * secTiles + 14, j * secTiles + 14, 0), CORNERS[9]);
                }
            }
        }

        // The player starts in section (2, 2) at tile offset 4, which is cell (34, 34).
        int randX = 2;
        int randY = 2;

        player.position = source.CellToWorld(new Vector3Int(randX * secTiles + 4, randY * secTiles + 4, 0));

        playerPos = source.WorldToCell(player.position);

        // Turns the cell into step coordinates: cell (34, 34) gives step ((34-1)/3, (34-1)/3 + 1)
        // = (11, 12).
        playerPos.x = ((playerPos.x - 1) / 3);
        playerPos.y = ((playerPos.y - 1) / 3) + 1;

        // Refreshes the tilemap after the bulk SetTile calls so the painted tiles update.
        source.RefreshAllTiles();

        enemies = new List<EnemyStorage>();

        // One puzzle per anchor section, limited by how many pictures the strip holds.
        int puzzleToMake = Mathf.Min(numPuzzles, poses.Count);
        List<int> puzzlesUsed = new List<int>();

        puzzleData = new PuzzleData[puzzleToMake];
        bool madeLarge = false;

        for (int p = 0; p < puzzleToMake; p++)
        {
            PuzzleData pd = new PuzzleData();
            pd.mainTiles = new List<PenguinMazeCollect>();
            pd.gems = new List<PenguinMazeCollect>();

            int index = p;
            // Same rejection sampling as CreatePuzzle; it ends only while unused pictures remain,
            // which the min above ensures.
            int randPuzz = game.GetRandInt(0, numPuzzles);
            while (puzzlesUsed.Contains(randPuzz))
            {
                randPuzz = game.GetRandInt(0, numPuzzles);
            }
            puzzlesUsed.Add(randPuzz);

            Vector2Int randPos = poses[p];
            // Random offset inside the section in whole steps, added as randX2 * 3 tiles to the
            // base offset of 4.
            int randX2 = game.GetRandInt(0, 3);
            int randY2 = game.GetRandInt(0, 3);


            Vector3 pos = source.CellToWorld(new Vector3Int(randPos.x * secTiles + 4 + randX2 * 3,
                randPos.y * secTiles + 4 + randY2 * 3
                , 0));

            // Moves the offsets onto the step grid of the loop below, which starts at tile 1: tile
            // offset 4 + r*3 equals 1 + (r+1)*3. For a roll of 1 the picture starts at tile 7,
            // which is step 2, and steps 2 to 7 are left clear.
            randX2 ++;
            randY2 ++;

            int xs = 10;
            int ys = 10;

            bool madeSpike = false;

            // Collectables outside formulation ------

            for (int i = 0; i < xs; i++)
            {
                for (int j = 0; j < ys; j++)
                {
                    // Only steps outside the six-step window holding the picture get pickups or a
                    // spike.
                    if (i < randX2 || j < randY2 || i > randX2 + 5 || j > randY2 + 5)
                    {
                        Vector3 pos2 = source.CellToWorld(new Vector3Int(randPos.x * secTiles + 1 + i * 3, randPos.y * secTiles + 1 + j * 3, 0));
                        // A pickup needs more than 2 units from the player and a successful 1-in-4
                        // roll on GetRandInt(0, 4); failing that, a spike may appear beyond 8
                        // units, limited to one per puzzle area by madeSpike.
                        if (Vector3.Magnitude(player.position - pos2) > 2 && game.GetRandInt(0, 4) == 0)
                        {
                            if (game.GetRandInt(0, largeCollectableOdds) == 0 && madeLarge == false)
                            {
                                SpawnObj(collectLarge, pos2, "C");
                                madeLarge = true;
                            }
                            else if (game.GetRandInt(0, 9) == 0)
                                SpawnObj(collectStar, pos2, "Star");
                            else if (game.GetRandInt(0, 8) == 4)
                                SpawnObj(enemyBomb, pos2, "C");
                            else if (game.GetRandInt(0, 6) == 0)
                                SpawnObj(collectMedium, pos2, "C");
                            else
                                SpawnObj(collectSmall, pos2, "C");
                        }
                        else if (Vector3.Magnitude(player.position - pos2) > 8 && game.GetRandInt(0, 15) == 0 && madeSpike == false)
                        {
                            GameObject obj = SpawnObj(enemySpikeObj, pos2, "ENE");
                            EnemyStorage es = new EnemyStorage();

                            es.enemyType = 0;

                            // Tile to step: (anchor*15 + 1 + i*3) / 3 gives anchor*5 + i, so
                            // anchor 2 and i = 3 gives tile 40 and step 13.
                            es.x = (randPos.x * secTiles + 1 + i * 3) / 3;
                            es.y = (randPos.y * secTiles + 1 + j * 3) / 3;

                            es.obj = obj;
                            es.dir = -1;
                            enemies.Add(es);
                            madeSpike = true;
                        }
                    }
                }
            }

            // Puzzle Formulation -----

            pd.scorePos = pos + new Vector3(3, 3, 0);

            // Same picture copy and edge-gem passes as CreatePuzzle, with p as each gem's puzzleNo
            // so Collect updates this entry.
            Sprite[,] spr = new Sprite[mapSize, mapSize];

            for (int x = 0; x < mapSize; x++)
            {
                for (int y = 0; y < mapSize; y++)
                {
                    Tile tile = (Tile)puzzle6x6.GetTile(new Vector3Int(puzzles.x + x + randPuzz * 6, puzzles.y + y));
                    if (tile != null)
                    {
                        PenguinMazeCollect col = Instantiate(puzzleFill);
                        col.gameObject.name = "F";
                        col.gameObject.transform.parent = baseCollectable;
                        col.gameObject.SetActive(true);
                        col.transform.position = pos + new Vector3(x, y, 0);
                        col.ren.sprite = tile.sprite;
                        spr[x, y] = tile.sprite;
                        pd.mainTiles.Add(col);

                    }
                }
            }
            for (int x = 0; x < mapSize; x++)
            {
                Sprite last = null;

                for (int y = 0; y < mapSize; y++)
                {
                    if (y == mapSize - 1 && spr[x, y] != null)
                    {
                        PenguinMazeCollect col = Instantiate(puzzleH);
                        col.puzzleNo = index;
                        col.transform.parent = baseCollectable;
                        col.gameObject.name = "H";
                        col.gameObject.SetActive(true);
                        col.transform.position = pos + new Vector3(x, y + 0.499995f, 0);

                        pd.gems.Add(col);
                    }
                    if (spr[x, y] != last)
                    {
                        PenguinMazeCollect col = Instantiate(puzzleH);
                        col.puzzleNo = index;
                        col.transform.parent = baseCollectable;
                        col.gameObject.name = "H";
                        col.gameObject.SetActive(true);
                        col.transform.position = pos + new Vector3(x, y - 0.499995f, 0);

                        pd.gems.Add(col);
                    }
                    last = spr[x, y];
                }
            }
            for (int y = 0; y < mapSize; y++)
            {
                Sprite last = null;

                for (int x = 0; x < mapSize; x++)
                {
                    if (x == mapSize - 1 && spr[x, y] != null)
                    {
                        PenguinMazeCollect col = Instantiate(puzzleV);
                        col.puzzleNo = index;
                        col.transform.parent = baseCollectable;
                        col.gameObject.name = "V";
                        col.gameObject.SetActive(true);
                        col.transform.position = pos + new Vector3(x + 0.499995f, y, 0);

                        pd.gems.Add(col);
                    }
                    if (spr[x, y] != last)
                    {
                        PenguinMazeCollect col = Instantiate(puzzleV);
                        col.puzzleNo = index;
                        col.transform.parent = baseCollectable;
                        col.gameObject.name = "V";
                        col.gameObject.SetActive(true);
                        col.transform.position = pos + new Vector3(x - 0.499995f, y, 0);

                        pd.gems.Add(col);
                    }
                    last = spr[x, y];
                }
            }

            // Stored by p, the same index the gems carry.
            puzzleData[p] = pd;
        }


        List<int> history = new List<int>(8);


        for (int i = 0; i < mapSize; i++)
        {
            for (int j = 0; j < mapSize; j++)
            {
                if (map[i, j] == 0)
                {
                    if (randY != j || randX != i)
                    {
                        Vector2Int cellPos;

                        if (game.GetRandInt(0, 6) == 0)
                        {
                            if (Mathf.Abs(randY - j) >= 2 || Mathf.Abs(randX - i) >= 2)
                            {
                                history.Clear();
                                Vector3 enePos = GetRandomPos(i, j, ref history, out cellPos);
                                GameObject obj = SpawnObj(enemySpikeObj, enePos, "ENE");
                                EnemyStorage es = new EnemyStorage();

                                es.enemyType = 0;

                                es.x = cellPos.x + i * 4;
                                es.y = cellPos.y + j * 4;

                                es.obj = obj;
                                es.dir = -1;
                                enemies.Add(es);
                            }
                        }

                        int max = game.GetRandInt(2, 8);
                        history.Clear();
                        for (int m = 0; m < max; m++)
                        {
                            Vector3 pos = GetRandomPos(i, j, ref history, out cellPos);
                            if (game.GetRandInt(0, 32) == 0)
                                SpawnObj(collectLarge, pos, "C");
                            else if (game.GetRandInt(0, 6) == 0)
                                SpawnObj(collectMedium, pos, "C");
                            else
                                SpawnObj(collectSmall, pos, "C");
                        }
                    }
                }
            }
        }

        // The picture strip is only a source for tile data and is hidden once the puzzles are
        // built.
        puzzle6x6.gameObject.SetActive(false);

    }

    /// <summary>
    /// Every spawned object is parented under baseCollectable, and its name acts as the tag that
    /// UpdatePlayer, Collect and FindNewEneDirection compare against.
    /// </summary>
    GameObject SpawnObj(GameObject obj, Vector3 pos, string st)
    {
        GameObject col = Instantiate(obj);
        col.transform.parent = baseCollectable;
        col.gameObject.name = st;
        col.gameObject.SetActive(true);
        col.transform.position = pos;
        return col;
    }

    /// <summary>
    /// Picks one of the 4x4 step slots in section (mx, my) that history does not yet hold, records
    /// it, returns its world position at tile mx*15 + slot*3 + 1, and gives the slot in v. Once all
    /// 16 slots are in history, the loop cannot finish, so callers clear history before each batch.
    /// </summary>
    Vector3 GetRandomPos(int mx, int my, ref List<int> history, out Vector2Int v)
    {
        int randX = 0;
        int randY = 0;

        do
        {
            randX = game.GetRandInt(0, 4);
            randY = game.GetRandInt(0, 4);
        }
        while (history.Contains(randX + randY * 4));

        history.Add(randX + randY * 4);


        v = new Vector2Int(randX, randY);

        return source.CellToWorld(new Vector3Int((mx * secTiles) + (randX * 3) + 1, (my * secTiles) + (randY * 3) + 1, 0));
    }

    /// <summary>
    /// The player moves first, so enemy chase checks read the player position from this frame.
    /// </summary>
    void Update()
    {
        UpdatePlayer();
        UpdateEnemies();
    }

    /// <summary>
    /// Step to tile: step (2, 3) maps to tile (7, 10), the lower-left of the tile the player is
    /// drawn on.
    /// </summary>
    Vector3 GetPos(Vector3Int pos)
    {
        return source.CellToWorld(new Vector3Int(pos.x * 3 + 1, pos.y * 3 + 1, 0));
    }

    /// <summary>
    /// Direction codes shared by the player and enemies: 1 left, 2 right, 3 up, 4 down; any other
    /// code, including 0 and -1, gives no movement.
    /// </summary>
    Vector3 GetDir(int dir)
    {
        switch (dir)
        {
            case 1:     // LEFT
                return new Vector3(-1, 0, 0);
            case 2:     // RIGHT
                return new Vector3(1, 0, 0);
            case 3:     // UP
                return new Vector3(0, 1, 0);
            case 4:     // DOWN
                return new Vector3(0, -1, 0);
        }
        return new Vector3(0, 0, 0);
    }

    /// <summary>
    /// From standing (0) any direction is accepted; while moving, only turns at right angles are,
    /// so pressing back against the current direction keeps it. For example, moving right (2) and
    /// pressing left fails the first test and returns 2. Horizontal input is tested first, so a
    /// diagonal press turns sideways when that is allowed.
    /// </summary>
    int GetNewPlayerDir(Vector3 dir)
    {
        if (dir.x < -0.5f)
        {
            if (playerDir == 0 || playerDir == 3 || playerDir == 4)
            {
                return 1;
            }
        }
        if (dir.x > 0.5f)
        {
            if (playerDir == 0 || playerDir == 3 || playerDir == 4)
            {
                return 2;
            }
        }
        if (dir.y < -0.5f)
        {
            if (playerDir == 0 || playerDir == 1 || playerDir == 2)
            {
                return 4;
            }
        }
        if (dir.y > 0.5f)
        {
            if (playerDir == 0 || playerDir == 1 || playerDir == 2)
            {
                return 3;
            }
        }
        return playerDir;
    }

    /// <summary>
    /// Player step position on the same grid GetPos converts.
    /// </summary>
    Vector3Int playerPos;
    bool bounce;
    float collisionTimer;
    /// <summary>
    /// 0 means standing; 1 to 4 follow GetDir.
    /// </summary>
    int playerDir;
    /// <summary>
    /// A strong press made mid-step is kept here and used at the next grid point if the stick is
    /// then idle.
    /// </summary>
    Vector3 lastPressDir;
    float playerAnimTimer;
    /// <summary>
    /// Seconds of post-hit or post-star invulnerability; while above zero, enemy contact is ignored
    /// and the sprite flickers.
    /// </summary>
    float flashingTimer;
    /// <summary>
    /// Runs the player each frame in a fixed order. It checks arcade completion, then star timing,
    /// then the death or bounce animation (each returning early). After that it moves the player
    /// between grid points, reads input only at a grid point and tests walls there, moves the
    /// camera, and resolves pickup and enemy overlaps.
    /// </summary>
    void UpdatePlayer()
    {
        if (arcade != null && numArcadePuzzles <= 0)
        {
            // After the last puzzle is done, the success flag is raised once 1.5 seconds have
            // passed.
            arcadePuzzleDelay += Time.deltaTime;
            if (arcadePuzzleDelay >= 1.5f)
                MainArcadeSystem.arcadeSuccessFinish = true;
        }

        Sprite[] curSprites = playerSprites;

        if (starPower > 0)
        {
            // Alternates to the invulnerable sprite set at a 0.1 second rhythm; when the star runs
            // out, two seconds of flashing grace follow and the music returns to normal.
            if (Utils.AlternateWithinTimer(starPower, 0.1f))
                curSprites = playerSpritesInvul;
            starPower -= Time.deltaTime;
            if (starPower <= 0)
            {
                flashingTimer = 2f;
                game.SwitchMusicState(Game.MusicMode.Normal); 
            }
        }

        if (death == true)
        {
            deathTimer += Time.deltaTime;
            // Fall speed grows with time: (deathTimer - 0.1) * 5 units per second, so the player
            // rises slightly for the first 0.1 seconds, then drops faster and faster.
            player.transform.position += new Vector3(0, -(deathTimer - 0.1f) * Time.deltaTime * 5, 0);

            // Spins a quarter turn every 0.1 seconds: at deathTimer 0.25 the frame is 2, which is
            // 180 degrees.
            int deathFrame = ((int)(deathTimer * 10)) % 4;
            playerRen.sprite = curSprites[0];

            switch (deathFrame)
            {
                case 0:
                    player.transform.rotation = Quaternion.AngleAxis(0f, new Vector3(0, 0, 1));
                    break;
                case 1:
                    player.transform.rotation = Quaternion.AngleAxis(90f, new Vector3(0, 0, 1));
                    break;
                case 2:
                    player.transform.rotation = Quaternion.AngleAxis(180f, new Vector3(0, 0, 1));
                    break;
                case 3:
                    player.transform.rotation = Quaternion.AngleAxis(-90f, new Vector3(0, 0, 1));
                    break;
            }

            // After 2 seconds the player stops, keeps the same playerPos and snaps back to it on
            // the next frame, with 3 seconds of flashing protection.
            if (deathTimer >= 2)
            {
                death = false;
                moveTrans = 0;
                playerDir = 0;
                lastPressDir = new Vector3(0, 0, 0);
                flashingTimer = 3f;
                GetComponent<Game>().SwitchMusicState(Game.MusicMode.Normal);
            }
            return;
        }
        if(bounce)
        {
            // The bounce lasts about 0.1 seconds. The frame goes from index 3 to the last sprite:
            // with six sprites, moveTrans 0.5 gives 3 + (int)(0.5 * 3) = 4.
            moveTrans += Time.deltaTime*10;

            int bounceFrame = Mathf.Min(playerSprites.Length - 1, 3 + (int)(moveTrans * (playerSprites.Length - 3)));

            playerRen.sprite = curSprites[bounceFrame];
            if(moveTrans > 1)
            {
                bounce = false;
                // A bounce always starts on a grid point, so only the direction is reversed and
                // playerPos stays the same.
                switch(playerDir)
                {
                    case 1:
                        playerDir = 2;
                        break;
                    case 2:
                        playerDir = 1;
                        break;
                    case 3:
                        playerDir = 4;
                        break;
                    case 4:
                        playerDir = 3;
                        break;
                }
                moveTrans = 0;
            }
            return;
        }

        Vector3 m = GetDir(playerDir);
        if (playerDir > 0)
        {
            Vector3Int nextPos = playerPos + new Vector3Int((int)m.x, (int)m.y, 0);
            // The base speed is 5 per second, so a step takes 0.2 seconds. Holding the button or
            // having star power each add 2.5, up to 10. Clamp01 keeps any one term from moving
            // more than a whole step in a long frame.
            moveTrans += Mathf.Clamp01(Time.deltaTime * 5);

            if (InputManager.Instance.GetButton(game.mpPlayerNo))
                moveTrans += Mathf.Clamp01(Time.deltaTime * 2.5f);
            if (starPower > 0)
                moveTrans += Mathf.Clamp01(Time.deltaTime * 2.5f);

            // Vector3.Lerp clamps its factor, so the small overshoot past 1 does not draw the
            // player beyond the next point.
            player.position = Vector3.Lerp(GetPos(playerPos), GetPos(nextPos), moveTrans);
            if (moveTrans >= 1)
            {
                // The step is committed and any overshoot is dropped, so every step starts again
                // at 0.
                playerPos += new Vector3Int((int)m.x, (int)m.y, 0);
                moveTrans = 0;
            }

            // Walking frames 1 and 2 swap at the middle of each animation cycle, which runs faster
            // while the button is held.
            playerAnimTimer += Time.deltaTime * 4;

            if (InputManager.Instance.GetButton(game.mpPlayerNo))
            {
                playerAnimTimer += Time.deltaTime * 2;
            }

            if(playerAnimTimer > 1)
            {
                playerAnimTimer = 0;
            }

            playerRen.sprite = curSprites[playerAnimTimer > 0.5f ? 1 : 2];

        }
        else
        {
            // Standing still, the player snaps exactly onto its grid point.
            player.position = GetPos(playerPos);
            playerRen.sprite = curSprites[0];
        }   

        switch(playerDir)
        {
            case 0:
                player.transform.rotation = Quaternion.AngleAxis(0f, new Vector3(0, 0, 1));
                break;
            case 1:
                player.transform.rotation = Quaternion.AngleAxis(90f, new Vector3(0, 0, 1));
                break;
            case 2:
                player.transform.rotation = Quaternion.AngleAxis(-90f, new Vector3(0, 0, 1));
                break;
            case 3:
                player.transform.rotation = Quaternion.AngleAxis(0f, new Vector3(0, 0, 1));
                break;
            case 4:
                player.transform.rotation = Quaternion.AngleAxis(180f, new Vector3(0, 0, 1));
                break;
        }

        // Direction and walls are only checked on a grid point, which is where moveTrans is 0.
        if (moveTrans <= 0)
        {
            Vector2 pressed = InputManager.Instance.GetMovement(game.mpPlayerNo);

            if (pressed.magnitude <= 0.2f)
            {
                pressed = lastPressDir;
            }

            playerDir = GetNewPlayerDir(pressed);

            // The small offset keeps the cell lookup inside the cell the player stands on rather
            // than on its corner.
            Vector3Int cellPos = source.WorldToCell(player.transform.position + new Vector3(0.05f, 0.05f, 0));

            Vector3 dir = GetDir(playerDir);

            // Two tiles are tested: the neighbour in the move direction and one offset by (-1, -1)
            // from it; moving right from cell c checks c + (1, 0) and c + (0, -1). A wall sprite
            // in either one starts a bounce.
            Tile tile = source.GetTile<Tile>(cellPos + new Vector3Int((int)dir.x, (int)dir.y, 0));
            Tile tile2 = source.GetTile<Tile>(cellPos + new Vector3Int((int)dir.x - 1, (int)dir.y - 1, 0));

            if ((tile != null && wallSprites.Contains(tile.sprite)) || (tile2 != null && wallSprites.Contains(tile2.sprite)))
            {
                moveTrans = 0;
                bounce = true;
                PlaySFX(penguinBounce, false);
            }
            // The buffered press is consumed at each grid point whether or not it changed
            // direction.
            lastPressDir = new Vector3(0, 0, 0);
        }
        else
        {
            Vector2 pressed = InputManager.Instance.GetMovement(game.mpPlayerNo);
            // Only a clear press (magnitude over 0.5) is buffered, so small stick drift does not
            // replace it.
            if (pressed.magnitude > 0.5f)
                lastPressDir = pressed;
        }

        // Camera movement

        Vector3 camPos = cam.transform.position;
        camPos.x = player.position.x;
        camPos.y = player.position.y;
        cam.transform.position = camPos;

        // Collectables

        Collider2D[] cols = Physics2D.OverlapBoxAll(player.transform.position, new Vector2(0.5f, 0.5f), 0, 128);

        for (int i = 0; i < cols.Length; i++)
        {
            // Objects are told apart by name. Gems renamed to "HD" or "VD" and pickups renamed to
            // "CD" stop matching later overlap checks, so each one counts once;
            // FindNewEneDirection also treats "HD" and "VD" as blocked spots.
            Collectable col = cols[i].gameObject.GetComponent<Collectable>();

            if (col != null)
                col.Collect(gameObject);

            if(cols[i].gameObject.name == "Star")
            {
                // A star is destroyed on touch and starts 5 seconds of star power with the extra
                // music.
                Destroy(cols[i].gameObject);
                game.SwitchMusicState(Game.MusicMode.Extra);
                starPower = 5;
            }

            if (cols[i].gameObject.name == "H")
            {
                cols[i].gameObject.name = "HD";
                cols[i].GetComponent<PenguinMazeCollect>().StartFlashing();

                Collect(cols[i].GetComponent<PenguinMazeCollect>());
                PlaySFX(penguinGemGet, false);
            }
            if (cols[i].gameObject.name == "V")
            {
                cols[i].gameObject.name = "VD";
                cols[i].GetComponent<PenguinMazeCollect>().StartFlashing();

                Collect(cols[i].GetComponent<PenguinMazeCollect>());
                PlaySFX(penguinGemGet, false);
            }
            if (cols[i].gameObject.name == "C")
            {
                cols[i].gameObject.name = "CD";
                cols[i].GetComponent<PenguinMazeCollect>().StartFlashing();
                PlaySFX(penguinTreasureFind, false);
            }

        }

        // A smaller box than the pickup check, so touching an enemy needs closer contact.
        cols = Physics2D.OverlapBoxAll(player.transform.position, new Vector2(0.2f, 0.2f), 0, 512);

        for(int i = 0; i<cols.Length; i++)
        {
            // While flashing, enemy contact does nothing. With star power the enemy is destroyed
            // for 250 points; otherwise a life is lost and the death animation starts with a
            // priority sound.
            if(flashingTimer <= 0)
            {
                if (starPower > 0)
                {
                    InputManager.Instance.AddScore(game.mpPlayerNo, cols[i].gameObject, 250, true, true);
                    Destroy(cols[i].gameObject);
                    InputManager.PlayNoiseSFX(eneDestroy);
                }
                else
                {
                    MainArcadeSystem.numLives--;
                    death = true;
                    deathTimer = 0;
                    deathPos = player.transform.position;
                    GetComponent<Game>().SwitchMusicState(Game.MusicMode.Silent);
                    PlaySFX(penguinDeath, true);
                }
            }
        }

        // Flickers the renderer every 0.05 seconds until the grace period ends.
        if (flashingTimer > 0)
        {
            playerRen.enabled = Utils.AlternateWithinTimer(flashingTimer, 0.05f);
            flashingTimer -= Time.deltaTime;
        }
        else
            playerRen.enabled = true;
    }

    /// <summary>
    /// Adds 50 points per gem. When a puzzle's count reaches its gem total, it completes the
    /// puzzle: it hides and disables the gems, destroys enemies ("ENE") within a 0.33 box of each
    /// gem for 250 each, flashes the picture tiles and adds 500. A puzzle with 14 gems gives 14 *
    /// 50 + 500 = 1200 points before enemy bonuses.
    /// </summary>
    void Collect(PenguinMazeCollect collect)
    {
        int i = collect.puzzleNo;

        PuzzleData pd = puzzleData[i];
        pd.numCollect ++;

        InputManager.Instance.AddScore(game.mpPlayerNo, gameObject, 50, false, false);

        if(pd.numCollect == pd.gems.Count)
        {
            PlaySFX(penguinPuzzleDone, true);
            // Counts down the puzzles left, which UpdatePlayer uses to finish an arcade round.
            numArcadePuzzles --;

            foreach (PenguinMazeCollect c in pd.gems)
            {
                c.ren.enabled = false;
                c.enabled = false;
                Collider2D[] cols = Physics2D.OverlapBoxAll(c.transform.position, new Vector2(0.33f, 0.33f), 0);
                for (int h = 0; h < cols.Length; h++)
                {
                    if (cols[h].gameObject.name == "ENE")
                    {
                        InputManager.Instance.AddScore(game.mpPlayerNo, cols[h].gameObject, 250, true, true);
                        Destroy(cols[h].gameObject);
                        InputManager.PlayNoiseSFX(eneDestroy);
                    }
                }
            }
            foreach (PenguinMazeCollect c in pd.mainTiles)
            {
                c.StartFlashing();
            }
            InputManager.Instance.AddScore(game.mpPlayerNo, player.gameObject, 500, true, true);
        }
    }

    /// <summary>
    /// Walks the list backwards. An entry whose object has been destroyed compares equal to null in
    /// Unity and is skipped.
    /// </summary>
    void UpdateEnemies()
    {
        for (int i = enemies.Count - 1; i >= 0; i--)
        {
            EnemyStorage e = enemies[i];
            if (e.obj != null)
            {
                // Read before a new direction is chosen, so on a turn frame the drawn offset is
                // zero and the enemy stays on its point.
                Vector3 dir = GetDir(e.dir);

                if (e.dir == 0)
                {
                    FindNewEneDirection(e);
                }

                if (e.dir != 0)
                {
                    // Movement only builds up while the enemy is near the camera view. Spikes move
                    // 2 steps per second and bouncers 5, plus 2 while chasing.
                    if (!Utils.IsOutofScreen(cam, e.obj.transform, 9, 6))
                    {
                        float spd = e.enemyType == 0 ? 2 : 5;
                        e.trans = Mathf.Clamp01(e.trans + Time.deltaTime * spd);
                        if (e.followingPlayer)
                            e.trans = Mathf.Clamp01(e.trans + Time.deltaTime * 2);
                    }
                    // Once a step completes, a bouncer checks walls the same way the player does
                    // and reverses when blocked, then carries on. A spike drops to dir 0 so
                    // FindNewEneDirection chooses again on the next frame.
                    if (e.trans >= 1)
                    {
                        e.x += (int)dir.x;
                        e.y += (int)dir.y;

                        if (e.enemyType == 1)
                        {
                            Vector3Int cellPos = source.WorldToCell(e.obj.transform.position + new Vector3(0.05f, 0.05f, 0));
                            Vector3 dir2 = GetDir(e.dir);
                            Tile tile = source.GetTile<Tile>(cellPos + new Vector3Int((int)dir2.x, (int)dir2.y, 0));
                            Tile tile2 = source.GetTile<Tile>(cellPos + new Vector3Int((int)dir2.x - 1, (int)dir2.y - 1, 0));

                            if ((tile != null && wallSprites.Contains(tile.sprite)) || (tile2 != null && wallSprites.Contains(tile2.sprite)))
                            {
                                switch (e.dir)
                                {
                                    case 1:
                                        e.dir = 2;
                                        break;
                                    case 2:
                                        e.dir = 1;
                                        break;
                                    case 3:
                                        e.dir = 4;
                                        break;
                                    case 4:
                                        e.dir = 3;
                                        break;
                                }
                            }
                            e.trans = 0;
                        }
                        else
                            e.dir = 0;

                        // The step is already added to x and y, so the offset is cleared to avoid
                        // drawing it twice this frame.
                        dir = Vector3.zero;
                    }
                }
                // Drawn at tile (x*3, y*3) plus about a third of a unit, then moved along dir by
                // trans.
                e.obj.transform.position = source.CellToWorld(new Vector3Int(e.x * 3, e.y * 3, 0)) + new Vector3(0.33333f, 0.3333f, 0f);
                e.obj.transform.position += dir * e.trans;
            }
        }

    }
    /// <summary>
    /// Picks a direction for an enemy that is standing. It rolls a random direction, then turns to
    /// chase when the player is within 6 units and lined up within 0.33 on one axis, as long as the
    /// cooldown has ended, the player is alive and the player has neither flashing nor star power.
    /// It rejects the direction if a collected gem or a wall lies ahead.
    /// </summary>
    bool FindNewEneDirection(EnemyStorage e)
    {
        e.followingPlayer = false;

        int dir = game.GetRandInt(1, 5);

        if (e.canFollowTimer <= 0 && !death && flashingTimer <= 0 && starPower <= 0)
        {
            Vector3 vec = e.obj.transform.position - player.transform.position;

            float dist = 6;

            // vec points from the player to the enemy; vec = (0.1, -3) means the enemy is 3 below
            // and lined up, so it heads up (3). Later checks override earlier ones when more than
            // one matches.
            if (Mathf.Abs(vec.x) < 0.33f && vec.y < 0 && vec.y > -dist)
            {
                dir = 3;
                e.followingPlayer = true;
            }
            if (Mathf.Abs(vec.x) < 0.33f && vec.y > 0 && vec.y < dist)
            {
                dir = 4;
                e.followingPlayer = true;
            }
            if (Mathf.Abs(vec.y) < 0.33f && vec.x < 0 && vec.x > -dist)
            {
                dir = 2;
                e.followingPlayer = true;
            }
            if (Mathf.Abs(vec.y) < 0.33f && vec.x > 0 && vec.x < dist)
            {
                dir = 1;
                e.followingPlayer = true;
            }
        }
        else
        {
            // The cooldown only counts down on calls where chasing is not allowed.
            e.canFollowTimer -= Time.deltaTime;
        }

        Vector3 m = GetDir(dir);

        if (e.dir == 1 && dir == 2 || e.dir == 2 && dir == 1
                                    || e.dir == 3 && dir == 4 || e.dir == 4 && dir == 3)
        {
            if (e.followingPlayer == false)
                dir = e.dir;
        }

        // Check ahead for item

        Collider2D[] cols = Physics2D.OverlapBoxAll(GetPos(new Vector3Int(e.x, e.y, 0)) + new Vector3(m.x / 3, m.y / 3, 0), new Vector2(0.2f, 0.2f), 0
            , 128);

        bool change = false;


        for (int i = 0; i < cols.Length; i++)
        {
            if (cols[i].gameObject.name == "HD")
            {
                change = true;
            }
            if (cols[i].gameObject.name == "VD")
            {
                change = true;
            }
        }

        // Check ahead for walls

        Vector3Int cellPos = source.WorldToCell(e.obj.transform.position + new Vector3(0.05f, 0.05f, 0));

        // The same two-tile wall test as the player, using the chosen direction.
        Vector3 dir2 = GetDir(dir);

        Tile tile = source.GetTile<Tile>(cellPos + new Vector3Int((int)dir2.x, (int)dir2.y, 0));
        Tile tile2 = source.GetTile<Tile>(cellPos + new Vector3Int((int)dir2.x - 1, (int)dir2.y - 1, 0));

        if ((tile != null && wallSprites.Contains(tile.sprite)) || (tile2 != null && wallSprites.Contains(tile2.sprite)))
        {
            change = true;
        }

        // A blocked enemy stays at dir 0 and tries again on the next frame; a blocked chase also
        // starts a one second cooldown before it may chase again.
        if (change)
        {
            e.trans = 0;
            e.dir = 0;
            if(e.followingPlayer)
            {
                e.canFollowTimer = 1f;
                e.followingPlayer = false;
            }
        }
        else
        {
            e.trans = 0;
            e.dir = dir;
        }


        return false;
    }
    bool MoveTo(int xs, int ys, MoveState ms)
    {
        Tile tileUp = (Tile)source.GetTile(new Vector3Int(playX + xs, playY + ys, 0));
        if (driveableSprites.Contains(tileUp.sprite))
        {
            moveTrans = 1;
            playXTarget = playX + xs;
            playYTarget = playY + ys;

            if (moveState != ms)
            {
                speedup = 0;

                moveState = ms;

            }

            return true;
        }
        return false;
    }
}
