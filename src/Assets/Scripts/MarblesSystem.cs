/*
 * Runs a marble-rolling subgame. It chains randomly picked sections into a course and moves the
 * player across a 2D plane with a separate height value, handling falling, respawning, walls and
 * slopes. Height is drawn as a vertical offset of a third of a unit per height unit, and every
 * registered MarbleFloor is told when it changes. Each Update may add a section, runs the respawn
 * drop while the marble is hidden, otherwise applies input and eight substeps of floor and wall
 * collision, then moves the camera, checks spawn points and broadcasts height. Queries use layers
 * 4, 5, 6 and 11, which the code treats as void, walls, floors and spawn points.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class MarblesSystem : MonoBehaviour
{
    /// <summary>
    /// Pools of section prefabs for one subgame, selected by game.subGameNo.
    /// </summary>
    [System.Serializable]
    public class SubgameData
    {
        public MarbleSection[] startSections;
        public MarbleSection[] midSectionsNormal;
        public MarbleSection[] midSectionsObstacles;
    }

    public Game game;
    public Transform player;
    public Transform playerPoint;
    public Transform playerRespawn;
    public SpriteRenderer playerRen;


    /// <summary>
    /// Marker sprite whose two tilemap cells give each section's start and end.
    /// </summary>
    public Sprite separation;
    public Transform subGameSources;
    public Transform destSource;

    public AudioClip sfxRespawn;
    public AudioClip sfxFall;
    public AudioClip sfxLand;
    public AudioClip sfxBump;

    public SubgameData[] subGames;

    /// <summary>
    /// Index of the last normal section picked; kept across Initialize calls so PickMap avoids
    /// repeating it.
    /// </summary>
    int prevNormalMapNo = -1;

    /// <summary>
    /// accel and backAccel are MoveTowards rates for the planar velocity per second; grav is added
    /// to velY each second while falling.
    /// </summary>
    public float accel = 3f;
    public float backAccel = 3f;
    public float maxVel = 3f;
    public float grav = 3f;

    /// <summary>
    /// Every registered MarbleFloor; each receives HeightUpdated when the player's height changes.
    /// </summary>
    List<MarbleFloor> floors = new List<MarbleFloor>();

    int playerNo = 0;

    /// <summary>
    /// Planar position used for respawning, set by CheckSpawnPoint together with spawnHeight.
    /// </summary>
    Vector3 spawnPoint;
    Vector3 playerPos;

    float spawnHeight;

    /// <summary>
    /// Seconds left in the respawn drop while the marble is hidden.
    /// </summary>
    float spawnDelay;

    /// <summary>
    /// Extra visual height near a ledge; UpdatePlayerPos eases it toward edgeHeightTarget at 2 per
    /// second.
    /// </summary>
    float edgeHeight;
    float edgeHeightTarget;

    /// <summary>
    /// Velocity from sloped floors, eased toward the target at 4 per second and added to the input
    /// velocity in each substep.
    /// </summary>
    Vector3 slopeVelocity, targetSlopeVelocity;

    // Start is called before the first frame update
    void Start()
    {
        playerNo = game.mpPlayerNo;

        // Origins are captured before Initialize, which resets the camera and player to them.
        camStart = game.cam.transform.position;
        playerOrigin = player.transform.position;

        Initialize();
    }

    private void Awake()
    {
        // Source prefabs are hidden so that only the clones built under destSource are active;
        // Awake runs before Start.
        foreach (Transform child in subGameSources.transform)
        {
            child.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Resets player, camera and height state, destroys the built sections and builds a start
    /// section followed by one normal section.
    /// </summary>
    void Initialize()
    {
        player.transform.position = playerOrigin;
        playerPos = playerOrigin;
        spawnPoint = player.transform.position;
        spawnHeight = 0.0f;
        height = 0.0f;
        heightBeforeRespawn = 0.0f;
        playerPos = player.transform.position;
        game.cam.transform.position = camStart;

        edgeHeight = 0.0f;
        edgeHeightTarget = 0.0f;

        playerRen.enabled = true;
        onGround = true;

        generatedHeight = 0.0f;

        foreach (Transform child in destSource.transform)
        {
            Object.Destroy(child.gameObject);
        }

        // A fresh -1 makes PickMap skip its repeat check for the start section.
        int prevStartMapNo = -1;

        // The start section must come first: it seeds nextSection from its end marker, which the
        // following section aligns to.
        InstantiateSection(subGames[game.subGameNo].startSections, true, ref prevStartMapNo);
        InstantiateSection(subGames[game.subGameNo].midSectionsNormal, false, ref prevNormalMapNo);
    }

    void InstantiateSection(MarbleSection[] sections, bool firstSection, ref int prevMapNo)
    {
        // Cloned under destSource while keeping the prefab's world position.
        GameObject obj = Instantiate(PickMap(sections, ref prevMapNo), destSource, true).gameObject;
        // Clones of the prefabs deactivated in Awake start inactive, so they must be activated
        // here.
        obj.SetActive(true);
        MarbleSection section = obj.GetComponent<MarbleSection>();
        // The first section sets nextSection from its own end; later ones are moved to meet
        // nextSection and return their end.
        if (firstSection)
        {
            nextSection = section.GetEndPos();
        }
        else
        {
            nextSection = section.SetStartPos(nextSection);
        }

        // Only children and grandchildren are searched for floors.
        foreach (Transform child in section.transform)
        {
            MarbleFloor floor = child.GetComponent<MarbleFloor>();
            if (floor != null)
            {
                // This runs before the floor's Start, so any wall copy made there picks up this
                // offset.
                floor.SetHeightOffset(generatedHeight);
            }

            foreach (Transform child2 in child)
            {
                floor = child2.GetComponent<MarbleFloor>();
                if (floor != null)
                {
                    floor.SetHeightOffset(generatedHeight);
                }
            }
        }

        // Example: sections with sectionHeight 3 get offsets 0, 3, 6 in build order.
        generatedHeight += section.sectionHeight;
    }

    MarbleSection PickMap(MarbleSection[] sections, ref int prevMapNo)
    {
        // Redraws while the pick equals the previous one, but only when there is more than one
        // section and a previous pick exists.
        int mapNo = game.GetRandInt(0, sections.Length, -1);
        if (sections.Length > 1 && prevMapNo >= 0)
        {
            while (mapNo == prevMapNo)
            {
                mapNo = game.GetRandInt(0, sections.Length, -1);
            }
        }
        prevMapNo = mapNo;
        return sections[mapNo];
    }

    public void RegisterMarbleFloor(MarbleFloor floor)
    {
        floors.Add(floor);
        // New floors get the current height at once, so walls created mid-run start in place.
        floor.HeightUpdated(height);
    }

    public void UnregisterMarbleFloor(MarbleFloor floor)
    {
        floors.Remove(floor);
    }

    /// <summary>
    /// Puts the player back at the last spawn point and height with all motion zeroed and the
    /// marble hidden; the hidden state makes Update run the respawn drop from spawnDelay.
    /// </summary>
    void RestartAtSpawnPoint()
    {
        heightBeforeRespawn = 0.0f;
        slopeVelocity = Vector3.zero;
        targetSlopeVelocity = Vector3.zero;

        playerPos = spawnPoint;
        height = spawnHeight;
        vel = new Vector2();
        velY = 0.0f;
        playerRen.enabled = false;
        onGround = true;

        edgeHeight = 0.0f;
        edgeHeightTarget = 0.0f;

        // Zero dt leaves edgeHeight where it was just set, so the sprite is placed at once.
        UpdatePlayerPos(0.0f);
    }

    /// <summary>
    /// Running total of section heights; the offset given to the next section's floors.
    /// </summary>
    float generatedHeight;
    /// <summary>
    /// World position of the latest section's end marker.
    /// </summary>
    Vector3 nextSection;

    Vector3 playerOrigin;

    Vector3 camStart;

    /// <summary>
    /// Planar velocity from input, in units per second, before Update halves its y.
    /// </summary>
    Vector2 vel;
    float height;
    /// <summary>
    /// Height last broadcast to floors, so floors are only updated when it changes.
    /// </summary>
    float lastHeightUpdate;

    float lastGroundHeight;
    /// <summary>
    /// Rate of height change while falling; zeroed on landing.
    /// </summary>
    float velY;

    /// <summary>
    /// Positive while a fall is in progress: the height still to lose before the player restarts.
    /// </summary>
    float heightBeforeRespawn;

    bool onGround;

    // Update is called once per frame
    void Update()
    {
        // A new normal section is added whenever the last end marker is less than 7 units below
        // the player, so the course keeps extending ahead.
        if (nextSection.y - player.position.y > -7f)
        {
            InstantiateSection(subGames[game.subGameNo].midSectionsNormal, false, ref prevNormalMapNo);
        }

        // A hidden marble means a respawn is in progress; the camera still follows and the rest of
        // Update is skipped.
        if (!playerRen.enabled)
        {
            Vector3 camPos = game.cam.transform.position;
            camPos.y = Mathf.MoveTowards(camPos.y, Mathf.Min(camStart.y, player.position.y), Time.deltaTime * 8.0f);
            game.cam.transform.position = camPos;

            playerRespawn.gameObject.SetActive(true);
            if (spawnDelay > 0.0f)
            {
                float prevDelay = spawnDelay;
                // The marker falls 12 units per remaining second onto the spawn point; e.g. with
                // 0.5 s left it is 6 units above its landing spot.
                playerRespawn.position = spawnPoint + new Vector3(0.0f, 0.333333f, 0.0f) * spawnHeight + new Vector3(0.0f, spawnDelay * 12.0f, 0.0f);
                spawnDelay -= Time.deltaTime;
                // Fires once as the delay crosses 0.5 s: on the first frame for a 0.5 s delay,
                // halfway through a 1 s delay.
                if (spawnDelay < 0.5f && prevDelay >= 0.5f)
                {
                    InputManager.PlaySFX(sfxRespawn, true);
                }
                return;
            }
            else
            {
                vel = new Vector2();
                UpdatePlayerPos(0.0f);
                // Restart hides the marble again, so enabling the renderer afterwards is what ends
                // the hidden phase.
                RestartAtSpawnPoint();
                playerRen.enabled = true;
                return;
            }
        }
        else
        {
            if (Mathf.Abs(velY) < 2f)
            {
                // Layer 7 is searched in a 0.3 box around the marble, and only while velY is below
                // 2 in magnitude.
                int collectablesMask = 1 << 7;
                var results = Physics2D.OverlapBoxAll(player.transform.position, new Vector2(0.3f, 0.3f), 0, collectablesMask);
                foreach (Collider2D c in results)
                {
                    Collectable collectable = c.gameObject.GetComponent<Collectable>();
                    if (collectable != null)
                    {
                        collectable.Collect(gameObject);
                    }
                }
            }
        }

        playerRespawn.gameObject.SetActive(false);

        if (onGround)
        {
            // Input steers only while grounded; below 0.25 magnitude it counts as none and the
            // marble slows at backAccel.
            Vector2 input = InputManager.Instance.GetMovement(playerNo);
            if (input.magnitude > 0.25f)
            {
                input = input.normalized;
                vel = Vector2.MoveTowards(vel, input * maxVel, Time.deltaTime * accel);
            }
            else
            {
                vel = Vector2.MoveTowards(vel, Vector2.zero, backAccel * Time.deltaTime);
            }
        }

        // Movement and collision run in eight substeps of deltaTime/8; once a substep hides the
        // marble, the remaining substeps do nothing.
        int steps = 8;
        for (int i = 0; i < steps; i++)
        { 
            if (playerRen.enabled)
            {
                float dt = Time.deltaTime / steps;
                UpdateFloorCollisions(dt);
                UpdateWallCollisions();
                slopeVelocity = Vector3.MoveTowards(slopeVelocity, targetSlopeVelocity, dt * 4.0f);
                Vector3 combinedVelocity = new Vector3(vel.x, vel.y);
                combinedVelocity += slopeVelocity;
                // y is halved, so on-screen vertical motion is slower than horizontal; holding the
                // button scales the step by 1.5.
                combinedVelocity.y /= 2f;
                playerPos += combinedVelocity * dt * (InputManager.Instance.GetButton(game.mpPlayerNo) ? 1.5f : 1f);
                UpdatePlayerPos(dt);
            }
        }

        {

            Vector3 camPos = game.cam.transform.position;
            camPos.y = Mathf.MoveTowards(camPos.y, Mathf.Min(camStart.y, player.position.y), Time.deltaTime * 8.0f);
            game.cam.transform.position = camPos;

            if (onGround)
            {
                // Spawn points are only taken while grounded.
                CheckSpawnPoint(playerPoint.position);
            }

            if (Mathf.Abs(lastHeightUpdate - height) > float.Epsilon)
            {
                for (int i = 0; i < floors.Count; i++)
                {
                    floors[i].HeightUpdated(height);
                }
                lastHeightUpdate = height;
            }
        }
    }

    /// <summary>
    /// The sprite is the planar position raised by a third of a unit per height unit; e.g. height 3
    /// with edgeHeight -0.3 places it 0.9 above playerPos.
    /// </summary>
    void UpdatePlayerPos(float dt)
    {
        edgeHeight = Mathf.MoveTowards(edgeHeight, edgeHeightTarget, dt * 2f);
        player.transform.position = playerPos + new Vector3(0.0f, 0.333333f, 0.0f) * (height + edgeHeight);
    }

    /// <summary>
    /// Casts 12 unbounded rays at 30° steps from the player point and handles each layer-5 hit
    /// within radius 0.333. A blocking wall well above the player pushes a grounded player out. Any
    /// such wall the player is moving toward reflects the planar velocity, whatever the wall's
    /// height.
    /// </summary>
    void UpdateWallCollisions()
    {
        Vector3 p = playerPoint.position;
        float cr = 0.333f;
        for (int i = 0; i < 12; i++)
        {
            float ang = Mathf.PI * 2f * i / 12f;

            // Only the direction of pp is used for the ray.
            Vector3 pp = new Vector3(Mathf.Sin(ang) * (cr / 2f), Mathf.Cos(ang) * (cr / 2f), 0.0f);
            Vector3 dir = pp.normalized;

            var results = Physics2D.RaycastAll(new Vector2(p.x, p.y), new Vector2(dir.x, dir.y));

            for (int j = 0; j < results.Length; j++)
            {
                bool isWall = results[j].transform.gameObject.layer == 5;
                Vector3 point = results[j].point;
                if (isWall)
                {
                    pp = point - p;
                    if (pp.magnitude < cr)
                    {
                        // guaranteed wall hit
                        float wallHeight = results[j].transform.gameObject.GetComponent<MarbleFloor>().GetHeight(point);

                        // collide with wall
                        if (results[j].transform.gameObject.GetComponent<MarbleFloor>().WallBlock()
                            && height < wallHeight - 1f / 3f)
                            if (height < wallHeight - 0.5f && onGround)
                            {
                                // Pushes out along the hit-to-centre direction by the overlap;
                                // e.g. a hit 0.2 away moves the player 0.133 back.
                                playerPos += (p - point).normalized * (cr - (point - p).magnitude);
                            }

                        // project velocity onto wall
                        if (Vector3.Dot(vel, (point - p).normalized) > 0.0f)
                        {
                            // Reflection happens with y halved, then 30% of the outward component
                            // is removed to damp the bounce; y is restored afterwards. The bump
                            // sound plays when that outward component exceeds 0.2.
                            vel.y /= 2f;
                            vel = Vector3.Reflect(vel, (p - point).normalized);
                            float ld = Vector3.Dot(vel, (p - point).normalized);

                            vel -= (Vector2)((p - point).normalized * ld) * 0.3f;
                            vel.y *= 2f;

                            if (ld > 0.2f)
                            {
                                InputManager.PlaySFX(sfxBump);
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reports a hole when no floor at p counts or any void overlaps it. A floor counts unless it
    /// is more than 0.1 above the player; floors below count however far down. A floor within ±0.1
    /// enables assist, which, when centerPoint is set, eases height and sprite toward it by
    /// deltaTime per call. For example, at 60 fps a height of 2.05 reaches a 2.0 floor in three
    /// calls.
    /// </summary>
    bool IsHole(Vector3 p, bool centerPoint = false)
    {
        var results = Physics2D.OverlapPointAll(new Vector2(p.x, p.y));

        bool anyFloor = false;
        bool anyVoid = false;
        float firstFloorHeight = 0.0f;
        bool centerAssistActive = false;

        for (int i = 0; i < results.Length; i++)
        {
            bool result = results[i].gameObject.layer == 6;
            anyVoid |= results[i].gameObject.layer == 4;
            if (results[i].gameObject.layer == 6)
            {
                float height = results[i].gameObject.GetComponent<MarbleFloor>().GetHeight(p);
                if (this.height < height - 1f / 10f)
                {
                    result = false;
                }

                if (this.height < height + 1f / 10f && this.height > height - 1f / 10f)
                {
                    centerAssistActive = true;
                    firstFloorHeight = height;
                }
            }

            anyFloor |= result;
        }

        if (!anyFloor || anyVoid)
        {
            return true;
        }
        else if (centerAssistActive & centerPoint)
        {
            if (this.height > firstFloorHeight)
            {
                this.height -= Time.deltaTime;
                player.transform.position -= new Vector3(0.0f, 0.3333f, 0.0f) * Time.deltaTime;
                if (this.height < firstFloorHeight)
                {
                    this.height = firstFloorHeight;
                }
            }
            if (this.height < firstFloorHeight)
            {
                this.height += Time.deltaTime;
                player.transform.position += new Vector3(0.0f, 0.3333f, 0.0f) * Time.deltaTime;
                if (this.height > firstFloorHeight)
                {
                    this.height = firstFloorHeight;
                }
            }

        }
            return false;
    }

    /// <summary>
    /// Casts a ray of length castdist against layer-5 objects the player is not more than 0.1
    /// below. Distances are measured with y halved, and hits under 0.05 are ignored. Returns the
    /// nearest distance and its raw offset in pointdir, or 0 when there is no hit.
    /// </summary>
    float WallCast(Vector2 p, Vector2 dir, float castdist, ref Vector3 pointdir)
    {
        var results = Physics2D.RaycastAll(p, dir.normalized, castdist);
        float dist = 2f;
        bool hitfound = false;
        for (int i = 0; i < results.Length; i++)
        {
            if (results[i].transform.gameObject.layer == 5)
            {
                float wallHeight = results[i].transform.gameObject.GetComponent<MarbleFloor>().GetHeight(p);
                if (this.height > wallHeight - 0.1f)
                {
                    Vector2 diff = results[i].point - p;
                    diff.y /= 2f;
                    float tdist = diff.magnitude;
                    if (tdist < dist && tdist > 1f / 20f)
                    {
                        dist = tdist;
                        hitfound = true;
                        pointdir = results[i].point - p;
                    }
                }
            }
        }
        if (hitfound)
        {
            return dist;
        }
        return 0.0f;
    }

    /// <summary>
    /// Like IsHole but without assist, and with a wider tolerance: a floor still counts up to about
    /// two thirds above the player.
    /// </summary>
    bool IsHoleFalling(Vector3 p)
    {
        var results = Physics2D.OverlapPointAll(new Vector2(p.x, p.y));

        bool anyFloor = false;
        bool anyVoid = false;

        for (int i = 0; i < results.Length; i++)
        {
            bool result = results[i].gameObject.layer == 6;
            anyVoid |= results[i].gameObject.layer == 4;
            if (results[i].gameObject.layer == 6)
            {
                float height = results[i].gameObject.GetComponent<MarbleFloor>().GetHeight(p);
                if (this.height < height - 0.6666f)
                {
                    result = false;
                }
            }

            anyFloor |= result;
        }

        return !anyFloor || anyVoid;
    }

    /// <summary>
    /// Ignores heights: true when any floor and no void overlap p.
    /// </summary>
    bool PointOnGround(Vector3 p)
    {
        var results = Physics2D.OverlapPointAll(new Vector2(p.x, p.y));

        bool anyFloor = false;
        bool anyVoid = false;

        for (int i = 0; i < results.Length; i++)
        {
            anyFloor |= results[i].gameObject.layer == 6;
            anyVoid |= results[i].gameObject.layer == 4;
        }

        if (anyFloor && !anyVoid)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// On a layer-11 object under the player, records its height and the planar spawn point, which
    /// is its position lowered by that height's visual offset. For example, height 3 at y 5 gives y
    /// 4. Objects on layer 11 are expected to carry a MarbleFloor.
    /// </summary>
    void CheckSpawnPoint(Vector3 p)
    {
        var results = Physics2D.OverlapPointAll(new Vector2(p.x, p.y));
        for (int i = 0; i < results.Length; i++)
        {
            if (results[i].gameObject.layer == 11)
            {
                MarbleFloor floor = results[i].gameObject.GetComponent<MarbleFloor>();
                spawnHeight = floor.GetHeightValue();
                spawnPoint = results[i].transform.position - spawnHeight * new Vector3(0.0f, 0.33333f, 0.0f);

                // This IsHole call can itself nudge height through assist before the faster
                // ten-times-deltaTime snap below.
                if (!IsHole(playerPoint.position, true))
                {
                    float dt = Time.deltaTime * 10f;
                    if (height > spawnHeight)
                    {
                        height -= dt;
                        player.transform.position -= new Vector3(0.0f, 0.3333f, 0.0f) * dt;
                        if (height < spawnHeight)
                        {
                            height = spawnHeight;
                        }
                    }
                    if (height < spawnHeight)
                    {
                        height += dt;
                        player.transform.position += new Vector3(0.0f, 0.3333f, 0.0f) * dt;
                        if (height > spawnHeight)
                        {
                            height = spawnHeight;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// True when a floor at p is more than 0.1 above the player and no void overlaps it.
    /// </summary>
    bool HideMarble(Vector3 p)
    {
        var results = Physics2D.OverlapPointAll(new Vector2(p.x, p.y));

        bool anyFloor = false;
        bool anyVoid = false;

        for (int i = 0; i < results.Length; i++)
        {
            anyVoid |= results[i].gameObject.layer == 4;
            if (results[i].gameObject.layer == 6)
            {
                float height = results[i].gameObject.GetComponent<MarbleFloor>().GetHeight(p);
                if (this.height < height - 1f/10f)
                {
                    anyFloor = true;
                }
            }
        }

        return anyFloor && !anyVoid;
    }

    /// <summary>
    /// One substep of ground handling: edge and fall handling over a hole, landing and slopes
    /// otherwise, then a ring test that decides draw order and may hide the marble for a respawn.
    /// </summary>
    void UpdateFloorCollisions(float dt)
    {
        // The player is assumed grounded; only the falling path clears this.
        onGround = true;
        // Starts true; the grounded branch and the ring check below can clear it.
        bool anyVoid = true;
        if (IsHole(playerPoint.position, true))
        {
            bool falling = true;
            bool hit = false;
            Vector2 dirTotal = Vector2.zero;
            float dr = 10f;

            // raycasting
            int casts = 32;
            // 32 short casts look for the nearest ledge the marble is level with; any hit means it
            // is at an edge rather than falling.
            float castDist = 0.16666f;
            for (int i = 0; i < casts; i++)
            {
                float ang = Mathf.PI * 2f * i / casts;
                Vector3 p = new Vector3(Mathf.Sin(ang), Mathf.Cos(ang), 0.0f);
                Vector3 point = new Vector3();
                float wallCast = WallCast(playerPoint.position, p, castDist, ref point);
                if (wallCast > 1f / 20f && wallCast < dr)
                {
                    dr = wallCast;
                    falling = false;
                    hit = true;
                    dirTotal = point;
                }
            }

            if (hit)
            {
                // The sprite dips by 30 times the ledge distance; e.g. 0.1 away gives a target of
                // -3 height units.
                edgeHeightTarget = -dr * 30f;
                // y is restored to full scale before pushing velocity away from the ledge at 32
                // units per second squared.
                dirTotal.y *= 2f;
                vel -= dirTotal.normalized * dt * 32f;
            }

            if (falling)
            {
                onGround = false;
                // The first falling substep sets a 15-unit fall budget and a 0.5 s respawn delay.
                if (heightBeforeRespawn <= 0f)
                {
                    heightBeforeRespawn = 15.0f;
                    spawnDelay = 0.5f;
                }

                float prevVelY = velY;
                velY = Mathf.Clamp(velY + grav * dt, -20.0f, 20.0f);
                // The fall sound plays once, as velY crosses -2 downward.
                if (velY <= -2.0f && prevVelY > -2f)
                {
                    InputManager.PlaySFX(sfxFall);
                }

                float displacedHeight = velY * dt + 0.5f * grav * dt * dt;
                height += displacedHeight;

                // Downward displacement uses up the budget; when it runs out, the player restarts
                // at the spawn point.
                if (heightBeforeRespawn > 0.0f)
                {
                    heightBeforeRespawn += displacedHeight;
                    if (heightBeforeRespawn <= 0.0f)
                    {
                        RestartAtSpawnPoint();
                    }
                }
            }
            else
            {
                heightBeforeRespawn = 0.0f;
            }
        }
        else
        {
            if (velY < -5.0f)
            {
                // Landing after velY below -5 plays the land sound.
                InputManager.PlaySFX(sfxLand);
            }
            velY = 0.0f;
            edgeHeightTarget = 0.0f;
            targetSlopeVelocity = Vector3.zero;

            lastGroundHeight = height;
            heightBeforeRespawn = 0.0f;

            // slope stuffs
            anyVoid = false;
            // A floor with non-zero velAdd sets the slope target; with several, the last one found
            // wins.
            var results = Physics2D.OverlapPointAll(new Vector2(playerPoint.position.x, playerPoint.position.y));
            for (int i = 0; i < results.Length; i++)
            {
                if (results[i].gameObject.layer == 6)
                {
                    MarbleFloor floor = results[i].gameObject.GetComponent<MarbleFloor>();
                    if (floor != null && floor.velAdd.magnitude > 0)
                    {
                        targetSlopeVelocity = floor.velAdd;
                    }
                }
            }
        }


        // void spawn protections
        bool fallingSpawn = true;

        // A ring of 32 points, 0.2 around the drawn sprite, is tested. fallingSpawn stays true
        // only if every point is plain ground. anyVoid stays true only if every point is a hole
        // within the falling tolerance.
        Vector3 wp = player.transform.position;

        float normalizedDist = 1f / 5f;
        {
            for (int i = 0; i < 32; i++)
            {
                float ang = Mathf.PI * 2f * i / 32;
                Vector3 p = wp + new Vector3(Mathf.Sin(ang) * normalizedDist, Mathf.Cos(ang) * normalizedDist, 0.0f);
                if (!PointOnGround(p))
                {
                    fallingSpawn = false;
                }
                if (!IsHoleFalling(p))
                {
                    anyVoid = false;
                }
            }
        }


        if (anyVoid)
        {
            Vector3 p = player.transform.position;
            // Ground just above the sprite while any of the three points at and below it lacks
            // ground keeps the marble drawn in front.
            if (!PointOnGround(p) ||
                !PointOnGround(p - new Vector3(0.0f, 1f/5f, 0.0f)) ||
                !PointOnGround(p - new Vector3(0.0f, 2f/5f, 0.0f)))
            {
                if (PointOnGround(p + new Vector3(0.0f, 0.3333f, 0.0f)))
                {
                    anyVoid = false;
                }
            }
        }

        if (anyVoid)
        {
            // Sorting order -1 draws the marble behind the tiles over void.
            playerRen.sortingOrder = -1;
            if (fallingSpawn && velY < -6f)
            {
                // really falling here...
                heightBeforeRespawn = 1f/100f;
                // A fast fall with ground all around hides the marble and schedules a 1 s respawn
                // drop with a near-zero fall budget.
                spawnDelay = 1f;
                playerRen.enabled = false;
            }
        } else
        {
            playerRen.sortingOrder = 2;
        }
    }
}
