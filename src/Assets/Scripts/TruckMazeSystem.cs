/*
 * Runs a grid-based truck maze: it builds a random road network on a Tilemap, then each frame
 * moves the player truck cell by cell, drives the enemy trucks, fires timed missiles and resolves
 * pickups and crashes. Start or SetupArcadeGame pick a map half-size and call GenerateMap, which
 * paints tiles, joins cut-off roads through CleanupMap and TraverseMap, refills verifyMap and
 * places boost pads, collectables, a giant collectable and enemies before swapping in shaped road
 * sprites. verifyMap is the shared road grid, indexed by cell plus areaSize: a 1 marks a road cell
 * enemies may enter, and DeadEndCheck writes 2 along dead-end spurs so enemies avoid them. Update
 * calls UpdatePlayer, then UpdateEnemies, then steps the side-missile state machine, and
 * invincible, flashingTimer and collisionTimer together decide who is hurt in each crash.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.Tilemaps;


public class TruckMazeSystem : MonoBehaviour {
    /// <summary>
    /// Heading of a truck; in cell coordinates Up is +y and Right is +x.
    /// </summary>
    public enum MoveState {
        Up,
        Left,
        Right,
        Down
    }
    /// <summary>
    /// Per-enemy state: x and y are its committed cell, move its heading, trans the 0-to-1 progress
    /// toward the next cell, and collisionTimer the seconds left of its knocked-out blink.
    /// </summary>
    public class EnemyStorage {
        public int x;
        public int y;
        public SpriteRenderer ren;
        public MoveState move;
        public float trans;
        public float collisionTimer;
    }
    /// <summary>
    /// Supplies the sub-game number, the player number and every random roll used here through
    /// GetRandInt.
    /// </summary>
    public Game game;
    public Tilemap source;
    public Tilemap sourceAnim;
    public Camera cam;
    public Transform player;
    public SpriteRenderer playerRen;
    public GameObject enemy;
    public GameObject collisionExplosion;
    public GameObject explosion;
    public Sprite[] playerTruck;
    public Sprite[] enemyTruck;
    public Sprite[] roads;
    public Sprite[] buildingsSubgame0;
    public Sprite[] buildingsSubgame1;
    public Sprite[] buildingsSubgame2;
    public Sprite[] water;
    /// <summary>
    /// Half-width of the tile area: cells run from -32 to 31 on both axes, and verifyMap adds 32 to
    /// a cell coordinate to get its index.
    /// </summary>
    const int areaSize = 32;

    public GameObject collectable;
    public GameObject starCollectable;
    public GameObject pinballStarCollectable;
    public GameObject boostH;
    public GameObject boostV;
    public GameObject bigCollectable;
    public GameObject giantCollectable;
    /// <summary>
    /// Parent of spawned collectables, boost pads, enemies and crash explosions; SetupArcadeGame
    /// destroys its children before building a new map.
    /// </summary>
    public Transform baseCollectable;
    /// <summary>
    /// playX and playY are the cell the player last settled on; playXTarget and playYTarget are the
    /// cell it is heading to while moveTrans falls from 1 to 0.
    /// </summary>
    private int playX;
    private int playY;
    private int playXTarget;
    private int playYTarget;
    private float moveTrans;
    /// <summary>
    /// Seconds of invincibility left; Invincible() sets 5, boosting keeps it topped up, and any
    /// value above zero shields the player and turns enemy and missile hits into points.
    /// </summary>
    private float invincible;
    /// <summary>
    /// 65 by 65, so a neighbour lookup one past index 63 still lands inside the array.
    /// </summary>
    private int[,] verifyMap = new int[65,65];
    
    /// <summary>
    /// Every road sprite, including the shaped variants and roads[7] for crushed buildings; MoveTo
    /// lets the truck enter only tiles whose sprite is in this list.
    /// </summary>
    private List<Sprite> driveableSprites;
    public bool IsBossBattle;

    public Boss2Missile BossMissle;
    public AudioClip MissileShootSFX;
    public AudioClip WarningDing;
    public AudioClip BoostSFX;
    public AudioClip PinballBounceSFX;
    public AudioClip destroySFX;
    public GameObject dog;

    public GameObject missileLeft;
    public GameObject missileRight;
    public GameObject missileUp;
    public GameObject missileDown;
    public GameObject missileWarning;
    /// <summary>
    /// Countdown to the next Boss2Missile shot in UpdateMissiles; missileIdx counts shots within
    /// the current volley of three.
    /// </summary>
    float missileTimer;
    int missileIdx;
    bool boosting;

    /// <summary>
    /// Building sprites of the current sub-game; index 0 is the placeholder GenerateMap tests for,
    /// and any index may be picked when the map is dressed.
    /// </summary>
    private Sprite[] buildingsSmall;
    /// <summary>
    /// Picks the map half-size and missile settings from the sub-game and the 1-based level, then
    /// builds the map. Example: sub-game 0 at level 12 uses size 17 and side missiles every 5 s
    /// with a 1.5 s warning, while a boss battle overrides the size to 10.
    /// </summary>
    private void Start() {
        int size = 21;
        int level = InputManager.Instance.GetGameplaylevelIndex() + 1;
        switch(game.subGameNo) {
        case 0:
            buildingsSmall = buildingsSubgame0;
            size = 17;
            break;
        case 1:
            buildingsSmall = buildingsSubgame1;
            break;
        case 2:
            buildingsSmall = buildingsSubgame2;
            size = 14;
            missileTimer = 4.0f;
            // Below level 12 the volley timer is pushed a million seconds out, so sub-game 2 fires
            // no Boss2Missile volleys in practice.
            if(level < 12) {
                missileTimer = 1000000.0f;
            }
            break;
        }
        Debug.Log("SETUP");
        moveState = MoveState.Right;
        driveableSprites = new List<Sprite>();
        driveableSprites.AddRange(roads);
        // CleanupMap flood-fills from playX, playY, so the start cell is set before GenerateMap
        // runs; the origin is an even lattice cell and so always road.
        playX = 0;
        playY = 0;
        if(IsBossBattle) {
            size = 10;
            gameMissileTimer = 15.0f;
            gameMissileWarning = 2.0f;
            gameMissileSpeed = 1.0f;
        } else {
            // Later tiers overwrite earlier ones, so only the highest tier reached applies; below
            // level 7 gameMissileTimer stays zero and the missile state machine in Update never
            // starts, since it only counts down a positive timer.
            if(game.subGameNo < 2) {
                if(level >= 7) {
                    gameMissileTimer = 15.0f;
                    gameMissileWarning = 2.0f;
                    gameMissileSpeed = 1.0f;
                }
                if(level >= 12) {
                    gameMissileTimer = 5.0f;
                    gameMissileWarning = 1.5f;
                    gameMissileSpeed = 1.5f;
                }
                if(level >= 17) {
                    gameMissileTimer = 1.0f;
                    gameMissileWarning = 1.0f;
                    gameMissileSpeed = 2.0f;
                }
            }
        }

        // A rare roll places the hidden dog at column -26 or 26, outside the playable area, on a
        // random row; Update shows it once the player comes within 6 units.
        if(game.GetRandInt(0,30, 8) == 7) {
            dogTimer = 1.0f;
            dog.transform.position = source.CellToWorld(new Vector3Int((game.GetRandInt(0, 2, 11) == 0) ? - 26 : 26, game.GetRandInt(-size, size, 12), 0));
        }

        GenerateMap(size);
    }

    /// <summary>
    /// Builds the level for half-size bounds in a fixed order, because each step reads what the one
    /// before wrote: tiles, CleanupMap, verifyMap refill, boost pads, collectables with
    /// DeadEndCheck, enemies, and last the shaped road sprites. Every step before the last compares
    /// against roads[0], so the sprite swap has to come at the end.
    /// </summary>
    private void GenerateMap(int bounds) {
        for (int i = -areaSize; i < areaSize; i++) {
            for (int j = -areaSize; j < areaSize; j++) {
                // Each cell gets its own Tile instance, so later passes can change one cell's
                // sprite in place without touching any other cell.
                Tile til = ScriptableObject.CreateInstance<Tile>();
                // Beyond bounds+1 is open water, the ring at exactly bounds+1 uses the second
                // water sprite, and inside is a lattice: even/even cells are road, odd/odd cells
                // buildings, and mixed cells between them road or building by a random roll.
                // Example with bounds 10: (11, 4) is water[1], (12, 4) water[0], (3, 3) a
                // building.
                if(i < -bounds - 1 || i > bounds + 1 || j < -bounds - 1 || j > bounds + 1) {
                    til.sprite = water[0];
                } else if (i < -bounds || i > bounds || j < -bounds || j > bounds) {
                    til.sprite = water[1];
                } else if (i % 2 == 0 && j % 2 == 0) {
                    til.sprite = roads[0];
                } else if (i % 2 != 0 && j % 2 == 0) {
                    if(game.GetRandInt(0, 3, -1) > 0) {
                        til.sprite = roads[0];
                    } else {
                        til.sprite = buildingsSmall[0];
                    }
                } else if (i % 2 == 0 && j % 2 != 0) {
                    if (game.GetRandInt(0, 3, -1) > 0) {
                        til.sprite = roads[0];
                    } else {
                        til.sprite = buildingsSmall[0];
                    }
                } else {
                    til.sprite = buildingsSmall[0];
                }
                source.SetTile(new Vector3Int(i, j, 0), til);
            }
        }
        // CleanupMap uses verifyMap as its visited grid, so verifyMap only holds road data after
        // the reset and refill that follow.
        CleanupMap();
        for (int i = 0; i < 65; i++) {
            for (int j = 0; j < 65; j++) {
                verifyMap[i, j] = 0;
            }
        }
        // Afterwards verifyMap holds 1 on every plain road cell and 0 elsewhere; the == 0 test
        // never blocks because the array was just cleared.
        for (int i = -areaSize; i < areaSize; i++) {
            for (int j = -areaSize; j < areaSize; j++) {
                Tile til = (Tile)source.GetTile(new Vector3Int(i, j, 0));
                if (til != null && til.sprite == roads[0]) {
                    if (verifyMap[i + areaSize, j + areaSize] == 0) {
                        verifyMap[i + areaSize, j + areaSize] = 1;
                    }
                }
            }
        }
        // A random corner of the area; the dead end nearest to it in Manhattan distance later
        // receives the giant collectable.
        Vector3Int boosterPosition = new Vector3Int(
            game.GetRandInt(0, 2, -1) == 0 ? -areaSize : areaSize,
            game.GetRandInt(0, 2, -1) == 0 ? -areaSize : areaSize,
            0
        );
        // Sentinel for no candidate yet, since every Manhattan distance on this grid is far below
        // 10000.
        int boosterDist = 10000;
        Vector3 bestCoord = Vector3.zero;
        GameObject bestObj = null;
        // Cells holding boost pads, encoded as x + y * 10000 so the collectable pass can skip
        // them; the code is unique because x stays within -32..31.
        List<int> islandList = new List<int>();

        // Sub-game 1 only: every straight run of more than 12 road cells gets a boost pad next to
        // each end that meets a junction, pointing back along the run.
        if (game.subGameNo == 1) {
            for (int j = -areaSize; j < areaSize; j++) {
                int length = 0;
                // A run ends at the first non-road cell i, so its last road cell is i-1 and its
                // first is i-length.
                for (int i = -areaSize; i < areaSize; i++) {
                    Tile til = (Tile)source.GetTile(new Vector3Int(i, j, 0));
                    if (til != null && til.sprite == roads[0]) {
                        length++;
                    } else {
                        // Example: road from x=-10 to x=4 ends at i=5 with length 15; the end
                        // junction is tested at 4 and its pad goes on 3, the start junction at -10
                        // and its pad on -9.
                        if (length > 12) {
                            int k = i - 1;
                            Tile tilUp = (Tile)source.GetTile(new Vector3Int(k, j + 1, 0));
                            Tile tilDown = (Tile)source.GetTile(new Vector3Int(k, j - 1, 0));
                            if (tilUp.sprite == roads[0] || tilDown.sprite == roads[0]) {
                                islandList.Add((i - 2) + j * 10000);
                                Vector3 cell = source.CellToWorld(new Vector3Int(i - 2, j, 0)) + new Vector3(0.33333f, 0.3333f, 0);
                                GameObject obj = Utils.Spawn(boostH, baseCollectable, cell);
                                // Flipped on x so the check in UpdatePlayer fires this pad only
                                // for a truck heading Left, back along the run; the pad at the
                                // start keeps the prefab's scale.
                                obj.transform.localScale = new Vector3(-1, 1, 1);
                            }
                            k = i - (length - 1) - 1;
                            tilUp = (Tile)source.GetTile(new Vector3Int(k, j + 1, 0));
                            tilDown = (Tile)source.GetTile(new Vector3Int(k, j - 1, 0));
                            if (tilUp.sprite == roads[0] || tilDown.sprite == roads[0]) {
                                islandList.Add((k + 1) + j * 10000);
                                Vector3 cell = source.CellToWorld(new Vector3Int(k + 1, j, 0)) + new Vector3(0.33333f, 0.3333f, 0);
                                Utils.Spawn(boostH, baseCollectable, cell);
                            }
                        }
                        length = 0;
                    }
                }
            }
            // Same scan down each column with vertical pads; the pad near the top end gets a
            // negative x scale, so it fires for a truck heading Down.
            for (int i = -areaSize; i < areaSize; i++) {
                int length = 0;
                for (int j = -areaSize; j < areaSize; j++) {
                    Tile til = (Tile)source.GetTile(new Vector3Int(i, j, 0));
                    if (til != null && til.sprite == roads[0]) {
                        length++;
                    } else {
                        if (length > 12) {
                            int k = j - 1;
                            Tile tilUp = (Tile)source.GetTile(new Vector3Int(i + 1, k, 0));
                            Tile tilDown = (Tile)source.GetTile(new Vector3Int(i - 1, k, 0));
                            if (tilUp.sprite == roads[0] || tilDown.sprite == roads[0]) {
                                islandList.Add(i + (j - 2) * 10000);
                                Vector3 cell = source.CellToWorld(new Vector3Int(i, j - 2, 0)) + new Vector3(0.33333f, 0.3333f, 0);
                                GameObject obj = Utils.Spawn(boostV, baseCollectable, cell);
                                obj.transform.rotation = boostV.transform.rotation;
                                obj.transform.localScale = new Vector3(-1, -1, 1);
                            }
                            k = j - (length - 1) - 1;
                            tilUp = (Tile)source.GetTile(new Vector3Int(i + 1, k, 0));
                            tilDown = (Tile)source.GetTile(new Vector3Int(i - 1, k, 0));
                            if (tilUp.sprite == roads[0] || tilDown.sprite == roads[0]) {
                                islandList.Add(i + (k + 1) * 10000);
                                Vector3 cell = source.CellToWorld(new Vector3Int(i, k + 1, 0)) + new Vector3(0.33333f, 0.3333f, 0);
                                GameObject obj = Utils.Spawn(boostV, baseCollectable, cell);
                                obj.transform.rotation = boostV.transform.rotation;
                            }
                        }
                        length = 0;
                    }
                }
            }
        }


        // Places collectables on every road cell except the player's start at the origin, choosing
        // the kind from how many road neighbours the cell has.
        for (int i = -areaSize; i < areaSize; i++) {
            for (int j = -areaSize; j < areaSize; j++) {
                Tile til = (Tile)source.GetTile(new Vector3Int(i, j, 0));
                if (til != null && til.sprite == roads[0]) {
                    if (i != 0 || j != 0) {
                        // Counts plain road tiles on the four sides; this reads the tilemap, not
                        // verifyMap, so spurs already marked by DeadEndCheck still count.
                        int neighbor = 0;
                        neighbor +=((Tile)source.GetTile(new Vector3Int(i + 1, j, 0))).sprite == roads[0] ? 1 : 0;
                        neighbor +=((Tile)source.GetTile(new Vector3Int(i - 1, j, 0))).sprite == roads[0] ? 1 : 0;
                        neighbor +=((Tile)source.GetTile(new Vector3Int(i, j - 1, 0))).sprite == roads[0] ? 1 : 0;
                        neighbor +=((Tile)source.GetTile(new Vector3Int(i, j + 1, 0))).sprite == roads[0] ? 1 : 0;
                        GameObject prefab = collectable;
                        bool foundLocation = false;
                        // In a boss battle only star pickups (or their per-sub-game replacements)
                        // are placed, and only on dead ends, because validSpace starts false there
                        // and only the star branches set it.
                        bool validSpace = (IsBossBattle == false);
                        // Dead end. A first roll of zero picks a special prize; otherwise, outside
                        // boss battles, the cell keeps the plain prefab and competes to be nearest
                        // the booster corner.
                        if (neighbor == 1) {
                            if(game.GetRandInt(0,3,-1) == 0) {
                                if (game.GetRandInt(0, 3, -1) == 0) {
                                    prefab = starCollectable;
                                    validSpace = true;
                                } else if(IsBossBattle == true) {
                                    prefab = starCollectable;
                                    validSpace = true;
                                } else if (game.subGameNo == 2 && game.GetRandInt(0, 2, -1) == 0) {
                                    prefab = starCollectable;
                                } else {
                                    prefab = bigCollectable;
                                }
                            } else if (IsBossBattle == true) {
                                if(game.GetRandInt(0, 3, -1) == 0) {
                                    prefab = starCollectable;
                                    validSpace = true;
                                }
                            } else {
                                int dist = Mathf.Abs(boosterPosition.x - i) + Mathf.Abs(boosterPosition.y - j);
                                if (dist < boosterDist) {
                                    bestCoord = source.CellToWorld(new Vector3Int(i, j, 0)) + new Vector3(0.33333f, 0.3333f, 0);
                                    boosterDist = dist;
                                    foundLocation = true;
                                }
                            }
                            // Sub-game 2 swaps stars for the pinball star and sub-game 1 turns
                            // them into big collectables.
                            if(game.subGameNo == 2 && prefab == starCollectable) {
                                prefab = pinballStarCollectable;
                            } else if(game.subGameNo == 1 && prefab == starCollectable) {
                                prefab = bigCollectable;
                            }
                            // Marks this spur in verifyMap as 2, so enemies, which only step onto
                            // cells equal to 1, never drive into it.
                            DeadEndCheck(i + areaSize, j + areaSize);
                        }
                        // Cells with no road neighbour get nothing, and boost-pad cells are
                        // skipped so the pad stands alone.
                        if(neighbor >= 1 && validSpace == true) {
                            Vector3 coordinate = source.CellToWorld(new Vector3Int(i, j, 0));
                            coordinate += new Vector3(0.33333f, 0.3333f, 0);
                            if(islandList.Contains(i + j*10000) == false) {
                                GameObject obj =  Utils.Spawn(prefab, baseCollectable, coordinate);
                                // Only a cell that just became the best candidate records its
                                // object, so bestObj ends as the one spawned on the closest dead
                                // end, if that cell spawned anything.
                                if (foundLocation == true) {
                                    bestObj = obj;
                                }
                            }
                        }
                    }
                }
            }
        }
        // The plain collectable on the winning dead end is replaced by the giant one; bestCoord is
        // only meaningful once boosterDist has dropped below the sentinel.
        if (boosterDist < 10000 && IsBossBattle == false) {
            if(bestObj != null) {
                Destroy(bestObj);
            }
            Utils.Spawn(giantCollectable, baseCollectable, bestCoord);
        }

        // Boss battle: one enemy on a random even cell that enemies may use (verifyMap 1) and that
        // lies more than 8 cells from the origin on some axis; the loop keeps rolling until such a
        // cell turns up.
        if (IsBossBattle == true) {
            bool found = false;
            while (found == false) {
                int x = game.GetRandInt(-areaSize/2, areaSize/2, -1)*2;
                int y = game.GetRandInt(-areaSize/2, areaSize/2, -1)*2;
                if (verifyMap[areaSize + x, areaSize + y] == 1) {
                    if (Mathf.Abs(x) > 8 || Mathf.Abs(y) > 8) {
                        Vector3 coordinate = source.CellToWorld(new Vector3Int(x, y, 0));
                        coordinate += new Vector3(0.33333f, 0.3333f, 0);
                        EnemyStorage enemyStorage = new EnemyStorage();
                        enemyStorage.x = x;
                        enemyStorage.y = y;
                        enemyStorage.ren = Utils.Spawn(enemy, baseCollectable, coordinate).GetComponent<SpriteRenderer>();
                        FindNewEneDirection(enemyStorage, Vector3.zero);
                        enemies.Add(enemyStorage);
                        found = true;
                    }
                }
            }
        } else {
            // Normal play: the area is cut into 8-by-8 blocks with x and y taking -32, -24 ... 16,
            // which is 49 blocks, and each block gets at most one enemy after up to 12 random
            // tries on its even cells.
            for (int i = 8, x = -areaSize; x < areaSize - i; x += i) {
                for (int y = -areaSize; y < areaSize - i; y += i) {
                    for (int j = 0; j < 12; j++) {
                        int px = game.GetRandInt(0, i/2, -1)*2;
                        int py = game.GetRandInt(0, i/2, -1)*2;
                        if (verifyMap[x + areaSize + px, y + areaSize + py] == 1) {
                            // Keeps enemies away from the start: a cell is accepted only if it is
                            // more than 8 cells from the origin on x or on y.
                            if (Mathf.Abs(x + px) > 8 || Mathf.Abs(y + py) > 8) {
                                Vector3 coordinate = source.CellToWorld(new Vector3Int(x + px, y + py, 0));
                                coordinate += new Vector3(0.33333f, 0.3333f, 0);
                                EnemyStorage enemyStorage = new EnemyStorage();
                                enemyStorage.x = x + px;
                                enemyStorage.y = y + py;
                                enemyStorage.ren = Utils.Spawn(enemy, baseCollectable, coordinate).GetComponent<SpriteRenderer>();
                                // A zero direction lets FindNewEneDirection choose any open side,
                                // since no move counts as a reversal.
                                FindNewEneDirection(enemyStorage, Vector3.zero);
                                enemies.Add(enemyStorage);
                                break;
                            }
                        }
                    }
                }
            }
        }

        // Dresses the map: plain road cells get a straight or corner sprite from their verifyMap
        // neighbours (any value above 0, so spurs count), and placeholder buildings get a random
        // building sprite; junctions and dead ends keep roads[0].
        for (int x = -areaSize + 5; x < areaSize - 5; x++) {
            for (int y = areaSize + 5; y > -areaSize + 5; y--) {
                Tile til = (Tile)source.GetTile(new Vector3Int(x, y, 0));
                if(til != null) {
                    if (til.sprite == roads[0]) {
                        // Example: road only to the left and right gives roads[1]; road only above
                        // and to the right gives roads[3].
                        bool up = verifyMap[x + areaSize, y + areaSize + 1] > 0;
                        bool down = verifyMap[x + areaSize, y + areaSize - 1] > 0;
                        bool left = verifyMap[x + areaSize - 1, y + areaSize] > 0;
                        bool right = verifyMap[x + areaSize + 1, y + areaSize] > 0;
                        if ((up == false && down == false) && left == true && right == true) {
                            til.sprite = roads[1];
                        }
                        if (up == true && down == true && left == false && right == false) {
                            til.sprite = roads[2];
                        }
                        if ((up == true && down == false && left == false) && right == true) {
                            til.sprite = roads[3];
                        }
                        if (up == true && down == false && left == true && right == false) {
                            til.sprite = roads[4];
                        }
                        if (up == false && down == true && left == false && right == true) {
                            til.sprite = roads[5];
                        }
                        if (up == false && down == true && left == true && right == false) {
                            til.sprite = roads[6];
                        }
                    } else if (til.sprite == buildingsSmall[0]) {
                        til.sprite = buildingsSmall[game.GetRandInt(0, buildingsSmall.Length, -1)];
                    }
                }
            }
        }
        // Tile sprites were changed in place rather than through SetTile, so the whole map is
        // refreshed to redraw them.
        source.RefreshAllTiles();
    }
    /// <summary>
    /// Disables Update, freezing the player, enemies and missiles when the arcade clock runs out.
    /// </summary>
    public void ArcadeTimeOver() {
        enabled = false;
    }
    /// <summary>
    /// Resets this system for an arcade round: param1 is the map half-size, param2 the bag quota
    /// shown on screen and stored in ArcadeBase.Quantity, and param3 the side-missile interval.
    /// </summary>
    public void SetupArcadeGame(GeneralArcade.SetupGamePackage package) {
        player = package.player.transform;
        playerRen = player.GetComponent<SpriteRenderer>();
        source.ClearAllTiles();
        enemies = new List<EnemyStorage>();

        package.generalArcade.additionalText1.text = "QUOTA: " + package.param2.ToString() + " BAGS";
        // Removes the previous round's pickups, pads, enemies and explosions, which all sit under
        // baseCollectable.
        foreach (Transform trans in baseCollectable) {
            Destroy(trans.gameObject);
        }
        game.SetSubgame(package.levelIdx);
        int generateSize = package.param1;

        switch (package.levelIdx) {
        case 0:
            buildingsSmall = buildingsSubgame0;
            break;
        case 1:
            buildingsSmall = buildingsSubgame1;
            break;
        case 2:
            buildingsSmall = buildingsSubgame2;
            break;
        }
        
        moveState = MoveState.Right;
        // Same start cell as Start; the fill in CleanupMap begins here.
        playX = 0;
        playY = 0;
        playXTarget = 0;
        playYTarget = 0;
        moveTrans = 0;
        invincible = 0;
        flashingTimer = 0;
        boosting = false;
        GetComponent<Game>().SwitchMusicState(Game.MusicMode.Normal);
        ArcadeBase.Quantity = package.param2;
        // Zero or less pushes both missile timers a million seconds out, so no missiles come
        // during the round.
        if (package.param3 <= 0) {
            missileTimer =  1000000.0f;
            gameMissileTimer = 1000000.0f;
        } else {
            missileTimer = package.param3;
            gameMissileTimer = package.param3;
        }
        GenerateMap(generateSize);
    }

    /// <summary>
    /// Performs a deadend check run-through.
    /// </summary>
    /// <param name="i">The x-axis.</param>
    /// <param name="j">The y-axis.</param>
    private void DeadEndCheck(int i, int j) {
        // i and j are verifyMap indexes (cell plus areaSize), not cell coordinates. With exactly
        // one neighbour still equal to 1, the cell becomes 2 and the walk moves into that
        // neighbour, whose own count now excludes this cell; it stops at the first cell with two
        // or more, so a corridor from a dead end back to its junction ends up all 2s.
        int neighbor = 0;
        if (verifyMap[i - 1, j] == 1) {
            neighbor++;
        }
        if (verifyMap[i + 1, j] == 1) {
            neighbor++;
        }
        if (verifyMap[i, j - 1] == 1) {
            neighbor++;
        }
        if (verifyMap[i, j + 1] == 1) {
            neighbor++;
        }
        if (neighbor == 1) {
            verifyMap[i, j] = 2;
            if (verifyMap[i - 1, j] == 1) {
                DeadEndCheck(i - 1, j);
            } else if (verifyMap[i + 1, j] == 1) {
                DeadEndCheck(i + 1, j);
            } else if (verifyMap[i, j - 1] == 1) {
                DeadEndCheck(i, j - 1);
            } else if (verifyMap[i, j + 1] == 1) {
                DeadEndCheck(i, j + 1);
            }
        }
    }
    /// <summary>
    /// Joins road islands to the region reachable from the player for up to 20 rounds: flood-fill
    /// from the player cell, then for each unreached lattice road cell open the connector toward
    /// any lattice neighbour two steps away that the fill reached. It returns as soon as one fill
    /// reaches every lattice road cell.
    /// </summary>
    private void CleanupMap() {
        for (int k = 0; k < 20; k++) {
            for (int i = 0; i < 65; i++) {
                for (int j = 0; j < 65; j++) {
                    verifyMap[i, j] = 0;
                }
            }
            // TraverseMap marks every cell it visits with 1, including the building or water cell
            // where it stops, so nonzero means visited rather than road.
            TraverseMap(playX, playY);
            int count = 0;
            // Only even offsets are checked, which are the lattice cells; here j is the x index
            // and i the y index.
            for (int j = 0; j < 64; j += 2) {
                for (int i = 0; i < 64; i += 2) {
                    Tile til = (Tile)source.GetTile(new Vector3Int(j - areaSize, i - areaSize, 0));
                    if (til != null && til.sprite == roads[0]) {
                        if (verifyMap[j, i] == 0) {
                            count++;
                            if(verifyMap[j + 2, i] != 0) {
                                Tile til2 = (Tile)source.GetTile(new Vector3Int(j - areaSize + 1, i - areaSize, 0));
                                // The connector keeps its Tile instance and only its sprite
                                // changes, which is why a refresh follows.
                                til2.sprite = roads[0];
                            }
                            if (verifyMap[j - 2, i] != 0) {
                                Tile til2 = (Tile)source.GetTile(new Vector3Int(j - areaSize - 1, i - areaSize, 0));
                                til2.sprite = roads[0];
                            }
                            if (verifyMap[j , i + 2] != 0) {
                                Tile til2 = (Tile)source.GetTile(new Vector3Int(j - areaSize, i - areaSize + 1, 0));
                                til2.sprite = roads[0];
                            }
                            if (verifyMap[j, i - 2] != 0) {
                                Tile til2 = (Tile)source.GetTile(new Vector3Int(j - areaSize, i - areaSize - 1, 0));
                                til2.sprite = roads[0];
                            }
                        }
                    }
                }
            }
            if (count == 0) {
                source.RefreshAllTiles();
                return;
            }
        }
        source.RefreshAllTiles();
    }
    /// <summary>
    /// Recursive four-way flood fill from cell (x, y) over plain road tiles, counting the road
    /// cells newly reached. A cell is marked before its tile is tested, so marks spread one cell
    /// past the road edge, and cells outside the 64-cell area are ignored.
    /// </summary>
    private int TraverseMap(int x, int y) {
        if (x + areaSize < 0 || y + areaSize < 0 || x + areaSize >= 64 || y + areaSize >= 64) {
            return 0;
        } else {
            if (verifyMap[x + areaSize, y + areaSize] > 0) {
                return 0;
            }
            verifyMap[x + areaSize, y + areaSize] = 1;

            Tile til = (Tile)source.GetTile(new Vector3Int(x, y, 0));
            if (til == null || til.sprite != roads[0]) {
                return 0;
            }
            return 1 + TraverseMap(x - 1, y) + TraverseMap(x + 1, y) + TraverseMap(x, y - 1) + TraverseMap(x, y + 1);
        }
    }
    
    /// <summary>
    /// Runs the player step first, so enemy steering and missile placement in the same frame use
    /// the player's new position and cell.
    /// </summary>
    private void Update() {
        UpdatePlayer();
        UpdateEnemies();

        if (IsBossBattle == true) {
            BossGameSystem.invisMusic = invincible > 0.0f;
        }

        // dogTimer above zero means the dog was placed in Start and is still hidden; revealing it
        // zeroes the timer so this runs once.
        if (dogTimer > 0) {
            if(dog != null) {
                if((dog.transform.position - player.transform.position).magnitude < 6.0f) {
                    dog.gameObject.SetActive(true);
                    dogTimer = 0.0f;
                }
            }
        }

        // Side-missile state machine on gameMissileIdx: 0 waits, 5 and 6 flash a warning right or
        // left of the player, 7 and 8 below or above, then subtracting 4 launches the matching
        // missile as states 1 to 4. Example: state 5 puts the warning warningw to the right and
        // becomes state 1, which sends missileLeft leftward from just beyond the warning.
        float extend = 0.5f;
        switch (gameMissileIdx) {
        case 0:
            // Only a positive timer counts down, so a timer of zero leaves missiles off.
            if (gameMissileTimer > 0) {
                gameMissileTimer -= Time.deltaTime;
                if (gameMissileTimer <= 0) {
                    // The warning phase reuses gameMissileTimer for the warning length; the roll
                    // of 5 to 8 picks side and axis.
                    gameMissileTimer = gameMissileWarning;
                    gameMissileIdx = game.GetRandInt(1, 5, -1) + 4;
                    gameMissileOn = true;
                }
            }
            break;
        case 5:
        case 6:
            Vector3 warningPosH = player.transform.position;
            warningPosH.y = player.transform.position.y;
            warningPosH.x = player.transform.position.x + (gameMissileIdx == 5 ? warningw : -warningw);
            missileWarning.transform.position = warningPosH;
            gameMissileTimer -= Time.deltaTime;
            bool wasOn = missileWarning.activeSelf;
            // Blinks the warning marker as the timer runs down and rings each time the marker
            // turns back on.
            missileWarning.SetActive(Utils.AlternateWithinTimer(gameMissileTimer, 0.2f));
            if (missileWarning.activeSelf == true && wasOn == false) {
                InputManager.PlaySFX(WarningDing, true);
            }
            // The launch point is the warning position on this last frame, pushed out by extend so
            // the missile starts beyond the marker. The timer is left slightly below zero and
            // becomes the missile's growing speed factor in UpdateMissile.
            if (gameMissileTimer < 0) {
                missileWarning.SetActive(false);
                gameMissileIdx = gameMissileIdx - 4;
                missileRight.transform.position = warningPosH - new Vector3(extend, 0);
                missileLeft.transform.position = warningPosH + new Vector3(extend, 0);
                InputManager.PlayNoiseSFX(MissileShootSFX);
            }
            break;
        case 7:
        case 8:
            Vector3 warningPosV = player.transform.position;
            warningPosV.x = player.transform.position.x;
            warningPosV.y = player.transform.position.y + (gameMissileIdx == 7 ? -warningh : warninght);
            missileWarning.transform.position = warningPosV;
            gameMissileTimer -= Time.deltaTime;
            bool wasActive = missileWarning.activeSelf;
            missileWarning.SetActive(Utils.AlternateWithinTimer(gameMissileTimer, 0.2f));
            if (missileWarning.activeSelf == true && wasActive == false) {
                InputManager.PlaySFX(WarningDing, true);
            }
            if (gameMissileTimer < 0) {
                missileWarning.SetActive(false);
                gameMissileIdx = gameMissileIdx - 4;
                missileUp.transform.position = warningPosV - new Vector3(0, extend);
                missileDown.transform.position = warningPosV + new Vector3(0, extend);
                InputManager.PlayNoiseSFX(MissileShootSFX);
            }
            break;
        // Flight: the missile moves until it passes the camera centre by the warning distance plus
        // extend, then the machine returns to state 0 with only 0.5 s before the next warning, not
        // the round's starting interval.
        case 1:
            UpdateMissile(missileLeft.transform, new Vector3(-1, 0, 0));
            if (missileLeft.transform.position.x < cam.transform.position.x - (warningw + extend)) {
                missileLeft.SetActive(false);
                gameMissileIdx = 0;
                gameMissileTimer = 0.5f;
            }
            break;
        case 2:
            UpdateMissile(missileRight.transform, new Vector3(1, 0, 0));
            if (missileRight.transform.position.x > cam.transform.position.x + (warningw + extend)) {
                missileRight.SetActive(false);
                gameMissileIdx = 0;
                gameMissileTimer = 0.5f;
            }
            break;
        case 3:
            UpdateMissile(missileUp.transform, new Vector3(0, 1, 0));
            if (missileUp.transform.position.y > cam.transform.position.y + (warningh + extend)) {
                missileUp.SetActive(false);
                gameMissileIdx = 0;
                gameMissileTimer = 0.5f;
            }
            break;
        case 4:
            UpdateMissile(missileDown.transform, new Vector3(0, -1, 0));
            if (missileDown.transform.position.y < cam.transform.position.y - (warningh + extend)) {
                missileDown.SetActive(false);
                gameMissileIdx = 0;
                gameMissileTimer = 0.5f;
            }
            break;
        }
    }
    /// <summary>
    /// Offsets of the warning marker from the player, warningw sideways, warningh below and
    /// warninght above; they also set how far past the camera centre a missile flies before it is
    /// retired.
    /// </summary>
    public float warningw = 5.5f;
    public float warningh = 4.0f;
    public float warninght = 3.8f;
    /// <summary>
    /// Moves a launched side missile and tests it against the player. gameMissileTimer grows from
    /// just below zero, so the speed is 2 * t * gameMissileSpeed units per second: half a second
    /// after launch at speed 1.5 that is 1.5 units per second.
    /// </summary>
    private void UpdateMissile(Transform missile, Vector3 dir) {
        missile.gameObject.SetActive(gameMissileOn);
        gameMissileTimer += Time.deltaTime;
        missile.transform.position += dir * Time.deltaTime * 2.0f * gameMissileTimer * gameMissileSpeed;

        // The hit radius doubles while boosting, as the enemy box does in UpdatePlayer.
        float size = 0.33f;
        if (boosting == true) {
            size = 0.66f;
        }
        // A hit needs the missile still armed and the player neither blinking nor mid-crash;
        // gameMissileOn then stays false, so the missile flies on hidden until Update retires it
        // at the screen edge.
        if ((missile.transform.position - player.transform.position).magnitude < size && gameMissileOn == true && flashingTimer <= 0 && collisionTimer <= 0) {
            gameMissileOn = false;
            missile.gameObject.SetActive(false);
            Utils.Spawn(explosion, this.transform, missile.transform.position);
            // CrashPlayer does nothing while invincible, so an invincible player destroys the
            // missile for points: 100, then 200, then 300 for each later hit in the chain
            // Invincible() resets; boss battles award nothing but still advance the chain.
            CrashPlayer();
            if(invincible > 0) {
                int scoreValue = 100 * (1 + Mathf.Min(2, scoreIncrease));
                if (IsBossBattle == false) {
                    InputManager.Instance.AddScore(player.gameObject, scoreValue, true, false);
                }
                scoreIncrease++;
            }
        }
    }

    /// <summary>
    /// Only buildings from the sub-game 2 set can be crushed, whichever sub-game is running.
    /// </summary>
    private bool IsDestructable(Sprite spr) {
        for(int i = 0; i < buildingsSubgame2.Length; i++) {
            if(buildingsSubgame2[i] == spr) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Heading of the player truck; boosting and pinball mode keep driving in it.
    /// </summary>
    MoveState moveState;
    float moveTimer;
    bool moveShake;
    /// <summary>
    /// Rises to 1 over 2 s of driving and falls back over 0.5 s when stopped; it raises the step
    /// speed and bob rate, and MoveTo zeroes it on any turn.
    /// </summary>
    float speedup = 0;
    /// <summary>
    /// Enemies or missiles destroyed since the last fresh Invincible() call; it caps the bonus at
    /// 300.
    /// </summary>
    int scoreIncrease;
    float dogTimer;
    float gameMissileTimer;
    float gameMissileWarning;
    float gameMissileSpeed;
    int gameMissileIdx;
    bool gameMissileOn;
    bool isFastMusicPlaying;
    /// <summary>
    /// Pause after crushing a building before the truck starts into the cleared cell.
    /// </summary>
    float crushDelay;
    /// <summary>
    /// Seconds left of the player's crash; while positive the truck takes no input and does not
    /// advance, and invincibility and speedup are cleared each frame.
    /// </summary>
    float collisionTimer;
    /// <summary>
    /// Grace period after a crash (2 s) or after invincibility ends (1 s): the truck blinks and
    /// enemies and missiles cannot hurt it.
    /// </summary>
    float flashingTimer;

    /// <summary>
    /// Updates our player object every loop.
    /// </summary>
    private void UpdatePlayer() {
        // Placement.
        Vector3 placement = source.CellToWorld(new Vector3Int(playX, playY, 0));
        // placement starts at the settled cell and is pulled toward the target cell below.
        Vector3 camplacement = cam.transform.position;
        crushDelay -= Time.deltaTime;
        // Advances the current step unless a crush pause or crash holds it. Example: at normal
        // time scale, no button, no speedup and no invincibility the rate is 5 * 0.9 = 4.5 per
        // second, so a step takes about 0.22 s; with full speedup it is 13 * 0.9 = 11.7, about
        // 0.09 s.
        if (moveTrans > 0 && crushDelay <= 0) {
            if (collisionTimer <= 0) {
                // Holding the player's button adds 30%; above 1.5x time scale the speed is trimmed
                // harder.
                float speed = InputManager.Instance.GetButton(game.mpPlayerNo) ? 1.3f : 1.0f;
                if (Time.timeScale > 1.5f) {
                    speed *= 0.8f;
                } else {
                    speed *= 0.9f;
                }
                if(boosting == true) {
                    speed *= 2.5f;
                }
                if(game.subGameNo == 1 && invincible > 0) {
                    speed *= 2.0f;
                }
                moveTrans = Mathf.Clamp01(moveTrans - Time.deltaTime * (5.0f + speedup * 8.0f + ((invincible > 0) ? 5 : 0)) * speed);
            }
            // Lerp from target to current cell by moveTrans: at 1 the truck is still on its cell,
            // at 0 it reaches the target and the step is committed.
            placement = Vector3.Lerp(source.CellToWorld(new Vector3Int(playXTarget, playYTarget, 0)), placement, moveTrans);
            if (moveTrans <= 0) {
                playX = playXTarget;
                playY = playYTarget;
            }
        }

        // New input is read only once the truck sits on a cell and is not crashed, so every move
        // covers a whole cell.
        if (moveTrans <= 0 && collisionTimer <= 0) {
            #region Input Movement
            Vector2 mov = InputManager.Instance.GetMovement(game.mpPlayerNo);
            // Pinball mode, sub-game 2 while invincible: the truck keeps rolling, input may turn
            // it but never reverse it, and a blocked move either crushes a sub-game 2 building or
            // bounces straight back.
            if(invincible > 0 && game.subGameNo == 2) {
                bool moved = false;
                MoveState oldState = this.moveState;
                if (mov.magnitude > 0.5f) {
                    // Perpendicular turns are tried before the current axis, so a held diagonal
                    // turns at the first junction instead of going straight.
                    if (moveState == MoveState.Down || moveState == MoveState.Up) {
                        if (mov.x < -0.5f && moved == false) {
                            if (oldState != MoveState.Right) {
                                moved = MoveTo(-1, 0, MoveState.Left);
                            }
                        }
                        if (mov.x > 0.5f && moved == false) {
                            if (oldState != MoveState.Left) {
                                moved = MoveTo(1, 0, MoveState.Right);
                            }
                        }
                        if (mov.y < -0.5f && moved == false) {
                            if (oldState != MoveState.Up) {
                                moved = MoveTo(0, -1, MoveState.Down);
                            }
                        }
                        if (mov.y > 0.5f && moved == false) {
                            if (oldState != MoveState.Down) {
                                moved = MoveTo(0, 1, MoveState.Up);
                            }
                        }
                    } else {

                        if (mov.y < -0.5f && moved == false) {
                            if (oldState != MoveState.Up) {
                                moved = MoveTo(0, -1, MoveState.Down);
                            }
                        }
                        if (mov.y > 0.5f && moved == false) {
                            if (oldState != MoveState.Down) {
                                moved = MoveTo(0, 1, MoveState.Up);
                            }
                        }
                        if (mov.x < -0.5f && moved == false) {
                            if (oldState != MoveState.Right) {
                                moved = MoveTo(-1, 0, MoveState.Left);
                            }
                        }
                        if (mov.x > 0.5f && moved == false) {
                            if (oldState != MoveState.Left) {
                                moved = MoveTo(1, 0, MoveState.Right);
                            }
                        }
                    }
                    
                }
                // No steering move: carry on in the current heading; if the next cell is not
                // drivable, crush it when it is a destructible building, turning it into the
                // drivable roads[7], or reverse with a bounce sound.
                if (moved == false) {
                    if (oldState == MoveState.Left) {
                        moved = MoveTo(-1, 0, MoveState.Left);
                        if (moved == false) {
                            if (IsDestructable(source.GetTile<Tile>(new Vector3Int(playX - 1, playY, 0)).sprite)) {
                                Tile til = ScriptableObject.CreateInstance<Tile>();
                                til.sprite = roads[7];
                                source.SetTile(new Vector3Int(playX - 1, playY), til);
                                moved = MoveTo(-1, 0, MoveState.Left);
                                // Holds the step that just started for 0.1 s, because moveTrans
                                // only advances once crushDelay is spent.
                                crushDelay = 0.1f;
                                InputManager.PlayNoiseSFX(destroySFX);
                            } else {
                                moved = MoveTo(1, 0, MoveState.Right);
                                InputManager.PlaySFX(PinballBounceSFX, true);
                            }
                        }
                    } else if (oldState == MoveState.Right) {
                        moved = MoveTo(1, 0, MoveState.Right);
                        if (moved == false) {
                            if (IsDestructable(source.GetTile<Tile>(new Vector3Int(playX + 1, playY, 0)).sprite)) {
                                Tile til = ScriptableObject.CreateInstance<Tile>();
                                til.sprite = roads[7];
                                source.SetTile(new Vector3Int(playX + 1, playY), til);
                                moved = MoveTo(1, 0, MoveState.Right);
                                crushDelay = 0.1f;
                                InputManager.PlayNoiseSFX(destroySFX);
                            } else {
                                moved = MoveTo(-1, 0, MoveState.Left);
                                InputManager.PlaySFX(PinballBounceSFX, true);
                            }
                        }
                    }
                    if (oldState == MoveState.Up) {
                        moved = MoveTo(0, 1, MoveState.Up);
                        if (moved == false) {
                            if(IsDestructable(source.GetTile<Tile>(new Vector3Int(playX, playY + 1, 0)).sprite)) {
                                Tile til = ScriptableObject.CreateInstance<Tile>();
                                til.sprite = roads[7];
                                source.SetTile(new Vector3Int(playX, playY + 1), til);
                                moved = MoveTo(0, 1, MoveState.Up);
                                crushDelay = 0.1f;
                                InputManager.PlayNoiseSFX(destroySFX);
                            } else {
                                moved = MoveTo(0, -1, MoveState.Down);
                                InputManager.PlaySFX(PinballBounceSFX, true);
                            }
                        }
                    } else if (oldState == MoveState.Down) {
                        moved = MoveTo(0, -1, MoveState.Down);
                        if (moved == false) {
                            if (IsDestructable(source.GetTile<Tile>(new Vector3Int(playX, playY - 1, 0)).sprite)) {
                                Tile til = ScriptableObject.CreateInstance<Tile>();
                                til.sprite = roads[7];
                                source.SetTile(new Vector3Int(playX, playY - 1), til);
                                moved = MoveTo(0, -1, MoveState.Down);
                                crushDelay = 0.1f;
                                InputManager.PlayNoiseSFX(destroySFX);
                            } else {
                                moved = MoveTo(0, 1, MoveState.Up);
                                InputManager.PlaySFX(PinballBounceSFX, true);
                            }
                        }
                    }
                }
            } else if(boosting == true) {
                // Boosting ignores input and drives straight on until a move fails, which ends the
                // boost.
                bool moved = false;
                if(moveState == MoveState.Left) {
                    moved = MoveTo(-1, 0, MoveState.Left);
                } else if (moveState == MoveState.Right) {
                    moved = MoveTo(1, 0, MoveState.Right);
                }
                if (moveState == MoveState.Up) {
                    moved = MoveTo(0, 1, MoveState.Up);
                } else if (moveState == MoveState.Down) {
                    moved = MoveTo(0, -1, MoveState.Down);
                }
                if(moved == false) {
                    boosting = false;
                }
                
            } else {
                // Normal driving: the truck moves only while a direction is held, trying the axis
                // across its heading first; each failed MoveTo leaves moved false so the next
                // direction is tried.
                if (moveState == MoveState.Down || moveState == MoveState.Up) {
                    bool moved = false;
                    if (mov.x < -0.5f && moved == false) {
                        moved = MoveTo(-1, 0, MoveState.Left);
                    }
                    if (mov.x > 0.5f && moved == false) {
                        moved = MoveTo(1, 0, MoveState.Right);
                    }
                    if (mov.y < -0.5f && moved == false) {
                        moved = MoveTo(0, -1, MoveState.Down);
                    }
                    if (mov.y > 0.5f && moved == false) {
                        moved = MoveTo(0, 1, MoveState.Up);
                    }
                } else {
                    bool moved = false;
                    if (mov.y < -0.5f && moved == false) {
                        moved = MoveTo(0, -1, MoveState.Down);
                    }
                    if (mov.y > 0.5f && moved == false) {
                        moved = MoveTo(0, 1, MoveState.Up);
                    }
                    if (mov.x < -0.5f && moved == false) {
                        moved = MoveTo(-1, 0, MoveState.Left);
                    }
                    if (mov.x > 0.5f && moved == false) {
                        moved = MoveTo(1, 0, MoveState.Right);
                    }
                }
            }
            #endregion
        }
        // While boosting, invincibility is kept roughly between 0.1 and 0.3 s, which shields the
        // player and makes enemy hits score; after the boost it runs out through the path below,
        // which starts a 1 s blink.
        if (boosting == true && invincible < 0.2f) {
            invincible += 0.1f;
            if (flashingTimer > 0) {
                flashingTimer = 0;
            }
        }
        // flashOver offsets the sprite index: playerTruck is read in groups of three (side, up,
        // down), with offset 3 for the invincible blink and 6 or 9 during a crash.
        int flashOver = 0;
        if (invincible > 0) {
            // The blink speeds up near the end: below 1.5 s the offset flips every 0.05 s, before
            // that every 0.2 s.
            if (invincible < 1.5f) {
                if ((int)(invincible * 20) % 2 == 0) {
                    flashOver = 3;
                }
            } else {
                if ((int)(invincible * 5) % 2 == 0) {
                    flashOver = 3;
                }
            }

            invincible -= Time.deltaTime;
            // Running out restores normal music and starts a 1 s grace blink.
            if (invincible <= 0) {
                GetComponent<Game>().SwitchMusicState(Game.MusicMode.Normal);
                flashingTimer = 1;
            }
        }
        if (collisionTimer > 0) {
            // Alternates between offsets 6 and 9 every 0.2 s; example: collisionTimer 1.9 gives
            // (int)9.5 = 9, odd, so 3 + 6 = 9.
            flashOver = (int)(collisionTimer * 5) % 2 * 3 + 6;
            collisionTimer -= Time.deltaTime;
            invincible = 0;
            speedup = 0;
            if(collisionTimer <= 0) {
                flashingTimer = 2;
            }
        }
        // Picks the truck sprite for the current direction.
        switch (moveState) {
        case MoveState.Up:
            playerRen.sprite = playerTruck[1 + flashOver];
            break;
        case MoveState.Down:
            playerRen.sprite = playerTruck[2 + flashOver];
            break;
        case MoveState.Left:
            // Left reuses the side sprite mirrored on x.
            playerRen.transform.localScale = new Vector3(-1, 1, 1);
            playerRen.sprite = playerTruck[0 + flashOver];
            break;
        case MoveState.Right:
            playerRen.transform.localScale = new Vector3(1, 1, 1);
            playerRen.sprite = playerTruck[0 + flashOver];
            break;
        }

        // Adjusts relative to our cell size relative to our grid.
        placement += new Vector3(0.3333f, 0.33333f, 0);

        // Follow camera.
        camplacement.x = placement.x;
        // The camera copies the position before the bob is added below, so the view stays steady
        // while the truck shakes.
        camplacement.y = placement.y;
        // The bob toggles every 0.1 s, sooner as speedup rises, and lifts only the truck by 1/24
        // unit.
        if (moveTrans > 0 && collisionTimer <= 0) {
            moveTimer -= Time.deltaTime * (1.0f+speedup);
            if (moveTimer < 0) {
                moveShake = !moveShake;
                moveTimer += 0.1f;
            }
            if (moveShake) {
                placement.y += 1.0f / 24.0f;
            }
            speedup = Mathf.Clamp01(speedup + Time.deltaTime * 0.5f);
        } else {
            speedup = Mathf.Clamp01(speedup - Time.deltaTime * 2.0f);
        }
        cam.transform.position = camplacement;
        player.transform.position = placement;

        // Boss battles reuse pickups: a collected one is hidden and returns after 20 s. Only the
        // last expired entry found leaves the list each frame; other expired ones are activated
        // again and removed on later frames.
        if (IsBossBattle == true) {
            ItemRevive unrev = null;
            for (int i = 0; i < items.Count; i++) {
                items[i].timer -= Time.deltaTime;
                if (items[i].timer < 0) {
                    items[i].obj.SetActive(true);
                    unrev = items[i];
                }
            }
            if (unrev != null) {
                items.Remove(unrev);
            }
        }
        // Pickups are on physics layer 7, read in a half-unit box around the truck.
        Collider2D[] cols = Physics2D.OverlapBoxAll(player.transform.position, new Vector2(0.5f, 0.5f), 0, 1 << 7);
        for (int i = 0; i < cols.Length; i++) {
            Collectable cab = cols[i].gameObject.GetComponent<Collectable>();
            if (cab != null) {
                if (IsBossBattle == false) {
                    cab.Collect(this.gameObject);
                    // Only objects named Truck-Collectable count down the bag quota in
                    // ArcadeBase.Quantity.
                    if (cols[i].gameObject.name.Contains("Truck-Collectable")) {
                        ArcadeBase.Quantity--;
                    }
                } else {
                    cab.CollectNoDestroy(this.gameObject);
                    ItemRevive ir = new ItemRevive();
                    ir.obj = cab.gameObject;
                    ir.timer = 20;
                    items.Add(ir);
                    cab.gameObject.SetActive(false);
                }
            }
            // A pad fires only for a truck heading the way it points, given by the sign of its x
            // scale, and not while already boosting; it is used up when it fires.
            if (cols[i].gameObject.name.Contains("BoostH")) {
                if (moveState == MoveState.Left && cols[i].transform.localScale.x < 0 && boosting == false) {
                    InputManager.PlayNoiseSFX(BoostSFX);
                    boosting = true;
                    Destroy(cols[i].gameObject);
                }
                if (moveState == MoveState.Right && cols[i].transform.localScale.x > 0 && boosting == false) {
                    InputManager.PlayNoiseSFX(BoostSFX);
                    boosting = true;
                    Destroy(cols[i].gameObject);
                }
            }
            if (cols[i].gameObject.name.Contains("BoostV")) {
                if (moveState == MoveState.Up && cols[i].transform.localScale.x > 0 && boosting == false) {
                    InputManager.PlayNoiseSFX(BoostSFX);
                    boosting = true;
                    Destroy(cols[i].gameObject);
                }
                if (moveState == MoveState.Down && cols[i].transform.localScale.x < 0 && boosting == false) {
                    InputManager.PlayNoiseSFX(BoostSFX);
                    boosting = true;
                    Destroy(cols[i].gameObject);
                }
            }
        }

        // Enemy trucks are on layer 9, and the box doubles while boosting; the whole check is
        // skipped mid-crash, and an enemy is only matched once its own collisionTimer is spent.
        if (collisionTimer <= 0) {
            float scale = 1.0f;
            if (boosting == true) {
                scale = 2.0f;
            }
            cols = Physics2D.OverlapBoxAll(player.transform.position, new Vector2(0.5f, 0.5f) * scale, 0, 1 << 9);
            for (int i = 0; i < cols.Length; i++) {
                if (cols[i].gameObject != null) {
                    for (int j = enemies.Count - 1; j >= 0; j--) {
                        if (enemies[j].ren.gameObject == cols[i].gameObject && enemies[j].collisionTimer <= 0) {
                            bool explode = false;
                            // Outside boss battles an enemy is knocked out whenever the player is
                            // invincible or not blinking, which includes a plain crash where both
                            // trucks explode. In a boss battle only an invincible player hurts the
                            // enemy, costing the boss BossHPDeduct and cutting invincibility to 1
                            // s.
                            if (invincible > 0 || flashingTimer <= 0) {
                                if (IsBossBattle == false) {
                                    enemies[j].collisionTimer = 2.0f;
                                    explode = true;
                                } else if (invincible > 0 && enemies[j].collisionTimer <= 0) {
                                    enemies[j].collisionTimer = 2.0f;
                                    invincible = 1.0f;
                                    BossGameSystem.enemyHP -= BossHPDeduct;
                                    explode = true;
                                }
                            }
                            // Unshielded and not blinking: the player crashes for 2 s and loses a
                            // life, plus BossPlayerHPDeduct in a boss battle. An invincible player
                            // outside boss battles scores 100, 200, then 300 instead.
                            if (invincible <= 0 && flashingTimer <= 0) {
                                explode = true;
                                collisionTimer = 2.0f;
                                MainArcadeSystem.numLives--;
                                if (IsBossBattle == true) {
                                    BossGameSystem.playerHP -= BossPlayerHPDeduct;
                                }
                            } else if (invincible > 0 && IsBossBattle == false) {
                                int scoreValue = 100 * (1 + Mathf.Min(2, scoreIncrease));
                                InputManager.Instance.AddScore(player.gameObject, scoreValue, true, false);
                                scoreIncrease++;
                            }
                            if (explode == true) {
                                // The explosion appears midway between the two trucks.
                                Utils.Spawn(collisionExplosion, this.baseCollectable, (cols[i].transform.position + player.transform.position) / 2f);
                            }
                        }
                    }
                }
            }
        }

        // Grace blink: toggles the renderer every 0.05 s until flashingTimer runs out.
        if(flashingTimer > 0) {
            player.GetComponent<SpriteRenderer>().enabled = Utils.AlternateWithinTimer(flashingTimer, 0.05f);
            flashingTimer -= Time.deltaTime;
        }
        else {
            player.GetComponent<SpriteRenderer>().enabled = true;
        }
    }
    /// <summary>
    /// Crash used by UpdateMissile and open to other callers; it acts only when the player is
    /// neither invincible, blinking nor already crashed, and unlike an enemy crash it deducts no
    /// boss-battle HP.
    /// </summary>
    public void CrashPlayer() {
        if(invincible <= 0 && flashingTimer <= 0 && collisionTimer <= 0) {
            collisionTimer = 2.0f;
            Utils.Spawn(collisionExplosion, this.baseCollectable, player.transform.position);
            MainArcadeSystem.numLives--;
        }
    }


    /// <summary>
    /// A boss-battle pickup waiting to reappear: obj is the hidden object and timer the seconds
    /// left.
    /// </summary>
    public class ItemRevive {
        public GameObject obj;
        public float timer;
    }
    public List<ItemRevive> items = new List<ItemRevive>();
    /// <summary>
    /// Boss-battle damage per hit: BossHPDeduct to the boss when the invincible player rams the
    /// enemy, BossPlayerHPDeduct to the player on a crash.
    /// </summary>
    public int BossHPDeduct = 25;
    public int BossPlayerHPDeduct = 10;

    /// <summary>
    /// Fires Boss2Missile volleys from pos: three shots 0.75 s apart, then a 3 s pause. Each target
    /// is the player plus a random offset within radius missileIdx * 1.32, so the first shot is
    /// exact, the second up to 1.32 units off and the third up to 2.64; missileTimer is shared, so
    /// every caller in a frame runs down the same countdown.
    /// </summary>
    private void UpdateMissiles(Vector3 pos) {
        

        missileTimer -= Time.deltaTime;
        if (missileTimer < 0) {
            GameObject missile = Utils.Spawn(BossMissle.gameObject, this.transform, pos);
            Vector3 random = UnityEngine.Random.insideUnitCircle;
            missile.GetComponent<Boss2Missile>().SetTargetPos(player.transform.position + (random * missileIdx * 0.66f * 2.0f));
            InputManager.PlayNoiseSFX(MissileShootSFX);
            missileIdx++;
            missileTimer = 0.75f;
            if (missileIdx >= 3) {
                missileIdx = 0;
                missileTimer = 3;
            }
        }
    }

    /// <summary>
    /// Steps each enemy truck along the grid and sets its sprite; the list is walked backwards
    /// because knocked-out enemies are removed in place.
    /// </summary>
    private void UpdateEnemies() {
        
        if (game.subGameNo == 2) {
            // In sub-game 2 volleys launch from 5 units above the player.
            UpdateMissiles(player.transform.position + new Vector3(0, 5, 0));
        }

        for (int i = enemies.Count - 1; i >= 0; i--) {
            EnemyStorage enemyStorage = enemies[i];
            if (IsBossBattle == true) {                
                // A boss enemy fires only while the boss system reports panic, or when no
                // BossGameSystem instance exists.
                if (BossGameSystem.Instance == null || BossGameSystem.Instance.IsBossPanic) {
                    UpdateMissiles(enemyStorage.ren.transform.position);
                }
            }

            Vector3 dir = Vector3.zero;
            switch (enemyStorage.move) {
            case MoveState.Down:
                dir = new Vector3(0, -1, 0);
                break;
            case MoveState.Left:
                dir = new Vector3(-1, 0, 0);
                break;
            case MoveState.Right:
                dir = new Vector3(1, 0, 0);
                break;
            case MoveState.Up:
                dir = new Vector3(0, 1, 0);
                break;
            }
            int flashOver = 0;
            // A knocked-out enemy stands still and alternates sprite offsets 3 and 6 every 0.2 s;
            // outside boss battles it is destroyed when the timer ends.
            if (enemyStorage.collisionTimer > 0) {
                flashOver = ((int)(enemyStorage.collisionTimer*5) % 2) * 3 + 3;
                enemyStorage.collisionTimer -= Time.deltaTime;
                if (enemyStorage.collisionTimer <= 0 && IsBossBattle == false) {
                    Destroy(enemyStorage.ren.gameObject);
                    enemies.RemoveAt(i);
                }
            } else {
                // Boss enemies always move, taking 1/6 s per cell; normal enemies take 0.5 s per
                // cell and only move while Utils.IsOutofScreen reports them on screen, so
                // off-screen trucks wait.
                if(IsBossBattle) {
                    enemyStorage.trans = Mathf.Clamp01(enemyStorage.trans + Time.deltaTime * 6);
                } else if(Utils.IsOutofScreen(cam, enemyStorage.ren.transform, 9f, 6f) == false) {
                    enemyStorage.trans = Mathf.Clamp01(enemyStorage.trans + Time.deltaTime * 2);
                }
                // Reaching the next cell commits it and picks a new heading, which also resets
                // trans to 0.
                if (enemyStorage.trans >= 1) {
                    enemyStorage.x += (int)dir.x;
                    enemyStorage.y += (int)dir.y;
                    FindNewEneDirection(enemyStorage, dir);
                }
            }

            if(IsBossBattle) {
                if (flashOver > 0) {
                    // Boss enemies blink by hiding the renderer instead of using offset sprites,
                    // so flashOver is cleared.
                    enemyStorage.ren.enabled = Utils.AlternateWithinTimer(enemyStorage.collisionTimer, 0.1f);
                    flashOver = 0;
                } else {
                    enemyStorage.ren.enabled = true;
                }
            }
            switch (enemyStorage.move) {
            case MoveState.Down:
                enemyStorage.ren.sprite = enemyTruck[2 + flashOver];
                break;
            case MoveState.Left:
                enemyStorage.ren.transform.localScale = new Vector3(-1, 1, 1);
                enemyStorage.ren.sprite = enemyTruck[0 + flashOver];
                break;
            case MoveState.Right:
                enemyStorage.ren.transform.localScale = new Vector3(1, 1, 1);
                enemyStorage.ren.sprite = enemyTruck[0 + flashOver];
                break;
            case MoveState.Up:
                enemyStorage.ren.sprite = enemyTruck[1 + flashOver];
                break;
            }

            // Drawn at the cell centre, using the same 0.3333 offset as the player and pickups,
            // plus up to 2/3 unit along its heading.
            enemyStorage.ren.transform.position = source.CellToWorld(new Vector3Int(enemyStorage.x, enemyStorage.y, 0)) + new Vector3(0.33333f, 0.3333f, 0);
            enemyStorage.ren.transform.position += dir * enemyStorage.trans * 2.0f / 3.0f;
        }
    }
    /// <summary>
    /// Chooses enemy e's heading from its cell. Only neighbours equal to 1 in verifyMap qualify,
    /// which rules out buildings, water and spurs marked by DeadEndCheck, and the dir tests forbid
    /// turning back: with dir (1,0) Left fails dir.x &lt; 0.5, while with dir zero every open side
    /// qualifies. If nothing qualifies, e.move stays as it was.
    /// </summary>
    private void FindNewEneDirection(EnemyStorage e, Vector3 dir) {
        e.trans = 0;
        List<MoveState> states = new List<MoveState>();
        if (IsBossBattle == true) {
            // Boss battle: an invincible player makes the enemy prefer sides leading away from
            // playX, playY, otherwise it prefers sides leading toward them; without such a side
            // any open non-reversing side is used.
            if (invincible > 0) {
                if (verifyMap[e.x + areaSize - 1, e.y + areaSize] == 1 && dir.x < 0.5f && e.x < playX) {
                    states.Add(MoveState.Left);
                }
                if (verifyMap[e.x + areaSize + 1, e.y + areaSize] == 1 && dir.x > -0.5f && e.x > playX) {
                    states.Add(MoveState.Right);
                }
                if (verifyMap[e.x + areaSize, e.y + areaSize - 1] == 1 && dir.y < 0.5f && e.y < playY) {
                    states.Add(MoveState.Down);
                }
                if (verifyMap[e.x + areaSize, e.y + areaSize + 1] == 1 && dir.y > -0.5f && e.y > playY) {
                    states.Add(MoveState.Up);
                }
            } else {
                if (verifyMap[e.x + areaSize - 1, e.y + areaSize] == 1 && dir.x < 0.5f && e.x > playX) {
                    states.Add(MoveState.Left);
                }
                if (verifyMap[e.x + areaSize + 1, e.y + areaSize] == 1 && dir.x > -0.5f && e.x < playX) {
                    states.Add(MoveState.Right);
                }
                if (verifyMap[e.x + areaSize, e.y + areaSize - 1] == 1 && dir.y < 0.5f && e.y > playY) {
                    states.Add(MoveState.Down);
                }
                if (verifyMap[e.x + areaSize, e.y + areaSize + 1] == 1 && dir.y > -0.5f && e.y < playY) {
                    states.Add(MoveState.Up);
                }
            }
            if (states.Count > 0) {
                e.move = states[game.GetRandInt(0, states.Count, -1)];
            } else {
                states = new List<MoveState>();
                if (verifyMap[e.x + areaSize - 1, e.y + areaSize] == 1 && dir.x < 0.5f) {
                    states.Add(MoveState.Left);
                }
                if (verifyMap[e.x + areaSize + 1, e.y + areaSize] == 1 && dir.x > -0.5f) {
                    states.Add(MoveState.Right);
                }
                if (verifyMap[e.x + areaSize, e.y + areaSize - 1] == 1 && dir.y < 0.5f) {
                    states.Add(MoveState.Down);
                }
                if (verifyMap[e.x + areaSize, e.y + areaSize + 1] == 1 && dir.y > -0.5f) {
                    states.Add(MoveState.Up);
                }
                if (states.Count > 0) {
                    e.move = states[game.GetRandInt(0, states.Count, -1)];
                }
            }
        } else {
            if (verifyMap[e.x + areaSize - 1, e.y + areaSize] == 1 && dir.x < 0.5f) {
                states.Add(MoveState.Left);
            }
            if (verifyMap[e.x + areaSize + 1, e.y + areaSize] == 1 && dir.x > -0.5f) {
                states.Add(MoveState.Right);
            }
            if (verifyMap[e.x + areaSize, e.y + areaSize - 1] == 1 && dir.y < 0.5f) {
                states.Add(MoveState.Down);
            }
            if (verifyMap[e.x + areaSize, e.y + areaSize + 1] == 1 && dir.y > -0.5f) {
                states.Add(MoveState.Up);
            }
            if (states.Count > 0) {
                e.move = states[game.GetRandInt(0, states.Count, -1)];
            }
        }
    }
    private List<EnemyStorage> enemies = new List<EnemyStorage>();
    /// <summary>
    /// Starts a one-cell step by (xs, ys) if that tile's sprite is drivable and returns true;
    /// otherwise returns false and changes nothing. A new heading drops speedup to 0, so every turn
    /// starts slow.
    /// </summary>
    private bool MoveTo(int xs, int ys, MoveState ms) {
        Tile til = (Tile)source.GetTile(new Vector3Int(playX + xs, playY + ys, 0));
        if (driveableSprites.Contains(til.sprite)) {
            moveTrans = 1;
            playXTarget = playX + xs;
            playYTarget = playY + ys;
            if (this.moveState != ms) {
                speedup = 0;
                moveState = ms;
            }
            return true;
        }
        return false;
    }
    /// <summary>
    /// Gives 5 s of invincibility and the extra music; the score chain restarts only if the player
    /// was not already invincible, so a refresh mid-run keeps the higher bonus.
    /// </summary>
    public void Invincible() {
        if (invincible <= 0) {
                scoreIncrease = 0;
        }
        invincible = 5;
        GetComponent<Game>().SwitchMusicState(Game.MusicMode.Extra);
    }

}
