/*
 * Runs a grid-based bomber mini-game on a Tilemap. Setup fills the map with water, small
 * buildings, collectables and enemies. Each frame, Update drives the player truck one cell at a
 * time, handles bomb throwing and, in boss battles, moves the boss and its projectiles. A step
 * starts only into a cell whose tile has no sprite, and the truck slides there as moveTrans counts
 * down from 1 to 0. Bombs aim at the cell GetTarget finds, and the public Explode clears buildings
 * and damages whatever is close to the blast. Start must run first, because Setup restores the
 * camera and player positions it records.
 */
using System;
using System.Collections.Generic;
using Steamworks;
using UnityEngine;
using UnityEngine.Tilemaps;
using static ArcadeBase;
using Random = UnityEngine.Random;

public class BomberSystem : InputListener
{
    public Game game;
    public Tilemap source;
    public Camera cam;
    public Transform player;
    public Transform bomb;
    public Transform target;
    public SpriteRenderer playerRen;
    public GameObject enemy;
    public GameObject enemyShooter;
    public GameObject enemyAI;
    public GameObject enemyBoss;
    public BomberBomb bombPrefab;
    public AudioSource explodeAudio;
    public AudioSource throwAudio;
    public AudioSource deathAudio;
    public Sprite[] playerTruck;
    public Sprite[] enemyTruck;
    public Sprite[] roads;
    public Sprite[] buildingsSmall;
    public Sprite[] water;
    public Sprite bossBase;
    public GameObject smallCollectable;
    public GameObject bigCollectable;
    public GameObject redCollectable;
    public Transform baseCollectable;
    public bool IsBossBattle;

    /// <summary>
    /// Map extents in cells: Setup lays tiles for x from -20 to areaSize-1 and y from -14 to
    /// areaSizeY-1. The camera follows the player on x only when areaSize exceeds 30, and on y only
    /// when areaSizeY exceeds 15.
    /// </summary>
    public int areaSize = 256;
    public int areaSizeY = 14;
    /// <summary>
    /// playX/playY is the cell the truck stands on; playXTarget/playYTarget is the cell it is
    /// sliding into while moveTrans is above 0.
    /// </summary>
    private int playX = 0, playY = 0, playXTarget = 0, playYTarget = 0;
    /// <summary>
    /// Step progress, from 1 at the start of a step to 0 on arrival. Input is read only at 0.
    /// </summary>
    private float moveTrans = 0f;
    /// <summary>
    /// Seconds left from Invincible(). While positive, the step rate doubles. It is zeroed while a
    /// hit is playing out.
    /// </summary>
    private float invincible = 0;

    public enum EnemyType
    {
        Follower,
        Shooter,
        AIBot,
    }

    public enum MoveState
    {
        Up,
        Left,
        Right,
        Down,
    }

    public class EnemyStorage
    {
        public int x, y;
        public SpriteRenderer ren;
        public MoveState move;
        public float trans;
        public float collisionTimer;
    }

    private List<Sprite> driveableSprites;
    private int[,] verifyMap = new int[129, 129];
    /// <summary>
    /// Every enemy spawned by Setup. Destroyed ones compare equal to null, and arcade mode counts
    /// the level finished when all entries are null.
    /// </summary>
    private List<GameObject> bomberEnemies = new List<GameObject>();
    /// <summary>
    /// Prefab pool that SpawnEnemy draws from at random; Setup rebuilds it for the chosen layout.
    /// </summary>
    private List<GameObject> enemies = new List<GameObject>();

    public float preThrowTime { get; set; }

    /// <summary>
    /// HP taken from BossGameSystem.playerHP per player hit, and from BossGameSystem.enemyHP per
    /// bomb hit on the boss.
    /// </summary>
    public int BossPlayerHPDeduct = 25;
    public int BossHPDeduct = 25;

    public AudioClip normalMusic;
    public AudioClip fastMusic;
    public AudioClip invNormalMusic;
    public AudioClip invFastMusic;

    public Transform BossEnemy;
    public SpriteRenderer BossRen;
    public AudioClip BossHit;
    /// <summary>
    /// Seconds of boss flicker after a hit. A new hit counts only once this falls below 0.5, so the
    /// boss takes damage at most about twice a second.
    /// </summary>
    private float bossHurt;

    private Vector3 camOrigin;
    private Vector3 playerOrigin;
    /// <summary>
    /// Facing direction. GetTarget aims along it, and MoveTo turns to a new direction before it
    /// allows a step.
    /// </summary>
    private MoveState moveState;
    /// <summary>
    /// moveTimer and moveShake toggle every 0.1 s while driving, to bob the truck sprite.
    /// </summary>
    private float moveTimer;
    private bool moveShake;
    /// <summary>
    /// Reload progress from 0 to 1. It rises at 2 per second, so a new bomb is ready half a second
    /// after a throw.
    /// </summary>
    private float bombTimer;
    private int scoreIncrease;
    /// <summary>
    /// Becomes true only once the button is seen released after reloading. This makes each throw
    /// need a fresh press.
    /// </summary>
    private bool bombpressed;
    /// <summary>
    /// Short pause after turning before a step is allowed.
    /// </summary>
    private float moveLook;

    [Serializable]
    public class ArcadeEnemyDef
    {
        public EnemyType enemyType;
        public int numEnemies;
    }

    [Serializable]
    public class ArcadeLevelDef
    {
        public ArcadeEnemyDef[] enemyDef;
        public bool isBoss;
    }
    
    /// <summary>
    /// Indexed by package.levelNo; levels past the end reuse the last entry.
    /// </summary>
    public ArcadeLevelDef[] arcadeDef;
    private int enemiesRemaining;
    private float startDelay;

    private long startScore;

    private bool isArcadeBoss;
    private ArcadeLevelDef arcadeLevelDef;

    public GameObject BossBullet;
    public GameObject BossVirus;


    void Start()
    {
        // Records the camera and player start positions, which Setup restores each time it
        // rebuilds the map.
        moveState = MoveState.Right;
        driveableSprites = new List<Sprite>();
        driveableSprites.AddRange(roads);
        playerNo = game.mpPlayerNo;
        camOrigin = cam.transform.position;
        playerOrigin = player.transform.position;
        Setup();
    }

    public GeneralArcade.SetupGamePackage package { get; set; }

    public void SetupArcadeGame(GeneralArcade.SetupGamePackage package)
    {
        enemies = new List<GameObject>();
        this.package = package;
        // Clamps the level to the table, e.g. levelNo 7 with 5 definitions selects index 4.
        arcadeLevelDef = arcadeDef[Mathf.Min(arcadeDef.Length - 1, package.levelNo)];
        // levelIdx 1 gives 9/9*0.5 = 0.5; levelIdx 5 gives 5/9*0.5 ≈ 0.28; levelIdx 10 or higher
        // clamps to 0.
        preThrowTime = Mathf.Clamp01((10 - package.levelIdx) / 9f) * 0.5f;
        game.SetSubgame(package.levelIdx);
        // With param1 and param2 both 0 the map is 30 by 14, so the camera stays fixed on both
        // axes.
        areaSize = package.param1 + 30;
        areaSizeY = package.param2 + 14;
        Setup();
    }

    void Setup()
    {
        // Spawned collectables, enemies and bombs are all parented to baseCollectable, so
        // destroying its children empties the old level.
        foreach (Transform tr in baseCollectable)
        {
            Destroy(tr.gameObject);
        }

        cam.transform.position = camOrigin;
        player.transform.position = playerOrigin;

        source.ClearAllTiles();
        playX = playY = 0;
        moveTrans = 0f;
        playXTarget = playYTarget = 0;
        collisionTimer = 0f;
        flashingTimer = 0f;
        int redsLeft = 0;
        // Gameplay level index above 10, capped at 15; level 18 gives 8. It feeds the aggression
        // value below.
        float speed = Mathf.Max(0, InputManager.Instance.GetGameplaylevelIndex() - 10);
        speed = Mathf.Min(speed, 15f);
        // Selects the water sprite used for the border; in story mode it equals the subgame
        // number.
        int rowsLeft = 1;
        enemies = new List<GameObject>();

        // Cells with x <= defZoneX and y <= defZoneY are left empty as a start area around the
        // origin.
        int defZoneX = 2, defZoneY = 2;
        preThrowTime = 0.5f;

        // Story mode uses one of three fixed layouts: a long horizontal strip, a square, and a
        // tall vertical strip.
        if (!IsBossBattle && !MainGameSystem.isArcadeMode)
        {
            rowsLeft = game.subGameNo;
            switch (game.subGameNo)
            {
                case 0:
                    areaSize = 256;
                    areaSizeY = 14;
                    enemies.Add(enemy);
                    enemies.Add(enemyShooter);
                    defZoneX = 2;
                    defZoneY = 20;
                    break;
                case 1:
                    areaSize = 64;
                    areaSizeY = 64;
                    enemies.Add(enemyAI);
                    enemies.Add(enemy);
                    defZoneX = 2;
                    defZoneY = 2;
                    break;
                case 2:
                    areaSize = 30;
                    areaSizeY = 256;
                    enemies.Add(enemyAI);
                    enemies.Add(enemyShooter);
                    defZoneX = 20;
                    defZoneY = 2;
                    break;
            }
        }

        Vector3Int intPos = source.WorldToCell(player.transform.position);
        Vector3 posCam = cam.transform.position;
        Vector3 playerPos = player.transform.position;

        // The camera is centred on an axis only when the map is larger than the view on that axis;
        // otherwise it keeps camOrigin.
        if (areaSize > 30)
            posCam.x = playerPos.x + 0.3333f;
        if (areaSizeY > 15)
            posCam.y = playerPos.y;

        cam.transform.position = posCam;

        // Columns past areaSize-20 become border water.
        int maxX = areaSize - 20;
        List<Vector3Int> spots = new List<Vector3Int>();
        // Empty y positions in the current even column. After each column is filled, two of them
        // are turned into water.
        List<int> rowSpots = new List<int>(50);

        bool isBossArcade = false;
        int bossX = 0, bossY = 0;

        if (MainGameSystem.isArcadeMode && arcadeLevelDef != null)
        {
            isBossArcade = arcadeLevelDef.isBoss;
            bossX = areaSize / 2;
            bossY = areaSizeY / 2;
        }

        for (int x = -20; x < areaSize; x++)
        {
            // Adds one red collectable allowance at x = 100, 200 and so on. Red collectables are
            // placed before any more big ones.
            if (x % 100 == 0 && x > 0)
                redsLeft++;

            rowSpots.Clear();
            for (int y = -14; y < areaSizeY; y++)
            {
                // Grows with distance from the origin. For speed 0 at x = 10, y = 10: (0 +
                // 54*0.2)/15 = 0.72, so a pillar cell there is water 72% of the time and a
                // building otherwise.
                float aggression = Mathf.Clamp01((speed + (x + y + 34) * 0.2f) / 15f);
                Tile t = ScriptableObject.CreateInstance<Tile>();
                // The playable band is x from -5 to maxX and y from -5 to areaSizeY-9. For 256 by
                // 14 that is y from -5 to 5.
                if (x < -5 || x > maxX || y < -5 || y > (areaSizeY - 9))
                {
                    t.sprite = water[rowsLeft];
                }
                else if (isBossArcade && Mathf.Abs(x - bossX) < 3 && Mathf.Abs(y - bossY) < 3)
                {
                    t.sprite = bossBase;
                }
                else if (IsBossBattle)
                {
                    if (Mathf.Abs(x - intPos.x) + Mathf.Abs(y - intPos.y) > 2)
                    {
                        if (x % 2 == 0 && y % 2 == 0 && game.GetRandInt(0, 4) < 3)
                        {
                            t.sprite = water[0];
                        }
                        else if (game.GetRandInt(0, 2) == 0)
                        {
                            t.sprite = buildingsSmall[0];
                        }
                    }
                }
                else if (x > defZoneX || y > defZoneY)
                {
                    // Uses the larger coordinate as distance. Small collectables need more than 8,
                    // big or red ones more than 40. Enemy odds step up past 8, 30 and 60.
                    int idx = Mathf.Max(x, y);
                    if (x % 2 == 0 && y % 2 == 0 && game.GetRandInt(0, 4) < 3)
                    {
                        if (game.GetRandFloat(0f, 1f) > aggression)
                            t.sprite = buildingsSmall[0];
                        else
                            t.sprite = water[0];
                    }
                    else if (game.GetRandInt(0, 2) == 0)
                    {
                        t.sprite = buildingsSmall[0];
                    }
                    else if (game.GetRandInt(0, 6) == 0 && idx > 8)
                    {
                        Spawn(smallCollectable, x, y);
                    }
                    else if (game.GetRandInt(0, 14) == 0 && idx > 40)
                    {
                        if (redsLeft > 0)
                        {
                            Spawn(redCollectable, x, y);
                            redsLeft--;
                        }
                        else
                            Spawn(bigCollectable, x, y);
                    }
                    else if (MainGameSystem.isArcadeMode)
                    {
                        if (x % 2 == 0)
                            rowSpots.Add(y);
                        else
                            spots.Add(new Vector3Int(x, y, 0));
                    }
                    else if (game.GetRandInt(0, 50) == 0 && idx > 8)
                    {
                        SpawnEnemy(x, y);
                    }
                    else if (game.GetRandInt(0, 20) == 0 && idx > 30)
                    {
                        SpawnEnemy(x, y);
                    }
                    else if (game.GetRandInt(0, 10) == 0 && idx > 60)
                    {
                        SpawnEnemy(x, y);
                    }
                    else if (x % 2 == 0)
                    {
                        rowSpots.Add(y);
                    }
                }

                // Every cell gets a tile, empty ones with a null sprite. Movement and targeting
                // treat a null sprite as open.
                source.SetTile(new Vector3Int(x, y, 0), t);
            }

            // The two random picks can land on the same cell, so a column gains one or two extra
            // water tiles.
            if (rowSpots.Count >= 2 && !IsBossBattle)
            {
                for (int i = 0; i < 2; i++)
                {
                    Tile w = ScriptableObject.CreateInstance<Tile>();
                    w.sprite = water[0];
                    source.SetTile(new Vector3Int(x, rowSpots[game.GetRandInt(0, rowSpots.Count)], 0), w);
                }
            }
        }

        // Each arcade enemy takes a distinct random spot, which is removed after use. Once spots
        // run out, the remaining enemies are not placed.
        if (MainGameSystem.isArcadeMode && arcadeLevelDef != null)
        {
            if (arcadeLevelDef.isBoss)
            {
                GameObject boss = Spawn(enemyBoss, bossX, bossY);
                bomberEnemies.Add(boss);
            }

            foreach (var enemyDef in arcadeLevelDef.enemyDef)
            {
                for (int c = 0; c < enemyDef.numEnemies; c++)
                {
                    if (spots.Count > 0)
                    {
                        int r = game.GetRandInt(0, spots.Count);
                        GameObject enemyPtr = null;
                        switch (enemyDef.enemyType)
                        {
                            case EnemyType.Shooter:
                                enemyPtr = enemyShooter;
                                break;
                            case EnemyType.Follower:
                                enemyPtr = enemy;
                                break;
                            case EnemyType.AIBot:
                                enemyPtr = enemyAI;
                                break;
                        }

                        GameObject ene = Spawn(enemyPtr, spots[r].x, spots[r].y);
                        bomberEnemies.Add(ene);
                        spots.RemoveAt(r);
                    }
                }
            }
        }
        
        source.RefreshAllTiles();
    }
    
    /// <summary>
    /// Places a random prefab from the enemies pool and registers it for explosion and level-finish
    /// checks.
    /// </summary>
    void SpawnEnemy(int i, int j)
    {
        GameObject ene = Spawn(enemies[game.GetRandInt(0, enemies.Count)], i, j);
        bomberEnemies.Add(ene);
    }

    GameObject Spawn(GameObject obj, int i, int j)
    {
        // Adds the same third-of-a-cell offset UpdatePlayer adds to the truck, so spawned objects
        // line up with the player.
        Vector3 pos = source.CellToWorld(new Vector3Int(i, j, 0)) + new Vector3(0.33333f, 0.3333f, 0);
        return Utils.Spawn(obj, baseCollectable, pos);
    }


    void Update()
    {
        // Does nothing while paused.
        if (Time.timeScale == 0)
            return;

        UpdatePlayer();
        if (MainGameSystem.isArcadeMode)
        {
            // The level counts as finished when no registered enemy is still alive; an empty list
            // finishes immediately.
            bool finishLevel = true;
            int qty = 0;
            for (int i = 0; i < bomberEnemies.Count; i++)
            {
                if (bomberEnemies[i] != null)
                {
                    finishLevel = false;
                    qty++;
                }
            }

            // Stores the live enemy count in Quantity.
            Quantity = qty;
            
            if (finishLevel)
            {
                MainArcadeSystem.arcadeSuccessFinish = true;
            }
        }
        

        if (IsBossBattle)
        {
            Vector3 enPos = BossEnemy.position;
            // Touching the boss within 0.66 units hurts the player, but only outside both the hit
            // sequence and the flashing period.
            if ((player.transform.position - enPos).magnitude < 0.66f && collisionTimer <= 0f && flashingTimer <= 0f)
            {
                HurtPlayer();
            }


            if (bossHurt > 0f)
            {
                bossHurt -= Time.deltaTime;
                BossRen.enabled = Utils.AlternateWithinTimer(bossHurt, 0.05f);
            }
            else
            {
                BossRen.enabled = true;
            }


            float extraSpeed = 1;
            // With no BossGameSystem instance, both attacks run. Aimed shots at speed 4 come every
            // 1.5 s, the first after 0.75 s.
            if (BossGameSystem.Instance == null || BossGameSystem.Instance.IsBossPanic)
            {
                shootRate -= Time.deltaTime;
                if (shootRate < 0)
                {
                    ShootAim(BossBullet, (player.transform.position - BossEnemy.position).normalized * 4f);
                    shootRate = shootCooldown;
                }
            }
            
            if (BossGameSystem.Instance == null || BossGameSystem.Instance.IsBossMidPanic)
            {
                virusRate -= Time.deltaTime;
                if (virusRate < 0)
                {
                    // Viruses fly at speed 2 in a random direction, and mid-panic also makes the
                    // boss 1.5 times faster.
                    ShootAim(BossVirus, Quaternion.Euler(0f, 0f, Random.Range(0f, 360f)) * new Vector3(2f, 0f, 0f));
                    virusRate = virusCooldown;
                }

                extraSpeed = 1.5f;
            }
            
            // The boss homes on the player at 1 unit per second, or 1.5 during mid-panic.
            enPos += (player.transform.position - enPos).normalized * Time.deltaTime * extraSpeed;
            BossEnemy.position = enPos;

            // A projectile within 0.33 units hurts the player and is consumed. The backward pass
            // then removes null slots without skipping entries.
            for (int i = 0; i < bossStuff.Count; i++)
            {
                if (bossStuff[i] != null)
                {
                    if ((player.transform.position - bossStuff[i].transform.position).magnitude < 0.33f && collisionTimer <= 0f && flashingTimer <= 0f)
                    {
                        HurtPlayer();
                        Destroy(bossStuff[i].gameObject);
                        bossStuff[i] = null;
                    }
                }
            }

            for (int i = bossStuff.Count - 1; i >= 0; i--)
            {
                if (bossStuff[i] == null)
                    bossStuff.RemoveAt(i);
            }
        }
    }

    private float shootRate = 0.75f;
    private float shootCooldown = 1.5f;
    private float virusRate = 1f;
    private float virusCooldown = 1.5f;
    private List<GameObject> bossStuff = new List<GameObject>();

    /// <summary>
    /// Skips shots with near-zero velocity. A shot is spawned under this object, given its
    /// velocity, and tracked in bossStuff so hits and explosions can remove it.
    /// </summary>
    void ShootAim(GameObject shootObject, Vector3 vel)
    {
        if (vel.magnitude < 0.1f)
            return;

        GameObject sBullet = Instantiate(shootObject, BossEnemy.position, base.transform.rotation, base.transform);
        sBullet.SetActive(true);
        sBullet.GetComponent<HShooterEnemyBullet>().vel = vel;
        bossStuff.Add(sBullet);
    }

    /// <summary>
    /// Scans up to 4 cells along the facing direction and stops at the first cell whose tile has a
    /// sprite. Facing right at playX 5 while standing still (j = 1), with cells 6 and 7 open and 8
    /// built: dist becomes 0, then 1, then the scan breaks, so the target is x = 7. If the next
    /// cell is blocked, dist stays -1 and the target is the player's own cell. Mid-step, j = 2
    /// starts the scan beyond the cell being entered.
    /// </summary>
    bool GetTarget(out Vector2Int v)
    {
        v = new Vector2Int();
        int dist = -1;
        int dx = 0;
        int dy = 0;
        switch (moveState)
        {
            case MoveState.Down:
                dy = -1;
                break;
            case MoveState.Left:
                dx = -1;
                break;
            case MoveState.Right:
                dx = 1;
                break;
            case MoveState.Up:
                dy = 1;
                break;
        }

        int j = 1;
        if (moveTrans > 0f)
            j = 2;
        
        for (int i = 0; i < 4; i++)
        {
            Tile t = (Tile)source.GetTile(new Vector3Int(playX + dx * (i + j), playY + dy * (i + j), 0));
            if (t != null && t.sprite != null)
                break;
            dist = i + j-1;
        }

        v = new Vector2Int(playX + dx * (dist +1), playY +dy * (dist + 1));

        // Returns true in every case.
        return true;
    }

    void ThrowBomb()
    {
        if (GetTarget(out Vector2Int v))
        {
            throwAudio.Play();

            // The bomb starts 0.6666 above the cell centre, the height the carried bomb reaches
            // when reload completes.
            Vector3 pos = source.GetCellCenterWorld(new Vector3Int(playX, playY, 0)) + new Vector3(0f, 0.6666f, 0f);
            Vector3 target = source.GetCellCenterWorld(new Vector3Int(v.x, v.y, 0));

            BomberBomb b = Instantiate(bombPrefab, baseCollectable);
            b.gameObject.SetActive(true);
            b.transform.position = pos;
            b.Setup(target, this);
            bombTimer = 0f;

            // Remembers the latest bomb so BombThrownTarget can report its landing point until the
            // bomb object is destroyed.
            bombThrown = b.gameObject;
            bombTarget = target;
        }
    }

    private GameObject bombThrown;
    private Vector3 bombTarget;
    private float collisionTimer;
    private float flashingTimer;

    public bool BombThrownTarget(out Vector3 target)
    {
        target = bombTarget;
        return bombThrown != null;
    }

    /// <summary>
    /// Clears small buildings in a Manhattan radius-3 diamond (25 cells), scoring 25 each. It hurts
    /// the player within 1 unit unless onlyEnemies is set, and sends Death with fromPlayer to
    /// enemies within 1.25. In boss battles it also damages the boss within 1.5 and removes
    /// projectiles within 1.25.
    /// </summary>
    public void Explode(Vector3 pos, bool fromPlayer, bool onlyEnemies = false)
    {
        explodeAudio.Play();

        Vector3Int v = source.WorldToCell(pos);

        for (int x = -3; x <= 3; x++)
        {
            for (int y = -3; y <= 3; y++)
            {
                if (Mathf.Abs(x) + Mathf.Abs(y) < 4)
                {
                    if (((Tile)source.GetTile(v + new Vector3Int(x, y, 0))).sprite == buildingsSmall[0])
                    {
                        // A null-sprite tile makes the cleared cell passable and targetable.
                        Tile tile = new Tile();
                        tile.sprite = null;
                        source.SetTile(v + new Vector3Int(x, y, 0), tile);
                        InputManager.Instance.AddScore(base.gameObject, 25, false);
                    }
                }
            }
        }

        if ((player.transform.position - pos).magnitude < 1f && collisionTimer <= 0f && flashingTimer <= 0f && !onlyEnemies)
        {
            HurtPlayer();
        }

        for (int i = 0; i < bomberEnemies.Count; i++)
        {
            // A cheap x-distance check first, then the true distance.
            if (bomberEnemies[i] != null && Mathf.Abs(bomberEnemies[i].transform.position.x - pos.x) < 2.5f)
            {
                if ((bomberEnemies[i].transform.position - pos).magnitude < 1.25f)
                {
                    bomberEnemies[i].SendMessage("Death",fromPlayer, SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        if (IsBossBattle)
        {
            if ((BossEnemy.transform.position - pos).magnitude < 1.5f)
            {
                if (bossHurt < 0.5f)
                {
                    bossHurt = 1f;
                    InputManager.PlaySFX(BossHit);
                    BossGameSystem.enemyHP -= BossHPDeduct;
                }
            }


            for (int i = 0; i < bossStuff.Count; i++)
            {
                if (bossStuff[i] != null)
                {
                    if ((pos - bossStuff[i].transform.position).magnitude < 1.5f - 0.25f)
                    {
                        Destroy(bossStuff[i]);
                        bossStuff[i] = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// True during the 2-second hit sequence started by HurtPlayer.
    /// </summary>
    public bool IsPlayerDead()
    {
        return collisionTimer > 0;
    }

    public bool CanPlayerBeHurt()
    {
        return collisionTimer <= 0f && flashingTimer <= 0f;
    }

    /// <summary>
    /// Starts a 2 s hit sequence, which UpdatePlayer counts down before 2 s of flashing. Each call
    /// costs a life, so callers first check that neither timer is running.
    /// </summary>
    public void HurtPlayer()
    {
        collisionTimer = 2f;
        deathAudio.Play();

        if (IsBossBattle)
        {
            BossGameSystem.playerHP -= BossPlayerHPDeduct;
        }

        MainArcadeSystem.numLives--;
    }

    void UpdatePlayer()
    {
        if (GetTarget(out Vector2Int v))
        {
            target.gameObject.SetActive(true);
            target.position = source.GetCellCenterWorld(new Vector3Int(v.x, v.y, 0));
        }
        else
        {
            target.gameObject.SetActive(false);
        }

        // The carried bomb rises from 0 to 0.6666 over half a second. Clearing bombpressed means a
        // button held through reload does not throw.
        if (bombTimer < 1f)
        {
            bomb.gameObject.SetActive(true);
            bombTimer = Mathf.Clamp01(bombTimer + Time.deltaTime * 2);

            bomb.localPosition = new Vector3(0.05f, bombTimer * 0.6666f, 0f);
            bombpressed = false;
        }
        else if (InputManager.Instance.GetButton(playerNo))
        {
            if (bombpressed)
            {
                ThrowBomb();
                bombpressed = false;
            }
        }
        else
        {
            bombpressed = true;
        }

        Vector3 pos = source.CellToWorld(new Vector3Int(playX, playY, 0));
        Vector3 posCam = cam.transform.position;

        moveLook -= Time.deltaTime;
        
        if (moveTrans > 0f)
        {
            if (collisionTimer <= 0f)
            {
                // At 1.5 * 5 = 7.5 per second a step takes about 0.13 s, or about 0.07 s while
                // invincible. Steps freeze during a hit.
                moveTrans = Mathf.Clamp01(moveTrans - 1.5f * Time.deltaTime * (5 + (invincible > 0f ? 5 : 0)));
            }

            // Interpolates from the target cell toward the current cell: moveTrans 1 gives the
            // current cell, 0 gives the target.
            pos = Vector3.Lerp(source.CellToWorld(new Vector3Int(playXTarget, playYTarget, 0)), pos, moveTrans);

            if (moveTrans <= 0f)
            {
                playX = playXTarget;
                playY = playYTarget;
            }
        }


        if (moveTrans <= 0f && collisionTimer <= 0f)
        {
            Vector2 move = InputManager.Instance.GetMovement(playerNo);

            // While facing vertically, horizontal input is tried first; otherwise vertical input
            // is tried first. A successful MoveTo skips the remaining checks.
            if (moveState == MoveState.Down || moveState == MoveState.Up)
            {
                bool b = false;

                if (move.x < -0.5f && !b)
                {
                    b = MoveTo(-1, 0, MoveState.Left);
                }

                if (move.x > 0.5f && !b)
                {
                    b = MoveTo(1, 0, MoveState.Right);
                }

                if (move.y < -0.5f && !b)
                {
                    b = MoveTo(0, -1, MoveState.Down);
                }

                if (move.y > 0.5f && !b)
                {
                    b = MoveTo(0, 1, MoveState.Up);
                }
            }
            else
            {
                bool b = false;

                if (move.y < -0.5f && !b)
                {
                    b = MoveTo(0, -1, MoveState.Down);
                }

                if (move.y > 0.5f && !b)
                {
                    b = MoveTo(0, 1, MoveState.Up);
                }

                if (move.x < -0.5f && !b)
                {
                    b = MoveTo(-1, 0, MoveState.Left);
                }

                if (move.x > 0.5f && !b)
                {
                    b = MoveTo(1, 0, MoveState.Right);
                }
            }
        }

        if (invincible > 0)
        {
            invincible -= Time.deltaTime;
        }

        // Sprites 0 to 3 are the four driving directions.
        switch (moveState)
        {
            case MoveState.Up:
                playerRen.sprite = playerTruck[3];
                break;
            case MoveState.Down:
                playerRen.sprite = playerTruck[1];
                break;
            case MoveState.Left:
                playerRen.sprite = playerTruck[2];
                break;
            case MoveState.Right:
                playerRen.sprite = playerTruck[0];
                break;
        }

        // During a hit the carried bomb is hidden, reload restarts and invincibility ends. When
        // the timer expires, flashing begins.
        if (collisionTimer > 0f)
        {
            bomb.gameObject.SetActive(false);
            bombTimer = 0f;

            collisionTimer -= Time.deltaTime;
            invincible = 0f;

            if (collisionTimer <= 0f)
            {
                flashingTimer = 2f;
                collisionTimer = 0f;
            }

            // The index rises from 0 to 7 as the timer falls. At 2.0, clamp gives 2 and 7.98
            // truncates to 7, so index 0. At 1.0, 0.75*3.99 truncates to 2, so index 5. At 0.4 or
            // below, index 7.
            playerRen.sprite = playerTruck[
                7 - (int)(Mathf.Clamp(collisionTimer * 1.25f - 0.5f, 0f, 2f) * 3.99f)];
        }

        pos += new Vector3(0.3333f, 0.33333f, 0);

        if (areaSize > 30)
            posCam.x = pos.x;
        if (areaSizeY > 15)
            posCam.y = pos.y;

        // The bob is applied after the camera target is taken, so the camera does not shake.
        if (moveTrans > 0f && collisionTimer <= 0f)
        {
            moveTimer -= Time.deltaTime * 1f;
            if (moveTimer < 0f)
            {
                moveShake = !moveShake;
                moveTimer += 0.1f;
            }

            if (moveShake)
            {
                pos.y += 0.3333f / 8f;
            }
        }

        cam.transform.position = posCam;
        player.transform.position = pos;

        // Overlaps a half-unit box with physics layer 7 and collects any Collectable found.
        Collider2D[] cols = Physics2D.OverlapBoxAll(player.transform.position, new Vector2(0.5f, 0.5f), 0, 1 << 7);

        foreach (Collider2D c in cols)
        {
            Collectable col = c.gameObject.GetComponent<Collectable>();
            if (col != null)
                col.Collect(gameObject);
        }

        // Flashing keeps the player unhurtable; the carried bomb blinks with the truck.
        if (flashingTimer > 0f)
        {
            player.GetComponent<SpriteRenderer>().enabled = Utils.AlternateWithinTimer(flashingTimer, 0.05f);
            bomb.gameObject.SetActive(player.GetComponent<SpriteRenderer>().enabled);
            flashingTimer -= Time.deltaTime;
        }
        else
        {
            player.GetComponent<SpriteRenderer>().enabled = true;
        }
    }

    /// <summary>
    /// A press in a new direction only turns the truck and starts a 0.1 s pause. A step starts only
    /// when already facing that way, the pause is over, and the next cell is missing or has a null
    /// sprite. Returns true only when a step starts.
    /// </summary>
    bool MoveTo(int xs, int ys, MoveState ms)
    {
        if (moveState != ms || moveLook > 0f)
        {
            if (moveState != ms)
                moveLook = 0.1f;
            moveState = ms;
            return false;
        }

        Tile t = (Tile)source.GetTile(new Vector3Int(playX + xs, playY + ys, 0));

        if (t == null || t.sprite == null)
        {
            moveTrans = 1f;
            playXTarget = playX + xs;
            playYTarget = playY + ys;
            return true;
        }

        return false;
    }

    /// <summary>
    /// Sets 5 s of invincibility. scoreIncrease resets only when invincibility was not already
    /// running.
    /// </summary>
    public void Invincible()
    {
        if (invincible <= 0)
        {
            scoreIncrease = 0;
        }

        invincible = 5f;
    }
}
