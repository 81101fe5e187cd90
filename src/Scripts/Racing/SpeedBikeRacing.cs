/*
 * Runs a side-scrolling bike race on top of GeneralRacing. The tilemap and world props scroll left
 * while the player moves freely inside a window around the camera, and gems, blocks, spikes,
 * ramps, holes and enemy bikes spawn ahead of the player. InitializeRace rebuilds the vehicle
 * list, with the player always at index 0, and clears spawned objects. Each frame, Update handles
 * boost, steering and scrolling. It then calls UpdateObstacles and UpdatePlayerHole, and in arcade
 * mode UpdateArcadeCheckpoints. UpdateEnemies runs last and consumes the per-frame scroll distance
 * in scrollPos. EnemyCollided and HoleCollided start a crash that Update counts down, and a
 * blinking invincible period follows it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Tilemaps;

public class SpeedBikeRacing : GeneralRacing
{
    /// <summary>
    /// Scroll speed in units per second. It rises by accel toward maxSpeed while racing and falls
    /// at twice accel once finished. The actual distance per frame is also multiplied by
    /// speedScale.
    /// </summary>
    private float speed;
    public float accel = 2;
    public float hvel = 4;
    /// <summary>
    /// While racing, these limits clamp the player to x in cam.x ± hlimit and y in [cam.y - vlimit
    /// + voffset, cam.y + vlimitUp + voffset]. SpawnObject and SpawnEnemy reuse the same vertical
    /// range for random spike and enemy heights.
    /// </summary>
    public float hlimit = 5;
    public float vlimit = 5;
    public float vlimitUp = 5;
    public float voffset = 0;
    float timer;
    public HShooterBullet bullet;
    /// <summary>
    /// Decremented every frame and used only as the phase of the player's exhaust flame blink while
    /// boosting.
    /// </summary>
    private float fireCooldown;
    /// <summary>
    /// Counts the obstacle spawns left before a ramp in non-arcade laps after the first. It is
    /// refilled from GetRandInt(2, 5) whenever it runs out.
    /// </summary>
    int numBeforeRamp = 0;
    /// <summary>
    /// Added to the player's position each racing frame, then decays toward zero at 20 units per
    /// second per second.
    /// </summary>
    public Vector3 bounceVel { get; set; }
    public float maxSpeed = 4;
    public GameObject spawnObjectObstacle;
    public GameObject spawnObjectRamp;
    public GameObject spawnObjectSpike;
    public Utils.RectBounds spawnBounds0;
    public Utils.RectBounds spawnBounds1;
    public GameObject explodeObj;
    public Transform endPosition;
    public Transform startEndPosition;
    //
    public AudioClip turn;
    public AudioClip destroy;
    public AudioClip flagGet;
    public AudioClip boost;
    public AudioClip jump;
    public AudioClip checkPointSFX;
    //
    public GameObject playerCrash;
    public GameObject playerFlame;
    public GameObject playerShadow;
    public GameObject playerVehicleBase;
    public GameObject playerVehicleUp;
    public GameObject playerVehicleNeutral;
    public GameObject playerVehicleDown;
    public GameObject[] enemies;
    public GameObject enemyPrefab;
    public Transform hole;
    public Transform hole2;
    public Transform holeOrigin;
    public Transform vehicleOrigin;
    private int startY;
    private int x;
    private int y;
    private int x2;
    private int roomIdx;
    bool startObst;
    private int prevIdxO = -1;
    private int prevIdxF = -1;
    /// <summary>
    /// Holds the spawned props and arcade enemy bikes that UpdateObstacles flashes, scrolls and
    /// removes. Entries are added by SpawnObstacle, SpawnObject and SpawnEnemy.
    /// </summary>
    private List<RaceObjects> objects = new List<RaceObjects>();
    private float camOfsY;
    private float curAngle;
    /// <summary>
    /// Multiplies the scroll time step. It eases toward 0.5 when coasting or crashed and toward 1
    /// while boosting, at 1 per second. This means boost doubles the scroll rate and takes half a
    /// second to reach.
    /// </summary>
    private float speedScale = 0.5f;
    private float targetSpeedMult;
    public Sprite[] playerSprites;
    private bool crashed;
    private float crashSpeed;
    int lastYCheck;
    Vector2 lastMovement;
    Vector3 tilePos;
    public Transform arcadeMidPointTilemap;
    public Transform arcadeFinishTilemap;
    /// <summary>
    /// idx is the phase: 0 flashes in place until timer drops below zero, and 1 scrolls left with
    /// the world. idxPos is the lane index, which sets the x where the object starts to scroll.
    /// </summary>
    public class RaceObjects
    {
        public GameObject obj;
        public float timer;
        public int idx;
        public int idxPos;
    }
    /// <summary>
    /// timer drives the vertical bob and flame blink. startDelay holds an enemy back at the start.
    /// speedVar caps velocity at maxSpeed * speedVar. yPos is an extra height offset, which for the
    /// player (index 0) is the jump or fall height.
    /// </summary>
    public class RaceVehicles
    {
        public GameObject obj;
        public GameObject vehicle;
        public GameObject flame;
        public Vector3 vehicleOrigin;
        public float timer;
        public float startDelay;
        public float velocity;
        public float speedVar;
        public float yPos;
    }
    /// <summary>
    /// A spawned lane object sits at y = cam.y + yRandStart + yRandIncr * lane. With the defaults,
    /// lane 2 gives cam.y - 5 + 1.33332 = cam.y - 3.66668.
    /// </summary>
    public float yRandStart = -5;
    public float yRandIncr = 0.66666f;
    /// <summary>
    /// Spawned objects first appear xFlashStart to the right of the camera. When they start moving
    /// they jump to cam.x + xRandStart - lane * yRandIncr. They are removed once they are more than
    /// xRandStart left of camOrigin.
    /// </summary>
    public float xFlashStart = 5;
    public float xRandStart = 7;
    private float obstacleTimer;
    private float invincible;
    private float crashTimer;
    private bool boosting;
    private Vector3 tilemapOrigin;
    private List<RaceVehicles> vehicles;
    /// <summary>
    /// Scroll distance covered this frame. Update adds to it, and UpdateEnemies subtracts it from
    /// each enemy's x and resets it to zero, so enemies keep their place relative to the scrolling
    /// map.
    /// </summary>
    private float scrollPos;
    private float yVel;
    /// <summary>
    /// Selects what SpawnArcadeObstacle places. Blank and any unhandled value spawn nothing, but
    /// they still add the entry's timer and count down its numObstacles.
    /// </summary>
    public enum ObstacleType
    {
        Gems,
        Car,
        Block,
        BlockAndCar,
        Spike,
        Blank,
        Hole,
        GemsAndCar
    }
    /// <summary>
    /// numObstacles is decremented in place on the level data as spawns happen. A value of 1 spawns
    /// once, and 3 spawns three times, each followed by timer more seconds of delay.
    /// </summary>
    [System.Serializable]
    public class ArcadeObstacle
    {
        public ObstacleType type;
        public int numObstacles = 1;
        public float timer = 1;
    }
    [System.Serializable]
    public class ArcadeLevel
    {
        public int gameTime;
        public ArcadeObstacle[] obstacles;
    }
    GameObject explodeMove;
    public ArcadeLevel[] levels;
    /// <summary>
    /// arcadeLevel indexes levels, and arcadeObstacleIndex indexes that level's obstacles. The
    /// index value obstacles.Length means the checkpoint marker is still to be placed, and Length +
    /// 1 means it has been placed.
    /// </summary>
    int arcadeLevel;
    int arcadeObstacleIndex;
    private float spawnEnemy;
    /// <summary>
    /// Counts down by the scroll distance. A new enemy can be queued only once it is below zero,
    /// after which it is reset to 15 (arcade) or 35.
    /// </summary>
    private float nextEnemyDist;
    /// <summary>
    /// Toggled on every arcade hole so that consecutive holes alternate between hole and hole2,
    /// letting one hole still be on screen when the next is placed.
    /// </summary>
    bool alternateHole;

    /// <summary>
    /// Ignores the package and starts an arcade run as iteration 0.
    /// </summary>
    public void SetupArcadeGame(GeneralArcade.SetupGamePackage package)
    {
        InitializeRace(0);
    }
    /// <summary>
    /// Rebuilds all race state for an iteration. Iteration 0 starts vehicles at rest and turns on
    /// the main tilemap. Later iterations start at maxSpeed with flames lit, enemy bikes hidden and
    /// obstacles due after 1 second. Spawned props and spawnParent children are destroyed so that
    /// nothing carries over between laps.
    /// </summary>
    public override void InitializeRace(int iterationNo, bool final = false)
    {
        player.transform.Find("vehicle").gameObject.transform.Find("Flame").gameObject.SetActive(false);

        // Destroys the previous list's non-player objects before the list is rebuilt from player
        // and the non-null entries of enemies.
        if (vehicles != null)
        {
            foreach (RaceVehicles vehicle in vehicles)
            {
                if (vehicle.obj != player)
                {
                    Destroy(vehicle.obj);
                }
            }
        }

        playerVehicleBase.transform.position = vehicleOrigin.position;
        scrollPos = 0;
        bounceVel = Vector3.zero;
        vehicles = new List<RaceVehicles>();
        RaceVehicles newv = new RaceVehicles();
        newv.obj = player;
        vehicles.Add(newv);
        for (int i = 0; i < enemies.Length; i++)
        {
            if (enemies[i] != null)
            {
                newv = new RaceVehicles();
                newv.obj = enemies[i];
                vehicles.Add(newv);
            }
        }
        // Each vehicle takes three consecutive seed indices, for its bob timer, start delay and
        // speed variation. The second vehicle therefore draws from indices 3 to 5.
        int seedIdx = 0;
        foreach (RaceVehicles vehicle in vehicles)
        {
            vehicle.vehicle = vehicle.obj.transform.Find("vehicle").gameObject;
            vehicle.flame = vehicle.vehicle.transform.Find("Flame").gameObject;
            vehicle.flame.SetActive(iterationNo > 0);
            vehicle.vehicleOrigin = vehicle.vehicle.transform.localPosition;
            vehicle.timer = racingGame.GetRandFloat(0, 6, seedIdx++);
            vehicle.startDelay = racingGame.GetRandFloat(0, 0.25f, seedIdx++);
            vehicle.velocity = iterationNo == 0 ? 0 : 1;
            vehicle.speedVar = racingGame.GetRandFloat(0.9f, 1, seedIdx++);
            if (iterationNo > 0 && vehicle.obj != player)
            {
                vehicle.obj.SetActive(false);
            }
            if (isFinalLap)
            {
                vehicle.startDelay = 0;
            }
        }
        // Stored so that Update can scroll the tilemap as an offset from this starting position.
        tilemapOrigin = mainTilemap.transform.position;
        if (objects != null)
        {
            foreach (RaceObjects obj in objects)
            {
                Destroy(obj.obj);
            }
        }
        objects = new List<RaceObjects>();
        if (iterationNo > 0)
        {
            speed = maxSpeed;
        }
        else
        {
            mainTilemap.gameObject.SetActive(true);
        }
        tilePos = mainTilemap.transform.position;
        player.gameObject.SetActive(true);
        playerShadow.SetActive(true);
        explodeObj.gameObject.SetActive(false);
        playerFlame.SetActive(false);
        hole.gameObject.SetActive(false);
        if(arcadeMidPointTilemap != null)
        {
            arcadeMidPointTilemap.gameObject.SetActive(false);
            arcadeFinishTilemap.gameObject.SetActive(false);
        }
        deathCooldown = 0;
        crashed = false;
        crashSpeed = 1;
        curAngle = 0;
        camOfsY = bikeCamera.transform.position.y - player.transform.position.y;
        // Sets the first spawn delay: 2 seconds by default, 0.5 in arcade mode, and 1 for
        // non-final iterations after the first, which overrides both.
        obstacleTimer = 2;
        if (generalArcade != null)
        {
            obstacleTimer = 0.5f;
        }
        boosting = false;
        crashTimer = 0;
        invincible = 0;
        if (!final && iterationNo > 0)
        {
            obstacleTimer = 1;
            numBeforeRamp = game.GetRandInt(2, 5);
        }
        if (spawnParent != null)
        {
            foreach (Transform obj in spawnParent.transform)
            {
                Destroy(obj.gameObject);
            }
        }
    }
    public GameObject GetSpawnParent()
    {
        return spawnParent;
    }
    /// <summary>
    /// Has no effect while the player is in the air (yPos above 0.1) or invincible. Otherwise it
    /// costs a life, hides the player, spawns an explosion and starts a 2-second crash.
    /// </summary>
    public override void EnemyCollided()
    {
        if(vehicles[0].yPos > 0.1f)
        {
            return;
        }
        if (invincible > 0)
        {
            return;
        }
        MainArcadeSystem.numLives--;
        player.gameObject.SetActive(false);
        Utils.Spawn(explodeObj, spawnParent.transform, player.gameObject.transform.position);
        PlaySFX(destroy, true, 1.2f);
        crashTimer = 2;
        vehicles[0].yPos = 0;
    }
    /// <summary>
    /// Always starts a crash, but costs a life only when not invincible. The explosion is kept in
    /// explodeMove so that Update scrolls it with the world.
    /// </summary>
    public void HoleCollided()
    {
        if (invincible <= 0)
        {
            MainArcadeSystem.numLives--;
        }
        player.gameObject.SetActive(false);
        explodeMove = Utils.Spawn(explodeObj, spawnParent.transform, playerVehicleBase.gameObject.transform.position);
        PlaySFX(destroy, true, 1.2f);
        crashTimer = 2;
        vehicles[0].yPos = 0;
    }
    private void Update()
    {
        UpdateGenericRacingStart();
        GenericStateUpdate();
        bool button = InputManager.Instance.GetButton(playerNo);
        Vector2 movement = InputManager.Instance.GetMovement(playerNo);
        // During invincibility the bike sprites blink on a 0.05-second period instead of staying
        // visible.
        bool alternate = true;
        if(invincible > 0)
        {
            alternate = Utils.AlternateWithinTimer(invincible, 0.05f);
        }
        if (state == State.Racing)
        {
            // Vertical input above 0.5 shows the up sprite, below -0.5 shows the down sprite, and
            // anything in between shows the neutral sprite.
            playerVehicleNeutral.SetActive(Mathf.Abs(movement.y) <= 0.5f && alternate);
            playerVehicleUp.SetActive(movement.y > 0.5f && alternate);
            playerVehicleDown.SetActive(movement.y < -0.5f && alternate);
        }
        else
        {
            playerVehicleNeutral.SetActive(true);
            playerVehicleUp.SetActive(false);
            playerVehicleDown.SetActive(false);
        }
        float dt = Time.deltaTime;
        // Flame exhaust
        fireCooldown -= dt;


        if (state == State.Racing && !finished)
        {
            // While crashed, speedScale falls back toward 0.5 and invincible is held at 1.5. Once
            // crashTimer runs out, the player blinks for 1.5 seconds before collisions count
            // again.
            if (crashTimer > 0)
            {
                crashTimer -= Time.deltaTime;
                speedScale = Mathf.MoveTowards(speedScale, 0.5f, Time.deltaTime);
                invincible = 1.5f;
                boosting = false;
            }
            else
            {
                if (invincible > 0)
                {
                    invincible -= Time.deltaTime;
                    player.gameObject.SetActive(Utils.AlternateWithinTimer(invincible, 0.05f));
                }
                else
                {
                    player.gameObject.SetActive(true);
                }
                // Update boost
                if (button)
                {
                    playerFlame.SetActive(Utils.AlternateWithinTimer(fireCooldown, 0.075f));
                    // The boost sound plays only on the frame the button is first held, not every
                    // frame.
                    if (!boosting)
                    {
                        InputManager.PlaySFX(boost, false);
                        boosting = true;
                    }
                    speedScale = Mathf.MoveTowards(speedScale, 1, Time.deltaTime);
                }
                else
                {
                    playerFlame.SetActive(false);
                    speedScale = Mathf.MoveTowards(speedScale, 0.5f, Time.deltaTime);
                    boosting = false;
                }
            }
            // The final lap has no obstacles or holes, only the run to endPosition.
            if (!isFinalLap)
            {
                UpdateObstacles();
                UpdatePlayerHole();
            }
            if(generalArcade != null)
            {
                UpdateArcadeCheckpoints();
            }
            Tilemap tilemap = mainTilemap;
            if (isFinalLap)
            {
                tilemap = endTilemap;
            }
            // This cell is taken before the player moves and is used only by the tilemap
            // repositioning check below.
            Vector3Int pos = tilemap.WorldToCell(player.transform.position);

            // Steering uses the unscaled frame time, so boosting changes scroll speed but not how
            // fast the player moves around the screen.
            if(crashTimer <= 0)
            {
                player.transform.position += new Vector3(movement.x * dt * hvel, movement.y * dt * hvel, 0);
            }
            Vector3 playerPos = player.transform.position;
            playerPos += bounceVel * Time.deltaTime;
            playerPos.x = Mathf.Clamp(playerPos.x, cam.transform.position.x - hlimit, cam.transform.position.x + hlimit);
            playerPos.y = Mathf.Clamp(playerPos.y, cam.transform.position.y - vlimit + voffset, cam.transform.position.y + vlimitUp + voffset);
            player.transform.position = playerPos;
            bounceVel = Vector3.MoveTowards(bounceVel, Vector3.zero, Time.deltaTime * 20);

            // After this line everything scrolls by speed * dt * speedScale. For example, at speed
            // 4, speedScale 0.5 and 60 fps, that is 4 × 0.5 / 60 ≈ 0.033 units per frame.
            dt *= speedScale;
            speed = Mathf.Min(speed + dt * accel, maxSpeed);
            Vector3 ntilepos = tilemap.transform.position - tilemapOrigin;
            ntilepos.x -= speed * dt;
            scrollPos += speed * dt;
            nextEnemyDist -= speed * dt;
            // When the player's cell x minus the tilemap's offset exceeds 98, the offset is moved
            // right by a fixed 21.333311 units before being applied.
            if (pos.x - ntilepos.x > 98)
            {
                ntilepos.x += 21.333311f;
            }
            tilemap.transform.position = ntilepos + tilemapOrigin;
            // Markers, holes, arcade tilemaps and the crash explosion move left by the same
            // distance as the tilemap, so they stay fixed on the map.
            signal.transform.position -= new Vector3(speed * dt, 0, 0);
            hole.transform.position -= new Vector3(speed * dt, 0, 0);
            if(arcadeMidPointTilemap != null)
            {
                hole2.transform.position -= new Vector3(speed * dt, 0, 0);
                arcadeMidPointTilemap.transform.position -= new Vector3(speed * dt, 0, 0);
                arcadeFinishTilemap.transform.position -= new Vector3(speed * dt, 0, 0);
            }
            if(explodeMove != null)
            {
                explodeMove.transform.position -= new Vector3(speed * dt, 0, 0);
            }
            if (isFinalLap)
            {
                endPosition.transform.position -= new Vector3(speed * dt, 0, 0);
                cheerStands.transform.position -= new Vector3(speed * dt, 0, 0);
                // The finish triggers once endPosition scrolls past the player's x, awarding 1000
                // points. When another multiplayer game exists, the cheer is skipped if that game
                // has already played it.
                if (endPosition.transform.position.x < player.transform.position.x)
                {
                    InputManager.Instance.AddScore(player.gameObject, 1000, true, false);
                    SetCrossFinishLine();
                    bool playSFX = true;
                    if(racingGame.otherGameMP != null)
                    {
                        if(racingGame.otherGameMP.CheerPlayed)
                        {
                            playSFX = false;
                        }
                        racingGame.CheerPlayed = true;
                    }
                    if (playSFX)
                    {
                        PlaySFX(cheer);
                    }
                }
            }
        }
        else if (finished)
        {
            // After the finish, steering is ignored and speed drops at twice accel (scaled by
            // speedScale) until it reaches zero. In arcade mode, reaching zero flags a successful
            // finish.
            playerVehicleNeutral.SetActive(true);
            playerVehicleUp.SetActive(false);
            playerVehicleDown.SetActive(false);
            playerFlame.SetActive(false);
            speedScale = Mathf.MoveTowards(speedScale, 0.5f, Time.deltaTime);
            dt = dt * speedScale;
            speed = Mathf.Max(speed - dt * accel * 2, 0);
            Vector3 playerPos = player.transform.position;
            playerPos.x = Mathf.Clamp(playerPos.x, cam.transform.position.x - hlimit, cam.transform.position.x + hlimit);
            playerPos.y = Mathf.Clamp(playerPos.y, cam.transform.position.y - vlimit + voffset, cam.transform.position.y + vlimit + voffset);
            player.transform.position = playerPos;
            Tilemap tilemap = endTilemap;
            if(generalArcade != null)
            {
                tilemap = mainTilemap;
                arcadeMidPointTilemap.transform.position -= new Vector3(speed * dt, 0, 0);
                arcadeFinishTilemap.transform.position -= new Vector3(speed * dt, 0, 0);
            }
            Vector3 ntilepos = tilemap.transform.position;
            ntilepos.x -= speed * dt;
            scrollPos += speed * dt;
            tilemap.transform.position = ntilepos;
            cheerStands.transform.position -= new Vector3(speed * dt, 0, 0);
            if(generalArcade != null && speed <= 0)
            {
                MainArcadeSystem.arcadeSuccessFinish = true;
            }
        }
        lastMovement = movement;





        UpdateEnemies();
    }
    /// <summary>
    /// Moves the enemy bikes, pushes them apart from the player and animates the bob of every
    /// vehicle, including the player. It must run after Update's scrolling because it consumes
    /// scrollPos.
    /// </summary>
    private void UpdateEnemies()
    {
        if (vehicles == null)
        {
            return;
        }
        foreach (RaceVehicles v in vehicles)
        {
            if (v.obj != player && v.obj != null && state == State.Racing)
            {
                bool alternate = true;
                // On the final lap, an enemy that has passed endPosition brakes at 10 units per
                // second per second down to zero.
                if(endPosition.transform.position.x < v.obj.transform.position.x && isFinalLap)
                {
                    v.velocity = Mathf.Max(0, v.velocity - Time.deltaTime * 10);
                }
                else if (v.startDelay > 0)
                {
                    // While waiting out its start delay, an enemy keeps its velocity, and its
                    // flame is left as it is rather than blinking.
                    v.startDelay -= Time.deltaTime;
                    alternate = false;
                }
                else
                {
                    v.velocity = Mathf.Min(maxSpeed * v.speedVar, v.velocity + Time.deltaTime * accel);
                }
                // Each enemy advances by its own velocity in unscaled time and moves back by the
                // world scroll of this frame.
                v.obj.transform.position += new Vector3(v.velocity * Time.deltaTime - scrollPos, 0, 0);
                // Bikes closer than 1 unit to the player are pushed apart along the line between
                // them at 4 units per second each.
                if((v.obj.transform.position - player.transform.position).magnitude < 1)
                {
                    Vector3 dir = (v.obj.transform.position - player.transform.position).normalized;
                    player.transform.position -= dir * Time.deltaTime * 4;
                    v.obj.transform.position += dir * Time.deltaTime * 4;
                }
                if (alternate)
                {
                    v.flame.SetActive(Utils.AlternateWithinTimer(v.timer, 0.075f));
                }
            }
            v.timer += Time.deltaTime;
            if (v.vehicle != null)
            {
                // The bob is sin(timer * 2) * 2.5 truncated to an integer, which gives whole steps
                // from -2 to 2. Dividing by 24 turns this into steps of 1/24 unit, so sin 0.9
                // gives 2.25, then 2, then an offset of 0.0833, plus yPos.
                v.vehicle.transform.localPosition = v.vehicleOrigin + new Vector3(0, ((int)(Mathf.Sin(v.timer * 2) * 2.5f)) / 24f + v.yPos);
            }
        }
        scrollPos = 0;
    }

    /// <summary>
    /// Handles vertical motion over holes and ramps using yPos and yVel with gravity of 10.
    /// Touching the first query group while not rising starts a fall, and touching the second
    /// launches a jump. A crash that starts over a hole is shortened to 0.5 seconds instead of
    /// causing a fall.
    /// </summary>
    private void UpdatePlayerHole()
    {
        bool holeShouldDie = false;
        Collider2D[] colliders = Utils.FindCollisions(player.transform.position, playerHitBox, 4);
        if(colliders.Length != 0 && yVel <= 0)
        {
            holeShouldDie = true;
            if(crashTimer > 0)
            {
                crashTimer = 0.5f;
                holeShouldDie = false;
            }
        }
        // Hole jump
        if (Utils.FindCollisions(player.transform.position, playerHitBox, 6).Length != 0 && yVel <= 0 && crashTimer <= 0)
        {
            // A jump at 5 units per second against gravity of 10 peaks after 0.5 seconds at a
            // height of 1.25 and lands after about 1 second. The player is immune to EnemyCollided
            // while above 0.1.
            yVel = 5;
            InputManager.PlaySFX(jump, false);
            InputManager.Instance.AddScore(player.gameObject, 400, true, false);
        }
        // While falling below ground, yVel is cut by a further 5 each frame until it is at or
        // below -5, so the drop is much faster than the jump.
        if (vehicles[0].yPos > 0 || yVel > 0 || holeShouldDie)
        {
            if(vehicles[0].yPos < 0 && yVel > -5)
            {
                yVel -= 5;
            }
            vehicles[0].yPos += yVel * Time.deltaTime;
            yVel -= Time.deltaTime * 10;
        }
        // The fall continues while the player is over the hole. Once contact ends, a yPos below -1
        // counts as falling in, and a shallower dip snaps back to ground level.
        if (!holeShouldDie && vehicles[0].yPos < -1)
        {
            HoleCollided();
        }
        else if(!holeShouldDie && vehicles[0].yPos < 0)
        {
            vehicles[0].yPos = 0;
        }
        playerShadow.SetActive(vehicles[0].yPos >= 0);
    }


    /// <summary>
    /// Counts down spawn timers in scaled time, so spawns come faster while boosting. It then
    /// advances each tracked object through its flash and scroll phases. The queued enemy delay in
    /// spawnEnemy counts in unscaled time and fires on the frame it crosses zero.
    /// </summary>
    public void UpdateObstacles()
    {
        float dt = Time.deltaTime * speedScale;
        if(spawnEnemy > 0)
        {
            spawnEnemy -= Time.deltaTime;
            if(spawnEnemy < 0)
            {
                SpawnEnemy();
            }
        }
        if (generalArcade != null)
        {
            obstacleTimer -= dt;
            if (obstacleTimer < 0)
            {
                SpawnArcadeObstacle();

            }
        }
        else
        {
            obstacleTimer -= dt;
            if (obstacleTimer < 0)
            {
                bool useRamp = false;
                // Outside arcade mode, spawns come every 0.7 scaled seconds, which is 1.4 real
                // seconds at speedScale 0.5. A ramp spawn replaces this with a 1.5-second wait and
                // also places the hole at holeOrigin.
                obstacleTimer += 0.7f;
                if (!isFinalLap && iterationNo > 0)
                {
                    numBeforeRamp--;
                    if (numBeforeRamp <= 0)
                    {
                        obstacleTimer = 1.5f;
                        numBeforeRamp = game.GetRandInt(2, 5);
                        useRamp = true;
                        hole.transform.position = holeOrigin.transform.position;
                        hole.gameObject.SetActive(true);
                    }
                }
                SpawnObstacle(useRamp);
            }
        }
        RaceObjects removal = null;
        for (int i = 0; i < objects.Count; i++)
        {
            RaceObjects obj = objects[i];
            obj.timer -= dt;
            if (obj.obj != null)
            {
                switch (obj.idx)
                {
                    case 0:
                        // Phase 0 blinks the object in place on a 0.15-second period. When its
                        // 0.6-second timer runs out, it is shown and jumps to its lane's start x.
                        // With the defaults, lane 2 starts at cam.x + 7 - 1.33332 = cam.x +
                        // 5.66668.
                        obj.obj.gameObject.SetActive(Utils.AlternateWithinTimer(obj.timer, 0.15f));
                        if (obj.timer < 0)
                        {
                            obj.obj.gameObject.SetActive(true);
                            obj.idx = 1;
                            Vector3 pos = obj.obj.transform.position;
                            pos.x = cam.transform.position.x + xRandStart - obj.idxPos * yRandIncr;
                            obj.obj.transform.position = pos;
                        }
                        break;
                    case 1:
                        Vector3 pos2 = obj.obj.transform.position;
                        pos2.x -= speed * dt;
                        obj.obj.transform.position = pos2;
                        // Only the last object found past the left edge in this pass is removed.
                        // Any others are removed on later frames.
                        if (obj.obj.transform.position.x - camOrigin.x < -xRandStart)
                        {
                            removal = obj;
                        }
                        break;
                }
            }
        }
        if (removal != null)
        {
            if (removal.obj != null)
            {
                Destroy(removal.obj);
            }
            objects.Remove(removal);
        }
    }
    /// <summary>
    /// Touching the checkpoint collider only counts after the current level's obstacles have all
    /// been spawned. Because arcadeObstacleIndex is then reset to 0, staying on the checkpoint
    /// cannot advance more than one level. Passing the last level with time left ends the run with
    /// 10000 points.
    /// </summary>
    private void UpdateArcadeCheckpoints()
    {
        Collider2D[] colliders = Utils.FindCollisions(player.transform.position, playerHitBox, 5);
        if (colliders.Length != 0)
        {
            if (arcadeLevel >= levels.Length)
            {
                return;
            }
            ArcadeLevel curLevel = levels[arcadeLevel];
            if(arcadeObstacleIndex >= curLevel.obstacles.Length)
            {
                arcadeLevel++;
                arcadeObstacleIndex = 0;
                if(arcadeLevel >= levels.Length)
                {
                    //player has gone through all levels and makes it to the finish
                    if(generalArcade.arcadeBase.timer >= 0)
                    {
                        InputManager.Instance.AddScore(player.gameObject, 10000, true, true);
                        SetCrossFinishLine();
                        // SFX
                        PlaySFX(cheer);
                        finished = true;
                        generalArcade.StopMusicStopTimer();
                    }
                }
                else
                {
                    if (generalArcade.arcadeBase.timer >= 0)
                    {
                        // The timer is truncated before being multiplied, so 12.7 seconds left
                        // gives 12 × 50 = 600 points.
                        InputManager.Instance.AddScore(player.gameObject, (int)generalArcade.arcadeBase.timer * 50, true, true);
                        ArcadeLevel newLevel = levels[arcadeLevel];
                        generalArcade.arcadeBase.SetTimer(newLevel.gameTime);
                        // SFX
                        InputManager.PlayNoiseSFX(checkPointSFX);
                        // Reaching level index 1, 3 or 6 grants an extra life. The checkpoint
                        // label shows the new level index, or "FINAL CHECKPOINT" when entering the
                        // last level.
                        if(arcadeLevel == 1 || arcadeLevel == 3 || arcadeLevel == 6)
                        {
                            generalArcade.LifeUp();
                        }
                        if (arcadeLevel >= levels.Length - 1)
                        {
                            generalArcade.SetAdditionalText2Text("FINAL CHECKPOINT");
                        }
                        else
                        {
                            generalArcade.SetAdditionalText2Text("CHECKPOINT #" + arcadeLevel);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Spawns the current arcade obstacle entry and adds its timer to obstacleTimer. It moves to
    /// the next entry once the entry's numObstacles is used up. Past the last entry, one extra call
    /// places the midpoint or finish tilemap at holeOrigin. After that, calls only wait 0.7 seconds
    /// each until the checkpoint is touched.
    /// </summary>
    private void SpawnArcadeObstacle()
    {
        if(arcadeLevel >= levels.Length)
        {
            obstacleTimer += 0.3f;
            return;
        }
        ArcadeLevel curLevel = levels[arcadeLevel];
        if(arcadeObstacleIndex == curLevel.obstacles.Length)
        {
            if(arcadeLevel < levels.Length - 1)
            {
                arcadeMidPointTilemap.transform.position = holeOrigin.transform.position;
                arcadeMidPointTilemap.gameObject.SetActive(true);
            }
            else
            {
                arcadeFinishTilemap.transform.position = holeOrigin.transform.position;
                arcadeFinishTilemap.gameObject.SetActive(true);
            }
            arcadeObstacleIndex++;
            obstacleTimer += 0.7f;
            return;
        }
        if(arcadeObstacleIndex > curLevel.obstacles.Length)
        {
            obstacleTimer += 0.7f;
            return;
        }
        ArcadeObstacle curObstacle = curLevel.obstacles[arcadeObstacleIndex];
        // Shared by every SpawnObject call for this entry, so a block and its gem never share a
        // lane.
        List<int> idxList = new List<int>();
        switch (curObstacle.type)
        {
            case ObstacleType.Block:
                SpawnObject(spawnObjectObstacle, idxList);
                SpawnObject(game.GetRandInt(0, 5) == 0 ? collectable1 : collectable2, idxList);
                break;
            case ObstacleType.Gems:
                SpawnObject(game.GetRandInt(0, 5) == 0 ? collectable1 : collectable2, idxList);
                break;
            case ObstacleType.GemsAndCar:
                SpawnObject(game.GetRandInt(0, 5) == 0 ? collectable1 : collectable2, idxList);
                // Combined entries add an enemy only when enough distance has scrolled since the
                // last one. A Car entry always spawns one and resets the distance.
                if(nextEnemyDist < 0)
                {
                    SpawnEnemy();
                    nextEnemyDist = 15f;
                }
                break;
            case ObstacleType.BlockAndCar:
                SpawnObject(spawnObjectObstacle, idxList);
                SpawnObject(game.GetRandInt(0, 5) == 0 ? collectable1 : collectable2, idxList);
                if (nextEnemyDist < 0)
                {
                    SpawnEnemy();
                    nextEnemyDist = 15f;
                }
                break;
            case ObstacleType.Car:
                SpawnEnemy();
                nextEnemyDist = 15f;
                break;
            case ObstacleType.Spike:
                SpawnObject(spawnObjectSpike, idxList);
                break;
            case ObstacleType.Hole:
                if (alternateHole)
                {
                    hole2.transform.position = holeOrigin.transform.position;
                    hole2.gameObject.SetActive(true);
                }
                else
                {
                    hole.transform.position = holeOrigin.transform.position;
                    hole.gameObject.SetActive(true);
                }
                alternateHole = !alternateHole;
                SpawnObject(spawnObjectRamp, idxList);
                break;
        }
        obstacleTimer += curObstacle.timer;
        if(curObstacle.numObstacles > 0)
        {
            curObstacle.numObstacles--;
        }
        // Entries with numObstacles already at zero or below spawn once and move on immediately.
        if(curObstacle.numObstacles <= 0)
        {
            arcadeObstacleIndex++;
        }
    }


    /// <summary>
    /// Spawns for non-arcade laps. Iteration 0 gets a gem, plus a queued enemy when nextEnemyDist
    /// allows. Later non-final laps get either a lone ramp or a gem and a block. Each object takes
    /// a lane index not used by the others in this call and starts in flash phase.
    /// </summary>
    private void SpawnObstacle(bool ramp)
    {
        List<GameObject> toSpawn = new List<GameObject>();
        if(iterationNo == 0)
        {
            toSpawn.Add(Utils.Spawn(game.GetRandInt(0, 5) == 0 ? collectable1 : collectable2, spawnParent.gameObject));
            if(nextEnemyDist < 0)
            {
                spawnEnemy = 0.5f;
                nextEnemyDist = 35f;
            }
        }
        else if(!isFinalLap)
        {
            if(ramp)
            {
                toSpawn.Add(Utils.Spawn(spawnObjectRamp, spawnParent.gameObject));
            }
            else
            {
                toSpawn.Add(Utils.Spawn(game.GetRandInt(0, 5) == 0 ? collectable1 : collectable2, spawnParent.gameObject));
                toSpawn.Add(Utils.Spawn(spawnObjectObstacle, spawnParent.gameObject));
                if(nextEnemyDist < 0)
                {
                    spawnEnemy = 0.5f;
                    nextEnemyDist = 35f;
                }
            }
        }
        List<int> idxList = new List<int>();
        foreach (GameObject obj in toSpawn)
        {
            // The index is redrawn until it is unused, so the range of GetRandInt(0, 3) must offer
            // at least as many values as objects spawned in one call.
            int val = game.GetRandInt(0, 3);
            while (idxList.Contains(val))
            {
                val = game.GetRandInt(0, 3);
            }
            idxList.Add(val);

            Vector3 startPos = cam.transform.position;
            startPos.z = 0;
            // Objects whose name contains "Gem" sit 0.166665 units higher than the lane position.
            if (obj.name.Contains("Gem"))
            {
                startPos.y += 0.166665f;
            }
            obj.transform.position = startPos + new Vector3(xFlashStart, yRandStart + yRandIncr * val);
            obj.transform.parent = spawnParent.transform;

            RaceObjects raceObject = new RaceObjects();
            raceObject.idxPos = val;
            raceObject.obj = obj;
            raceObject.timer = 0.6f;
            raceObject.idx = 0;
            objects.Add(raceObject);
        }
    }
    /// <summary>
    /// Arcade equivalent of SpawnObstacle for a single prefab. It records the chosen lane in
    /// usedIdx, shared by the caller across one obstacle entry.
    /// </summary>
    private void SpawnObject(GameObject obj, List<int> usedIdx)
    {
        GameObject toSpawn = Utils.Spawn(obj, spawnParent.gameObject);
        int val = game.GetRandInt(0, 3);
        while (usedIdx.Contains(val))
        {
            val = game.GetRandInt(0, 3);
        }
        usedIdx.Add(val);
        Vector3 startPos = cam.transform.position;
        startPos.z = 0;
        if (toSpawn.name.Contains("Gem"))
        {
            startPos.y += 0.166665f;
        }
        float yRand = yRandStart + yRandIncr * val;
        // Spikes ignore the lane height and take a random y within the player's racing range. The
        // lane index still sets their start x.
        if (toSpawn.name.Contains("Spike"))
        {
            yRand = game.GetRandFloat(-vlimit + voffset, vlimitUp + voffset);
        }
        toSpawn.transform.position = startPos + new Vector3(xFlashStart, yRand);
        toSpawn.transform.parent = spawnParent.transform;

        RaceObjects raceObject = new RaceObjects();
        raceObject.idxPos = val;
        raceObject.obj = toSpawn;
        raceObject.timer = 0.6f;
        raceObject.idx = 0;
        objects.Add(raceObject);
    }
    /// <summary>
    /// Enemy bikes spawn 4 units further right than other objects, at a random height in the
    /// player's range. They enter phase 1 directly, so they scroll at once without flashing and are
    /// removed at the same left edge as props.
    /// </summary>
    private void SpawnEnemy()
    {
        Vector3 startPos = cam.transform.position;
        startPos.z = 0;
        GameObject obj = Utils.Spawn(enemyPrefab, spawnParent.gameObject);
        obj.transform.position = startPos + new Vector3(xFlashStart + 4, game.GetRandFloat(-vlimit + voffset, vlimitUp + voffset));

        RaceObjects raceObject = new RaceObjects();
        raceObject.idxPos = 0;
        raceObject.obj = obj;
        raceObject.timer = 0;
        raceObject.idx = 1;
        objects.Add(raceObject);
    }
}
