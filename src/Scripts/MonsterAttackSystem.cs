/*
 * Builds a random tile map at startup and then runs the player each frame: stepping cell by cell,
 * firing projectiles, and handling pickups and bombs. Map building is a fixed chain. A
 * midpoint-subdivided height field is cut into terrain codes in srcData and smoothed, then checked
 * for a grass start area. It is then painted to the target and border tilemaps, dotted with
 * building clusters, thinned, and seeded with tanks, crates and bombs. srcData uses array indices
 * 0..127 while tilemap cells and playX/playY run from -64 to 63, so code adds or subtracts mapSize
 * / 2 when moving between the two. verifyMap is shared scratch space that the reachability count
 * and building placement each clear before use. At runtime UpdateMap drives movement through
 * moveTrans and MoveTo, and the component registers with InputManager in Start and removes itself
 * in OnDestroy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UIElements;
using UnityEngine.Tilemaps;
using Steamworks;
using System.Linq;

/// <summary>
/// Relies on a Game component on the same GameObject, fetched in Awake, for random numbers, the
/// player number and the boss-battle flag.
/// </summary>
public class MonsterAttackSystem : InputListener
{
    /// <summary>
    /// Serves both as the direction of the current or last step (moveState) and as the direction
    /// the player faces and shoots (faceState); the two differ only while the fire button is held.
    /// </summary>
    public enum MoveState
    {
        Up,
        Left,
        Right,
        Down,
    }

    public Tilemap source;
    public Tilemap target;
    public Tilemap hborders;
    public Tilemap vborders;
    public Tilemap enemy2;
    /// <summary>
    /// Indexed by terrain kind as the map painter assigns them: 0 deep water, 1 water, 2 sand, 3
    /// grass, 4 trees, 5 mountain; other code compares tile sprites against these same entries.
    /// </summary>
    public Sprite[] terrain;
    public Sprite[] buildings;
    /// <summary>
    /// Frames picked in UpdateMap: 0 side idle, 1 and 2 side walk, 3 up idle, 4 and 5 up walk, 6
    /// down idle, 7 and 8 down walk; left reuses the side frames mirrored by scale.
    /// </summary>
    public Sprite[] playerSprites;
    public Sprite destroyedBuilding;

    public Sprite destroyedTree;

    /// <summary>
    /// Sprites the player may step onto; MoveTo tests the destination tile's sprite against this
    /// list, so any sprite absent from it blocks movement.
    /// </summary>
    public List<Sprite> canMoveTerrain;
    /// <summary>
    /// Terrain codes (the *Val constants) per cell, indexed 0..127, where index = tilemap cell +
    /// mapSize / 2 because xc and yc are 0. Tile changes made later by building placement and
    /// thinning are not written back here.
    /// </summary>
    public int[,] srcData;

    public int startingLevel = 5;
    /// <summary>
    /// Height cut-offs for the if/else chain in CreateMap: below deepWaterPos is deep water, below
    /// waterPos water, below grassPos sand, below treePos grass, below mountainPos trees, anything
    /// else mountain, so the values need to rise in this order.
    /// </summary>
    public float deepWaterPos =-4;
    public float waterPos = -1;
    public float grassPos = 1;
    public float treePos = 5;
    public float mountainPos = 10;

    /// <summary>
    /// Random amplitude per subdivision level: entry 0 for the four corners, entries 1 to 7 for
    /// steps 64, 32, 16, 8, 4, 2 and 1 in DivideMap, so at least 8 entries are needed.
    /// </summary>
    public float[] heightMapValues;
    /// <summary>
    /// 129 by 129, one more than mapSize, so the subdivision always has a point at both ends of
    /// every span (indices 0 and 128).
    /// </summary>
    private float[,] newMap = new float[129, 129];
    /// <summary>
    /// Scratch flags: visited cells for TraverseMap, and used or reserved cells for building
    /// placement; each user zeroes it first.
    /// </summary>
    private int[,] verifyMap = new int[129, 129];
    public SpriteRenderer playerRen;
    public SpriteRenderer[] playerRenFlash;

    public Camera cam;
    public Transform player;
    public SpriteRenderer enemy;
    public GameObject playerWater;
    public GameObject playerFiringH;
    public GameObject playerFiringV;
    public MonsterAttackFire FireProjectile;
    public GameObject gemBlue;
    public GameObject gemGreen;
    public GameObject gemRed;
    public GameObject tank;
    public GameObject crate;
    public GameObject bomb;
    public GameObject explosion;
    public GameObject plane;
    public GameObject planeMIssile;
    /// <summary>
    /// Extra projectiles per volley: 0 fires one, 1 fires two at plus and minus 25 degrees, 2 fires
    /// three with the outer pair at plus and minus 33 degrees. HurtPlayer resets it to 0.
    /// </summary>
    public int numFires { get; set; }

    public GameObject fireAddItem2;
    public GameObject fireAddItem3;
    /// <summary>
    /// When set, Update advances curFireItemTimer, makes the object blink after 3 seconds and
    /// destroys it after 5.
    /// </summary>
    public GameObject curFireItem { get; set; }
    public float curFireItemTimer { get; set; }
    public Sprite[] borders;

    public AudioClip hurtAudio;
    public AudioClip explode;
    public AudioClip fireCollect;
    public AudioClip monsterShot;
    /// <summary>
    /// Cell offsets added when mapping srcData indices to tilemap cells; CreateMap sets both to 0.
    /// </summary>
    private int xc;
    private int yc;
    /// <summary>
    /// Current player cell in tilemap coordinates; playXTarget and playYTarget hold the destination
    /// while a step is under way.
    /// </summary>
    private int playX;
    private int playY;
    private int playXTarget;
    private int playYTarget;
    /// <summary>
    /// Fraction of the current step still to travel: MoveTo sets it to 1, UpdateMap lowers it to 0,
    /// and 0 means the player stands on playX/playY and can act.
    /// </summary>
    private float moveTrans = 0f;
    /// <summary>
    /// Cooldown before the next volley: 0.25 s after firing, and reset to 0 whenever a step ends.
    /// </summary>
    private float fireTimer = 0;
    private Vector3 camOrigin;
    private const int mapSize = 128;
    private bool bossSet = false;
    public bool redGemGiven { get; set; }
    /// <summary>
    /// Terrain codes stored in srcData; they are not the terrain sprite indices, for example
    /// grassVal is 1 while the grass sprite is terrain[3].
    /// </summary>
    const int deepWaterVal = -1;
    const int waterVal = 0;
    const int grassVal = 1;
    const int sandVal = 2;
    const int treeVal = 3;
    const int mountainVal = 4;

    MoveState moveState;
    MoveState faceState;
    float timer = 0;
    float timer2 = 0;
    int idx = 0;
    /// <summary>
    /// Halves step speed and blocks firing. Set when a step ends on the water sprite, cleared by
    /// MoveTo when a step starts toward a non-water cell.
    /// </summary>
    public bool isInWater { get; set; }

    Vector2 cursorPos;
    public Game game { get; set; }
    bool dogEnabled = false;
    /// <summary>
    /// Seconds of invulnerability left after a hit; counts down in UpdateMap and below zero means
    /// the player can be hit again.
    /// </summary>
    float hurtTimer = 0;
    List<Tile> buildingTiles;
    Vector2 lastDir;
    Vector2 curDir;

    /// <summary>
    /// Start reads mpPlayerNo and isBossBattle from game, so it has to be fetched here first.
    /// </summary>
    void Awake()
    {
        game = GetComponent<Game>();
    }
    // Start is called before the first frame update
    void Start()
    {
        camOrigin = cam.transform.position;
        playerNo = game.mpPlayerNo;
        // In a boss battle no map is built and no enemies are placed here.
        if (!game.isBossBattle)
        {
            int startSeed = game.GetRandInt(0, 100, 0);
            GenerateMap();
        }
        // OnDestroy removes this entry again.
        InputManager.Instance.listeners.Add(this);
    }

    /// <summary>
    /// Order matters: terrain is painted before buildings overwrite cells, and buildings exist
    /// before thinning and before PopulateEnemies looks for building sprites. The player is moved
    /// into place before PopulateEnemies, whose SpawnTank measures distance from the player's
    /// transform.
    /// </summary>
    void GenerateMap()
    {
        srcData = new int[mapSize, mapSize];
        bool found = false;
        // Builds a whole new height map each time FindStartingPoint finds no all-grass 5 by 5
        // block; there is no attempt limit.
        while (!found)
        {
            CreateMap();
            found = FindStartingPoint();
        }
        Vector3 p = target.CellToWorld(new Vector3Int(playX, playY));
        player.transform.position = p;
        FixCorners();
        AddBuildings();
        RemoveStuff();
        // The source tilemap is hidden; the generated map shows through target and the two border
        // tilemaps.
        source.gameObject.SetActive(false);
        target.RefreshAllTiles();
        PopulateEnemies();
        moveState = MoveState.Down;
        faceState = MoveState.Down;
    }

    /// <summary>
    /// A hit costs one life and all extra projectiles and starts 3 seconds during which further
    /// calls do nothing; UpdateMap flashes the player for that time and freezes input for the first
    /// 1.5 seconds.
    /// </summary>
    public void HurtPlayer()
    {
        if (hurtTimer <= 0)
        {
            hurtTimer = 3;
            MainArcadeSystem.numLives--;
            InputManager.PlaySFX(hurtAudio, true);
            numFires = 0;
        }
    }

    /// <summary>
    /// Thins the painted map: a tree tile becomes grass when GetRandInt(0, 2, -1) returns below 1,
    /// a building tile when GetRandInt(0, 3, -1) does. srcData is not updated, so PopulateEnemies
    /// still sees thinned trees as treeVal.
    /// </summary>
    void RemoveStuff()
    {
        Tile grassTile = ScriptableObject.CreateInstance("Tile") as Tile;
        grassTile.sprite = terrain[3];
        // Scans cells -64 to 64 on both axes; cells with no tile are skipped by the null check.
        for (int x = 0; x < mapSize + 1; x++)
        {
            for (int y= 0; y < mapSize + 1; y++)
            {
                Vector3Int p = new Vector3Int(x - (mapSize/2), y - (mapSize/2));
                Tile t = target.GetTile<Tile>(p);
                if (t != null)
                {
                    if (t.sprite == terrain[4])
                    {
                        if (game.GetRandInt(0, 2, -1) < 1)
                        {
                            target.SetTile(p, grassTile);
                        }
                    }
                    else if (buildings.Contains(t.sprite))
                    {
                        if (game.GetRandInt(0, 3, -1) < 1)
                        {
                            target.SetTile(p, grassTile);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Places 12 building clusters. A 10 by 10 block around the start cell is marked first so no
    /// cluster grows onto the player. Each seed is drawn up to 1000 times until it lands on an
    /// unmarked grass or tree cell, and a cluster that never finds one is skipped.
    /// </summary>
    void AddBuildings()
    {

        buildingTiles = new List<Tile>();
        for (int i = 0; i < buildings.Length; i++)
        {
            Tile t = ScriptableObject.CreateInstance("Tile") as Tile;
            t.sprite = buildings[i];
            buildingTiles.Add(t);
        }
        for (int x = 0; x < mapSize + 1; x++)
        {
            for (int y = 0; y < mapSize + 1; y++)
            {
                verifyMap[x, y] = 0;
            }
        }
        // playX/playY are tilemap cells, so +64 turns them into verifyMap indices, and the range
        // check keeps those inside the array. Example: start cell (3, -7) reserves x indices
        // 62..71 and y indices 52..61.
        for (int x= playX-5; x<playX+5; x++)
        {
            for (int y = playY - 5; y < playY + 5; y++)
            {
                if (x>-50 && y >-50 && x<50 && y < 50)
                {
                    verifyMap[x + 64, y + 64] = 1;
                }
            }
        }

        for (int numBuildings = 12; numBuildings > 0; numBuildings--)
        {
            int attempts = 0;
            bool found = false;
            do
            {
                found = false;
                attempts++;

                // Seeds are srcData indices, not tilemap cells; the recursive overload subtracts
                // 64 when it sets the tile.
                int x = game.GetRandInt(20, 100);
                int y = game.GetRandInt(20, 100);

                if (verifyMap[x, y] == 0)
                {
                    int h = srcData[x, y];
                    if (h == treeVal || h == grassVal)
                    {
                        Debug.Log("Adding buildings:" + x + " " + y);
                        AddBuildings(x, y, 0);
                        found = true;
                    }
                }
            } while (!found && attempts < 1000);
        }
    }
    /// <summary>
    /// Grows a cluster by recursive four-way flood fill. Cells outside indices 10..120 or already
    /// marked end the branch. The farther a cell is from the seed (dist steps), the likelier a draw
    /// between 0 and 8 falls below dist and cuts the branch, so clusters stay small. A cell is
    /// marked before its terrain is checked, so water or mountain reached once is never retried by
    /// this or later clusters.
    /// </summary>
    void AddBuildings(int x, int y, int dist)
    {
        if (x < 10 || y < 10 || x > mapSize - 8 || y > mapSize - 8)
            return;
        if (verifyMap[x, y] >0)
        {
            return;
        }
        if (game.GetRandFloat(0, 8) < dist)
            return;
        verifyMap[x, y] = 1;
          
        int h = srcData[x, y];
        if (h != treeVal && h != grassVal)
            return;

        target.SetTile(new Vector3Int(x - 64, y - 64), buildingTiles[game.GetRandInt(0, buildingTiles.Count)]);

        AddBuildings(x - 1, y, dist+1);
        AddBuildings(x + 1, y, dist + 1);
        AddBuildings(x, y - 1, dist + 1);
        AddBuildings(x, y + 1, dist + 1);
    }
    /// <summary>
    /// Paints target from srcData and adds shoreline borders. Each inner cell (indices 1..126) gets
    /// the tile for its terrain code, so the outermost ring of indices is left unpainted. The cell
    /// is then compared with its x - 1 neighbour (hWest) and its y - 1 neighbour (hNorth). Where
    /// water meets sand, grass meets sand or water meets grass, a border tile goes into hborders or
    /// vborders.
    /// </summary>
    void FixCorners()
    {
        Tile mountain = ScriptableObject.CreateInstance("Tile") as Tile;
        mountain.sprite = terrain[5];

        Tile trees = ScriptableObject.CreateInstance("Tile") as Tile;
        trees.sprite= terrain[4];

        Tile grass = ScriptableObject.CreateInstance("Tile") as Tile;
        grass.sprite= terrain[3];

        Tile sand = ScriptableObject.CreateInstance("Tile") as Tile;
        sand.sprite = terrain[2];

        Tile water = ScriptableObject.CreateInstance("Tile") as Tile;
        water.sprite = terrain[1];

        Tile deepWater = ScriptableObject.CreateInstance("Tile") as Tile;
        deepWater.sprite = terrain[0];

        // Each border sprite yields two tiles, one as drawn and one turned 180 degrees about Z, so
        // one sprite serves both sides of an edge; LockTransform makes the tilemap use the tile's
        // own rotation.
        Tile[] tBorders = new Tile[borders.Length];
        Tile[] bBorders = new Tile[borders.Length];
        for (int i = 0; i<borders.Length; i++)
        {
            Tile t = ScriptableObject.CreateInstance("Tile") as Tile;
            t.sprite = borders[i];
            tBorders[i] = t;
            t = ScriptableObject.CreateInstance("Tile") as Tile;
            t.sprite = borders[i];
            t.transform = Matrix4x4.TRS(
                Vector3.zero,
                Quaternion.AngleAxis(180,
                    new Vector3(0, 0, 1)),
                new Vector3(1, 1, 1)
            );
            t.flags = TileFlags.LockTransform;
            bBorders[i] = t;
        }
        for (int x=1; x<mapSize-1; x++)
        {
            for (int y = 1; y < mapSize - 1; y++)
            {
                int h = srcData[x, y];
                int hWest = srcData[x - 1, y];
                int hNorth = srcData[x, y - 1];
                Tile tile;
                if (h == deepWaterVal)
                {
                    tile = deepWater;
                }
                else if (h == waterVal)
                {
                    tile = water;
                }
                else if (h == mountainVal)
                {
                    tile = mountain;
                }
                else if (h == grassVal)
                {
                    tile = grass;
                }
                else if (h == sandVal)
                {
                    tile = sand;
                }
                else
                {
                    tile = trees;
                }
                target.SetTile(new Vector3Int(xc + x - mapSize / 2, yc + y - mapSize / 2), tile);
                // Border index pairs (horizontal, vertical): 0 and 3 for water/sand, 2 and 5 for
                // grass/sand, 1 and 4 for water/grass. The unrotated tile is used when the current
                // cell holds the first terrain of the pair, the rotated one when it holds the
                // second.
                if (h == waterVal && hWest == sandVal)
                {
                    // Horizontal borders are set on the x - 1 neighbour's cell in hborders,
                    // vertical ones on the y - 1 neighbour's cell in vborders.
                    hborders.SetTile(new Vector3Int(xc + x - mapSize / 2 - 1, yc + y - mapSize / 2), tBorders[0]);
                } if (hWest == waterVal && h == sandVal)
                {
                    hborders.SetTile(new Vector3Int(xc + x - mapSize / 2 - 1, yc + y - mapSize / 2), bBorders[0]);
                }
                if (h == waterVal && hNorth == sandVal)
                {
                    vborders.SetTile(new Vector3Int(xc + x - mapSize / 2, yc + y - mapSize / 2- 1), tBorders[3]);
                }
                if (hNorth == waterVal && h == sandVal)
                {
                    vborders.SetTile(new Vector3Int(xc + x - mapSize / 2, yc + y - mapSize / 2 - 1), bBorders[3]);
                }

                if (h == grassVal && hWest == sandVal)
                {
                    hborders.SetTile(new Vector3Int(xc + x - mapSize / 2 - 1, yc + y - mapSize / 2), tBorders[2]);
                } if (hWest == grassVal && h == sandVal)
                {
                    hborders.SetTile(new Vector3Int(xc + x - mapSize / 2 - 1, yc + y - mapSize / 2), bBorders[2]);
                }
                if (h == grassVal && hNorth == sandVal)
                {
                    vborders.SetTile(new Vector3Int(xc + x - mapSize / 2, yc + y - mapSize / 2 - 1), tBorders[5]);
                }
                if (hNorth == grassVal && h == sandVal)
                {
                    vborders.SetTile(new Vector3Int(xc + x - mapSize / 2, yc + y - mapSize / 2 - 1), bBorders[5]);
                }

                if (h == waterVal && hWest == grassVal)
                {
                    hborders.SetTile(new Vector3Int(xc + x - mapSize / 2 - 1, yc + y - mapSize / 2), tBorders[1]);
                } if (hWest == waterVal && h == grassVal)
                {
                    hborders.SetTile(new Vector3Int(xc + x - mapSize / 2 - 1, yc + y - mapSize / 2), bBorders[1]);
                }
                if (h == waterVal && hNorth == grassVal)
                {
                    vborders.SetTile(new Vector3Int(xc + x - mapSize / 2, yc + y - mapSize / 2 - 1), tBorders[4]);
                }
                if (hNorth == waterVal && h == grassVal)
                {
                    vborders.SetTile(new Vector3Int(xc + x - mapSize / 2, yc + y - mapSize / 2 - 1), bBorders[4]);
                }
            }
        }
    }

    /// <summary>
    /// Counts cells reachable from the start cell over tree, grass, water or sand, and accepts the
    /// map when more than 2500 are connected, about 15 percent of the 128 by 128 grid.
    /// </summary>
    bool VerifyMap()
    {

        for (int i = 0; i < mapSize + 1; i++)
        {
            for (int j = 0; j < mapSize + 1; j++)
            {
                verifyMap[i , j ] = 0;
            }
        }

        int ret = TraverseMap(playX, playY, 0);

        Debug.Log("Found nodes: " + ret);
        return ret > 2500;
    }

    /// <summary>
    /// Recursive four-way flood fill in tilemap coordinates, shifted by mapSize / 2 into array
    /// indices. Out-of-range or visited cells count 0. A cell is marked before its terrain is
    /// tested, so mountain and deep-water cells are visited once and end their branch. Each
    /// passable cell adds 1 plus its neighbours' counts.
    /// </summary>
    int TraverseMap(int x, int y, int depth)
    {
        if (x + mapSize/2 <0 || y + mapSize / 2 < 0 || x + mapSize / 2 >= mapSize || y + mapSize / 2 >= mapSize)
            return 0;
        if (verifyMap[x+mapSize/2, y + mapSize / 2] >0)
            return 0;
        ++verifyMap[x + mapSize / 2, y + mapSize / 2];

        int h = srcData[x + mapSize / 2, y + mapSize / 2];
        if (h != treeVal && h != grassVal && h != waterVal
            && h != sandVal)
            return 0;
        return 1+TraverseMap(x - 1, y, depth+1)
             + TraverseMap(x + 1, y, depth + 1)
             + TraverseMap(x, y - 1, depth + 1)
             + TraverseMap(x, y + 1, depth + 1);
        

    }

    private void OnDestroy()
    {
        InputManager.Instance.listeners.Remove(this);
    }

    /// <summary>
    /// Builds one candidate grid: seeds the four newMap corners, subdivides, converts heights to
    /// terrain codes in srcData, then runs five smoothing passes.
    /// </summary>
    void CreateMap()
    {
        newMap[0, 0] = game.GetRandFloat(-heightMapValues[0], heightMapValues[0]);
        newMap[0, mapSize] = game.GetRandFloat(-heightMapValues[0], heightMapValues[0]);
        newMap[mapSize, 0] = game.GetRandFloat(-heightMapValues[0], heightMapValues[0]);
        newMap[mapSize, mapSize] = game.GetRandFloat(-heightMapValues[0], heightMapValues[0]);
        DivideMap(mapSize, mapSize, 1, mapSize / 2);
        xc = 0;
        yc = 0;
        for (int x = 0; x < mapSize; x++)
        {
            for (int y = 0; y < mapSize; y++)
            {
                // A 10-cell ring on every side (indices 0..9 and 118..127) is forced to deep
                // water.
                if (x < 10 || y <10 || x >= 118 || y >= 118)
                {
                    srcData[x, y] = deepWaterVal;
                } else
                {
                    // Inside the ring, heights within 20 cells of an edge are blended toward -200;
                    // dist is at least 10 here, so r runs from 0.5 to 0.95. At dist 10 a height of
                    // 6 becomes (-200 + 6) / 2 = -97, deep water. At dist 19 it becomes -10 + 0.95
                    // * 6 = -4.3, just under the default deepWaterPos of -4.
                    int dist = Mathf.Min(new int[] { x, y, mapSize - x - 1, mapSize - y - 1 });
                    if (dist < 20)
                    {
                        float r = dist / 20f;
                        newMap[x, y] = Mathf.Lerp(-200f, newMap[x, y], r);
                    }

                    float v = newMap[x, y];
                    if (v < deepWaterPos)
                    {
                        srcData[x, y] = deepWaterVal;
                    }
                    else if (v < waterPos)
                    {
                        srcData[x, y] = waterVal;
                    }
                    else if (v < grassPos)
                    {
                        srcData[x, y] = sandVal;
                    }
                    else if (v < treePos)
                    {
                        srcData[x, y] = grassVal;
                    }
                    else if (v < mountainPos)
                    {
                        srcData[x, y] = treeVal;
                    }
                    else
                    {
                        srcData[x, y] = mountainVal;
                    }
                }
            }
        }
        // Five in-place passes over indices 1..126; srcData changes while scanning, so an update
        // can affect cells read later in the same pass. A cell's two neighbours along x and along
        // y decide. Deep water or grass between two water cells becomes water, water between two
        // sands becomes sand, sand between two grass cells becomes grass, and trees between two
        // mountains become mountain.
        for (int i=0; i<5; i++)
        {
            for (int x = 1; x < mapSize - 1; x++)
            {
                for (int y = 1; y < mapSize - 1; y++)
                {
                    int h = srcData[x, y];
                    if (h == deepWaterVal)
                    {
                        int hEast = srcData[x + 1, y];
                        int hWest = srcData[x - 1, y];
                        int hNorth = srcData[x, y + 1];
                        int hSouth = srcData[x, y - 1];

                        if ((hEast == waterVal && hWest == waterVal) || (hNorth == waterVal && hSouth == waterVal))
                        {
                            srcData[x, y] = waterVal;
                        }
                    }
                    else if (h == waterVal)
                    {
                        int hEast = srcData[x + 1, y];
                        int hWest = srcData[x - 1, y];
                        int hNorth = srcData[x, y + 1];
                        int hSouth = srcData[x, y - 1];

                        if ((hEast == sandVal && hWest == sandVal) || (hNorth == sandVal && hSouth == sandVal))
                        {
                            srcData[x, y] = sandVal;
                        }
                    }
                    else if (h == mountainVal)
                    {
                        int hEast = srcData[x + 1, y];
                        int hWest = srcData[x - 1, y];
                        int hNorth = srcData[x, y + 1];
                        int hSouth = srcData[x, y - 1];

                        // A mountain cell survives only if it has a mountain neighbour on at least
                        // one side along x and also along y; otherwise it drops to trees, which
                        // removes one-cell-wide mountain lines.
                        if ((hEast != mountainVal && hWest != mountainVal) || (hNorth != mountainVal && hSouth != mountainVal))
                        {
                            srcData[x, y] = treeVal;
                        }
                    }
                    else if (h == grassVal)
                    {
                        int hEast = srcData[x + 1, y];
                        int hWest = srcData[x - 1, y];
                        int hNorth = srcData[x, y + 1];
                        int hSouth = srcData[x, y - 1];

                        if ((hEast == waterVal && hWest == waterVal) || (hNorth == waterVal && hSouth == waterVal))
                        {
                            srcData[x, y] = waterVal;
                        }
                    }
                    else if (h == sandVal)
                    {
                        int hEast = srcData[x + 1, y];
                        int hWest = srcData[x - 1, y];
                        int hNorth = srcData[x, y + 1];
                        int hSouth = srcData[x, y - 1];

                        if ((hEast == grassVal && hWest == grassVal) || (hNorth == grassVal && hSouth == grassVal))
                        {
                            srcData[x, y] = grassVal;
                        }
                    }
                    else if (h == treeVal)
                    {
                        int hEast = srcData[x + 1, y];
                        int hWest = srcData[x - 1, y];
                        int hNorth = srcData[x, y + 1];
                        int hSouth = srcData[x, y - 1];

                        if ((hEast == mountainVal && hWest == mountainVal) || (hNorth == mountainVal && hSouth == mountainVal))
                        {
                            srcData[x, y] = mountainVal;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Splits the grid into 4 by 4 blocks and tries up to 8 random cells in each, skipping cells
    /// within Manhattan distance 4 of the start cell. A block is finished once something is placed;
    /// if all 8 tries fail it stays empty.
    /// </summary>
    void PopulateEnemies()
    {
        int step = 4;
        for (int x = 0; x < mapSize; x+=step)
        {
            for (int y = 0; y < mapSize; y += step)
            {
                bool placed = false;
                for (int i = 0; !placed && i < 8; i++)
                {
                    int offX = game.GetRandInt(0, step);
                    int offY = game.GetRandInt(0, step);

                    int actX = xc + x - mapSize / 2 + offX;
                    int actY = yc + y - mapSize / 2 + offY;

                    if (Mathf.Abs(actX - playX) + Mathf.Abs(actY - playY) > 4)
                    {

                        // d comes from srcData and t1 from the tilemap; buildings exist only on
                        // the tilemap, so the building test on t1 runs first.
                        int d = srcData[x + offX, y + offY];
                        Tile t1 = target.GetTile<Tile>(new Vector3Int(actX, actY));
                        // For a building, the spawn point moves 1 to 9 cells out along +x, -x, +y,
                        // -y in that order and uses the first sand or grass tile found. The search
                        // stops there even when SpawnTank refuses, leaving placed false so another
                        // try follows.
                        if (t1 != null && buildings.Contains(t1.sprite))
                        {
                            for (int di = 1; di < 10; di++)
                            {
                                Tile t2 = target.GetTile<Tile>(new Vector3Int(actX + di, actY));
                                Tile t3 = target.GetTile<Tile>(new Vector3Int(actX - di, actY));
                                Tile t4 = target.GetTile<Tile>(new Vector3Int(actX, actY + di));
                                Tile t5 = target.GetTile<Tile>(new Vector3Int(actX, actY - di));
                                if (t2 != null && (t2.sprite == terrain[2] || t2.sprite == terrain[3]))
                                {
                                    placed = SpawnTank(tank, transform, target.GetCellCenterWorld(new Vector3Int(actX + di, actY, 0)));
                                    break;
                                }
                                if (t3 != null && (t3.sprite == terrain[2] || t3.sprite == terrain[3]))
                                {
                                    placed = SpawnTank(tank, transform, target.GetCellCenterWorld(new Vector3Int(actX - di, actY, 0)));
                                    break;
                                }
                                if (t4 != null && (t4.sprite == terrain[2] || t4.sprite == terrain[3]))
                                {
                                    placed = SpawnTank(tank, transform, target.GetCellCenterWorld(new Vector3Int(actX, actY + di, 0)));
                                    break;
                                }
                                if (t5 != null && (t5.sprite == terrain[2] || t5.sprite == terrain[3]))
                                {
                                    placed = SpawnTank(tank, transform, target.GetCellCenterWorld(new Vector3Int(actX, actY - di, 0)));
                                    break;
                                }
                            }
                        }
                        else if (d == grassVal || d == sandVal)
                        {

                            // On plain grass or sand, k == 0 tries a tank and falls back to a
                            // crate when it is too close to the player; otherwise GetRandInt(0, 2)
                            // == 0 gives a crate and anything else a bomb. Either way the block
                            // counts as filled.
                            int k = game.GetRandInt(0, 5);
                            if (k == 0)
                            {
                                if (!SpawnTank(tank, transform, target.GetCellCenterWorld(new Vector3Int(actX, actY, 0))))
                                {
                                    Utils.Spawn(crate, transform, target.GetCellCenterWorld(new Vector3Int(actX, actY, 0)));
                                }
                            } else if (game.GetRandInt(0, 2) == 0)
                            {
                                Utils.Spawn(crate, transform, target.GetCellCenterWorld(new Vector3Int(actX, actY, 0)));
                            } else
                            {
                                Utils.Spawn(bomb, transform, target.GetCellCenterWorld(new Vector3Int(actX, actY, 0)));
                            }
                            placed = true;
                        }
                    }       

                }
            }
        }
    }

    /// <summary>
    /// Spawns only when pos is at least 8 world units from the player's current position, and
    /// reports whether it did so callers can retry or fall back.
    /// </summary>
    bool SpawnTank(GameObject prefab, Transform parent, Vector3 pos)
    {
        Vector3 dir = pos - player.transform.position;
        if (dir.magnitude < 8)
        {
            return false;
        }
        Utils.Spawn(prefab, parent, pos);
        return true;

    }

    /// <summary>
    /// Looks for the first srcData index in 42..84 on both axes whose whole 5 by 5 neighbourhood is
    /// grass. isGood is set when any window cell is not grass, so !isGood means the window passed.
    /// On success playX/playY get the tilemap cell (index - 64).
    /// </summary>
    bool FindStartingPoint()
    {

        for (int x = mapSize / 2 - 22; x < mapSize / 2 + 21; x++)
        {
            for (int y = mapSize / 2 - 22; y < mapSize / 2 + 21; y++)
            {
                bool isGood = false;
                for (int i = -2; i <= 2; i++)
                {
                    for (int j = -2; j <= 2; j++)
                    {
                        if (srcData[x + i, y + j] != grassVal)
                        {
                            isGood = true;
                        }
                    }
                }
                if (!isGood)
                {
                    Debug.Log("FOUND");
                    playX = xc + x - mapSize / 2;
                    playY = yc + y - mapSize / 2;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Midpoint subdivision on a grid spaced step apart, with each new value offset randomly within
    /// plus or minus heightMapValues[idx]. First, points odd in x and even in y (in step units)
    /// take the mean of their x neighbours, and even-x odd-y points the mean of their y neighbours.
    /// Then odd-odd points average all four of those. Example: step 64 fills (64,0), (0,64),
    /// (128,64), (64,128), then (64,64).
    /// </summary>
    void DivideMap(int maxX, int maxY, int idx, int step)
    {
        float maxV = heightMapValues[idx];
        for (int x = 0; x <= maxX/ step; x++)
        {
            for (int y = 0; y <= maxY / step; y++)
            {
                if ((x % 2) == 1 && (y % 2) == 0)
                {
                    float v1 = newMap[(x - 1) * step, y * step] + newMap[(x + 1) * step, y * step];
                    v1 = v1 / 2 + game.GetRandFloat(-maxV, maxV);

                    newMap[x * step, y * step] = v1;
                }
                if ((x % 2) == 0 && (y % 2) == 1)
                {
                    float v1 = newMap[x * step, (y-1) * step] + newMap[x * step, (y + 1)*step];
                    v1 = v1 / 2 + game.GetRandFloat(-maxV, maxV);
                    newMap[x * step, y * step] = v1;
                }
            }
        }
        for (int x = 0; x <= maxX / step; x++)
        {
            for (int y = 0; y <= maxY / step; y++)
            {
                if ((x % 2) == 1 && (y % 2) == 1)
                {
                    float v1 = newMap[x * step, (y - 1) * step]
                        + newMap[x * step, (y + 1) * step]
                        + newMap[(x - 1) * step, y * step]
                        + newMap[(x + 1) * step, y * step];
                    v1 = v1 / 4 + game.GetRandFloat(-maxV, maxV);
                    newMap[x * step, y * step] = v1;
                }
            }
        }
        // At step 1 every point of the 129 by 129 grid other than the seeded corners has been
        // written.
        if (step == 1)
        {
            return;
        }
        step = step / 2;
        idx++;
        DivideMap(maxX, maxY, idx, step);
    }

    bool lmb = false;


    // Update is called once per frame
    void Update()
    {
        // UpdateMap runs first each frame.
        UpdateMap();
        if (curFireItem != null)
        {
            curFireItemTimer += Time.deltaTime;
            // After 3 seconds the dropped fire item blinks every 0.05 s; at 5 seconds it is
            // destroyed, and Unity then compares it equal to null, which ends this block.
            if (curFireItemTimer > 3)
            {
                curFireItem.SetActive(Utils.AlternateWithinTimer(curFireItemTimer,0.05f));
                if (curFireItemTimer > 5)
                {
                    GameObject.Destroy(curFireItem);
                }
            }
        }
    }
    public override void ButtonPressed()
    {
        base.ButtonPressed();
    }

    /// <summary>
    /// Per-frame player logic. tarPos starts at the current cell's world corner and is interpolated
    /// toward the destination during a step; finally the camera is centred on it, keeping its z,
    /// and the player is drawn a third of a unit off. Input, firing, pickups and new steps are
    /// handled only while standing.
    /// </summary>
    void UpdateMap()
    {

        Vector3 tarPos = target.CellToWorld(new Vector3Int(playX, playY));

        Vector3 curCam = cam.transform.position;

        hurtTimer -= Time.deltaTime;
        bool showPlayer = true;
        // While invulnerable the flash renderers blink every 0.05 s. For the first 1.5 of the 3
        // seconds the method returns here, so the player cannot move or fire and neither camera
        // nor player transform is updated.
        if (hurtTimer > 0)
        {
            showPlayer = Utils.AlternateWithinTimer(hurtTimer, 0.05f);
        }
        for (int i = 0; i < playerRenFlash.Length; i++)
        {
            playerRenFlash[i].enabled = showPlayer;
        }
        if (hurtTimer > 1.5f)
            return;
        timer += Time.deltaTime;
        fireTimer -= Time.deltaTime;

        // Holding fire locks faceState, so the player keeps shooting one way while walking
        // another; on release, facing snaps back to the movement direction.
        bool fired = InputManager.Instance.GetButton(game.mpPlayerNo);
        if (!fired)
            faceState = moveState;

        if (moveTrans > 0)
        {
            // A step takes 1/7 s. isInWater is set only at the end of a step onto water and
            // cleared at the start of a step off it, so only water-to-water steps run at the
            // slower 2/7 s.
            float spd = 7;
            if (isInWater)
                spd *= .5f;


            moveTrans = Mathf.Clamp01(moveTrans - Time.deltaTime * spd);
            // As moveTrans falls from 1 to 0, the lerp goes from the current cell's position to
            // the destination's.
            tarPos = Vector3.Lerp(
                target.CellToWorld(new Vector3Int(playXTarget, playYTarget)),
                tarPos,
                moveTrans);
            if (moveTrans <= 0)
            {
                playX = playXTarget;
                playY = playYTarget;

                // Clearing the cooldown on arrival allows a volley at every cell reached, even
                // though a 1/7 s step is shorter than the 0.25 s cooldown.
                fireTimer = 0;
                Tile curTile = (Tile)target.GetTile(new Vector3Int(playX, playY));
                // Arrival only ever sets isInWater; clearing it is done in MoveTo.
                if (canMoveTerrain.Contains(curTile.sprite))
                {
                    if (!isInWater && curTile.sprite == terrain[1])
                    {
                        isInWater = true;
                    }
                }
            }

        }
        if (moveTrans <= 0)
        {
            if (!isInWater && fireTimer <=0 && fired)
            {



                // Spawns 1 + numFires projectiles, each with time 0.4 and speed 10, placed a sixth
                // of a unit up and a quarter unit ahead in the facing direction; no volley starts
                // while in water.
                MonsterAttackFire[] fires = new MonsterAttackFire[1 + numFires];
                for (int i = 0; i < 1 + numFires; i++)
                {
                    GameObject sGO = Utils.Spawn(FireProjectile.gameObject, player.gameObject);
                    MonsterAttackFire s = sGO.GetComponent<MonsterAttackFire>();
                    InputManager.PlaySFX(monsterShot, false);
                    s.time = .4f;
                    s.speed = 10f;
                    switch (faceState)
                    {
                        case MoveState.Up:
                            s.dir = new Vector3(0, 1);
                            break;
                        case MoveState.Down:
                            s.dir = new Vector3(0, -1);
                            break;
                        case MoveState.Left:
                            s.dir = new Vector3(-1, 0);
                            break;
                        case MoveState.Right:
                            s.dir = new Vector3(1, 0);
                            break;
                    }
                    sGO.transform.position = sGO.transform.position
                        + new Vector3(0, 0.16666f, 0)
                        + s.dir * .25f;
                    fires[i] = s;
                }
                // With two projectiles both turn, by -25 and +25 degrees about Z; with three only
                // the outer two turn, by -33 and +33 degrees, and the middle keeps the facing
                // direction.
                if (numFires == 1)
                {
                    fires[0].dir = Quaternion.AngleAxis(-25f, new Vector3(0, 0, 1)) * fires[0].dir;
                    fires[1].dir = Quaternion.AngleAxis(25f, new Vector3(0, 0, 1)) * fires[1].dir;
                }
                if (numFires == 2)
                {
                    fires[0].dir = Quaternion.AngleAxis(-33f, new Vector3(0, 0, 1)) * fires[0].dir;
                    fires[2].dir = Quaternion.AngleAxis(33f, new Vector3(0, 0, 1)) * fires[2].dir;
                }

                fireTimer = .25f;
            }
            // Gathers colliders overlapping a 0.25-unit box at the player, passing 7 to
            // Utils.FindCollisions; hits are handled by component and by object name.
            Collider2D[] cols = Utils.FindCollisions(player.transform.position, new Vector2(.25f, .25f), 7);
            for (int i = 0; i < cols.Length; i++)
            {
                Collectable col = cols[i].gameObject.GetComponent<Collectable>();
                if (col != null)
                {
                    col.Collect(gameObject);   
                }
                // GameObject.Destroy takes effect at the end of the frame, so the object's
                // transform and name can still be read after the call.
                if (cols[i].gameObject.name.Contains("Bomb"))
                {
                    GameObject.Destroy(cols[i].gameObject);
                    Utils.Spawn(explosion, transform, cols[i].transform.position);
                    InputManager.PlayNoiseSFX(explode);
                    HurtPlayer();
                }
                if (cols[i].gameObject.name.Contains("AddFire"))
                {
                    GameObject.Destroy(cols[i].gameObject);
                    InputManager.PlayNoiseSFX(fireCollect);

                    // A name containing 3 gives two extra shots, one containing 2 gives one; the 2
                    // check runs last, so a name with both digits ends at 1.
                    if (cols[i].gameObject.name.Contains("3"))
                    {
                        numFires = 2;
                    }
                    if (cols[i].gameObject.name.Contains("2"))
                    {
                        numFires = 1;
                    }

                }

            }

            Vector2 nDir = InputManager.Instance.GetMovement(game.mpPlayerNo);

            // A stick change of more than 0.1 since the last standing frame counts as a new press.
            // The axis across the current movement is tried first, so pressing sideways while
            // walking up or down turns the corner, and the first successful MoveTo ends the
            // checks.
            if ((nDir - lastDir).magnitude > 0.1f)
            {
                if (moveState == MoveState.Down || moveState == MoveState.Up)
                {
                    bool val = false;
                    if (nDir.x<-.5f && !val)
                    {
                        val = MoveTo(-1, 0, MoveState.Left);
                    }
                    if (nDir.x > .5f && !val)
                    {
                        val = MoveTo(1, 0, MoveState.Right);
                    }
                    if (nDir.y < -.5f && !val)
                    {
                        val = MoveTo(0, -1, MoveState.Down);
                    }
                    if (nDir.y > .5f && !val)
                    {
                        val = MoveTo(0, 1, MoveState.Up);
                    }
                }
                else
                {
                    bool val = false;
                    if (nDir.y < -.5f && !val)
                    {
                        val = MoveTo(0, -1, MoveState.Down);
                    }
                    if (nDir.y > .5f && !val)
                    {
                        val = MoveTo(0, 1, MoveState.Up);
                    }
                    if (nDir.x < -.5f && !val)
                    {
                        val = MoveTo(-1, 0, MoveState.Left);
                    }
                    if (nDir.x > .5f && !val)
                    {
                        val = MoveTo(1, 0, MoveState.Right);
                    }
                }
            }
            else
            {
                // With steady input the player keeps stepping in moveState's direction or along a
                // pure-axis input. These checks are not chained, so a later successful MoveTo
                // replaces a destination set earlier in the same frame.
                if (nDir.magnitude > .1f)
                {
                    if ((nDir.y < -0.5f && Mathf.Abs(nDir.x) < 0.1f) || moveState == MoveState.Down)
                    {
                        MoveTo(0, -1, MoveState.Down);
                    }
                    if ((nDir.y > 0.5f && Mathf.Abs(nDir.x) < 0.1f) || moveState == MoveState.Up)
                    {
                        MoveTo(0, 1, MoveState.Up);
                    }
                    if ((nDir.x < -0.5f && Mathf.Abs(nDir.y) < 0.1f) || moveState == MoveState.Left)
                    {
                        MoveTo(-1, 0, MoveState.Left);
                    }
                    if ((nDir.x > 0.5f && Mathf.Abs(nDir.y) < 0.1f) || moveState == MoveState.Right)
                    {
                        MoveTo(1, 0, MoveState.Right);
                    }
                }
            }
            // Updated only while standing, so the change test compares against the input at the
            // previous standing frame.
            lastDir = nDir;
        }
        playerWater.SetActive(isInWater);
        // Firing overlays: the horizontal one for left and right, the vertical one for down, none
        // for up.
        switch (faceState)
        {
            case MoveState.Up:
                playerFiringH.SetActive(false);
                playerFiringV.SetActive(false);
                break;
            case MoveState.Down:
                playerFiringH.SetActive(false);
                playerFiringV.SetActive(fired);
                break;
            case MoveState.Left:
                playerFiringH.SetActive(fired);
                playerFiringV.SetActive(false);
                break;
            case MoveState.Right:
                playerFiringH.SetActive(fired);
                playerFiringV.SetActive(false);
                break;
        }


        if (moveTrans > 0)
        {

            // While stepping, the two walk frames alternate on timer; left uses the right-facing
            // frames mirrored by a -1 x scale.
            int i = Utils.AlternateWithinTimer(timer, .05f) ? 0 : 1;
            switch (faceState)
            {
                case MoveState.Up:
                    playerRen.sprite = playerSprites[4 + i];
                    break;
                case MoveState.Down:
                    playerRen.sprite = playerSprites[7 + i];
                    break;
                case MoveState.Left:
                    player.transform.localScale = new Vector3(-1, 1, 1);
                    playerRen.sprite = playerSprites[1 + i];
                    break;
                case MoveState.Right:
                    player.transform.localScale = new Vector3(1, 1, 1);
                    playerRen.sprite = playerSprites[1 + i];
                    break;
            }
        } else
        {
            switch (faceState)
            {

                case MoveState.Up:
                    playerRen.sprite = playerSprites[3];
                    break;
                case MoveState.Down:
                    playerRen.sprite = playerSprites[6];
                    break;
                case MoveState.Left:
                    player.transform.localScale = new Vector3(-1, 1, 1);
                    playerRen.sprite = playerSprites[0];
                    break;
                case MoveState.Right:
                    player.transform.localScale = new Vector3(1, 1, 1);
                    playerRen.sprite = playerSprites[0];
                    break;
            }
        }
        curCam.x = tarPos.x;
        curCam.y = tarPos.y;
        cam.transform.position = curCam;
        player.transform.position = tarPos + new Vector3(0.333333f, 0.333333f, 0);
    }

    /// <summary>
    /// Tries to start a one-cell step by (xs, ys). The destination needs a sprite in canMoveTerrain
    /// and no collider in a 0.1-unit box at its centre, passing 9 to Utils.FindCollisions. On
    /// success it sets the target cell, moveTrans = 1 and moveState, and clears isInWater when
    /// leaving water. On failure the player still turns toward ms, except that faceState is kept
    /// while fire is held.
    /// </summary>
    bool MoveTo(int xs, int ys, MoveState ms)
    {
        Tile t = (Tile)target.GetTile(new Vector3Int(playX + xs, playY + ys));
        Collider2D[] c = Utils.FindCollisions(target.GetCellCenterWorld(new Vector3Int(playX + xs, playY + ys)), new Vector2(.1f, .1f), 9);
        
        if (canMoveTerrain.Contains(t.sprite) && c.Length == 0)
        {


            if (isInWater && t.sprite != terrain[1])
            {
                isInWater = false;
            }
            moveTrans = 1;
            playXTarget = playX + xs;
            playYTarget = playY + ys;
            moveState = ms;
            return true;
        }
        else
        {
            if (!InputManager.Instance.GetButton(game.mpPlayerNo))
            {
                faceState = ms;
                moveState = ms;
            } else
            {
                moveState = ms;
            }
        }
        return false;
    }
}
