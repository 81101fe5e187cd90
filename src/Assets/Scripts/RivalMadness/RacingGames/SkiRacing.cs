/*
 * Runs a downhill ski race on tilemaps: the skier moves toward negative y along a steered heading,
 * and the camera follows at a fixed vertical offset. Init resets the race state and builds the
 * course in one of two ways. It either stitches randomly chosen sections from the flag and
 * obstacle source tilemaps into the target tilemap, or, in arcade mode, copies the base map, a
 * fixed number of sections and a trimmed end strip. Update handles input, crashes, invulnerable
 * flashing, flag-gate scoring and the finish line each frame. SetupArcadeGame must supply the
 * player, renderer and room count before it calls Init.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class SkiRacing : GeneralRacing
{    
    /// <summary>
    /// Base downhill speed: it ramps toward maxSpeed at accel per second while racing, drops to
    /// zero when a crash ends, and ramps back to zero after finishing.
    /// </summary>
    private float speed;
    private float timer;
    public HShooterBullet bullet;
    private float fireCooldown;
    public Utils.SpawnObjects[] spawnObjects;
    public Utils.RectBounds spawnBounds0;
    public Utils.RectBounds spawnBounds1;
    public GameObject explodeObj;
    public Transform endPosition;
    public Transform startEndPosition;
    public AudioClip turn;
    public AudioClip destroy;
    public AudioClip flagGet;
    public AudioClip flagMiss;

    /// <summary>
    /// Row ranges of the flag and obstacle source tilemaps, cut at separator tiles by
    /// BreakupTilemapVUp; SetupRoom indexes them by section number.
    /// </summary>
    private List<Utils.SectionData> sectionsF;
    private List<Utils.SectionData> sectionsO;
    private List<Utils.SectionData> sectionsFHard;
    private List<Utils.SectionData> sectionsOHard;

    public Tilemap[] mainTilemaps;
    public Utils.ObjectReplace[] objectReplace;
    public Tilemap[] sourceFlags;
    public Tilemap[] sourceObstacles;
    public Tilemap target;
    public Sprite separator;
    public Sprite blank;
    public Sprite blank2;
    public Sprite leftFlag;
    public Sprite rightFlag;
    public GameObject playerCrash;
    public GameObject rockSmall;
    public GameObject rockLarge;
    public GameObject cheerStandsSrcArcade;

    /// <summary>
    /// Written by BreakupTilemapVUp and copied into rocksFallStartY every frame; falling rocks
    /// spawn only while the player is below it.
    /// </summary>
    private int startY;

    /// <summary>
    /// Target cell where SetupRoom pastes the next section; y only decreases, by each section's
    /// height, so the course grows downward.
    /// </summary>
    private int x;
    private int y;
    private int x2;
    /// <summary>
    /// While this is zero, SetupRoom uses section 0; after that it picks random sections from index
    /// 1 upward.
    /// </summary>
    private int roomIdx;
    /// <summary>
    /// True picks obstacle sections and false picks flag sections; SetupRoom flips it after each
    /// room, so the two kinds alternate.
    /// </summary>
    private bool startObst;
    /// <summary>
    /// Camera-to-player vertical distance, captured in Init and reapplied at the end of every
    /// Update.
    /// </summary>
    private float camOfsY;
    
    /// <summary>
    /// Clamped to -1..1 and scaled by 1.15 before use, so the heading ranges up to about 66 degrees
    /// either side of straight down.
    /// </summary>
    private float curAngle;
    /// <summary>
    /// Eases toward minus the vertical input; the resulting speed factor is 1 + value * 0.5, giving
    /// 0.5x to 1.5x.
    /// </summary>
    private float targetSpeedMult;
    public Sprite[] playerSprites;
    
    private bool crashed;
    /// <summary>
    /// Falls from 1 at 2 per second after a crash, so the crash slide lasts half a second and slows
    /// linearly.
    /// </summary>
    private float crashSpeed;
    /// <summary>
    /// Last cell row scanned for flags, so each row is judged as a gate once.
    /// </summary>
    private int lastYCheck;
    private Vector2 lastMovement;
    private List<GameObject> objects;
    private float crashCooldown;
    private float playerFlashing;
    /// <summary>
    /// Consecutive flag gates passed; a missed gate resets it to zero.
    /// </summary>
    private int flagCombo;

    private bool rocksFall;
    private float rocksFallStartY;
    private float rocksFallTimer;
    /// <summary>
    /// Small rocks left before a large one; going below zero triggers a large rock and a reset.
    /// </summary>
    private int rocksFallNumBeforeLarge;

    public float accel = 2f;
    public float hvel = 4f;
    public float hlimit = 5f;
    public float vlimit = 5f;
    public float maxSpeed = 4f;
    private bool initialized;
    private GameObject objectBase;
    private GeneralArcade.SetupGamePackage package;

    /// <summary>
    /// -1 means no section has been used yet, so the first random pick is never rejected.
    /// </summary>
    private int prevIdxO = -1;
    private int prevIdxF = -1;

    /// <summary>
    /// Number of sections stacked in arcade mode, taken from the package's param1.
    /// </summary>
    private int numRooms;

    public int RockRandIdx
    {
        get;
        set;
    }

    /// <summary>
    /// Takes the multiplayer slot number before Init so that input and scoring read the right
    /// player.
    /// </summary>
    public override void InitializeRace(int iterationNo, bool final)
    {
        playerNo = racingGame.mpPlayerNo;
        Init(iterationNo, final);
    }

    /// <summary>
    /// Reset must run before the course is rebuilt, because spawned objects and target tiles from
    /// the previous run are destroyed and cleared here.
    /// </summary>
    private void Init(int iterationNo, bool final)
    {
        rocksFall = false;
        speed = 0;
        foreach(Transform child in spawnParent.transform)
        { 
            Destroy(child.gameObject);
        }

        target.ClearAllTiles();
        // One base map is chosen at random and is shown only on iteration 0; later iterations race
        // on the target tilemap.
        mainTilemap = mainTilemaps[game.GetRandInt(0, mainTilemaps.Length)];
        for (int i = 0; i < mainTilemaps.Length; i++)
        {
            mainTilemaps[i].gameObject.SetActive((mainTilemap == mainTilemaps[i]) && iterationNo == 0);
        }

        if (objects != null)
        {
            foreach (var obj in objects)
            {
                Destroy(obj);
            }
        }

        objects = new List<GameObject>();
        // Iterations after the first start at full speed instead of accelerating from rest.
        if (iterationNo > 0)
        {
            speed = maxSpeed;
        }

        player.gameObject.SetActive(true);
        explodeObj.gameObject.SetActive(false);
        playerRen.enabled = true;
        crashCooldown = 0;
        crashed = false;
        crashSpeed = 1;
        curAngle = 0;
        finished = false;
        camOfsY = bikeCamera.transform.position.y - player.transform.position.y;
        for (int i = 0; i < sourceObstacles.Length; i++)
        {
            sourceObstacles[i].gameObject.SetActive(false);
        }
        
        for (int i = 0; i < sourceObstacles.Length; i++)
        {
            sourceFlags[i].gameObject.SetActive(false);
        }

        target.gameObject.SetActive(true);

        // On later, non-final iterations, only the first room is built here; Update appends
        // further rooms as the camera reaches row y.
        if (!final && iterationNo > 0)
        {
            sectionsO = Utils.BreakupTilemapVUp(sourceObstacles[game.subGameNo], separator, out startY);
            sectionsF = Utils.BreakupTilemapVUp(sourceFlags[game.subGameNo], separator, out startY);
            x = -15;
            y = -10;
            SetupRoom(true);
        }

        flagCombo = 0;

        // Arcade mode builds the whole course up front instead of generating it during play.
        if (IsArcadeMode())
        {
            target.RefreshAllTiles();

            //Copy bottom section into target
            BoundsInt bounds = mainTilemap.cellBounds;
            for (int i = bounds.xMin; i <= bounds.xMax; i++)
            {
                for (int j = bounds.yMin; j <= bounds.yMax; j++)
                {
                    TileBase tile = mainTilemap.GetTile(new Vector3Int(i, j));
                    target.SetTile(new Vector3Int(i, j), tile);
                }
            }

            mainTilemap.gameObject.SetActive(false);

            //Add intermediate obstacle and flag
            sectionsO = Utils.BreakupTilemapVUp(sourceObstacles[game.subGameNo], separator, out startY);
            sectionsF = Utils.BreakupTilemapVUp(sourceFlags[game.subGameNo], separator, out startY);
            x = -15;
            // Rooms start at row -50, below the copied base map, and roomIdx 1 makes every room a
            // random section.
            y = -50;
            roomIdx = 1;

            for (int i = 0; i < numRooms; i++)
            {
                SetupRoom(false);
            }

            BoundsInt boundsEnd = endTilemap.cellBounds;
            // Drops the top 52 rows of the end tilemap before it is pasted.
            boundsEnd.yMax -= 52;
       
            // A hidden copy of the cheer stands is made once and kept as the source, because the
            // visible stands are cleared and rewritten below on every Init.
            if (cheerStandsSrcArcade == null)
            {
                cheerStandsSrcArcade = Utils.Spawn(cheerStands, cheerStands.transform.parent, cheerStands.transform.position);
                cheerStandsSrcArcade.SetActive(false);
            }

            Tilemap tilemapCheerStandsSrc = cheerStandsSrcArcade.GetComponent<Tilemap>();
            Tilemap tilemapCheerStands = cheerStands.GetComponent<Tilemap>();
            tilemapCheerStands.ClearAllTiles();
            // The end strip and the stands are shifted by y, so they sit directly under the last
            // generated room.
            for (int i = boundsEnd.xMin; i <= boundsEnd.xMax; i++)
            {
                for (int j = boundsEnd.yMin; j <= boundsEnd.yMax; j++)
                {
                    var tile = endTilemap.GetTile(new Vector3Int(i, j));
                    target.SetTile(new Vector3Int(i, j + y), tile);
                    tile = tilemapCheerStandsSrc.GetTile(new Vector3Int(i, j));
                    tilemapCheerStands.SetTile(new Vector3Int(i, j + y), tile);

                }
            }

            // The finish marker goes 13 rows below the top of the pasted end strip, centred
            // horizontally; Update finishes the race once the player drops below its y.
            endPosition.transform.position = target.CellToWorld(new Vector3Int( (boundsEnd.xMin + boundsEnd.xMax) / 2 , boundsEnd.yMax + y - 13, 0));
        }
        
        SpawnObstacles();
        initialized = true;
    }

    /// <summary>
    /// Fills the player references from the package, then runs Init as iteration 1, not final, and
    /// starts racing immediately.
    /// </summary>
    public void SetupArcadeGame(GeneralArcade.SetupGamePackage package)
    {
        this.package = package;
        game.SetSubgame(package.levelIdx);
        numRooms = package.param1;
        player = package.player;
        playerRen = package.player.transform.Find("char").GetComponent<SpriteRenderer>();
        explodeObj = package.player.transform.Find("Explosion").gameObject;
        roomIdx = 0;
        Init(1, false);
        state = State.Racing;
        timer = 0;
        idx = 0;
    }

    /// <summary>
    /// Returns true only when every cell of the 3x3 block around pos is empty or uses the blank
    /// sprite.
    /// </summary>
    private bool IsTileSafe(Vector3Int pos)
    {
        for (int i = -1; i <= 1; i++)
        {
            for (int j = -1; j <= 1; j++)
            {
                var tile = (Tile)target.GetTile(pos + new Vector3Int(i, j));
                if (tile != null && tile.sprite != blank)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Pastes one section at column x and row y in the target tilemap, then advances the room
    /// counter and switches the section kind.
    /// </summary>
    private void SetupRoom(bool first = false)
    {
        var sections = startObst ? sectionsO : sectionsF;
        Tilemap source = startObst ? sourceObstacles[game.subGameNo] : sourceFlags[game.subGameNo];
        int prevIdx = startObst ? prevIdxO : prevIdxF;

        int sectionIdx = 0;
        curAngle = 0;

        if (roomIdx > 0)
        {
            // Redraws while it matches the previous section of the same kind; with two or fewer
            // sections a repeat is accepted to avoid looping.
            do
            {
                sectionIdx = game.GetRandInt(1, sections.Count);
            }
            while (sectionIdx == prevIdx && sections.Count > 2);
        }

        if (startObst)
        {
            prevIdxO = sectionIdx;
        }
        else
        {
            prevIdxF = sectionIdx;
        }

        // Every room after the first is placed below the last one; for example, a section with min
        // 10 and max 30 moves y from -50 to -70 before copying.
        if (!first)
        {
            y -= (sections[sectionIdx].max - sections[sectionIdx].min);
        }

        Debug.Log("SETUP " + x + " " + y + " " + sections[sectionIdx].min + " " + sections[sectionIdx].max);

        List<Sprite> exclude = new List<Sprite>();
        // Tiles with the blank sprite count as empty for collision and IsTileSafe, so cells
        // written with this tile do not stop the skier.
        Tile tileBlank = ScriptableObject.CreateInstance<Tile>();
        tileBlank.sprite = blank;
        Utils.CopyTilemapV(source, sections, sectionIdx, target, x, y, null, exclude);
        Utils.ReplaceObjectsVSetTile(source, target, tileBlank, sections, sectionIdx, objectReplace, x, y, spawnParent.transform);
    
        roomIdx++;
        startObst = !startObst;
    }

    /// <summary>
    /// The first iteration spawns objects within spawnBounds0, later non-final iterations within
    /// spawnBounds1, and the final lap spawns none.
    /// </summary>
    private void SpawnObstacles()
    {
        if (iterationNo == 0)
        {
            Utils.Spawn(game, spawnParent.transform, new Vector3(0.66666f, 0.66666f, 0), spawnObjects, playerOrigin, spawnBounds0, new Vector3(0, 0.3333f, 0));
        }
        else
        {
            if (!isFinalLap)
            {
                Utils.Spawn(game, spawnParent.transform, new Vector3(0.66666f, 0.66666f, 0), spawnObjects, playerOrigin, spawnBounds1, new Vector3(0, 0.3333f, 0));
            }
        }
    }
    /// <summary>
    /// Ignored while already crashed or flashing, so one hit cannot cost more than one life.
    /// </summary>
    public override void EnemyCollided()
    {
        if (!crashed && playerFlashing <= 0)
        {
            crashed = true;
            explodeObj.gameObject.SetActive(true);
            playerRen.enabled = false;
            crashSpeed = 1;
            crashCooldown = 2f;
            PlaySFX(destroy, true);
            MainArcadeSystem.numLives--;
        }
    }

    private void Update()
    {
        // Skips all work before Init has run and while time is nearly stopped.
        if (!initialized || Time.timeScale< 0.1f)
        {
            return;
        }

        if (isFinalLap)
        {
            mainTilemap.gameObject.SetActive(false);

            for (int i = 0; i < MidTilemaps.Length; i++)
            {
                MidTilemaps[i].gameObject.SetActive(false);
            }
        }

        rocksFallStartY = startY;

        // While rocks are active, one falls every 2.5 seconds from 4 units above the camera.
        if (rocksFall && player.transform.position.y < rocksFallStartY)
        {
            rocksFallTimer -= Time.deltaTime;
            if (rocksFallTimer < 0)
            {
                rocksFallNumBeforeLarge--;
                var pos = cam.transform.position + new Vector3(0, 4f, 0);
                pos.z = 0;

                // The counter starts at zero, so the first rock is large; the counter is then
                // reset to a random value, and that many small rocks fall before the next large
                // one.
                if (rocksFallNumBeforeLarge < 0)
                {
                    rocksFallNumBeforeLarge = game.GetRandInt(3, 6);
                    Utils.Spawn(rockLarge, spawnParent.transform, pos);
                }
                else
                {
                    Utils.Spawn(rockSmall, spawnParent.transform, pos);
                }


                rocksFallTimer = 2.5f;
            }
        }

        UpdateGenericRacingStart();
        GenericStateUpdate();

        // Endless generation: when row y, the bottom of the last room, comes on screen, another
        // room is added below it.
        if (!isFinalLap && iterationNo > 0 && !MainGameSystem.isArcadeMode)
        {
            if (Utils.WithinScreen(cam, target, (target.cellBounds.xMin + target.cellBounds.xMax) / 2, y))
            {
                Debug.Log("ROOM" + y);
                SetupRoom();
            }
        }

        bool button;
        Vector2 movement;
        float deltaTime;
        button = InputManager.Instance.GetButton(playerNo);
        movement = InputManager.Instance.GetMovement(playerNo);
        deltaTime = Time.deltaTime;
        fireCooldown -= deltaTime;

        // During a crash, input is ignored; the skier slides along the last heading while
        // crashSpeed decays, then the crash sprite is shown until crashCooldown runs out.
        if (crashed)
        {
            crashSpeed -= deltaTime * 2f;
            playerRen.enabled = crashSpeed <= 0;
            playerCrash.SetActive(crashSpeed > 0);
            if (crashSpeed > 0)
            {
                float curAngle2 = curAngle * 1.15f;
                float speed2 = speed * (1 + targetSpeedMult * 0.5f);
                Vector3 targetVel = new Vector3(Mathf.Sin(curAngle2), -Mathf.Cos(curAngle2), 0) * crashSpeed;
                player.transform.position += targetVel * deltaTime * speed2;
            }
            else
            {
                explodeObj.gameObject.SetActive(false);
                playerRen.enabled = true;
                playerRen.sprite = playerSprites[6];
            }


            // After the 2-second cooldown, speed restarts from zero with 1.5 seconds of flashing,
            // during which hits, tile crashes and missed-gate penalties are ignored.
            crashCooldown -= deltaTime;
            if (crashCooldown < 0)
            {
                speed = 0;
                crashed = false;
                playerFlashing = 1.5f;
            }
        }
        else if (state == State.Racing && !finished)
        {
            if (playerFlashing > 0)
            {
                playerRen.enabled = Utils.AlternateWithinTimer(playerFlashing);
                playerFlashing -= Time.deltaTime;
                if (playerFlashing <= 0)
                {
                    playerRen.enabled = true;
                }
            }

            // The turn sound plays only when the rounded horizontal input changes to a non-zero
            // value, not while it is held.
            if (!(Mathf.RoundToInt(movement.x) == Mathf.RoundToInt(lastMovement.x)))
            {
                if (Mathf.RoundToInt(movement.x) != 0)
                {
                    PlaySFX(turn, false);
                }
            }
            // Horizontal input takes priority over vertical input when choosing the sprite.
            if (movement.x < -0.5f)
            {
                playerRen.sprite = playerSprites[2];
            }
            else if (movement.x > 0.5f)
            {
                playerRen.sprite = playerSprites[3];
            }
            else if (movement.y > 0.5f)
            {
                playerRen.sprite = playerSprites[5];
            }
            else if (movement.y < -0.5f)
            {
                playerRen.sprite = playerSprites[4];
            }
            else
            {
                playerRen.sprite = playerSprites[1];
            }

            Tilemap tilemap =  target;
            // Only the first non-arcade iteration collides with the base map; everything else is
            // built on target.
            if (iterationNo == 0 && !IsArcadeMode())
            {
                tilemap = mainTilemap;
            }

            var cellPos = tilemap.WorldToCell(player.transform.position);
            var tile = (Tile)tilemap.GetTile(cellPos);

            // The two blank sprites are open snow; on the final lap no tile blocks or pushes the
            // skier.
            if (tile != null && tile.sprite != blank && tile.sprite != blank2)
            {
                if (!isFinalLap)
                {
                    if (tile.sprite == leftFlag || tile.sprite == rightFlag)
                    {

                        // Flags do not crash the skier; they push the player sideways at 5 units
                        // per second, away from a point 0.333 to the right of the flag cell's
                        // corner.
                        var pos = tilemap.CellToWorld(cellPos) + new Vector3(0.333f, 0, 0 );
                        if (pos.x < player.transform.position.x)
                        {
                            player.transform.position += new Vector3(Time.deltaTime * 5, 0, 0);
                        }
                        else
                        {
                            player.transform.position -= new Vector3(Time.deltaTime * 5, 0, 0);
                        }
                    }
                    else
                    {
                        if (playerFlashing <= 0)
                        {
                            crashed = true;
                            explodeObj.gameObject.SetActive(true);
                            playerRen.enabled = false;
                            crashSpeed = 1;
                            crashCooldown = 2f;
                            PlaySFX(destroy, true);
                            MainArcadeSystem.numLives--;
                        }
                    }
                }
            }

            // Each new row is scanned for flags; the gate is passed only if every left flag lies
            // to the player's left and every right flag to the player's right.
            if (lastYCheck != cellPos.y && !crashed)
            {
                lastYCheck = cellPos.y;
                var bounds = tilemap.cellBounds;
                bool flagFound = false;
                bool foundLeft = true;
                bool foundRight = true;
                for (int i = bounds.min.x; i < bounds.max.x; i++)
                {
                    tile = (Tile)tilemap.GetTile(new Vector3Int(i, lastYCheck));
                    Vector3 pos = tilemap.GetCellCenterWorld(new Vector3Int(i, lastYCheck));
                    if (tile != null )
                    {
                        if( tile.sprite == leftFlag || tile.sprite == rightFlag )
                        {
                            flagFound = true;
                        }
                    }

                    if (tile != null && tile.sprite == leftFlag && pos.x > player.transform.position.x)
                    {
                        foundLeft = false;
                    }
                    if (tile != null && tile.sprite == rightFlag && pos.x < player.transform.position.x)
                    {
                        foundRight = false;
                    }
                }

                if (flagFound && foundLeft && foundRight)
                {
                    // Score rises with the combo, capped at 200: combo 0 gives 100, combo 2 gives
                    // 150, and combo 4 or more gives 200.
                    InputManager.Instance.AddScore(player.gameObject, 100 + Mathf.Min(100, flagCombo * 25), true, true);
                    PlaySFX(flagGet, true);
                    flagCombo++;
                }
                else if (flagFound)
                {
                    PlaySFX(flagMiss, true);
                    flagCombo = 0;

                    // In arcade mode a missed gate also costs a life, unless the player is already
                    // flashing, and then grants 1.5 seconds of flashing.
                    if (playerFlashing <= 0 && MainGameSystem.isArcadeMode)
                    {
                        MainArcadeSystem.numLives--;
                        playerFlashing = 1.5f;
                    }
                }
            }

            // Horizontal input turns the heading at hvel per second; with no input it eases back
            // toward straight down at 1 per second.
            curAngle = Mathf.Clamp(curAngle + movement.x * deltaTime * hvel, -1, 1);
            if (movement.x == 0)
            {
                curAngle = Mathf.MoveTowards(curAngle, 0, deltaTime);
            }
            speed = Mathf.Min(speed + deltaTime * accel, maxSpeed);
            targetSpeedMult = Mathf.MoveTowards(targetSpeedMult, -movement.y, deltaTime);
            
            // Holding down gives up to 1.5x speed and holding up gives down to 0.5x; the button
            // adds a further 10 percent.
            float curSpeed = speed * (1 + targetSpeedMult * 0.5f);

            float curAngle2 = curAngle * 1.15f;

            // With the angle at 0 the direction is (0, -1), straight downhill.
            Vector3 targetVel = new Vector3(Mathf.Sin(curAngle2), -Mathf.Cos(curAngle2), 0);
            if (button)
            {
                curSpeed *= 1.1f;
            }
            player.transform.position += targetVel * deltaTime * curSpeed;
            var newpos = player.transform.position;

            // Reaching either side limit while heading outward mirrors the angle, so the skier
            // bounces back toward the middle.
            if (newpos.x <= cam.transform.position.x - hlimit && curAngle < 0)
            {
                curAngle = -curAngle;
            }

            if (newpos.x >= cam.transform.position.x + hlimit && curAngle > 0)
            {
                curAngle = -curAngle;
            }

            // The player is kept inside a window of plus or minus hlimit and vlimit around the
            // camera.
            newpos.x = Mathf.Clamp(newpos.x, cam.transform.position.x - hlimit, cam.transform.position.x + hlimit);
            newpos.y = Mathf.Clamp(newpos.y, cam.transform.position.y - vlimit, cam.transform.position.y + vlimit);
            player.transform.position = newpos;

            if (IsArcadeMode() )
            {
                // Crossing below the finish marker awards 1000 points, pauses the arcade, stops
                // music and timer, and plays the cheer.
                if (player.transform.position.y < endPosition.position.y)
                {
                    playerFlashing = 0;
                    playerRen.enabled = true;
                    SetCrossFinishLine();
                    InputManager.Instance.AddScore(player.gameObject, 1000, true, true);
                    MainArcadeSystem.pauseArcade = true;
                    package.generalArcade.StopMusicStopTimer();
                    PlaySFX(cheer, true);
                }
            }

            if (isFinalLap)
            {
                if (player.transform.position.y < endPosition.position.y)
                {
                    SetCrossFinishLine();
                    var playSnd = true;

                    InputManager.Instance.AddScore(player.gameObject, 1000, true, true);

                    // In two-player races the cheer plays once: this game marks its own cheer as
                    // played and stays silent if the other game already cheered.
                    if (racingGame.otherGameMP != null)
                    {
                        if (racingGame.otherGameMP.CheerPlayed)
                        {
                            playSnd = false;
                        }

                        racingGame.CheerPlayed = true;
                    }

                    if( playSnd)
                    {
                        PlaySFX(cheer, true);
                    }
                }
            }
        }
        else if (finished)
        {
            // After finishing, the skier decelerates at accel straight down; in arcade mode,
            // coming to a full stop signals success.
            speed = Mathf.Max(speed - deltaTime * accel, 0);
            player.transform.position -= new Vector3(0, speed * deltaTime,  0);

            var newpos = player.transform.position;
            newpos.x = Mathf.Clamp(newpos.x, cam.transform.position.x - hlimit, cam.transform.position.x + hlimit);
            newpos.y = Mathf.Clamp(newpos.y, cam.transform.position.y - vlimit, cam.transform.position.y + vlimit);
            player.transform.position = newpos;
            playerRen.sprite = playerSprites[5];

            if( MainGameSystem.isArcadeMode )
            {
                if (speed <= 0)
                {
                    MainArcadeSystem.arcadeSuccessFinish = true;
                }
            }
        }

        var camPos = bikeCamera.transform.position;
        // Only the camera's y follows the player; its x stays unchanged.
        camPos.y = player.transform.position.y + camOfsY;
        bikeCamera.transform.position = camPos;

        // Kept for the next frame's comparison that decides when to play the turn sound.
        lastMovement = movement;
    }
}
