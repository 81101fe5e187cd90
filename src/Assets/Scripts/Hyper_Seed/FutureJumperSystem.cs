/*
 * Runs a vertically scrolling hop-and-dodge minigame. Level sections are cut from two hidden
 * source tilemaps and stacked upward onto the target tilemaps, and platforms and cars are spawned
 * row by row. Each frame, Update drives the player, adds a new room once the next build row y
 * passes WithinScreen, and then scans at most one more row for spawns. The player hops one grid
 * cell per move, with playTrans counting a hop from 1 down to 0, or rides a platform at one of
 * three slot offsets. Hazards, empty cells and fall tiles start a death timer that respawns the
 * player at the last safe cell. Start must run first because it seeds the sections and the y,
 * curYPos and curXPos values that the rest of the code reads.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;

using static Utils;

public class FutureJumperSystem : MonoBehaviour
{
    public Tilemap source;
    public Tilemap source2;
    public Tilemap target;
    public Tilemap targetCollision;
    public ObjectReplace[] objectReplace;
    public Sprite separator;
    /// <summary>
    /// Sections of source (sections) and source2 (sections2), filled once in Start. SetupRoom picks
    /// from sections for the first five rooms and from sections2 after that.
    /// </summary>
    List<SectionData> sections;
    List<SectionData> sections2;
    int startY;
    int x;
    /// <summary>
    /// Target-tilemap row where the next room is written. SetupRoom advances it by each room's
    /// height, so it also marks the top of the built level.
    /// </summary>
    int y;
    int x2;
    public GameObject objectBase;
    public List<Sprite> collisionSprites;
    public List<Sprite> collision2Sprites;
    public int randIdx { get; set; }
    public int randIdx2 { get; set; }
    public Game game { get; set; }
    /// <summary>
    /// Section index used by the previous room. It is shared by both section lists, so a room from
    /// sections2 also avoids the index last used in sections.
    /// </summary>
    int prevIdx = -1;
    List<GameObject> platformInst = new List<GameObject>();
    List<GameObject> carInst = new List<GameObject>();
    /// <summary>
    /// Unit direction per facing index: 0 up, 1 left, 2 down, 3 right. Index 4 is diagonal and is
    /// not passed by any call shown here.
    /// </summary>
    Vector3[] playerVec =
    {
        new Vector3(0, 1), new Vector3(-1, 0), new Vector3(0, -1), new Vector3(1, 0), new Vector3(1, 1)
    };
    public Camera cam;
    public Transform player;
    public AnimationCurve heightCurve;
    public AnimationCurve moveCurve;
    public Sprite tileSprDark;
    public Sprite tileSprLight;
    public Sprite fallTile;
    public Sprite roadTile;
    public Sprite roadBlankTile;
    public AudioClip jumpSFX;
    public AudioClip punchSFX;
    public AudioClip deathSFX;
    public AudioClip destroySFX;
    public GameObject[] playerDirs;
    public Sprite[] punchSprites;
    public SpriteAnimation deathAnim;
    public GameObject[] cars;
    public GameObject platform;
    int roomIdx;
    /// <summary>
    /// Highest row already scanned by UpdatePlatforms. It starts at the player's row and rises one
    /// row per frame until it reaches y.
    /// </summary>
    int curYPos;
    /// <summary>
    /// Player's starting column, set once in Start. Spawn scans read this column, and horizontal
    /// grid moves are limited to 8 cells either side of it.
    /// </summary>
    int curXPos;
    float buttonVel;
    bool buttonHeld;
    int dirVal;
    Vector3 dir;
    float deathTimer;
    float flashTimer;
    int deathSpiral;
    float deathSpiralTimer;
    Vector3Int playPos;
    /// <summary>
    /// Last cell the player stood on safely; the respawn point when the death timer runs out.
    /// </summary>
    Vector3Int lastPlayPos;
    /// <summary>
    /// Hop progress. 1 starts a hop and 0 means idle. Input is buffered once it reaches 0.5 or
    /// less, i.e. during the second half of a hop.
    /// </summary>
    float playTrans;
    /// <summary>
    /// Set again only when the stick drops below 0.5 magnitude, so holding a direction gives one
    /// hop, not repeated hops.
    /// </summary>
    bool canMove;
    Vector3 nextMove;
    bool nextPunch;
    float punchTimer;
    float overallTimer;
    /// <summary>
    /// Platform the player is riding, or null. While set, the player follows this transform plus
    /// platformOfs, which is -0.66666, 0 or 0.66666 (left, centre or right slot).
    /// </summary>
    Transform onPlatform;
    float platformOfs;
    Vector3 fromPos;
    void Start()
    {
        game = GetComponent<Game>();
        source.gameObject.SetActive(false);
        source2.gameObject.SetActive(false);
        target.gameObject.SetActive(true);
        targetCollision.gameObject.SetActive(true);
        // startY receives the first row of the first section and becomes the first build row. The
        // start row of source2 is discarded.
        sections = BreakupTilemapVUp(source, separator, out startY);
        sections2 = BreakupTilemapVUp(source2, separator, out _);
        y = startY;
        x = source.cellBounds.xMin;
        x2 = source2.cellBounds.xMin;
        SetupRoom();
        UpdatePlayerDir(0);
        playPos = target.WorldToCell(player.transform.position);
        curYPos = playPos.y;
        curXPos = playPos.x;
        
    }
    /// <summary>
    /// Builds the next room at row y. Room 0 uses section 0. Later rooms use a random index from
    /// game.GetRandInt(1, Count) that differs from prevIdx. Rooms with roomIdx above 4 switch to
    /// source2 and its x origin.
    /// </summary>
    void SetupRoom()
    {
        List<SectionData> sectionUse = sections;
        Tilemap sourceUse = source;
        int xUse = x;
        int idx = 0;
        if (roomIdx > 4)
        {
            sectionUse = sections2;
            sourceUse = source2;
            xUse = x2;
        }
        if (roomIdx > 0)
        {
            int c = 0;
            // Re-rolls until the index changes. The cap of 1000 tries ends the loop when a list
            // has only one pickable section.
            while (true)
            {
                idx = game.GetRandInt(1, sectionUse.Count, -1);
                c++;
                if (idx != prevIdx || c > 1000)
                {
                    break;
                }
            }
        }
        prevIdx = idx;
        List<Sprite> replaceSprites = GetSpriteList(objectReplace);
        List<Sprite> concat = new List<Sprite>();
        concat.AddRange(replaceSprites);
        concat.AddRange(collisionSprites);
        concat.AddRange(collision2Sprites);
        // The visual copy passes the replaced and collision sprites as the second list argument.
        // The collision copy passes collisionSprites as the first list argument, so the two copies
        // receive different sprite sets.
        CopyTilemapV(sourceUse, sectionUse, idx, target, xUse, y, null, concat, null, false);
        CopyTilemapV(sourceUse, sectionUse, idx, targetCollision, xUse, y, collisionSprites, null, null, false);
        List<GameObject> insts = ReplaceObjectsV(sourceUse, target, sectionUse, idx, objectReplace, xUse, y, objectBase.transform, replaceSprites);
        Tile tile = ScriptableObject.CreateInstance<Tile>();
        tile.sprite = tileSprDark;
        Tile tile2 = ScriptableObject.CreateInstance<Tile>();
        tile2.sprite = tileSprLight;
        Tile road = ScriptableObject.CreateInstance<Tile>();
        road.sprite = roadTile;
        Tile roadBlank = ScriptableObject.CreateInstance<Tile>();
        roadBlank.sprite = roadBlankTile;
        // Each spawned object leaves a cell with no ground, so one is filled to match its
        // neighbours. Road on the right gives a road tile, road above gives a blank road tile,
        // light ground below gives light ground, and anything else gives dark ground. The first
        // match wins.
        for (int i = 0; i < insts.Count; i++)
        {
            Vector3Int instCellPos = target.WorldToCell(insts[i].transform.position);
            Tile tileBelow = target.GetTile<Tile>(instCellPos + new Vector3Int(0, -1, 0));
            Tile tileRight = target.GetTile<Tile>(instCellPos + new Vector3Int(1, 0, 0));
            Tile tileUp = target.GetTile<Tile>(instCellPos + new Vector3Int(0, 1, 0));
            if (tileRight != null && tileRight.sprite == roadTile)
            {
                target.SetTile(instCellPos, road);
            }
            else if (tileUp != null && tileUp.sprite == roadTile)
            {
                target.SetTile(instCellPos, roadBlank);
            }
            else if (tileBelow != null && tileBelow.sprite == tileSprLight)
            {
                target.SetTile(instCellPos, tile2);
            }
            else
            {
                target.SetTile(instCellPos, tile);
            }
        }
        // Moves the build row up by the section height. A section spanning rows 10 to 18 adds 8.
        y += sectionUse[idx].max - sectionUse[idx].min;
        roomIdx++;
    }

    /// <summary>
    /// Shows only the child sprite for the chosen facing and stores both its vector and index.
    /// Later punch and hop code index playerDirs and playerVec by dirVal.
    /// </summary>
    void UpdatePlayerDir(int dir)
    {
        for (int i = 0; i < playerDirs.Length; i++)
        {
            playerDirs[i].SetActive(i == dir);
        }
        this.dir = playerVec[dir];
        dirVal = dir;
    }
    void Update()
    {
        overallTimer += Time.deltaTime;
        UpdatePlayer();

        // The next room is built only when the middle column of source at the current build row y
        // passes WithinScreen. Only one room can be added per frame.
        if (WithinScreen(cam, target, (source.cellBounds.xMin + source.cellBounds.xMax) / 2, y))
        {
            SetupRoom();
        }
        UpdatePlatforms();
    }
    void UpdatePlatforms()
    {
        // Scans the next unscanned row at column curXPos, so spawns depend only on that column's
        // tile.
        if (y > curYPos)
        {
            curYPos++;
            {
                Tile tile = target.GetTile<Tile>(new Vector3Int(curXPos, curYPos));
                Tile tileUp = target.GetTile<Tile>(new Vector3Int(curXPos, curYPos + 1));

                if (tile != null)
                {
                    Vector3 targetPos = target.GetCellCenterWorld(new Vector3Int(curXPos, curYPos));

                    // Fall-tile rows get two platforms, 8 units apart, shifted right by twice the
                    // row number. Even rows move at +4 and odd rows at -4. For example, row 5
                    // spawns at centre+10 and centre+18, both moving left.
                    if (tile.sprite == fallTile)
                    {
                        GameObject inst = Spawn(platform, objectBase.transform, targetPos + new Vector3(curYPos * 2, 0));
                        inst.GetComponent<FutureShooterHMove>().vel = curYPos % 2 == 0 ? new Vector3(4, 0, 0) : new Vector3(-4, 0, 0);
                        GameObject inst2 = Spawn(platform, objectBase.transform, targetPos + new Vector3(curYPos * 2 + 4 * 2, 0));
                        inst2.GetComponent<FutureShooterHMove>().vel = curYPos % 2 == 0 ? new Vector3(4, 0, 0) : new Vector3(-4, 0, 0);
                    }
                    // A road row, or the row just below one, gets two random cars. randIdx
                    // advances per car, and odd rows flip the car's x scale to face left.
                    if (tile.sprite == roadTile || (tileUp != null && tileUp.sprite == roadTile))
                    {
                        GameObject inst = Spawn(cars[game.GetRandInt(0, cars.Length, randIdx++)], objectBase.transform, targetPos + new Vector3(curYPos * 2, 0));
                        inst.GetComponent<FutureShooterHMove>().vel = curYPos % 2 == 0 ? new Vector3(4, 0, 0) : new Vector3(-4, 0, 0);
                        inst.transform.localScale = new Vector3(curYPos % 2 == 0 ? 1 : -1, 1, 1);
                        GameObject inst2 = Spawn(cars[game.GetRandInt(0, cars.Length, randIdx++)], objectBase.transform, targetPos + new Vector3(curYPos * 2 + 4 * 2, 0));
                        inst2.GetComponent<FutureShooterHMove>().vel = curYPos % 2 == 0 ? new Vector3(4, 0, 0) : new Vector3(-4, 0, 0);
                        inst2.transform.localScale = new Vector3(curYPos % 2 == 0 ? 1 : -1, 1, 1);
                    }
                }
            }
        }
    }
    void MoveNext(int dir)
    {
        Vector3 dirUse = playerVec[dir];
        // A layer-6 collider in the destination cell blocks the hop. Either way the player turns
        // to face dir and must release the stick before moving again.
        if (Physics2D.OverlapBoxAll(target.GetCellCenterWorld(playPos + new Vector3Int(Mathf.RoundToInt(dirUse.x), Mathf.RoundToInt(dirUse.y))), new Vector2(0.15f, 0.15f), 0f, (1 << 6)).Length == 0)
        {
            UpdatePlayerDir(dir);
            playTrans = 1;
            canMove = false;
            nextMove = Vector3.zero;
        }
        else
        {
            UpdatePlayerDir(dir);
            canMove = false;
            nextMove = Vector3.zero;
        }
    }
    /// <summary>
    /// Starts the 1.5 s death sequence. It hides every facing sprite and drops any platform so the
    /// respawn lands on the grid.
    /// </summary>
    void HurtPlayer()
    {
        InputManager.PlaySFX(deathSFX, true);
        deathTimer = 1.5f;
        for (int i = 0; i < playerDirs.Length; i++)
        {
            playerDirs[i].SetActive(false);
        }
        deathAnim.gameObject.SetActive(true);
        deathAnim.Restart();
        onPlatform = null;
    }
    void UpdatePlayer()
    {
        if (deathTimer > 0)
        {
            deathTimer -= Time.deltaTime;
            // Runs once, on the frame the timer crosses zero. It restores lastPlayPos, faces up
            // and gives 2 s of flashing, which skips the layer-9 hazard check. All buffered input
            // is cleared.
            if (deathTimer < 0)
            {
                playPos = lastPlayPos;
                UpdatePlayerDir(0);
                flashTimer = 2;
                player.transform.position = target.GetCellCenterWorld(playPos);
                canMove = false;
                nextMove = Vector3.zero;
                nextPunch = false;
            }
            return;
        }

        Vector3 playerPos; 

        Vector2 movement = InputManager.Instance.GetMovement(game.mpPlayerNo);
        // Any push above the threshold is buffered only after a release re-armed canMove and only
        // in the second half of a hop.
        if (movement.magnitude < 0.5f)
        {
            canMove = true;
        }
        else if (canMove && playTrans <= 0.5f)
        {
            nextMove = movement;
        }
        if (ButtonPressedThisFrame(game.mpPlayerNo, ref buttonHeld) && playTrans <= 0.5f)
        {
            nextPunch = true;
        }
        SpriteRenderer ren = playerDirs[this.dirVal].GetComponent<SpriteRenderer>();
        ProcessFlashTimer(ref flashTimer, ren);
        
        playerPos = player.transform.position;
        if (playTrans <= 0)
        {
            // Hazards are checked only between hops. On a platform, lastPlayPos is left at the
            // last ground cell, so the respawn lands on solid ground.
            if (flashTimer <= 0 && Physics2D.OverlapBoxAll(player.transform.position, new Vector2(0.15f, 0.15f), 0f, (1 << 9)).Length > 0)
            {
                if (onPlatform == null)
                {
                    lastPlayPos = playPos;
                }
                HurtPlayer();
                return;
            }
            else if (onPlatform == null)
            {
                // On the grid, a missing tile or a fall tile kills the player. Any other tile
                // becomes the new safe cell.
                Tile tile = target.GetTile<Tile>(playPos);
                if (tile == null)
                {
                    HurtPlayer();
                    return;
                }
                if (tile != null && tile.sprite == fallTile)
                {
                    HurtPlayer();
                    return;
                }
                else
                {
                    lastPlayPos = playPos;
                }
            }
        }

        // The punch lasts about 0.1 s, because punchTimer falls 10 per second from 1. Every frame
        // it kills enabled FutureJumperEnemy colliders on layers 6 or 9 in a 0.3 box 0.6666 units
        // ahead.
        if (punchTimer > 0)
        {
            Collider2D[] cols = Physics2D.OverlapBoxAll(player.transform.position + playerVec[this.dirVal] * 1f * 0.6666f, new Vector2(0.3f, 0.3f), 0f, (1 << 6 | 1 << 9));
            for (int i = 0; i < cols.Length; i++)
            {
                var enemy = cols[i].transform.GetComponent<FutureJumperEnemy>();
                if (enemy != null && enemy.enabled)
                {
                    enemy.Dead();
                }
            }
            ren.sprite = punchSprites[this.dirVal];
            // Child 0 of the facing object is shown once the timer drops below 0.75, about 0.025 s
            // into the punch. It is hidden again when the punch ends.
            if (punchTimer < 0.75f)
            {
                playerDirs[this.dirVal].transform.GetChild(0).gameObject.SetActive(true);

            }
            punchTimer -= Time.deltaTime * 10;
            if (punchTimer < 0)
            {
                var anim = playerDirs[this.dirVal].GetComponent<SpriteAnimation>();
                // Restores the final frame of the facing's hop animation, the idle pose.
                ren.sprite = anim.spr[anim.spr.Length - 1];
                playerDirs[this.dirVal].transform.GetChild(0).gameObject.SetActive(false);
                nextPunch = false;
            }
        }
        else if (playTrans <= 0)
        {
            bool processedThisFrame = false;
            if (onPlatform != null)
            {
                // When idle, the player is snapped to the ridden platform's slot or to the centre
                // of its grid cell before input is handled.
                player.transform.position = onPlatform.transform.position + new Vector3(platformOfs, 0, 0);
            }
            else
            {
                player.transform.position = target.GetCellCenterWorld(playPos);
            }
            playerPos = player.transform.position;

            Vector3Int curCameraPos = target.WorldToCell(game.cam.transform.position);
            // Only one action runs per idle frame, checked in order: punch, down, up, left, right,
            // then slot shifts on a platform.
            if (nextPunch)
            {
                punchTimer = 1;
                InputManager.PlaySFX(punchSFX);

            }
            else if (nextMove.y < -0.5f && (playPos.y - curCameraPos.y) > -7)
            {
                // Moving down is allowed only while the player's row is fewer than 7 cells below
                // the camera's row.
                MoveNext(2);
            }
            else if (nextMove.y > 0.5f)
            {
                MoveNext(0);
            }
            else if (nextMove.x < -0.5f && onPlatform == null && (playPos.x - curXPos) > -(8))
            {
                // playPos.x - curXPos must be at least -7 here, so the player can reach 8 cells
                // left of the start column.
                MoveNext(1);
            }
            else if (nextMove.x > 0.5f && onPlatform == null && (playPos.x - curXPos) < (8))
            {
                MoveNext(3);
            }
            else if (nextMove.x < -0.5f && onPlatform != null && platformOfs >= 0)
            {
                // On a platform, sideways input moves between slots without leaving it. Left works
                // from the centre or right slot. processedThisFrame skips the landing test below.
                UpdatePlayerDir(1);
                playTrans = 1;
                canMove = false;
                nextMove = Vector3.zero;
                processedThisFrame = true;
                platformOfs -= 0.66666f;
            }
            else if (nextMove.x > 0.5f && onPlatform != null && platformOfs <= 0)
            {
                UpdatePlayerDir(3);
                playTrans = 1;
                canMove = false;
                nextMove = Vector3.zero;
                processedThisFrame = true;
                platformOfs += 0.66666f;
            }
            if (playTrans > 0)
            {
                InputManager.PlaySFX(jumpSFX);
                // After a grid hop begins, a layer-4 collider in a 0.5 by 0.3 box ahead becomes
                // the ridden platform. With no collider, the player leaves any platform and
                // playPos is recomputed from its world position.
                if (!processedThisFrame)
                {
                    Collider2D[] cols = Physics2D.OverlapBoxAll(player.transform.position + playerVec[this.dirVal] * 1f * 0.6666f, new Vector2(0.5f, 0.3f), 0f, (1 << 4));
                    if (cols.Length > 0)
                    {
                        onPlatform = cols[0].transform;
                        platformOfs = 0;
                        // Picks the landing slot from the player's x relative to the platform.
                        // More than a third of a unit right gives the right slot, more than a
                        // third left gives the left slot, and anything else gives the centre.
                        if ((player.transform.position.x - onPlatform.position.x) > 0.33333f)
                        {
                            platformOfs = 0.66666f;
                        }
                        if ((player.transform.position.x - onPlatform.position.x) < -0.33333f)
                        {
                            platformOfs = -0.66666f;
                        }
                    }
                    else
                    {
                        onPlatform = null;
                        playPos = target.WorldToCell(player.transform.position);
                    }
                }
            }
            // Start point of the hop interpolation. Because it is captured after any snap, it
            // reflects a platform position as well.
            fromPos = player.transform.position;
            

        }
        else
        {
            float scale = 0.1f;
            // A hop takes about 1/6 s. Lerp(to, from, val) gives from when val is 1 and to when
            // val is 0, and heightCurve adds an arc scaled by 0.1.
            playTrans -= Time.deltaTime * 6f;
            float val = moveCurve.Evaluate(playTrans);
            Vector3Int toPos = new Vector3Int(Mathf.RoundToInt(dir.x), Mathf.RoundToInt(dir.y)) + playPos;
            Vector3 to = target.GetCellCenterWorld(toPos);
            Vector3 from = fromPos;
            if (onPlatform != null)
            {
                // On a platform the target follows the platform's current slot position, so a
                // moving platform's travel is included in the hop.
                to = onPlatform.transform.position + new Vector3(platformOfs, 0, 0);
            }
            player.transform.position = Vector3.Lerp(to, from, val) + new Vector3(0, heightCurve.Evaluate(Mathf.Clamp01(val)), 0) * scale;
            playerPos = Vector3.Lerp(to, from, val);
            SpriteRenderer ren2 = playerDirs[this.dirVal].GetComponent<SpriteRenderer>();
            SpriteAnimation anim = playerDirs[this.dirVal].GetComponent<SpriteAnimation>();
            // Maps hop progress to an animation frame. The 0.9999 factor keeps the index below the
            // frame count, so with 4 frames and val 1 it gives index 3.
            ren2.sprite = anim.spr[(int)(anim.spr.Length * Mathf.Clamp01(val) * 0.9999f)];
            // On the grid the cell changes only when the hop completes, so hazard checks run on
            // the destination cell.
            if (playTrans <= 0)
            {
                playPos = toPos;

            }
        }
        
        Vector3 camOfs = playerPos - cam.transform.position;
        // The camera only follows upward, using the position without the hop arc, so it never
        // scrolls back down.
        if (camOfs.y > 0)
        {
            cam.transform.position += new Vector3(0, camOfs.y);
        }

        // Anything on layer 7 overlapping the player that carries a Collectable component is
        // collected every frame, whether the player is hopping or idle.
        Collider2D[] collectCols = Physics2D.OverlapBoxAll(player.transform.position, new Vector2(0.25f, 0.25f), 0f, (1 << 7));
        for (int i = 0; i < collectCols.Length; i++)
        {
            var collectable = collectCols[i].gameObject.GetComponent<Collectable>();
            if (collectable != null)
            {
                collectable.Collect(gameObject);
            }
        }
    }

}
