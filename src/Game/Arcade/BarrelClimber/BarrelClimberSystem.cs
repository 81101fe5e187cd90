/*
 * Builds an endless vertical climbing level and runs its player controller each frame. Rooms are
 * sections cut from per-level source tilemaps and are stacked upward into a visual tilemap and a
 * collision tilemap. Each new room is added once the row it would start on comes on screen. The
 * shared cursor y marks the next free row, and roomIdx counts rooms placed so far. SetupArcadeGame
 * sets the subgame and section budget, calls Init, then loads the finish area. Update moves the
 * player, handling ladders, gravity, jumping, wall pushback, hurt and respawn, and touching
 * pickups or level objects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
public class BarrelClimberSystem : MonoBehaviour
{
    /// <summary>
    /// Section index used by the previous room. SetupRoom rerolls to avoid repeating it; -1 means
    /// no room has been placed yet.
    /// </summary>
    private int prevIdx = -1;
    [System.Serializable]
    public class Level
    {
        public Tilemap source;
        public Tilemap source2;
        public Tilemap arcadeEnd;
    }
    public Level[] levels;
    public Tilemap target;
    public Tilemap targetCollision;
    public Utils.ObjectAndTileReplace[] objectReplace;
    public Sprite separator;
    public AudioClip shoot;
    public Game game;
    private List<Utils.SectionData> sections;
    private List<Utils.SectionData> sections2;
    private List<Utils.SectionData> finishArea;
    /// <summary>
    /// The arcadeEnd tilemap that finishArea was split from, so the split is redone only when the
    /// level's end tilemap changes.
    /// </summary>
    private Tilemap finishAreaSource;
    public GameObject objectBase;
    public GameObject greenGem;
    public GameObject walkAnim;
    public Sprite deathPlayer;
    public SpriteAnimation climbAnim;
    public Sprite idle;
    public Sprite jump;
    public List<Sprite> nonCollisionSprites;
    public Camera cam;
    public BoxCollider2D playerColl;
    public BoxCollider2D playerSmallerColl;
    public Sprite ladder;
    public Sprite ladderTop;
    /// <summary>
    /// y is the cell row where the next room is written; startY is its first value, taken from
    /// source. x and x2 are the left columns of source and source2.
    /// </summary>
    private int startY, x, y, x2, roomIdx;
    private Tilemap source;
    private Tilemap source2;
    private Tilemap arcadeEnd;
    public GameObject player;
    public SpriteRenderer playerRen;
    private Vector3 playerOrigin;
    private Vector3 camOrigin;
    private GameObject extraShot;
    public AudioClip destroyObject;
    public AudioClip jumpSFX;
    public AudioClip springSFX;
    public AudioClip deathSFX;
    RaycastHit2D[] hits = new RaycastHit2D[16];
    private GeneralArcade.SetupGamePackage package;
    /// <summary>
    /// Comes from package.param1. In arcade mode, a positive value makes rooms after that index
    /// come from finishArea; zero turns the finish area off.
    /// </summary>
    int numSectionsLeft=0;
    /// <summary>
    /// Origins are captured before Init, which moves nothing itself.
    /// </summary>
    void Start()
    {
        playerOrigin = player.transform.position;
        camOrigin = cam.transform.position;
        Init();
    }
    /// <summary>
    /// Clears spawned objects and both target maps, loads the current subgame's level, hides its
    /// sources and splits each into sections. SetupArcadeGame resets roomIdx before calling this,
    /// so the first room it places is section 0.
    /// </summary>
    public void Init()
    {
        if (objectBase != null)
        {
            foreach (Transform child in objectBase.transform)
            {
                // Destroy is deferred until the end of the frame, so destroying children while
                // iterating the transform does not disturb the loop.
                GameObject.Destroy(child.gameObject);
            }
        }
        target.ClearAllTiles();
        targetCollision.ClearAllTiles();
        source = levels[game.subGameNo].source;
        source2 = levels[game.subGameNo].source2;
        arcadeEnd = levels[game.subGameNo].arcadeEnd;
        source.gameObject.SetActive(false);
        source2.gameObject.SetActive(false);
        target.gameObject.SetActive(true);
        targetCollision.gameObject.SetActive(true);
        sections = Utils.BreakupTilemapVUp(source, separator, out startY);
        sections2 = Utils.BreakupTilemapVUp(source2, separator, out _);
        y = startY;
        x = source.cellBounds.xMin;
        x2 = source2.cellBounds.xMin;
        SetupRoom();
    }
    public void SetupArcadeGame(GeneralArcade.SetupGamePackage package)
    {
        this.package = package;
        // Called before Init, because Init chooses the level from game.subGameNo.
        game.SetSubgame(package.levelIdx);
        numSectionsLeft = package.param1;
        roomIdx = 0;
        Init();
        // The finish area is split once and reused until a different arcadeEnd tilemap is in use.
        if (finishArea == null || finishAreaSource != arcadeEnd)
        {
            finishAreaSource = arcadeEnd;
            arcadeEnd.gameObject.SetActive(false);
            finishArea = Utils.BreakupTilemapVUp(arcadeEnd, separator, out _);
        }
    }
    /// <summary>
    /// Example with numSectionsLeft 5 in arcade mode: rooms 0 to 3 come from sections and rooms 4
    /// and 5 from sections2. Rooms 6 and up come from finishArea, still copied at column x2 because
    /// xToCopy is left as set above.
    /// </summary>
    void SetupRoom()
    {
        var currSectionList = this.sections;
        var srcToCopy = source;
        int xToCopy = x;
        var randIdx = 0;
        if (roomIdx > 3)
        {
            currSectionList = this.sections2;
            srcToCopy = source2;
            xToCopy = x2;
        }
        if (MainGameSystem.isArcadeMode && numSectionsLeft > 0 && roomIdx > numSectionsLeft)
        {
            currSectionList = this.finishArea;
            srcToCopy = arcadeEnd;
        }
        // The first room is always section 0, and a one-section list also always gives 0. Later
        // rooms draw from game.GetRandInt(1, Count) and reroll a repeat only when more than two
        // sections exist.
        if (roomIdx > 0 && currSectionList.Count > 1)
        {
            do
            {
                randIdx = game.GetRandInt(1, currSectionList.Count);
            } while (randIdx == prevIdx && currSectionList.Count > 2);
        }
        prevIdx = randIdx;
        var repl = Utils.GetSpriteList(objectReplace);
        var nonCollision = new List<Sprite>();
        nonCollision.AddRange(nonCollisionSprites);
        // The same section is copied into both maps, with nonCollision passed in different
        // argument positions so each map receives a different subset of tiles.
        Utils.CopyTilemapV(srcToCopy, currSectionList, randIdx, target, xToCopy, y, nonCollision, null, null, true);
        Utils.CopyTilemapV(srcToCopy, currSectionList, randIdx, targetCollision, xToCopy, y, null, nonCollision, null, true);
        Utils.ReplaceObjectsVSetTile(srcToCopy, targetCollision, currSectionList, randIdx, objectReplace, xToCopy, y, objectBase.transform, repl);
        // Moves the cursor up by the section height. For example, min 10 and max 22 advance y by
        // 12 rows.
        y += currSectionList[randIdx].max - currSectionList[randIdx].min;
        roomIdx++;
    }
    void Update()
    {
        UpdatePlayer();
        // Tests the middle column of source at the next free row. At most one room is added per
        // frame.
        if (Utils.WithinScreen(cam, target, (source.cellBounds.xMin + source.cellBounds.xMax) / 2, y))
        {
            SetupRoom();
        }
    }
    bool lastButton, isClimbing;
    /// <summary>
    /// While positive, the player falls with the death sprite and input is ignored. When it runs
    /// out, the player is put back at prevPlayerPos.
    /// </summary>
    float deathTimer = 0;
    Vector3Int climbPos;
    Vector3 prevPlayerPos;
    void UpdatePlayer()
    {
        Vector2 mov = InputManager.Instance.GetMovement(game.mpPlayerNo);
        if (deathTimer > 0)
        {
            playerRen.sprite = deathPlayer;
            // Sinks at a fixed 6 units per second.
            player.transform.position += new Vector3(0, -8 * Time.deltaTime * 0.75f, 0);
            deathTimer -= Time.deltaTime;
            if (deathTimer <= 0)
            {
                player.transform.position = prevPlayerPos;
                velY = 0;
            }
            return;
        }
        else
        {
            // Counts down only while not dying, so after a 2 s death the full 2 s of blinking
            // invulnerability still remains.
            hurtCooldown -= Time.deltaTime;
            if (hurtCooldown > 0)
                playerRen.enabled = Utils.AlternateWithinTimer(hurtCooldown, 0.05f);
            else playerRen.enabled = true;
        }
        // A negative result means the collider already overlaps ground and is pushed out further
        // down. A result below 0.05 counts as standing.
        var dist = CheckCast(new Vector3(0, -0.66666f, 0), player.transform, playerColl, 64);
        var x = 0f;
        //ladder check
        if (!isClimbing)
        {
            if (mov.y < -0.5f)
            {
                // Climbing down starts only from a ladderTop tile in the collision map directly
                // below the player's cell.
                var tile = targetCollision.GetTile<Tile>(target.WorldToCell(player.transform.position) + new Vector3Int(0, -1, 0));
                if (tile != null && tile.sprite == ladderTop)
                {
                    isClimbing = true;
                    climbPos = target.WorldToCell(player.transform.position);
                }
            }
            if (mov.y > 0.5f)
            {
                var tile = target.GetTile<Tile>(target.WorldToCell(player.transform.position) + new Vector3Int(0, 1, 0));
                var tile2 = targetCollision.GetTile<Tile>(target.WorldToCell(player.transform.position) + new Vector3Int(0, 1, 0));
                // Climbing up starts from a ladder tile in the visual map or a ladderTop tile in
                // the collision map directly above.
                if (tile != null && tile.sprite == ladder || tile2 != null && tile2.sprite == ladderTop)
                {
                    isClimbing = true;
                    climbPos = target.WorldToCell(player.transform.position);
                }
            }
        }
        if (isClimbing)
        {
            walkAnim.SetActive(false);
            climbAnim.gameObject.SetActive(true);
            velY = 0;
            // While moving vertically, x is pulled toward this cell's centre at 5 units/s, so the
            // player lines up on the ladder.
            Vector3 cellPos = target.GetCellCenterWorld(climbPos);
            var endP = player.transform.position;
            bool didY = false;
            if (mov.y < -0.5f)
            {
                endP.y -= Time.deltaTime * 4;
                endP.x = Mathf.MoveTowards(endP.x, cellPos.x, Time.deltaTime * 5);
                didY = true;
                climbAnim.enabled = true;
            }
            else if (mov.y > 0.5f)
            {
                endP.y += Time.deltaTime * 4;
                endP.x = Mathf.MoveTowards(endP.x, cellPos.x, Time.deltaTime * 5);
                didY = true;
                climbAnim.enabled = true;
            }
            else
            {
                climbAnim.enabled = false;
            }

            dist = CheckCast(new Vector3(0.6666f, 0f, 0), player.transform, playerSmallerColl, 64);
            // Sideways movement on a ladder needs free space on that side and no vertical input
            // this frame.
            if (dist > 0 && mov.x > 0.5f && !didY)
            {
                endP.x += Time.deltaTime * 5;
            }
            dist = CheckCast(new Vector3(-0.6666f, 0f, 0), player.transform, playerSmallerColl, 64);
            if (dist > 0 && mov.x < -0.5f && !didY)
            {
                endP.x -= Time.deltaTime * 5;
            }
            player.transform.position = endP;
            var tile2 = targetCollision.GetTile<Tile>(target.WorldToCell(player.transform.position + new Vector3(0, -0.3333f, 0)));
            var tile3 = target.GetTile<Tile>(target.WorldToCell(player.transform.position + new Vector3(0, -0.3333f, 0)));
            // Climbing ends once the point a third of a unit below the player has neither ladder
            // piece.
            if (!(tile2 != null && tile2.sprite == ladderTop) && !(tile3 != null && tile3.sprite == ladder))
            {
                isClimbing = false;
                climbAnim.gameObject.SetActive(false);
            }
        }
        else if (onGround < 0)
        {
            playerRen.sprite = jump;
            walkAnim.SetActive(false);
            if (mov.x < -0.5f)
            {
                player.transform.localScale = new Vector3(-1, 1, 1);
                x = -1;
            }
            if (mov.x > 0.5f)
            {
                player.transform.localScale = new Vector3(1, 1, 1);
                x = 1;
            }
        }
        else if (mov.x < -0.5f)
        {
            player.transform.localScale = new Vector3(-1, 1, 1);
            walkAnim.SetActive(true);
            x = -1;
            jumpVelX = -1;
        }
        else if (mov.x > 0.5f)
        {
            player.transform.localScale = new Vector3(1, 1, 1);
            walkAnim.SetActive(true);
            x = 1;
            jumpVelX = 1;
        }
        else
        {
            jumpVelX = 0;
            playerRen.sprite = idle;
            walkAnim.SetActive(false);
        }
        // Works as a grace timer. It is reset to 0.05 on ground, so a jump is still accepted for
        // 0.05 s after walking off an edge.
        onGround -= Time.deltaTime;
        if (!isClimbing)
        {
            player.transform.position += new Vector3(x * Time.deltaTime * 3, 0, 0);
            if (dist < 0.05f)
            {
                onGround = 0.05f;
            }
            // The velY check keeps a fresh jump from being snapped back down onto the ground.
            if (dist < 0 && velY < 0.5f)
            {
                velY = 0;
                player.transform.position += new Vector3(0, -dist);
            }

            dist = CheckCast(new Vector3(0, 0.6666f, 0), player.transform, playerColl, 64, 2, true);
            if (dist < 0)
            {
                player.transform.position += new Vector3(0, dist);
                // Hitting a ceiling flips upward speed at half strength; for example, 6 becomes
                // -3.
                if (velY > 0)
                    velY = -velY * 0.5f;
            }

            dist = CheckCast(new Vector3(0.6666f, 0f, 0), player.transform, playerSmallerColl, 64, 2, true);
            if (dist < 0)
            {
                // Wall pushback is limited to 5 units/s so a deep overlap is resolved over several
                // frames.
                dist = Mathf.Clamp(dist, -Time.deltaTime * 5, 0);
                player.transform.position += new Vector3(dist, 0);
            }

            dist = CheckCast(new Vector3(-0.6666f, 0, 0), player.transform, playerSmallerColl, 64, 2, true);
            if (dist < 0)
            {
                dist = Mathf.Clamp(dist, -Time.deltaTime * 5, 0);
                player.transform.position += new Vector3(-dist, 0);
            }
            if (onGround < 0 || velY > 0)
            {
                // Gravity is -24.5. Position uses v·dt + ½·g·dt², after velocity has already been
                // updated.
                var g = -9.8f * 2.5f;
                velY += Time.deltaTime * g;
                player.transform.position += new Vector3(0, velY * Time.deltaTime + 0.5f * g * Time.deltaTime * Time.deltaTime);
            }
        }
        Vector3 view = cam.transform.position;
        Vector3 pos = player.transform.position;
        // The camera tracks the player's height plus 2 and keeps its x. The player is clamped to
        // within 6.5 units of the camera's x.
        var halfWidth = 6.5f;
        view.y = pos.y + 2.0f;
        pos.x = Mathf.Clamp(pos.x, view.x - halfWidth, view.x + halfWidth);
        player.transform.position = pos;
        cam.transform.position = view;
        // A jump sets an upward speed of 8.5. Spring sets 12 instead.
        if (Utils.ButtonPressedThisFrame(game.mpPlayerNo, ref lastButton) && onGround >= 0)
        {
            velY = 8.5f;
            InputManager.PlaySFX(jumpSFX);
        }
        var coll = Utils.FindCollisions(player.transform.position, new Vector2(0.1f, 0.1f), 9);
        // Hits on layer 9 start both the death fall and the hurt cooldown at 2 s, and record where
        // to respawn.
        if (coll.Length != 0 && hurtCooldown <= 0 && deathTimer <= 0)
        {
            hurtCooldown = 2;
            deathTimer = 2;
            InputManager.PlaySFX(deathSFX, true);
            prevPlayerPos = player.transform.position;
        }
        // Items on layer 7 inside a 0.5 box at the player are collected or touched.
        var colliders = Physics2D.OverlapBoxAll(player.transform.position, new Vector2(0.5f, 0.5f), 0, 1 << 7);
        for (int i = 0; i < colliders.Length; i++)
        {
            var collectable = colliders[i].gameObject.GetComponent<Collectable>();
            if (collectable != null)
                collectable.Collect(gameObject);
            var obj = colliders[i].gameObject.GetComponent<BarrelClimberObject>();
            if (obj != null)
                obj.PlayerTouch();
        }
        // Objects on layer 6 are checked with a larger box shifted slightly below the player.
        var colliders2 = Physics2D.OverlapBoxAll(player.transform.position + new Vector3(0, -0.16666f), new Vector2(0.6666f, 0.6666f), 0, 1 << 6);
        for (int i = 0; i < colliders2.Length; i++)
        {
            var obj = colliders2[i].gameObject.GetComponent<BarrelClimberObject>();
            if (obj != null)
                obj.PlayerTouch();
        }
    }
    /// <summary>
    /// Overwrites velY, so a spring launch ignores any current fall speed.
    /// </summary>
    public void Spring()
    {
        velY = 12;
        InputManager.PlaySFX(springSFX);
    }
    public float GetYVel()
    {
        return velY;
    }
    float vSpeed, buttonHeldTimer, cooldown, hurtCooldown, velY, jumpVelX, onGround;
    /// <summary>
    /// Passes the request to Utils.GetDist.
    /// </summary>
    public float CheckCast(Vector3 dir, Transform t, BoxCollider2D coll, int layerMask, int iterations = 2, bool checkCollisions = false)
    {
        return Utils.GetDist(dir, t, coll, layerMask, iterations);
    }
}
