/*
 * Runs a Breakout-style minigame: a paddle moved by input, a ball held on the paddle until
 * launched, rows of blocks laid on a 16-slot grid that scroll down, and power-ups that drop from
 * broken power-up blocks and are caught by the paddle. Start, or SetupArcadeGame in arcade mode,
 * picks the power-up cycle for the sub-game, spawns the first held ball and the opening rows.
 * Update then moves the paddle, launches or respawns balls, scrolls in new rows and applies
 * pickups every frame. Spawned balls, shots and falling pickups get this system through their sys
 * field, and DestroyBlock is the public entry that retires a block. blockList, heldBall and
 * lastBall are the state these paths share.
 */
using System.Collections.Generic;
using UnityEngine;

public class BreakoutSystem : InputListener {
    /// <summary>
    /// Every launched ball is added here and never removed. Update treats destroyed entries as null
    /// to detect arcade game over.
    /// </summary>
    List<GameObject> ballList = new List<GameObject>();
    public SpriteRenderer player;
    public GameObject ball;
    public GameObject specialBall;
    public GameObject fireBall;
    public GameObject laser;
    public GameObject missileBall;
    public GameObject laserBall;
    public GameObject missile;
    public GameObject longlaser;
    public Transform cam;
    public Sprite[] chargeSpritesS;
    public Sprite[] chargeSpritesL;
    public Sprite[] chargeSpritesXL;

    public GameObject[] blocks;
    public GameObject[] blocks2;
    public GameObject[] blocks3;
    public GameObject[] powerUpBlocks;
    /// <summary>
    /// Set from powerUp1..3 by sub-game. Its values index powerUpBlocks, and powerUpIdx walks it
    /// cyclically.
    /// </summary>
    public int[] powerUpUsed;
    public int[] powerUp1;
    public int[] powerUp2;
    public int[] powerUp3;
    public GameObject[] fallBlocks;

    public Transform blocksBase;
    public BoxCollider2D boxColl;
    /// <summary>
    /// The ball sitting on the paddle. It is null once a normal ball is launched.
    /// </summary>
    GameObject heldBall;
    /// <summary>
    /// The most recently launched ball. With a PlatformerSystem present, a life is lost once it is
    /// gone.
    /// </summary>
    GameObject lastBall;
    /// <summary>
    /// 0 selects the small sprites, 1 the large and 2 the extra-large. Larger values also narrow
    /// the paddle's travel range in Update.
    /// </summary>
    int largePaddle;
    /// <summary>
    /// Counts down after a launch. Without a PlatformerSystem it drives the paddle charge sprite
    /// and the automatic respawn.
    /// </summary>
    float spawnTimer;
    Game game;
    public float velx { get; set; }
    float startRow;
    /// <summary>
    /// Runs from 1 to 0 while a new row slides in. Blocks move down by the change each frame.
    /// </summary>
    float newRowTrans;
    int powerUpIdx;
    /// <summary>
    /// Incremented once per row. It shifts the checkerboard in sub-games 1 and 2, and power-up
    /// blocks are only placed while it is even.
    /// </summary>
    int powerUpAlt;

    float fireTimer;
    /// <summary>
    /// Shots left on a fire or laser ball before it is removed.
    /// </summary>
    int numFires;

    float hurtTimer;

    float delay;

    PlatformerSystem platSys;
    public List<GameObject> blockList { get; set; }

    public AudioClip fire;
    public AudioClip ballSpawn;
    public AudioClip ballShoot;
    public AudioClip itemSpawn;
    public AudioClip blockDestroy;
    public GameObject arcadeTimer;
    public GameObject arcadeQuantity;

    /// <summary>
    /// Reset to 1 while paused and drained at 4 per second. ButtonPressed stays ignored for about
    /// 0.25 s after resuming.
    /// </summary>
    float holdControlTimer;
    public bool bossBattle = false;
    public AudioClip gotHit;
    /// <summary>
    /// Makes holding up fire a fire-type ball only once until up is let go.
    /// </summary>
    bool releaseHeld = false;
    int newRandIdx;
    int subGameNo;
    bool scrollMode;

    /// <summary>
    /// Reads player and sub-game from Game and selects the power-up cycle; sub-game values outside
    /// 0-2 keep the inspector value. It then spawns the held ball and registers for input, which
    /// OnDestroy undoes. Unless this is a boss battle, it lays 15 rows 2/6 apart.
    /// </summary>
    void Start() {
        game = GetComponent<Game>();
        playerNo = game.mpPlayerNo;
        subGameNo = game.subGameNo;

        scrollMode = true;
        
        switch (subGameNo) {
            case 0:
                powerUpUsed = powerUp1;
                break;
            case 1:
                powerUpUsed = powerUp2;
                break;
            case 2:
                powerUpUsed = powerUp3;
                break;
        }


        largePaddle = 1;
        platSys = GetComponent<PlatformerSystem>();
        blockList = new List<GameObject>();
        SpawnBall(ball);
        InputManager.Instance.listeners.Add(this);
        // The lowest row sits 5/6 below the camera. Update's scroll check compares blocks against
        // this height.
        startRow = (cam.transform.position.y - 5f/6);

        // A random starting point in the cycle, so the first power-up differs between runs.
        powerUpIdx = game.GetRandInt(0, powerUpUsed.Length, -1);

        if (!bossBattle) {
            for (int i = 0; i < 15; i++) {
                SpawnRow(startRow + i * (2f / 6));
            }
        }
    }

    GeneralArcade.SetupGamePackage package;
    /// <summary>
    /// With param1 == 1 the goal is to clear param2 rows with no scrolling; otherwise the goal is
    /// to clear param2 blocks while rows keep arriving. param3 sets the lives, levelIdx the
    /// sub-game, and param1 == 2 gives the small paddle.
    /// </summary>
    public void SetupArcadeGame(GeneralArcade.SetupGamePackage package) {
        int numRows = 15;

        arcadeQuantity.SetActive(package.param1 != 1);
        arcadeTimer.SetActive(package.timer > 0);

        if (package.param1 == 1) {
            package.generalArcade.additionalText1.text = $"CLEAR THE FIELD!";
            ArcadeBase.Quantity = 0;
            numRows = package.param2;
            scrollMode = false;
        } else {
            package.generalArcade.additionalText1.text = $"CLEAR {package.param2.ToString()} BLOCKS!";
            ArcadeBase.Quantity = package.param2;
            scrollMode = true;
        }

        this.package = package;
        player = package.player.GetComponent<SpriteRenderer>();           
        // Set before SpawnBall, which takes one life for the normal ball. With param3 = 3, two
        // remain in reserve.
        MainArcadeSystem.numLives = package.param3;
        subGameNo = package.levelIdx;

        switch (subGameNo) {
            case 0:
                powerUpUsed = powerUp1;
                break;
            case 1:
                powerUpUsed = powerUp2;
                break;
            case 2:
                powerUpUsed = powerUp3;
                break;
        }

        largePaddle = package.param1 == 2 ? 0 : 1;
        // Anything parented under the old base, such as blocks or a ball spawned in Start, goes
        // with it. A fresh empty base takes its place.
        Destroy(blocksBase.gameObject);

        GameObject blocksBaseObj = new GameObject("BlockBase");
        blocksBaseObj.transform.parent = transform;
        blocksBase = blocksBaseObj.transform;
        blockList = new List<GameObject>();
        SpawnBall(ball);
        startRow = (cam.transform.position.y - 5f / 6);

        powerUpIdx = game.GetRandInt(0, powerUpUsed.Length, -1);

        if (!bossBattle) {
            for (int i = 0; i < numRows; i++) {
                SpawnRow(startRow + i * (2f / 6));
            }
        }
    }

    /// <summary>
    /// Slots are 2/3 wide starting 5 left of the camera. Sub-game 0 fills slots 3-12, and sub-game
    /// 1 fills alternating slots; with powerUpAlt = 0 that is 4, 6, 8, 10 and 12. Sub-game 2 fills
    /// 3, 4, 7, 8, 11 and 12.
    /// </summary>
    void SpawnRow(float rowPos) {
        float xPos = (cam.transform.position.x - 5f);
        int powerUpRandomPos = game.GetRandInt(2, 15, -1);
        bool[] grid = new bool[16];

        switch (subGameNo) {
            case 0:
                for (int i = 3; i < 13; i++) {
                    grid[i] = true;
                }
                break;
            case 1:
                for (int i = 3; i < 13; i++) {
                    if ((i + powerUpAlt) % 2 == 0) { grid[i] = true; }
                }
                break;
            case 2:
                for (int i = 3; i < 13; i++) {
                    if (i <= 4 || i >= 11 || (i >= 7 && i <= 8)) { grid[i] = true; }
                }
                break;
        }

        // Rerolls until the power-up lands on a filled slot. The cap stops an endless loop when
        // the grid is empty, for example with an unknown sub-game.
        int safety = 0;
        do {
            powerUpRandomPos = game.GetRandInt(0, 16, -1);            
            safety++;
        } while (!grid[powerUpRandomPos] && safety < 10000);

        for (int i = 0; i < 16; i++) {
            if (!grid[i]) {
                xPos += (2f / 3);
                continue;
            }

            GameObject selectedBlock = null;
            // A normal block appears when a 0-9 roll is under this threshold, so sub-game 0 leaves
            // some slots empty.
            int chance = 10;
            switch (subGameNo) {
                case 0:
                    selectedBlock = blocks[game.GetRandInt(0, blocks.Length, -1)];
                    chance = 7;
                    break;
                case 1:
                    selectedBlock = blocks2[game.GetRandInt(0, blocks2.Length, -1)];
                    chance = 10;
                    break;
                case 2:
                    // Alternates the two prefabs by column and row parity, giving a checkered
                    // look.
                    selectedBlock = blocks3[(i + powerUpAlt) % 2];
                    chance = 10;
                    break;
            }

            FillBlock(i == powerUpRandomPos, xPos, rowPos, selectedBlock, chance);
            // Advances on filled slots too, so columns line up across rows.
            xPos += (2f / 3);
        }
        powerUpAlt++;
    }

    /// <summary>
    /// On rows where powerUpAlt is even, the chosen slot takes the next power-up in the cycle and
    /// skips the chance roll.
    /// </summary>
    void FillBlock(bool powerBlock, float x, float rowPos, GameObject block, int chance) {
        GameObject newBlock = block;

        bool forceSpawn = false;
        if (powerBlock && powerUpAlt % 2 == 0) {
            newBlock = powerUpBlocks[powerUpUsed[powerUpIdx]];
            powerUpIdx = (powerUpIdx + 1) % (powerUpUsed.Length);
            forceSpawn = true;
        }        

        if (forceSpawn || game.GetRandInt(0, 10, -1) < chance) {
            GameObject blockTemp = Instantiate(newBlock, new Vector3(x, rowPos), blocksBase.rotation, blocksBase);
            // Instantiate appends "(Clone)". Restoring the prefab name lets DestroyBlock's name
            // switch recognise power-up blocks.
            blockTemp.name = newBlock.name;
            blockTemp.SetActive(true);
            // blockList holds live blocks only. It drives scrolling, missile targets and the
            // arcade clear check.
            blockList.Add(blockTemp);
        }
    }

    private void OnDestroy() {
        InputManager.Instance.listeners.Remove(this);
    }

    /// <summary>
    /// idx runs 0-3, where 3 is the ready frame, so each sprite array needs at least four entries.
    /// </summary>
    Sprite GetPaddleSprite(int idx) {
        if (largePaddle == 1) {
            return chargeSpritesL[idx];
        }
        else if (largePaddle == 2) {
            return chargeSpritesXL[idx];
        }
        else {
            return chargeSpritesS[idx];
        }
    }

    /// <summary>
    /// In arcade mode with no lives left, only the normal ball is refused; power-up balls still
    /// spawn. The ball appears 1/3 above the paddle and replaces heldBall, so callers destroy an
    /// existing held ball first.
    /// </summary>
    void SpawnBall(GameObject ball) {
        if (MainGameSystem.isArcadeMode && MainArcadeSystem.numLives <= 0 && ball == this.ball) {
            return;
        }

        if (MainArcadeSystem.numLives > 0 && ball == this.ball) {
            MainArcadeSystem.numLives--;
        }

        Debug.Log("SPAWN");
        heldBall = Instantiate(ball, player.transform.position + new Vector3(0, 0.3333f, 0), player.transform.rotation, blocksBase);
        heldBall.GetComponent<BreakoutBall>().sys = this;
        heldBall.gameObject.SetActive(true);
        player.sprite = GetPaddleSprite(3);
        
        InputManager.PlaySFX(ballSpawn);
    }

    void Update() {
        // Paused: keep the control lock topped up so a press made to unpause does not launch a
        // ball.
        if (Time.timeScale == 0f) {
            holdControlTimer = 1f;
            return;
        }

        // Game over requires no lives, no held ball and every launched ball destroyed.
        if (MainGameSystem.isArcadeMode && MainArcadeSystem.numLives <= 0 && heldBall == null) {
            bool allNull = true;
            for (int i = 0; i < ballList.Count; i++) {
                if (ballList[i] != null) {
                    allNull = false;
                }
            }
            if (allNull) {
                package.generalArcade.SetGameOver();
            }
        }

        holdControlTimer -= Time.deltaTime * 4f;
        if (hurtTimer > 0f) {
            hurtTimer -= Time.deltaTime;
            player.enabled = Utils.AlternateWithinTimer(hurtTimer, 0.025f);
        } else {
            player.enabled = true;
        }

        Vector2 mov = InputManager.Instance.GetMovement(playerNo);
        Vector3 pos = player.transform.position;
        float speed = 8;


        if (heldBall != null) {
            player.sprite = GetPaddleSprite(3);
            heldBall.transform.position = player.transform.position + new Vector3(0, 0.3333f, 0);

            if (mov.y > 0.5f) {
                ReleaseBall();
            } else {
                releaseHeld = false;
            }

            // Re-armed every frame while a ball is held, so the life-loss countdown below starts
            // fresh after each launch.
            delay = 0.5f;
        }
        

        else if (platSys == null) {
            // Launching sets spawnTimer to 2. idx = clamp(1 - t/2, 0, 0.999) * 4, so t = 2 gives
            // 0, t = 1 gives 2 and t <= 0.5 gives 3. Below zero a new ball spawns whether or not
            // the old one is still in play.
            spawnTimer -= Time.deltaTime;
            int idx = (int)(Mathf.Clamp(1f - spawnTimer / 2f, 0, 0.999f) * 4);
            player.sprite = GetPaddleSprite(idx);
            if (spawnTimer < 0f) {
                SpawnBall(ball);
            }
        }

        else if (lastBall == null) {
            // The sound plays on the first frame after the ball is lost, while delay is still
            // exactly 0.5. About 0.5 s later a life is taken. If LostLife returns true the
            // component disables itself; otherwise the new held ball re-arms delay.
            if (delay == 0.5f) {
                InputManager.PlayNoiseSFX(gotHit);
            }
            else if (delay <= 0f) {
                GetComponent<Game>().numLives--;
                if (platSys != null) {
                    if (!platSys.LostLife()) {
                        SpawnBall(ball);
                    } else {
                        enabled = false;
                    }
                } else {
                    SpawnBall(ball);
                }
            }
            delay -= Time.deltaTime;
        }

        // Each size step pulls the limit in by 1/6, keeping the wider paddle inside the same
        // screen edge.
        float camBounds = 3.5f;
        if (largePaddle == 1) {
            camBounds -= 1f/6;
        }
        if (largePaddle == 2) {
            camBounds -= 2f/6;
        }


        velx = 0;

        if (mov.x < -0.5f) {
            pos.x = Mathf.Max(pos.x - Time.deltaTime * speed, cam.transform.position.x - camBounds);
            velx = -1;
        }
        if (mov.x > 0.5f) {
            pos.x = Mathf.Min(pos.x + Time.deltaTime * speed, cam.transform.position.x + camBounds);
            velx = 1;
        }
        player.transform.position = pos;

        if (!bossBattle) {
            // diff is negative, so over 0.5 s every block drops 2/6, one row pitch.
            if (newRowTrans > 0) {
                float old = newRowTrans;
                float newVal = Mathf.Clamp01(newRowTrans - Time.deltaTime * 2);
                float diff = newVal - old;
                newRowTrans = newVal;

                for (int i = 0; i < blockList.Count; i++) {
                    blockList[i].transform.position += new Vector3(0, diff * (2f / 6));
                }
            }
            else if (scrollMode) {
                // When nothing is left on the lowest row, a new row is placed 5 above it, just
                // over the top of 15 rows, and everything slides down one row.
                bool blockAtBottom = false;
                for (int i = 0; i < blockList.Count; i++) {
                    if (blockList[i].transform.position.y <= startRow + 0.01f) {
                        blockAtBottom = true;
                    }
                }
                if (!blockAtBottom) {
                    SpawnRow(startRow + 5f - 0.0000052f);
                    newRowTrans = 1;
                }
            }
        } else {
            // In a boss battle, overlap with anything on layer 9 costs 50 HP. It then grants 1.5 s
            // of blinking invulnerability.
            if (hurtTimer <= 0f && Physics2D.OverlapBoxAll(player.transform.position, new Vector2(boxColl.size.x, boxColl.size.y), 0f, 1 << 9).Length != 0) {
                BossGameSystem.playerHP -= 50;
                hurtTimer = 1.5f;
                InputManager.PlayNoiseSFX(gotHit);
            }
        }

        // Pickups on layer 7 are matched by name, which SpawnFallBlock copies from the prefab.
        Collider2D[] collected = Physics2D.OverlapBoxAll(player.transform.position, new Vector2(boxColl.size.x, boxColl.size.y), 0f, 1 << 7);
        for (int i = 0; i < collected.Length; i++) {
            Debug.Log(collected[i].gameObject.name);
            switch (collected[i].gameObject.name) {
                case "Powerup0Fall": //Fire ball
                    Destroy(collected[i].gameObject);
                    if (heldBall != null) {
                        Destroy(heldBall);
                    }
                    SpawnBall(fireBall);

                    numFires = 10;
                    break;
                case "Powerup1Fall": //Enlarge
                    Destroy(collected[i].gameObject);
                    boxColl.size = new Vector2(1.3333f, 0.33333f);
                    largePaddle = Mathf.Min(largePaddle + 1, 2);
                    break;
                case "Powerup2Fall": //Split ball
                    Destroy(collected[i].gameObject);
                    // With a PlatformerSystem the ball already in play becomes special. Otherwise
                    // the held ball is swapped for a special ball.
                    if (platSys != null) {
                        if (lastBall != null) {
                            lastBall.GetComponent<BreakoutBall>().EnableSpecialBall();                            
                        }
                    } else {
                        if (heldBall != null) {                            
                            Destroy(heldBall);
                        }
                        SpawnBall(specialBall);
                    }
                    break;
                case "Powerup3Fall": //Missiles
                    Destroy(collected[i].gameObject);
                    SpawnMissiles();
                    break;
                case "Powerup4Fall": //Laser
                    Destroy(collected[i].gameObject);
                    if (heldBall != null) {
                        Destroy(heldBall);
                    }
                    numFires = 1;
                    SpawnBall(laserBall);
                    break;
            }

            // Collectable components are handled apart from the name switch.
            Collectable collectable = collected[i].gameObject.GetComponent<Collectable>();
            if (collectable != null) {
                collectable.Collect(gameObject);
            }
        }
    }

    /// <summary>
    /// Fires one missile per block up to five, aimed at the first entries of blockList at speed 12.
    /// With 3 blocks, 3 missiles fire.
    /// </summary>
    void SpawnMissiles() {
        for (int i = 0; i < 5; i++) {
            if (blockList.Count - 1 - i >= 0) {
                GameObject obj = Utils.Spawn(missile, blocksBase, player.transform.position);
                obj.GetComponent<BreakoutLaser>().sys = this;
                obj.GetComponent<BreakoutLaser>().vel = (blockList[i].transform.position - obj.transform.position).normalized * 12f;
                obj.SetActive(true);
            }
        }
        InputManager.PlaySFX(fire);
    }

    /// <summary>
    /// Only blocks still in blockList count toward arcade goals, so a repeated call counts once.
    /// The power-up drop and Destroy still run on every call.
    /// </summary>
    public void DestroyBlock(GameObject obj) {        
        if (blockList.Contains(obj)) {
            blockList.Remove(obj);
            if (MainGameSystem.isArcadeMode) {
                if (package.param1 != 1) {
                    if (ArcadeBase.Quantity > 0) {
                        ArcadeBase.Quantity--;
                    }
                    if (ArcadeBase.Quantity <= 0) {
                        MainArcadeSystem.arcadeSuccessFinish = true;
                    }
                } else {
                    if (blockList.Count == 0) {
                        MainArcadeSystem.arcadeSuccessFinish = true;
                    }
                }
            }
        }

        // Power-up blocks drop a pickup instead of scoring; Powerup0 and Powerup1 map to swapped
        // fall indices.
        switch (obj.name) {
            case "Powerup0":
                SpawnFallBlock(1, obj);
                break;
            case "Powerup1":
                SpawnFallBlock(0, obj);
                break;
            case "Powerup2":
                SpawnFallBlock(2, obj);
                break;
            case "Powerup3":
                SpawnFallBlock(3, obj);
                break;
            case "Powerup4":
                SpawnFallBlock(4, obj);
                break;
            default:
                InputManager.Instance.AddScore(obj, 50, true);
                InputManager.PlayNoiseSFX(blockDestroy);
                break;
        }

        Destroy(obj);
    }

    void SpawnFallBlock(int idx, GameObject obj) {
        GameObject blockTemp = Utils.Spawn(fallBlocks[idx], blocksBase, obj.transform.position);
        blockTemp.name = fallBlocks[idx].name;
        blockTemp.SetActive(true);
        blockTemp.GetComponent<BreakoutFall>().sys = this;
        InputManager.PlaySFX(itemSpawn);
    }

    /// <summary>
    /// Fire-type balls stay on the paddle and shoot: a long laser if the name contains "Laser", a
    /// missile for "Missile", otherwise a laser. They are removed when shots run out. Other balls
    /// launch up at speed 6 with sideways input plus ±0.2 jitter. mov.x = 0 with jitter 0.1 gives
    /// about (0.6, 5.97).
    /// </summary>
    void ReleaseBall() {
        Vector2 mov = InputManager.Instance.GetMovement(playerNo);
        if (heldBall.GetComponent<BreakoutBall>().isFireBall) {
            if (!releaseHeld) {
                GameObject newLaser = laser;
                if (heldBall.gameObject.name.Contains("Laser")) {
                    newLaser = longlaser;
                }
                if (heldBall.gameObject.name.Contains("Missile")) {
                    newLaser = missile;
                }

                GameObject obj = Utils.Spawn(newLaser, blocksBase, player.transform.position);
                obj.GetComponent<BreakoutLaser>().sys = this;
                obj.SetActive(true);
                numFires--;
                InputManager.PlaySFX(fire);
                if (numFires <= 0) {
                    Destroy(heldBall);
                }
                // Restarts the charge halfway, at sprite frame 2.
                spawnTimer = 1;
            }
            releaseHeld = true;
            return;
        }
        else if (heldBall.GetComponent<BreakoutBall>().specialBall) {

            heldBall.GetComponent<BreakoutBall>().vel = new Vector3(mov.x + game.GetRandFloat(-0.2f, 0.2f, newRandIdx++), 1, 0).normalized * 6f;
        } 
        else {
            heldBall.GetComponent<BreakoutBall>().vel = new Vector3(mov.x + game.GetRandFloat(-0.2f, 0.2f, newRandIdx++), 1, 0).normalized * 6f;
        }
        ballList.Add(heldBall);
        lastBall = heldBall;
        heldBall = null;
        // Starts the two-second recharge read in Update.
        spawnTimer = 2;

        InputManager.PlaySFX(ballShoot);
    }

    public override void ButtonPressed() {
        base.ButtonPressed();
        // Ignored while paused and briefly after resuming, per holdControlTimer.
        if (Time.timeScale == 0f || holdControlTimer > 0f) {
            return;
        }
        if (heldBall != null) {
            ReleaseBall();
        }
    }
}
