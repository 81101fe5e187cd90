/*
 * Builds and runs a vertical climbing stage on a tilemap. At start it places the first floors and
 * copies background sections into `target`. Each frame it copies more background as the camera
 * rises and generates floors ahead of the player. Floors sit two tile rows apart, and each is
 * stored as a `FloorData` whose index equals its floor number. Every elevator links one floor to
 * the floor above, and every door pair links a floor to the floor two above. `UpdatePlayer` drives
 * the player through a `State` machine for walking, elevator rides and timed door passes, with
 * damage, pickups and shooting checked around it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class DoorsSystem : MonoBehaviour
{
    public Game game;

    /// <summary>
    /// World position of the centre of tile column 1 from `origin`; walking clamps the player's x
    /// to this.
    /// </summary>
    public Vector3 leftBound { get; set; }
    /// <summary>
    /// World position of the centre of tile column 15 from `origin`; the right walking limit.
    /// </summary>
    public Vector3 rightBound { get; set; }
    public Tilemap source;
    public Tilemap sourceRepeat;
    public Tilemap target;
    public GameObject[] doors;
    public GameObject elevatorBG;
    public GameObject elevator;
    public GameObject lowerLeftPos;
    public GameObject playerShot;
    public GameObject playerGun;
    public SpriteRenderer number;
    public GameObject playerDead;
    public SpriteRenderer playerRen;
    public SpriteRenderer gunRen;
    public Transform player;
    public Transform playerAim;
    public Camera cam;
    public Sprite separator;
    /// <summary>
    /// Sections from `source`, copied once at start. `sections` holds those of `sourceRepeat`,
    /// which is copied again each time the camera reaches the top.
    /// </summary>
    private List<Utils.SectionData> sectionsStart;
    private List<Utils.SectionData> sections;

    public GameObject blueGem;
    public GameObject redGem;
    public GameObject slime;
    public GameObject[] endSpawns;
    public GameObject[] midSpawns;

    public SpriteAnimation[] anims;

    public AudioClip elevatorAudio;
    public AudioClip playerDeath;
    public AudioClip doorOpen;
    public Sprite[] elevatorSprites;

    public enum State {
        Walking,
        UpElevator,
        DownElevator,

        UpInDoor,
        UpDoorWait,
        UpOutDoor,

        DownInDoor,
        DownDoorWait,
        DownOutDoor
    }
    
    /// <summary>
    /// Index into `floorDatas` of the floor the player stands on. During an elevator ride it is
    /// bumped at the reversal or arrival point.
    /// </summary>
    int playerFloor;
    /// <summary>
    /// Tile cell under `lowerLeftPos`. Every floor column and row below is an offset from this
    /// cell.
    /// </summary>
    Vector3Int origin;
    State state;
    GameObject curElevator;

    /// <summary>
    /// Seconds spent in the current door state, reset to 0 on each door state change.
    /// </summary>
    float timer;

    /// <summary>
    /// Tile cursor where `SetupRoom` copies the next background section. `y` grows by each copied
    /// section's height.
    /// </summary>
    int x;
    int y;
    int startY;

    float shootTimer;
    float flashTimer;
    /// <summary>
    /// While positive, the player is dead and `UpdatePlayer` only animates the falling corpse.
    /// `flashTimer` gives hit immunity while it is non-negative.
    /// </summary>
    float deadTimer;

    public class FloorData {
        public int doorIdx;
        public int elevatorPos;
        public int doorFromPos;
        public int doorToPos;
        
        public GameObject elevator;
        public GameObject fromDoor;
        public GameObject toDoor;
    }

    List<FloorData> floorDatas = new List<FloorData>();

    void Start()
    {
        source.gameObject.SetActive(false);
        sourceRepeat.gameObject.SetActive(false);

        target.gameObject.SetActive(true);
         

        // `origin` must be set before any floor is spawned, since `SpawnProp` positions are
        // relative to it.
        origin = target.WorldToCell(lowerLeftPos.transform.position);

        leftBound = target.GetCellCenterWorld(origin + new Vector3Int(1,0,0));
        rightBound = target.GetCellCenterWorld(origin + new Vector3Int(15,0,0));

        // The first two floors are needed up front because `GenerateNextFloor` reads
        // `floorDatas[Count - 2]`. Together with the loop, this makes 12 floors at start.
        GenerateFirstTwoFloors();
        for (int i = 0; i < 10; ++i) {
            GenerateNextFloor();
        }

        sectionsStart = Utils.BreakupTilemapVUp(source, separator, out startY);
        // The second call overwrites `startY`, so the copy cursor starts from the row
        // `sourceRepeat` reports.
        sections = Utils.BreakupTilemapVUp(sourceRepeat, separator, out startY);

        y = startY - 2;
        x = source.cellBounds.xMin;

        // Copies the first section of `source` and then the first of `sourceRepeat`, stacked
        // upward from the cursor.
        SetupRoom(source, sectionsStart);
        SetupRoom(sourceRepeat, sections);

        var pos = cam.transform.position;
        // Places the camera at the player's height plus the same 2.6664 offset the per-frame
        // follow aims for, so the follow starts at rest.
        pos.y = player.transform.position.y + 2.6664f;
        cam.transform.position = pos;
    }

    /// <summary>
    /// Copies section 0 of `tm` into `target` at (`x`, `y`). It then raises `y` by that section's
    /// height, so the next call stacks above it.
    /// </summary>
    void SetupRoom(Tilemap tm, List<Utils.SectionData> sections) {
        int i = 0;
        List<Sprite> brokenBlockSet = new List<Sprite>();

        Utils.CopyTilemapV(tm, sections, i, target, x, y, 
            null, brokenBlockSet,
            null, false);

        y += sections[i].max - sections[i].min;
    }

    void GenerateFirstTwoFloors() {
        int cnt = floorDatas.Count;

        var floorData  = new FloorData();
        floorData.doorIdx = cnt;
        floorData.doorToPos = -10;
        floorData.doorFromPos = game.GetRandInt(5, 15);
        // Floor 0's elevator avoids its own door, keeping it at least two columns away.
        floorData.elevatorPos = GetRand(5, 15, floorData.doorFromPos);
        floorDatas.Add(floorData);

        SpawnFloor(cnt, floorData);

        floorData  = new FloorData();
        floorData.doorIdx = cnt+1;
        floorData.doorToPos = -10;
        // Floor 0's elevator arrives on floor 1 at that column, so floor 1's door and elevator
        // both keep clear of it.
        floorData.doorFromPos = GetRand(2, 15, floorDatas[floorDatas.Count - 1].elevatorPos);
        floorData.elevatorPos = GetRand(2, 15, floorData.doorFromPos, floorDatas[floorDatas.Count - 1].elevatorPos);
        floorDatas.Add(floorData);
        
        SpawnFloor(cnt+1, floorData);
    }

    void GenerateNextFloor() {
        int cnt = floorDatas.Count;

        var oldFloorData = floorDatas[floorDatas.Count - 1];
        var floorData  = new FloorData();
        int prevPrevElevatorPos = -10;
        if (cnt > 1) {
            prevPrevElevatorPos = floorDatas[cnt - 2].elevatorPos;
        }
        floorData.doorIdx = cnt;
        // Avoiding `prevPrevElevatorPos` makes consecutive elevator shafts take different columns.
        // When it is -10, that avoid value rejects nothing in 2..15.
        floorData.elevatorPos = GetRand(2, 15, oldFloorData.elevatorPos, prevPrevElevatorPos);
        if (floorDatas[floorDatas.Count - 2].doorFromPos >= 0) {
            floorData.doorToPos = GetRand(2, 15, oldFloorData.elevatorPos, floorData.elevatorPos);
        } else {
            floorData.doorToPos = -10;
        }
        if (game.GetRandInt(0,2) == 0) {
            floorData.doorFromPos = GetRand(2, 15, floorData.doorToPos, oldFloorData.elevatorPos, floorData.elevatorPos);
        } else {
            floorData.doorFromPos = -10;
        }

        floorDatas.Add(floorData);

        SpawnFloor(cnt, floorData);
    }

    /// <summary>
    /// Instantiates floor `floorNo`'s doors, elevator and number sign at tile row `floorNo*2`. It
    /// then fills the remaining open stretches between columns 2 and 15 with gems, enemies or a
    /// slime.
    /// </summary>
    void SpawnFloor(int floorNo, FloorData f) {
        var floorDataPositions = new List<int>();
        if (f.doorFromPos >= 0) {
            f.fromDoor = SpawnProp(doors[f.doorIdx%doors.Length], origin + new Vector3Int(f.doorFromPos, floorNo*2,0));
            floorDataPositions.Add(f.doorFromPos);
        }
        if (f.doorToPos >= 0) {
            f.toDoor = SpawnProp(doors[(f.doorIdx-2)%doors.Length], origin + new Vector3Int(f.doorToPos, floorNo*2,0));
            floorDataPositions.Add(f.doorToPos);
        }
        if (f.elevatorPos >= 0) {
            SpawnProp(elevatorBG, origin + new Vector3Int(f.elevatorPos, floorNo*2,0));
            f.elevator = SpawnProp(elevator, origin +new Vector3Int(f.elevatorPos, floorNo*2,0));
            floorDataPositions.Add(f.elevatorPos);
        }
        // The elevator of the floor below rests at this floor when raised, so its column counts as
        // occupied here too.
        if (floorNo >= 1 && floorDatas[floorNo-1].elevatorPos >= 0) {
            floorDataPositions.Add(floorDatas[floorNo-1].elevatorPos);
        }
        // Writes the tens digit of the displayed floor number (`floorNo + 1`) at column -1. For
        // floorNo 11 the sign reads 12: (12/10)%10 = 1 here, and 12%10 = 2 in the next digit.
        SpawnProp(number.gameObject, origin + new Vector3Int(-1, floorNo*2,0)).GetComponent<SpriteRenderer>().sprite = InputManager.Instance.numbers[((1+floorNo)/10)%10];
        var o = SpawnProp(number.gameObject, origin + new Vector3Int(0, floorNo*2,0));
        // Nudges the ones digit a third of a unit left, closer to the tens digit.
        o.transform.position += new Vector3(-0.3333f,0,0);
        o.GetComponent<SpriteRenderer>().sprite = InputManager.Instance.numbers[((1+floorNo)%10)];
        floorDataPositions.Sort();
        // Each gap keeps a one-column margin from the occupied columns on both sides. For occupied
        // 4 and 9: key 2 has length 1, key 6 has length 2, and key 11 has length 13-9 = 4.
        var freePos = new Dictionary<int, int>(); // key = x pos, value = length
        if (floorDataPositions.Count > 0) {
            if (floorDataPositions[0] > 3 && floorDataPositions[0] - 3 > 0) {
                freePos.Add(2, floorDataPositions[0] - 3);
            }
            if (floorDataPositions[floorDataPositions.Count-1] < 13 && 13 - floorDataPositions[floorDataPositions.Count-1] > 0) {
                freePos.Add(floorDataPositions[floorDataPositions.Count-1] + 2, 13 - floorDataPositions[floorDataPositions.Count-1]);
            }
            for (int i = 0; i < floorDataPositions.Count - 1; ++i) {
                if (floorDataPositions[i+1] - floorDataPositions[i] >= 3 && floorDataPositions[i+1] - floorDataPositions[i] - 3> 0) {
                    freePos.Add(floorDataPositions[i] + 2, floorDataPositions[i+1] - floorDataPositions[i] - 3);
                }
            }
        }

        // Slimes appear from floor index 9 upward, at a random column that ignores the free gaps.
        // They are lowered a third of a unit.
        if (floorNo > 8) {
            SpawnProp(slime, origin + new Vector3Int(game.GetRandInt(2, 15), floorNo*2,0)).transform.position += new Vector3(0, -0.333333f,0);
        }

        // Floor 0 gets no gems or enemies.
        if (floorNo > 0) {

            // On floor indexes 9, 19, 29 and so on (signs 10, 20, 30), one randomly indexed gap
            // gets the red gem in place of its usual contents.
            int redGemSpot = (floorNo % 10 == 9) ? game.GetRandInt(0, freePos.Count) : -1;

            int i = 0;
            foreach (var pair in freePos) {
                if (pair.Value > 0) {
                    if (i == redGemSpot) {
                        SpawnProp(redGem, origin + new Vector3Int(pair.Key + game.GetRandInt(0, pair.Value), floorNo*2,0));
                    } else if (pair.Value >= 3 && game.GetRandInt(0, 3) < 2) {
                        // `col` is at most 5, so a long gap gets a row of up to five blue gems
                        // from its left end.
                        var col = Mathf.Min(pair.Value, 5);
                        int startX = 0;
                        if (col > 5) {
                            startX = game.GetRandInt(0, col - 5);
                        }
                        for (var j = startX; j < col; ++j) {
                            SpawnProp(blueGem, origin + new Vector3Int(j + pair.Key , floorNo*2,0));
                        }
                    } else {
                        var spawns = midSpawns;
                        // Gaps left of the first occupied column (key 2) or right of the last one
                        // draw from `endSpawns`. Gaps between occupied columns draw from
                        // `midSpawns`.
                        if (pair.Key < floorDataPositions[0] || pair.Key >= floorDataPositions[floorDataPositions.Count - 1]) {
                            spawns = endSpawns;
                            Debug.Log("ENDSPAWNS");
                        } else {
                            Debug.Log("MIDSPAWN");
                        }
                        SpawnProp(spawns[game.GetRandInt(0, spawns.Length)], origin + new Vector3Int(pair.Key + game.GetRandInt(0, pair.Value), floorNo*2,0));
                    }
                }
                ++i;
            }
        }
    }

    /// <summary>
    /// Converts a cell to its world centre and instantiates `obj` there as a child of this object.
    /// </summary>
    GameObject SpawnProp(GameObject obj, Vector3Int pos) {
        var originalPos = target.GetCellCenterWorld(pos);
        return Utils.Spawn(obj, transform, originalPos);
    }

    /// <summary>
    /// Draws from `game.GetRandInt(min, max)` until the value is at least two away from each
    /// `avoid` entry. With avoid 7, the values 6, 7 and 8 are redrawn.
    /// </summary>
    int GetRand(int min, int max, params int[] avoid) {
        int randPos;
        bool valid;
        do {
            randPos = game.GetRandInt(min, max);
            valid = true;
            for (int i = 0; i < avoid.Length; ++i) {
                if (randPos >= avoid[i] - 1 && randPos <= avoid[i] + 1) {
                    valid = false;
                }
            }
        } while (valid == false);
        return randPos;
    }

    void Update() {
        UpdatePlayer();
    }

    void UpdatePlayer() {
        // When the top copy row comes on screen, stacks another `sourceRepeat` section above it,
        // so the background keeps extending as the camera climbs.
        if (Utils.WithinScreen(cam, target, (source.cellBounds.xMin + source.cellBounds.xMax)/2,y)) {
            SetupRoom(sourceRepeat, sections);
        }

        // While dead, the corpse moves with vertical speed 3-(2-deadTimer)*16. That starts rising
        // at 3, stops once deadTimer has fallen by 3/16, then falls faster.
        if (deadTimer > 0) {
            deadTimer -= Time.deltaTime;
            playerDead.transform.position += new Vector3(0, (3-(2-deadTimer)*16) * Time.deltaTime ,0);
            
            if (deadTimer <= 0) {
                playerDead.SetActive(false);
                player.gameObject.SetActive(true);
                // The player reappears where they died, with 1.5 s during which hazards are
                // ignored and the sprite blinks.
                flashTimer = 1.5f;
            }
            return;
        }


        // Anything on physics layer 7 touching the player that has a `Collectable` is collected.
        var col = Utils.FindCollisions(player.transform.position, new Vector2(0.1f,0.1f), 7);
        foreach (var o in col) {
            Collectable c = o.transform.GetComponent<Collectable>();
            if (c != null) {
                c.Collect(gameObject);
            }
        }



        flashTimer -= Time.deltaTime;
        if (flashTimer < 0) {
            // Hazards on layer 9 only kill when the immunity has run out and the player is not
            // inside a door sequence.
            if (state == State.Walking || state == State.UpElevator || state == State.DownElevator) {
                var collisions = Utils.FindCollisions(player.transform.position, new Vector2(0.1f,0.3f), 9);
                if (collisions.Length > 0) {
                    deadTimer = 2;
                    playerDead.SetActive(true);
                    player.gameObject.SetActive(false);
                    playerDead.transform.position = player.transform.position;
                    InputManager.PlaySFX(playerDeath);
                    return;
                }
            }
        }
        // While `flashTimer` is non-negative, both sprites toggle on and off in 0.05 s steps.
        playerRen.enabled = flashTimer < 0 || Utils.AlternateWithinTimer(flashTimer, 0.05f);
        gunRen.enabled = flashTimer < 0 || Utils.AlternateWithinTimer(flashTimer, 0.05f);

        var movement = InputManager.Instance.GetMovement(game.mpPlayerNo);
        var playerPos = target.WorldToCell(player.transform.position) - origin;
        var camPos = cam.transform.position;
        // The camera eases toward the player's height plus 2.6664 at 4 units per second instead of
        // snapping.
        camPos.y = Mathf.MoveTowards(camPos.y, player.transform.position.y + 2.6664f, Time.deltaTime * 4);
        cam.transform.position = camPos;
        // Keeps at least 10 floors generated above the player, so door and elevator lookups at
        // `playerFloor + 2` find data.
        while (floorDatas.Count < playerFloor + 10) {
            GenerateNextFloor();
        }
        timer += Time.deltaTime;

        bool moving = false;
        switch(state) {
            case State.Walking: {
                moving = true;

                var pos = player.transform.position;
                // Walk left
                int anim = 0;
                // A layer 6 probe a third of a unit ahead blocks walking into walls. Speed is 5
                // units per second, and the walk animation plays only while not pressed against
                // the bound.
                if (movement.x < -0.5f && Utils.FindCollisions(player.transform.position - new Vector3(0.3333f, 0, 0), new Vector2(1.0f/10.0f, 1.0f/10.0f), 6).Length <= 0) {
                    if (pos.x > leftBound.x) {
                        anim = 1;
                    }
                    pos.x = Mathf.Max(leftBound.x, pos.x - Time.deltaTime * 5);
                    player.transform.localScale = new Vector3(-1, 1, 1);
                }
                // Walk right
                if (movement.x > 0.5f && Utils.FindCollisions(player.transform.position + new Vector3(0.3333f, 0, 0), new Vector2(1.0f/10.0f, 1.0f/10.0f), 6).Length <= 0) {
                    if (pos.x < rightBound.x) {
                        anim = 1;
                    }
                    pos.x = Mathf.Min(rightBound.x, pos.x + Time.deltaTime * 5);
                    player.transform.localScale = new Vector3(1, 1, 1);
                }
                Utils.PlayAnim(anims, anim);
                player.transform.position = pos;

                // Pressing up over a door column or the elevator column starts the matching
                // transition. The comparison uses `playerPos.x`, the player's tile column relative
                // to `origin`.
                var curFloorData = floorDatas[playerFloor];

                // Enter Door
                if (movement.y > 0.5f) {
                    if (curFloorData.doorFromPos == playerPos.x) {
                        InputManager.PlaySFX(doorOpen);
                        state = State.UpInDoor;
                        timer = 0;

                        curFloorData.fromDoor.SetActive(false);

                        Utils.PlayAnim(anims, 2);
                        playerGun.SetActive(false);
                    }
                    if (curFloorData.doorToPos == playerPos.x) {
                        InputManager.PlaySFX(doorOpen);
                        state = State.DownInDoor;
                        timer = 0;

                        curFloorData.toDoor.SetActive(false);
                        
                        Utils.PlayAnim(anims, 2);
                        playerGun.SetActive(false);
                    }
                    // The elevator must currently be at this floor, within 0.666 vertically.
                    // Elevators stay wherever their last ride ended.
                    if (curFloorData.elevatorPos == playerPos.x && curFloorData.elevator != null) {
                        if (Mathf.Abs(curFloorData.elevator.transform.position.y - player.transform.position.y) < 0.666f) {
                            state = State.UpElevator;
                            curElevator = curFloorData.elevator;
                            player.transform.parent = curElevator.transform;
                            // The player is parented to the elevator so it carries them, and is
                            // snapped onto the floor's standing row a third of a unit up.
                            player.transform.position =  target.GetCellCenterWorld(new Vector3Int(playerPos.x, playerFloor*2 -1, 0) + origin) + new Vector3(0,0.333333f,0);
                            InputManager.PlaySFX(elevatorAudio);
                        }
                    }
                }
                // Go Down
                if (movement.y < -0.5f && playerFloor > 0) {
                    var prevFloorData = floorDatas[playerFloor-1];
                    if (prevFloorData.elevatorPos == playerPos.x && prevFloorData.elevator != null) {
                        if (Mathf.Abs(prevFloorData.elevator.transform.position.y - player.transform.position.y) < 0.666f) {
                            InputManager.PlaySFX(elevatorAudio);
                            state = State.DownElevator;
                            curElevator = prevFloorData.elevator;
                            player.transform.parent = curElevator.transform;
                            player.transform.position =  target.GetCellCenterWorld(new Vector3Int(playerPos.x, playerFloor*2 -1, 0) + origin) + new Vector3(0,0.333333f,0);
                        }
                    }
                }
            break;
            }
            case State.UpElevator: {
                Utils.PlayAnim(anims, 0);
                if (movement.x < -0.5f) {
                    player.transform.localScale = new Vector3(-1, 1, 1);
                }
                if (movement.x > 0.5f) {
                    player.transform.localScale = new Vector3(1, 1, 1);
                }
                moving = true;

                // Moves the ride toward the row of floor `playerFloor + 1` at 4 units per second.
                var curHeight = target.GetCellCenterWorld(origin + new Vector3Int(0, playerFloor*2 + 2, 0));
                var nextPos = curElevator.transform.position;
                nextPos.y = Mathf.MoveTowards(nextPos.y, curHeight.y, Time.deltaTime * 4);
                curElevator.transform.position = nextPos;

                // Change direction
                if (movement.y < -0.5f) {
                    // Reversing increments `playerFloor` first. That way the `DownElevator`
                    // target, `playerFloor*2 - 2`, is the row the ride started from.
                    state = State.DownElevator;
                    playerFloor++;
                    InputManager.PlaySFX(elevatorAudio);
                } else if (Mathf.Abs(nextPos.y - curHeight.y) < float.Epsilon) {
                    playerFloor++;
                    // The player is reparented back to this object so the elevator no longer
                    // carries them.
                    player.transform.parent = transform;
                    player.transform.position =  target.GetCellCenterWorld(new Vector3Int(playerPos.x, playerFloor*2 -1, 0) + origin) + new Vector3(0,1.0f/3.0f,0);
                    state = State.Walking;

                    // The elevator's children named B and A get sprites 2 and 3 when parked up,
                    // and sprites 0 and 1 when parked down.
                    curElevator.transform.Find("B").GetComponent<SpriteRenderer>().sprite = elevatorSprites[2];
                    curElevator.transform.Find("A").GetComponent<SpriteRenderer>().sprite = elevatorSprites[3];
                }
            }
            break;
            case State.DownElevator: {
                Utils.PlayAnim(anims, 0);
                if (movement.x < -0.5f) {
                    player.transform.localScale = new Vector3(-1, 1, 1);
                }
                if (movement.x > 0.5f) {
                    player.transform.localScale  = new Vector3(1, 1, 1);
                }
                moving = true;

                // Moves the ride toward the row of floor `playerFloor - 1`, which is where the
                // floor below's elevator rests when down.
                var curHeight = target.GetCellCenterWorld(origin + new Vector3Int(0, playerFloor*2 - 2, 0));
                var nextPos = curElevator.transform.position;
                nextPos.y = Mathf.MoveTowards(nextPos.y, curHeight.y, Time.deltaTime * 4);
                curElevator.transform.position = nextPos;

                // Change direction
                if (movement.y > 0.5f) {
                    state = State.UpElevator;
                    playerFloor--;
                    InputManager.PlaySFX(elevatorAudio);
                } else if (Mathf.Abs(nextPos.y - curHeight.y) < float.Epsilon) {
                    playerFloor--;
                    player.transform.parent = transform;
                    player.transform.position =  target.GetCellCenterWorld(new Vector3Int(playerPos.x, playerFloor*2 -1, 0) + origin) + new Vector3(0,1.0f/3.0f,0);
                    state = State.Walking;

                    curElevator.transform.Find("B").GetComponent<SpriteRenderer>().sprite = elevatorSprites[0];
                    curElevator.transform.Find("A").GetComponent<SpriteRenderer>().sprite = elevatorSprites[1];
                }
            }
            break;

            // Door passes run in three timed steps: 0.2 s entering, 0.4 s hidden, then 0.2 s
            // exiting before walking resumes.
            case State.UpInDoor: { 
                if (timer > 0.2f) {
                    // Reactivates the entry door that was hidden when the player stepped in, and
                    // hides the player for the wait.
                    floorDatas[playerFloor].fromDoor.SetActive(true);
                    timer = 0;
                    state = State.UpDoorWait;
                    player.gameObject.SetActive(false);
                }
            }
            break;
            case State.UpDoorWait: { 
                if (timer > 0.4f) {
                    playerFloor += 2;
                    floorDatas[playerFloor].toDoor.SetActive(false);
                    timer = 0;
                    state = State.UpOutDoor;
                    player.transform.position =  target.GetCellCenterWorld(new Vector3Int(floorDatas[playerFloor].doorToPos, playerFloor*2 -1, 0) + origin) + new Vector3(0,1.0f/3.0f,0);
                    player.gameObject.SetActive(true);
                    Utils.PlayAnim(anims, 3);
                    InputManager.PlaySFX(doorOpen);
                }
            }
            break;
            case State.UpOutDoor: { 
                if (timer > 0.2f) {
                    floorDatas[playerFloor].toDoor.SetActive(true);
                    timer = 0;
                    state = State.Walking;
                    player.gameObject.SetActive(true);
                    playerGun.SetActive(true);
                }
            }
            break;

            case State.DownInDoor: { 
                if (timer > 0.2f) {
                    floorDatas[playerFloor].toDoor.SetActive(true);
                    timer = 0;
                    state = State.DownDoorWait;
                    player.gameObject.SetActive(false);
                }
            }
            break;
            case State.DownDoorWait: { 
                if (timer > 0.4f) {
                    playerFloor -= 2;
                    floorDatas[playerFloor].fromDoor.SetActive(false);
                    timer = 0;
                    state = State.DownOutDoor;
                    player.transform.position =  target.GetCellCenterWorld(new Vector3Int(floorDatas[playerFloor].doorFromPos, playerFloor*2 -1, 0) + origin) + new Vector3(0,1.0f/3.0f,0);
                    player.gameObject.SetActive(true);
                    Utils.PlayAnim(anims, 3);
                    InputManager.PlaySFX(doorOpen);
                }
            }
            break;
            case State.DownOutDoor: { 
                if (timer > 0.2f) {
                    floorDatas[playerFloor].fromDoor.SetActive(true);
                    timer = 0;
                    state = State.Walking;
                    player.gameObject.SetActive(true);
                    playerGun.SetActive(true);
                }
            }
            break;
        }

        var button = InputManager.Instance.GetButton(game.mpPlayerNo);
        shootTimer -= Time.deltaTime;
        // Shooting is only possible while walking or riding, with a 0.2 s cooldown. The shot flies
        // at 8 units per second the way the player faces, taken from the sign of `localScale.x`.
        if (button && shootTimer <= 0 && moving) {
            var obj = Utils.Spawn(playerShot, transform, playerAim.transform.position);
            obj.GetComponent<DoorEnemyProjectile>().dir = new Vector3(8 * player.transform.localScale.x, 0, 0);
            shootTimer = 0.2f;
        }
    }
}
