/*
 * Builds and runs one heat of a top-down car race made of tilemap chunks laid out on a grid.
 * InitializeRace tears down the previous heat's chunks and pickups, puts the four cars back at
 * their first recorded positions, and, unless this is the final, generates a random track that
 * never crosses itself. It then spawns rotated chunk prefabs along the track, swaps marker tiles
 * for pickup objects and fills neighbouring cells with grass. Each frame Update moves the camera,
 * and UpdateGameplay feeds player input and AI headings into ControlCar, which steers, resolves
 * wall contact and applies dirt, boost and finish tiles. Update reads the cars list, so it relies
 * on InitializeRace having built it first.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Car 0 is the player and cars 1 to 3 are AI; every collection here is rebuilt on each
/// InitializeRace.
/// </summary>
public class RacingRC : GeneralRacing
{
    public GameObject finalArea;
    public GameObject startArea, startAreaBelow, upArea;
    public GameObject[] grassArea;
    public GameObject[] gemAreas, boostAreas, dirtAreas;
    public GameObject turnLeft, turnRight, endArea;
    public Sprite blankRoadSpr, boostSpr, blueGemSpr, greenGemSpr, dirtSpr;
    public GameObject boost, blueGem, greenGem, dirt;
    public GameObject[] carObjs;
    public Sprite[] playerSpr, enemySpr;

    public AudioClip wallHit, boostSFX;
    public AudioSource bikeEngine;

    /// <summary>
    /// Straight cells and turn cells are laid by the generator, and End is the single cell that
    /// closes a generated track.
    /// </summary>
    public enum SegType
    {
        Straight, TurnLeft, TurnRight, End
    }
    /// <summary>
    /// Speeds are world units per second at full throttle or full boost, and carAngleSpeed is
    /// degrees per second at full turning rate.
    /// </summary>
    public float maxCarSpeed = 4, maxBoostSpeed = 4, carAngleSpeed = 180;
    private List<GameObject> areas;
    private Vector3 startPos;
    private List<RacingSegment> segments;
    private List<RaceCar> cars;

    /// <summary>
    /// Filled only on the first InitializeRace, so later heats position cars from the scene's
    /// original spots rather than from where they stopped.
    /// </summary>
    private Vector3[] originValues;

    /// <summary>
    /// pos is a grid cell, angle is the heading in degrees, idx is the position within a run of
    /// straights and segRemain counts the straights still to come after it.
    /// </summary>
    private class RacingSegment
    {
        public Vector2Int pos;
        public SegType type;
        public int angle, segRemain, idx;
    }

    /// <summary>
    /// dir is the actual heading, and move is the grid axis an AI car follows. nextmove is the axis
    /// it will switch to after a turn. speed is throttle from 0 to 1, and boost counts down in
    /// seconds.
    /// </summary>
    private class RaceCar
    {
        public GameObject obj;
        public SpriteRenderer sprRen;
        public Vector3 dir, move, nextmove;
        public float speed = 0, boost = 0, startDelay = 0, turnDelay = 0, startTurnDelay = 0;
        public bool finished = false;
    }
    /// <summary>
    /// Parent of every spawned pickup, so destroying it clears all of them at once.
    /// </summary>
    public GameObject baseObjects;
    public override void InitializeRace(int iterationNo, bool final)
    {
        if (originValues == null)
        {
            originValues = new Vector3[carObjs.Length];
            for (int i = 0; i < originValues.Length; i++)
            {
                originValues[i] = carObjs[i].transform.position;
            }
        }
        // Entries are null-checked because chunks may already be gone by the time the next heat
        // starts.
        if (areas != null)
        {
            for (int i = 0; i < areas.Count; i++)
            {
                if (areas[i] != null)
                {
                    Destroy(areas[i]);
                }
            }
        }
        if (baseObjects != null)
        {
            Destroy(baseObjects);
        }
        areas = new List<GameObject>();
        playerNo = racingGame.mpPlayerNo;
        finalArea.SetActive(final);

        // The start chunk is shown only in the first heat; later non-final heats show upArea
        // instead.
        startArea.SetActive(iterationNo == 0);
        startPos = startArea.transform.position;
        upArea.SetActive(!final && iterationNo > 0);
        turnLeft.SetActive(false);
        turnRight.SetActive(false);
        baseObjects = new GameObject("BaseObjects");
        baseObjects.transform.parent = this.transform;
        for (int i = 0; i < grassArea.Length; i++)
        {
            grassArea[i].SetActive(false);
        }

        cars = new List<RaceCar>();
        // Exactly four cars are built, so carObjs and originValues need at least four entries.
        for (int i = 0; i < 4; i++)
        {
            RaceCar raceCar = new RaceCar();
            raceCar.dir = new Vector3(0, 1, 0);
            raceCar.move = new Vector3(0, 1, 0);
            // Heats after the first begin with full throttle as a rolling start.
            raceCar.speed = iterationNo == 0 ? 0 : 1;
            raceCar.obj = carObjs[i];
            Vector3 addPos = Vector3.zero;
            if (iterationNo > 0 && i > 0)
            {
                // Spaces the AI cars along y by 1.5 units. With trophyValue 0, car 1 moves by
                // -0.75, car 2 by 0.75 and car 3 by 2.25.
                addPos = ((i - MainGameSystem.trophyValue - 1.5f) * new Vector3(0, 1, 0) * 1.5f);
            }
            raceCar.obj.transform.position = originValues[i] + addPos;
            raceCar.sprRen = carObjs[i].GetComponent<SpriteRenderer>();
            // A random delay of up to half a second staggers when each AI car starts accelerating.
            if (i > 0) { raceCar.startDelay = game.GetRandFloat(0f, 0.5f); }
            cars.Add(raceCar);
        }

        //create spawn area
        SpawnArea(0, -1, startAreaBelow, 0f);

        // The final heat has no generated track and uses only finalArea.
        if (!final)
        {
            List<Vector2Int> takenAreas = new List<Vector2Int>();
            Vector2Int pos = new Vector2Int(0, 1);
            Vector2Int dir = new Vector2Int(0, 1);

            bool reset = false;

            int angle = 0;

            // Each pass starts the whole track again. Cells (0,0) and (0,-1) are kept for the
            // start, and any step onto a used cell sets reset to false so another pass runs.
            while (!reset)
            {
                angle = 0;
                pos = new Vector2Int(0, 1);
                dir = new Vector2Int(0, 1);
                reset = true;
                takenAreas = new List<Vector2Int>();
                takenAreas.Add(new Vector2Int(0, 0));
                takenAreas.Add(new Vector2Int(0, -1));
                segments = new List<RacingSegment>();
                // Ten runs, each made of randTimes straight cells followed by one turn cell.
                for (int i = 0; i < 10; i++)
                {
                    int randTimes = game.GetRandInt(1, 5);
                    for (int j = 0; j < randTimes; j++)
                    {
                        if (takenAreas.Contains(pos))
                        {
                            reset = false;
                            break;
                        }
                        RacingSegment segment = new RacingSegment();
                        segment.pos = pos;
                        segment.type = SegType.Straight;
                        segment.angle = angle;
                        // For a run of 3 this gives segRemain values of 2, 1 and 0 with idx 0, 1
                        // and 2.
                        segment.segRemain = randTimes - 1 - j;
                        segment.idx = j;

                        takenAreas.Add(pos);
                        pos += dir;
                        segments.Add(segment);
                    }
                    if (takenAreas.Contains(pos))
                    {
                        reset = false;
                        break;
                    }
                    RacingSegment segment2 = new RacingSegment();
                    segment2.pos = pos;
                    takenAreas.Add(pos);

                    segment2.angle = angle;
                    if (game.GetRandInt(0, 2) == 0)
                    {
                        segment2.type = SegType.TurnLeft;
                        // A left turn rotates the direction +90 degrees, so (0,1) becomes (-1,0).
                        // A right turn below gives (1,0) and angle -90.
                        dir = new Vector2Int(-dir.y, dir.x);
                        angle += 90;
                    }
                    else
                    {
                        segment2.type = SegType.TurnRight;
                        dir = new Vector2Int(dir.y, -dir.x);
                        angle += -90;
                    }
                    pos += dir;
                    segments.Add(segment2);
                    // Leaves the run loop as soon as a straight hit a used cell.
                    if (!reset) { break; }
                }
                // The End cell is added only when the whole path fits; otherwise the outer loop
                // tries again.
                if (takenAreas.Contains(pos))
                {
                    reset = false;
                }
                else
                {
                    RacingSegment c = new RacingSegment();
                    c.pos = pos;
                    c.type = SegType.End;
                    c.angle = angle;
                    takenAreas.Add(pos);
                    pos += dir;
                    segments.Add(c);
                }
            }
            // Grass is placed on the free cells of the 3x3 block centred on the spawn cell (0,-1).
            for (int x = -1; x < 2; x++)
            {
                for (int y = -1; y < 2; y++)
                {
                    Vector2Int posC = new Vector2Int(x, y + -1);
                    if (!takenAreas.Contains(posC))
                    {
                        SpawnArea(posC.x, posC.y, grassArea[Random.Range(0, grassArea.Length)], 0f);
                    }
                }
            }
            // lastGem stops the same gem chunk from appearing twice in a row, which means gemAreas
            // needs at least two entries for the retry loop to finish.
            int lastGem = -1;
            // Counts down over gem-or-dirt straights so that one of every few of them becomes a
            // dirt chunk.
            int dirtTimer = game.GetRandInt(4, 6);

            for (int i = 0; i < segments.Count; i++)
            {
                GameObject o = upArea;

                RacingSegment segment = segments[i];
                bool collectible = false;
                switch (segments[i].type)
                {
                    case SegType.TurnLeft:
                        o = turnLeft;
                        break;
                    case SegType.TurnRight:
                        o = turnRight;
                        break;
                    case SegType.End:
                        o = endArea;
                        break;
                    case SegType.Straight:
                        // A boost goes on even-idx straights that have another straight after
                        // them. In a run of 4, idx 0 and 2 get boosts, and idx 1 and 3 get gems or
                        // dirt.
                        if (segment.segRemain >= 1 && segment.idx % 2 == 0)
                        {
                            int boostIdx = game.GetRandInt(0, boostAreas.Length);
                            o = boostAreas[boostIdx];
                            collectible = true;
                        }
                        else
                        {
                            dirtTimer -= 1;
                            if(dirtTimer <= 0)
                            {
                                dirtTimer = game.GetRandInt(4, 6);
                                int dirtIdx = game.GetRandInt(0, dirtAreas.Length);
                                o = dirtAreas[dirtIdx];
                            }
                            else
                            {
                                int gemIdx = game.GetRandInt(0, gemAreas.Length);
                                while (gemIdx == lastGem)
                                {
                                    gemIdx = game.GetRandInt(0, gemAreas.Length);
                                }
                                lastGem = gemIdx;
                                o = gemAreas[gemIdx];
                            }
                            collectible = true;
                        }
                        break;
                }
                GameObject area = SpawnArea(segments[i].pos.x, segments[i].pos.y, o, segments[i].angle);

                // Pickup chunks carry marker sprites that become real pickup objects here.
                if (collectible)
                {
                    Tilemap tm = area.GetComponent<Tilemap>();
                    ReplaceSprites(tm, boostSpr, boost);
                    ReplaceSprites(tm, blueGemSpr, blueGem);
                    ReplaceSprites(tm, greenGemSpr, greenGem);
                    ReplaceSprites(tm, dirtSpr, dirt);
                }

                // Grass goes on free cells of the 3x3 block around each segment. Grass cells are
                // not added to takenAreas.
                for (int x2 = -1; x2 < 2; x2++)
                {
                    for (int y2 = -1; y2 < 2; y2++)
                    {
                        Vector2Int posC = new Vector2Int(x2 + segments[i].pos.x, y2 + segments[i].pos.y);
                        if (!takenAreas.Contains(posC))
                        {
                            SpawnArea(posC.x, posC.y, grassArea[Random.Range(0, grassArea.Length)], 0f);
                        }
                    }
                }
            }
        }
    }
    /// <summary>
    /// Every tile showing spr is replaced by a new Tile with the blank road sprite, and prefab o is
    /// spawned at that cell's world centre under baseObjects. The spawned object is given the
    /// chunk's rotation so it lines up with the road.
    /// </summary>
    void ReplaceSprites(Tilemap tm, Sprite spr, GameObject o)
    {
        List<Utils.SpriteLocations> spritePositions = Utils.FindSprites(tm, spr);
        for (int i = 0; i < spritePositions.Count; i++)
        {
            Vector3Int cellPos = new Vector3Int(spritePositions[i].x, spritePositions[i].y, 0);
            Tile tile = tm.GetTile<Tile>(cellPos);
            if (tile != null)
            {
                tile = ScriptableObject.CreateInstance("Tile") as Tile;
                tile.sprite = blankRoadSpr;
                tm.SetTile(cellPos, tile);
                GameObject inst = Utils.Spawn(o, baseObjects.transform, tm.GetCellCenterWorld(cellPos));
                inst.transform.rotation = tm.gameObject.transform.rotation;
            }
        }
    }
    /// <summary>
    /// Converts a grid cell to world space at about 8 units per cell (12 × 0.666666). For example,
    /// cell (1,-1) maps to startPos + (8,-8). Each chunk is recorded in areas so the next heat can
    /// delete it.
    /// </summary>
    private GameObject SpawnArea(int x, int y, GameObject o, float angle)
    {
        GameObject s = Utils.Spawn(o, startArea.transform.parent, startPos + new Vector3(x * 12 * 0.666666f, y * 12 * 0.666666f));
        areas.Add(s);
        s.transform.rotation = Quaternion.AngleAxis(angle, new Vector3(0, 0, 1));
        return s;
    }

    /// <summary>
    /// Throttle moves speed toward 1 or 0 at one unit per second, so a held button takes a stopped
    /// car to full speed in one second. A finished car always coasts down.
    /// </summary>
    private void ControlCar(int idx, Vector3 dir, bool button, Sprite[] spr)
    {
        dir = -dir;
        RaceCar raceCar = cars[idx];
        if (raceCar.finished) { button = false; }
        raceCar.speed = Mathf.Clamp01(raceCar.speed + (button ? Time.deltaTime : -Time.deltaTime));

        // Input of 0.25 or less counts as no steering.
        if (dir.magnitude > 0.25f)
        {
            // Turning rate grows with speed and reaches its maximum at half speed, so a stopped
            // car cannot turn.
            float turnSpeed = carAngleSpeed * Mathf.Clamp01(raceCar.speed * 2);
            dir = dir.normalized;
            float dotF = Vector3.Dot(dir, raceCar.dir);
            float dotU = Vector3.Dot(dir, Quaternion.AngleAxis(90, new Vector3(0, 0, 1)) * raceCar.dir);
            // Outside roughly a 12.8-degree cone (cos = 0.975) the heading turns by one frame's
            // worth. Inside the cone it snaps to the input. When the input points almost straight
            // backwards, it stays unchanged.
            if (dotF < 0.975f && dotF > -0.975f)
            {
                if (dotU <= 0)
                {
                    raceCar.dir = Quaternion.AngleAxis(1 * Time.deltaTime * turnSpeed, new Vector3(0, 0, 1)) * raceCar.dir;
                }
                else
                {
                    raceCar.dir = Quaternion.AngleAxis(-1 * Time.deltaTime * turnSpeed, new Vector3(0, 0, 1)) * raceCar.dir;
                }
            }
            else if (dotF >= 0.975f)
            {
                raceCar.dir = dir;
            }
        }

        CheckCollisions(raceCar);

        raceCar.dir.z = 0;
        raceCar.dir = Vector3.Normalize(raceCar.dir);

        // Picks the closest of 32 directions, 11.25 degrees apart. The quadrant sets the object's
        // 90-degree rotation and the remainder picks one of 8 sprites; for example, iter 13 gives
        // 90 degrees and sprite 5.
        int iter = 0;
        float dot = -1;
        for (int i = 0; i < 8 * 4; i++)
        {
            Vector3 upRot = (Quaternion.AngleAxis(i * 360 / (8 * 4), new Vector3(0, 0, 1)) * new Vector3(0, 1, 0));
            if (Vector3.Dot(raceCar.dir, upRot) > dot)
            {
                dot = Vector3.Dot(raceCar.dir, upRot);
                iter = i;
            }
        }

        raceCar.obj.transform.rotation = Quaternion.AngleAxis((iter / 8) * (90), new Vector3(0, 0, 1));
        raceCar.sprRen.sprite = spr[iter % 8];

        // A fresh 2.5-second boost gives the full bonus until boost falls below 2, then fades
        // linearly to nothing. Negative values clamp to zero.
        float boostBonus = Mathf.Clamp01(raceCar.boost / 2);
        raceCar.boost -= Time.deltaTime;

        raceCar.obj.transform.position += raceCar.dir * ((raceCar.speed * maxCarSpeed) + (boostBonus * maxBoostSpeed)) * Time.deltaTime;

        if (raceCar == cars[0])
        {
            // Engine pitch runs from 0.5 when stopped to 3.5 at full speed with full boost.
            bikeEngine.pitch = 0.5f + (raceCar.speed + boostBonus) * 1.5f;
        }

        raceCar.turnDelay -= Time.deltaTime;

        // When an AI car crosses a turn tile it waits a random 0.05 to 0.35 seconds before
        // adopting the new axis. turnDelay of 0.5 seconds then stops the same tile from triggering
        // again.
        if (raceCar.startTurnDelay > 0)
        {
            raceCar.startTurnDelay -= Time.deltaTime;
            if (raceCar.startTurnDelay <= 0)
            {
                raceCar.turnDelay = 0.5f;
                raceCar.move = raceCar.nextmove;
            }
        }
        else if (raceCar != cars[0] && raceCar.turnDelay < 0)
        {
            Collider2D[] turnTiles = Physics2D.OverlapCircleAll(raceCar.obj.transform.position, 0.33f, 1 << 8);
            for (int i = 0; i < turnTiles.Length; i++)
            {
                if (turnTiles[i].gameObject.name == "TurnLeft")
                {
                    raceCar.startTurnDelay = game.GetRandFloat(0.05f, 0.35f);
                    raceCar.nextmove = new Vector3(-raceCar.move.y, raceCar.move.x, 0);
                }
                if (turnTiles[i].gameObject.name == "TurnRight")
                {
                    raceCar.startTurnDelay = game.GetRandFloat(0.05f, 0.35f);
                    raceCar.nextmove = new Vector3(raceCar.move.y, -raceCar.move.x, 0);
                }
            }
            // When no turn is pending, the AI heading is forced back onto its grid axis.
            if (raceCar.turnDelay < 0)
            {
                raceCar.dir = raceCar.move;
            }
        }

        // Surface tiles on layer 8 take effect by their object name. Dirt pulls speed quickly
        // toward 0.5, boost refills to 2.5 seconds, and Finish marks the car done.
        Collider2D[] tiles = Physics2D.OverlapCircleAll(raceCar.obj.transform.position, 0.33f, 1 << 8);
        for (int i = 0; i < tiles.Length; i++)
        {
            if (tiles[i].gameObject.name == "Dirt")
            {
                raceCar.speed = Mathf.Lerp(raceCar.speed, 0.5f, Time.deltaTime * 20);
            }
            if (tiles[i].gameObject.name == "Boost")
            {
                // The boost < 2 check keeps the sound from replaying every frame while the player
                // sits on the same boost tile.
                if(raceCar == cars[0] && raceCar.boost < 2)
                {
                    InputManager.PlaySFX(boostSFX);
                }

                raceCar.boost = 2.5f;
            }
            if (tiles[i].gameObject.name == "Finish")
            {
                raceCar.finished = true;
            }
        }
    }
    /// <summary>
    /// Looks for colliders on layers 6, 9 and 10 within 0.5 units. If any layer-6 collider is
    /// present, only layer-6 colliders are resolved. The car is pushed out to 0.5 from the closest
    /// point and, only when heading into the surface, its direction eases toward the reflection.
    /// </summary>
    private void CheckCollisions(RaceCar car)
    {
        float size = 0.5f;
        Collider2D[] c = Physics2D.OverlapCircleAll(car.obj.transform.position, size, (1 << 6) + (1 << 9) + (1 << 10));
        bool special = false;
        for (int i = 0; i < c.Length; i++)
        {
            if (c[i].gameObject.layer == 6)
            {
                special = true;
            }
        }
        for (int i = 0; i < c.Length; i++)
        {
            if (c[i].gameObject != car.obj)
            {
                if (!special || c[i].gameObject.layer == 6)
                {
                    Vector2 closest = c[i].ClosestPoint(car.obj.transform.position);
                    Vector3 normal = car.obj.transform.position - new Vector3(closest.x, closest.y);
                    normal = normal.normalized;
                    if (Vector3.Dot(normal, car.dir) < 0)
                    {
                        car.obj.transform.position = new Vector3(closest.x, closest.y, 0) + new Vector3(normal.x, normal.y, 0) * size;
                        Vector2 reflected = Vector2.Reflect(car.dir, normal);
                        car.dir = Vector3.Lerp(car.dir, reflected, Time.deltaTime * 3);
                        car.dir = car.dir.normalized;
                    }
                }
            }
        }
    }
    /// <summary>
    /// On the final lap the player's throttle is held and the vertical input is fixed at 1, leaving
    /// only horizontal steering.
    /// </summary>
    private void UpdateGameplay()
    {
        if(isFinalLap)
        {
            Vector3 movement = InputManager.Instance.GetMovement(playerNo);
            movement.y = 1;
            ControlCar(0, movement, true, playerSpr);
        }
        else
        {
            ControlCar(0, InputManager.Instance.GetMovement(playerNo), InputManager.Instance.GetButton(playerNo), playerSpr);

        }

        // AI cars steer by their move axis and hold throttle once their start delay has run out.
        for (int i = 1; i < 4; i++)
        {
            cars[i].startDelay -= Time.deltaTime;
            ControlCar(i, cars[i].move, cars[i].startDelay < 0, enemySpr);
        }
    }
    private void Update()
    {
        UpdateGenericRacingStart();
        GenericStateUpdate();

        // The camera looks one unit ahead of the player's heading. It snaps to a 1/32-unit grid
        // relative to camOrigin with a 0.25-unit offset; for example, 0.1 gives round(3.2 + 8) /
        // 32 = 0.34375.
        Vector3 camLookPos = player.transform.position + cars[0].dir * 1f;
        camLookPos.z = cam.transform.position.z;
        Vector3 targetPos = camLookPos;

        targetPos -= camOrigin;

        float multi = 32;
        targetPos.x = Mathf.Round(targetPos.x * multi + multi * 0.25f) / multi;
        targetPos.y = Mathf.Round(targetPos.y * multi + multi * 0.25f) / multi;

        targetPos += camOrigin;

        cam.transform.position = targetPos;

        // The 1000 score and cheer fire once, because finished is set straight away. After that,
        // the cars keep being simulated.
        if (state == Racing.State.Racing && !finished)
        {
            UpdateGameplay();
            if(cars[0].finished)
            {
                InputManager.Instance.AddScore(player.gameObject, 1000, true);
                finished = true;
                InputManager.PlaySFX(cheer, true);
            }
            return;
        }
        else if (finished)
        {
            UpdateGameplay();
        }

    }
}
