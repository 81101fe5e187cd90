/*
 * Builds a level at start-up from template tilemaps, then runs the player on it. Template tilemaps
 * are cut into room-sized pieces, and Start lays down a starting strip. ProcessNextSection then
 * recursively grows horizontal corridors and vertical shafts on a grid of 20 by 15 cell rooms, and
 * SetupRoom copies the chosen pieces into the shared display and collision tilemaps. Rooms are
 * keyed as x + y * 10000, and each corridor or shaft becomes a SectionInfo whose spawned objects
 * stay inactive until the player enters it. Update steps gravity, walking and a limited number of
 * boosts in sixteen substeps, resolves collisions through CheckCast and slides the camera between
 * sections.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class BoostManSystem : MonoBehaviour
{
    public Game game;
    /// <summary>
    /// Sprite animation pairs; not read by any method here.
    /// </summary>
    public Utils.SpriteAnimPairs[] animPairs;
    /// <summary>
    /// Feeds both the blocking-sprite list built in SetupRoom and the tile-to-object replacement
    /// done by Utils.ReplaceObjects.
    /// </summary>
    public Utils.ObjectReplace[] objectReplace;
    public Tilemap target;
    public Tilemap targetAnim;
    public Tilemap targetCollision;
    public Tilemap StartingArea;
    public Sprite separator;
    /// <summary>
    /// Every entry is cut up in Start, but the generator only ever places pieces from Sections[0].
    /// </summary>
    public Section[] Sections;
    /// <summary>
    /// Passed to the display-tilemap copy and also merged with the objectReplace sprites into the
    /// list handed to both copies in SetupRoom.
    /// </summary>
    public List<Sprite> noCollisionSprites;
    /// <summary>
    /// CheckCast compares collision-tile sprites against breakableBlock and spikeBlock by reference
    /// to decide whether to break a block or kill the player.
    /// </summary>
    public Sprite breakableBlock;
    public Sprite spikeBlock;
    public Sprite blockDestroyParticleSprite;
    public Sprite playerDeadParticleSprite;
    public Transform player;
    public BoxCollider2D playerColl;
    /// <summary>
    /// Indexed by the playerState value computed in Update (0 idle, 1 airborne, 2 to 6 boost
    /// directions); only the matching entry is shown each frame.
    /// </summary>
    public GameObject[] playerStates;
    public SpriteAnimation walkAnim;
    /// <summary>
    /// Icon i is shown while i is below boostsLeft, so the number of visible icons tracks the
    /// remaining boosts.
    /// </summary>
    public GameObject[] playerBoosts;
    public AudioClip boost;
    public AudioClip enemyDestroy;
    public AudioClip doorOpen;
    public AudioClip doorClose;
    public AudioClip playerHurt;
    public AudioClip playerDeath;
    /// <summary>
    /// Created in Start and used as the parent for replaced objects and particles, so SetupRoom and
    /// CheckCast need Start to have run first.
    /// </summary>
    GameObject objectBase;

    Direction lastDir;
    Direction lastLastDir;
    /// <summary>
    /// Boosts still available before landing; refilled to maxBoosts on ground and forced to 0 while
    /// cannotBoost is running.
    /// </summary>
    int boostsLeft;
    /// <summary>
    /// Checkpoint restored on death; updated on solid ground and when a room slide finishes, paired
    /// with spawnCamPoint for the camera.
    /// </summary>
    Vector3 spawnPoint;
    Vector3 spawnCamPoint;
    /// <summary>
    /// Every section generated, in creation order, which is the order FindSectionInfo searches.
    /// </summary>
    List<SectionInfo> secInfos = new List<SectionInfo>();
    /// <summary>
    /// Pieces cut from StartingArea; piece 0 always fills room (0,0) and the rest are candidates
    /// for the optional side rooms.
    /// </summary>
    public List<Utils.SectionData> secStartingArea { get; set; }
    /// <summary>
    /// Holds one group of template tilemaps, each a strip of room pieces split by the separator
    /// sprite, plus the piece lists cut from them; H pieces build corridors and V pieces build
    /// shafts.
    /// </summary>
    [System.Serializable]
    public class Section
    {
        public Tilemap HLeftSideOpen;
        public Tilemap HLeftSideClosed;
        public Tilemap HRightSideOpen;
        public Tilemap HRightSideClosed;
        public Tilemap HMiddle;
        public Tilemap VTopSideClosed;
        public Tilemap VBottomSideClosed;
        public Tilemap VLeftSideOpen;
        public Tilemap VRightSideOpen;
        public Tilemap VBothSidesOpen;
        public Tilemap VMiddle;

        public List<Utils.SectionData> secHLeftSideOpen { get; set; }
        public List<Utils.SectionData> secHLeftSideClosed { get; set; }
        public List<Utils.SectionData> secHRightSideOpen { get; set; }
        public List<Utils.SectionData> secHRightSideClosed { get; set; }
        public List<Utils.SectionData> secHMiddle { get; set; }
        public List<Utils.SectionData> secVTopSideClosed { get; set; }
        public List<Utils.SectionData> secVBottomSideClosed { get; set; }
        public List<Utils.SectionData> secVLeftSideOpen { get; set; }
        public List<Utils.SectionData> secVRightSideOpen { get; set; }
        public List<Utils.SectionData> secVBothSidesOpen { get; set; }
        public List<Utils.SectionData> secVMiddle { get; set; }

        /// <summary>
        /// Must run before any piece list is read. Every template goes through
        /// Utils.BreakupTilemapH, and its out value is thrown away. The templates are then hidden,
        /// so only the copies placed into the target tilemaps are visible.
        /// </summary>
        public void InitSections(Sprite separator)
        {
            secHLeftSideOpen = Utils.BreakupTilemapH(HLeftSideOpen, separator, out _);
            secHLeftSideClosed = Utils.BreakupTilemapH(HLeftSideClosed, separator, out _);
            secHRightSideOpen = Utils.BreakupTilemapH(HRightSideOpen, separator, out _);
            secHRightSideClosed = Utils.BreakupTilemapH(HRightSideClosed, separator, out _);
            secHMiddle = Utils.BreakupTilemapH(HMiddle, separator, out _);
            secVTopSideClosed = Utils.BreakupTilemapH(VTopSideClosed, separator, out _);
            secVBottomSideClosed = Utils.BreakupTilemapH(VBottomSideClosed, separator, out _);
            secVLeftSideOpen = Utils.BreakupTilemapH(VLeftSideOpen, separator, out _);
            secVBothSidesOpen = Utils.BreakupTilemapH(VBothSidesOpen, separator, out _);
            secVRightSideOpen = Utils.BreakupTilemapH(VRightSideOpen, separator, out _);
            secVMiddle = Utils.BreakupTilemapH(VMiddle, separator, out _);
            HLeftSideOpen.gameObject.SetActive(false);
            HLeftSideClosed.gameObject.SetActive(false);
            HRightSideOpen.gameObject.SetActive(false);
            HRightSideClosed.gameObject.SetActive(false);
            HMiddle.gameObject.SetActive(false);
            VTopSideClosed.gameObject.SetActive(false);
            VBottomSideClosed.gameObject.SetActive(false);
            VLeftSideOpen.gameObject.SetActive(false);
            VRightSideOpen.gameObject.SetActive(false);
            VBothSidesOpen.gameObject.SetActive(false);
            VMiddle.gameObject.SetActive(false);

        }
    }
    /// <summary>
    /// Inclusive bounds of one corridor or shaft in room coordinates, plus the non-door objects
    /// spawned in its rooms; those objects are active only while it is the current section.
    /// </summary>
    public class SectionInfo
    {
        public int xMin;
        public int xMax;
        public int yMin;
        public int yMax;
        public List<GameObject> sectionObjects;
    }
    int maxBoosts = 2;

    /// <summary>
    /// Keys of reserved rooms, each stored as x + y * 10000. For example, room (3,-2) gives -19997.
    /// Sections reserve their rooms before recursing, so later branches cannot overlap them.
    /// </summary>
    List<int> usedAreas = new List<int>();
    /// <summary>
    /// Room keys placed as corridor cells; vAreas below holds shaft cells.
    /// </summary>
    List<int> hAreas = new List<int>();
    List<int> vAreas = new List<int>();
    /// <summary>
    /// Shaft rows with one side opening versus rows with none, keyed like usedAreas; these lists
    /// are only written in this code.
    /// </summary>
    List<int> vAreaSingle = new List<int>();
    List<int> vAreaNoConnect = new List<int>();
    /// <summary>
    /// Objects spawned per room key, so ClearArea can destroy the objects of one room.
    /// </summary>
    Dictionary<int, List<GameObject>> sprites = new Dictionary<int, List<GameObject>>();

    /// <summary>
    /// Left and Right ask for growth that may continue horizontally or turn into a shaft. The
    /// VertTarget values come from a shaft row and always produce a corridor on that side.
    /// </summary>
    public enum Direction
    {
        None,
        Left,
        Right,
        VertTargetLeft,
        VertTargetRight
    }

    bool hmove = true;
    float velY;
    /// <summary>
    /// Remaining boost time: set to 0.18 s when a boost starts and counted down per substep.
    /// </summary>
    float boostTimer;
    Vector3 boostDir;
    /// <summary>
    /// Grace timer set to 0.05 s on each landing contact. Boost refills and checkpoint updates need
    /// it to be positive, so they continue briefly after the player leaves an edge.
    /// </summary>
    float onGround;
    /// <summary>
    /// Counts from 1 down to 0 at 0.6666 per second, which is about 1.5 s, while the camera returns
    /// to the checkpoint.
    /// </summary>
    float deathtimer;
    Vector3 camDeathOrigin;
    /// <summary>
    /// Room slide progress from 1 down to 0 at 4 per second, which is 0.25 s.
    /// </summary>
    float roomTrans;
    /// <summary>
    /// Lerp factor for camera follow; it grows each frame and is reset to 0 during slides, so the
    /// camera eases in again afterwards.
    /// </summary>
    float camInterp;
    /// <summary>
    /// Lockout time after being hurt; boostsLeft is forced to 0 while it is positive.
    /// </summary>
    float cannotBoost;
    /// <summary>
    /// fromPos and toPos are the room coordinates the camera slides between; playFromPos and
    /// playToPos are the player's world positions for the same slide.
    /// </summary>
    Vector3Int fromPos;
    Vector3Int toPos;
    Vector3 playFromPos;
    Vector3 playToPos;
    /// <summary>
    /// Reused one-element buffer of ray origins for Utils.GetRaycast, so the checkpoint test does
    /// not allocate.
    /// </summary>
    Vector3[] checkCast = new Vector3[1];
    /// <summary>
    /// Reused buffer that receives contact results from Utils.GetCollisions in CheckCast.
    /// </summary>
    RaycastHit2D[] hits = new RaycastHit2D[16];
    /// <summary>
    /// Section the player and camera are in; its objects are the active ones.
    /// </summary>
    SectionInfo curSecInfo;
    /// <summary>
    /// Section that SetupRoom adds newly spawned objects to. Generation code saves and restores it
    /// around recursion so objects join the right section.
    /// </summary>
    SectionInfo generateSecInfo;
    /// <summary>
    /// Remaining invulnerability time. It blocks spike deaths and enemy hits, and makes the sprite
    /// flicker while above 0.15.
    /// </summary>
    float invulnerable;
    /// <summary>
    /// State carried across frames for Utils.ButtonPressedThisFrame, which receives it by
    /// reference.
    /// </summary>
    bool buttonHeld = true;
    /// <summary>
    /// startY and startX give the cell origin of room (0,0): the left edge of StartingArea's
    /// bounds, and the row reported by BreakupTilemapH.
    /// </summary>
    int startY;
    int startX;

    void Start()
    {
        objectBase = new GameObject("ObjectBase");
        objectBase.transform.parent = transform;

        // Template pieces must be cut before any room is placed.
        for (int i = 0; i < Sections.Length; i++)
        {
            Sections[i].InitSections(separator);
        }
        // Set before the first SetupRoom, because every room's cell origin is computed from startX
        // and startY.
        startX = StartingArea.cellBounds.xMin;
        secStartingArea = Utils.BreakupTilemapH(StartingArea, separator, out startY);
        StartingArea.gameObject.SetActive(false);
        target.gameObject.SetActive(true);
        targetCollision.gameObject.SetActive(true);
        // Making the starting section the collection target means objects in the starting rooms
        // join it and can be enabled below.
        SectionInfo startingSection = new SectionInfo();
        startingSection.sectionObjects = new List<GameObject>();
        generateSecInfo = startingSection;
        SetupRoom(StartingArea, secStartingArea, 0, 0, 0);
        // roomNo starts at -1, so the right-room roll excludes nothing when no left room was
        // placed. Side rooms draw from piece index 1 upward.
        int roomNo = -1;
        int leftX = -1;
        int rightX = 1;
        // Worked example: if both rolls return 0, side rooms go to -1 and 1, leftX becomes -2 and
        // rightX 2. The right cap is placed at 2 and rightX advances to 3, so the section spans
        // -2..2 and growth starts at 3 and -3.
        if (game.GetRandInt(0, 2) == 0)
        {
            roomNo = game.GetRandInt(1, secStartingArea.Count);
            SetupRoom(StartingArea, secStartingArea, roomNo, -1, 0);
            leftX--;
        }
        if (game.GetRandInt(0, 2) == 0)
        {
            roomNo = RandRangeExcluded(1, secStartingArea.Count, roomNo);
            SetupRoom(StartingArea, secStartingArea, roomNo, 1, 0);
            rightX++;
        }
        // Reserves the left cap cell now, because its piece is only placed after the left branch
        // reports whether it grew.
        UseRoom(leftX, 0);
        SpawnRoom(rightX++, 0, Sections[0].HRightSideOpen, Sections[0].secHRightSideOpen, true);
        startingSection.xMin = leftX;
        startingSection.xMax = rightX - 1;
        startingSection.yMin = 0;
        startingSection.yMax= 0;
        secInfos.Add(startingSection);
        curSecInfo = startingSection;
        // Grows to the right first, then to the left from the cell beyond the left cap.
        ProcessNextSection(rightX, 0, Direction.Right, Direction.None, 0, 0);
        bool leftOpen = ProcessNextSection(leftX - 1, 0, Direction.Left, Direction.None, 0, 0);
        // ProcessNextSection leaves generateSecInfo pointing at the last section it created, so it
        // is reset before the left cap is placed.
        generateSecInfo = startingSection;
        // The left cap is open only if a section was actually placed beyond it.
        if (leftOpen)
        {
            SpawnRoom(leftX, 0, Sections[0].HLeftSideOpen, Sections[0].secHLeftSideOpen, true);
        }
        else
        {
            SpawnRoom(leftX, 0, Sections[0].HLeftSideClosed, Sections[0].secHLeftSideClosed, true);
        }
        // SetupRoom deactivated these objects, so the starting section, which is current, enables
        // them here.
        for (int i = 0; i < curSecInfo.sectionObjects.Count; i++)
        {
            curSecInfo.sectionObjects[i].SetActive(true);
        }
        spawnPoint = player.transform.position;
        spawnCamPoint = game.cam.transform.position;
    }

    /// <summary>
    /// Grows one section from room (x,y) and returns whether anything was placed, so the caller can
    /// choose an open or closed piece on that side. It reserves its rooms first, recurses into the
    /// next section, then spawns its own pieces once the child's result is known. last is the
    /// travel direction and lastLast is the one before it.
    /// </summary>
    bool ProcessNextSection(int x, int y, Direction last, Direction lastLast, int sectionNo, int iterNo)
    {
        // Depth cap: after more than four nested calls it returns false, so the caller closes that
        // side.
        if (iterNo > 4)
        {
            return false;
        }
        bool canSpawn = true;
        int dir = 0;
        // Chooses corridor (canSpawn) or shaft. The same plain direction twice forces a shaft,
        // VertTarget forces a corridor, and otherwise a corridor needs the roll to return 0. For
        // example, if Start's Right call rolls a corridor, that corridor's child call gets Right
        // and Right and must become a shaft.
        switch(last)
        {
            case Direction.Left:
                dir = -1;
                if (lastLast == Direction.Left)
                {
                    canSpawn = false;
                }
                else
                {
                    canSpawn = game.GetRandInt(0, 3) == 0;
                }
                break;
            case Direction.Right:
                dir = 1;
                if (lastLast == Direction.Right)
                {
                    canSpawn = false;
                }
                else
                {
                    canSpawn = game.GetRandInt(0, 3) == 0;
                }
                break;
            case Direction.VertTargetLeft:
                dir = -1;
                canSpawn = true;
                break;
            case Direction.VertTargetRight:
                dir = 1;
                canSpawn = true;
                break;
        }
        // lastLast records the incoming direction before last is normalised. A corridor that came
        // from a shaft passes VertTarget here, so its child can still roll a corridor.
        lastLast = last;
        if (canSpawn)
        {
            switch(lastLast)
            {
                case Direction.Left:
                    last = Direction.Left;
                    break;
                case Direction.Right:
                    last = Direction.Right;
                    break;
                case Direction.VertTargetLeft:
                    last = Direction.Left;
                    break;
                case Direction.VertTargetRight:
                    last = Direction.Right;
                    break;
            }

            // Scans the planned cells outward. A used cell at index 3 or later shortens the
            // corridor to stop there, so width 4 with cell 3 taken becomes width 3. A used cell
            // earlier aborts before anything is reserved.
            int width = game.GetRandInt(3, 5);
            for (int i = 0; i < width; i++)
            {
                if (RoomUsed(x + i * dir, y))
                {
                    if (i >= 3)
                    {
                        width = i;
                        break;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            SectionInfo newSecInfo = new SectionInfo();
            newSecInfo.xMin = Mathf.Min(x, x + (width - 1) * dir);
            newSecInfo.xMax = Mathf.Max(x, x + (width - 1) * dir);
            newSecInfo.yMin = y;
            newSecInfo.yMax = y;
            newSecInfo.sectionObjects = new List<GameObject>();
            generateSecInfo = newSecInfo;
            secInfos.Add(newSecInfo);
            bool useDoorTop = false;
            // Reserve every corridor cell before recursing, so the child section cannot overlap
            // them.
            for (int i = 0; i < width; i++)
            {
                UseRoom(x + i * dir, y);
            }
            // Holds the piece index returned by the previous SpawnRoom, so neighbouring middle
            // rooms can exclude it.
            int middleX = -1;
            SectionInfo memory = generateSecInfo;
            // The child starts at the cell just beyond the far end. Its result decides whether the
            // far end piece is open or closed.
            bool spawnDoor = ProcessNextSection(x + width * dir, y, last, lastLast, sectionNo, iterNo + 1);
            generateSecInfo = memory;
            // Pieces are placed in travel order. The entry cell opens back toward the previous
            // section, so a rightward corridor starts with a left-open piece.
            for (int i = 0; i < width; i++)
            {
                Tilemap t = null;
                List<Utils.SectionData> shape = null;
                int uidOffset = -1;
                if (i == 0)
                {
                    if (dir > 0)
                    {
                        t = Sections[0].HLeftSideOpen;
                        shape = Sections[0].secHLeftSideOpen;
                    }
                    else
                    {
                        t = Sections[0].HRightSideOpen;
                        shape = Sections[0].secHRightSideOpen;
                    }
                }
                else if (i == width - 1)
                {
                    if (spawnDoor || useDoorTop)
                    {
                        if (dir < 0)
                        {
                            t = Sections[0].HLeftSideOpen;
                            shape = Sections[0].secHLeftSideOpen;
                        }
                        else
                        {
                            t = Sections[0].HRightSideOpen;
                            shape = Sections[0].secHRightSideOpen;
                        }
                    }
                    else
                    {
                        if (dir < 0)
                        {
                            t = Sections[0].HLeftSideClosed;
                            shape = Sections[0].secHLeftSideClosed;
                        }
                        else
                        {
                            t = Sections[0].HRightSideClosed;
                            shape = Sections[0].secHRightSideClosed;
                        }
                    }
                }
                else
                {
                    // From the second middle room on, the previous middle piece's index is
                    // excluded so two neighbours never repeat. The first middle follows the entry
                    // piece from another list, so nothing is excluded there.
                    if (i > 1)
                    {
                        uidOffset = middleX;
                    }
                    t = Sections[0].HMiddle;
                    shape = Sections[0].secHMiddle;
                }
                middleX = SpawnRoom(x + i * dir, y, t, shape, true, uidOffset);
            }
        }
        else
        {
            // Shaft path. It first extends 2 rows up or down, then adds an odd offset above and
            // below. For example, if the rolls are 0, then 1, then 0: topY = y+2+3 and botY = y-1,
            // giving rows y-1 through y+5.
            int topY = y;
            int botY = y;
            if (game.GetRandInt(0, 2) == 0)
            {
                topY += 2;
            }
            else
            {
                botY -= 2;
            }

            topY += game.GetRandInt(0, 2) * 2 + 1;
            botY -= game.GetRandInt(0, 2) * 2 + 1;
            // Any used row aborts before reservation, so a failed shaft leaves usedAreas
            // unchanged.
            for (int i = botY; i <= topY; i++)
            {
                if (RoomUsed(x, i))
                {
                    return false;
                }
            }
            // All rows are reserved before the per-row branches run, so side branches cannot grow
            // back into the shaft.
            for (int i = botY; i <= topY; i++)
            {
                UseRoom(x, i);
            }
            SectionInfo newSecInfo = new SectionInfo();
            newSecInfo.yMin = Mathf.Min(topY, botY);
            newSecInfo.yMax = Mathf.Max(topY, botY);
            newSecInfo.xMin = x;
            newSecInfo.xMax = x;
            newSecInfo.sectionObjects = new List<GameObject>();
            generateSecInfo = newSecInfo;
            secInfos.Add(newSecInfo);
            
            int middleY = -1;
            // A shaft reached while moving left sits to the left of its entrance, so its entry row
            // needs an opening on its right side.
            bool leftSide = lastLast == Direction.Left || lastLast == Direction.VertTargetLeft;
            last = leftSide ? Direction.VertTargetLeft : Direction.VertTargetRight;
            // Branch slots fall on every second row, starting one above the bottom cap.
            int nextY = botY + 1;
            for (int i = botY; i <= topY; i++)
            {
                Tilemap t = null;
                List<Utils.SectionData> shape = null;
                // Saved per row because branch calls in this row overwrite generateSecInfo.
                SectionInfo memory = generateSecInfo;
                int uidOffset = -1;
                if (i == botY)
                {
                    t = Sections[0].VBottomSideClosed;
                    shape = Sections[0].secVBottomSideClosed;
                }
                else if (i == topY)
                {
                    t = Sections[0].VTopSideClosed;
                    shape = Sections[0].secVTopSideClosed;
                }
                else if (i == y)
                {
                    if (i == nextY)
                    {
                        nextY += 2;
                    }
                    if (leftSide)
                    {
                        t = Sections[0].VRightSideOpen;
                        shape = Sections[0].secVRightSideOpen;
                        vAreaSingle.Add(x + i * 10000);
                    }
                    else
                    {
                        t = Sections[0].VLeftSideOpen;
                        shape = Sections[0].secVLeftSideOpen;
                        vAreaSingle.Add(x + i * 10000);
                    }
                }
                else if (i == nextY)
                {
                    int connect = 0;
                    if (game.GetRandInt(0, 2) == 0)
                    {
                        last = Direction.VertTargetLeft;
                        if (ProcessNextSection(x - 1, i, last, lastLast, sectionNo, iterNo + 1))
                        {
                            connect = -1;
                        }
                        else
                        {
                            last = Direction.VertTargetRight;
                            if (ProcessNextSection(x + 1, i, last, lastLast, sectionNo, iterNo + 1))
                            {
                                connect = 1;
                            }
                            else
                            {
                                Debug.Log("Fail: " + x.ToString() + " " + i.ToString());
                            }
                        }
                    }
                    else
                    {
                        last = Direction.VertTargetRight;
                        if (ProcessNextSection(x + 1, i, last, lastLast, sectionNo, iterNo + 1))
                        {
                            connect = 1;
                        }
                        else
                        {
                            last = Direction.VertTargetLeft;
                            if (ProcessNextSection(x - 1, i, last, lastLast, sectionNo, iterNo + 1))
                            {
                                connect = -1;
                            }
                            else
                            {
                                Debug.Log("Fail: " + x.ToString() + " " + i.ToString());
                            }
                        }
                    }
                    // Chooses the row piece from connect: a left-open piece for -1, a right-open
                    // piece for 1, and a closed middle piece for 0.
                    switch (connect)
                    {
                        case 0:
                            t = Sections[0].VMiddle;
                            shape = Sections[0].secVMiddle;
                            vAreaNoConnect.Add(x + i * 10000);
                            break;
                        case 1:
                            t = Sections[0].VRightSideOpen;
                            shape = Sections[0].secVRightSideOpen;
                            vAreaSingle.Add(x + i * 10000);
                            break;
                        case -1:
                            t = Sections[0].VLeftSideOpen;
                            shape = Sections[0].secVLeftSideOpen;
                            vAreaSingle.Add(x + i * 10000);
                            break;
                    }
                    nextY += 2;
                }
                else
                {
                    // Plain middle rows exclude the index returned for the row below, except the
                    // row just above the bottom cap.
                    if (i > botY + 1)
                    {
                        uidOffset = middleY;
                    }
                    t = Sections[0].VMiddle;
                    shape = Sections[0].secVMiddle;
                    vAreaNoConnect.Add(x + i * 10000);
                }
                // Restored just before spawning, so this row's objects go to the shaft and not to
                // a branch created above.
                generateSecInfo = memory;
                middleY = SpawnRoom(x, i, t, shape, false, uidOffset);
            }

        }
        return true;
    }

    /// <summary>
    /// Empties one room: nulls its 20 by 15 cells in both tilemaps and destroys the objects
    /// recorded under its key. The vertical origin is two rows above SetupRoom's origin. Already
    /// destroyed entries are skipped, and usedAreas is left unchanged.
    /// </summary>
    void ClearArea(int xa, int ya)
    {
        int startXX = (xa * 20) + startX;
        int startYY = (ya * 15) + startY + 2;
        
        for (int i = 0; i < 20; i++)
        {
            for (int j = 0; j < 15; j++)
            {
                targetCollision.SetTile(new Vector3Int(startXX + i, startYY + j, 0), null);
                target.SetTile(new Vector3Int(startXX + i, startYY + j, 0), null);
            }
        }
        int uid = xa + ya * 10000;
        if (sprites.ContainsKey(uid))
        {
            for (int i = 0; i < sprites[uid].Count; i++)
            {
                if (sprites[uid][i] != null)
                {
                    Destroy(sprites[uid][i]);
                }
            }
            sprites.Remove(uid);
        }
    }

    /// <summary>
    /// Records the room key in hAreas or vAreas, then places a random piece from sec. The default
    /// excludeRoom of -1 excludes no valid index. Returns the chosen index so the next neighbour
    /// can avoid repeating it.
    /// </summary>
    int SpawnRoom(int x, int y, Tilemap tm, List<Utils.SectionData> sec, bool isHArea, int excludeRoom = -1)
    {
        if (isHArea)
        {
            hAreas.Add(x + y * 10000);
        }
        else
        {
            vAreas.Add(x + y * 10000);
        }
        int roomNo = RandRangeExcluded(0, sec.Count, excludeRoom);
        SetupRoom(tm, sec, roomNo, x, y);
        return roomNo;
    }

    /// <summary>
    /// Rerolls until the result differs from excluded. The range must contain another value, or the
    /// loop never ends, as with a one-piece list and excluded 0.
    /// </summary>
    int RandRangeExcluded(int start, int end, int excluded)
    {
        int ret = game.GetRandInt(start, end);
        while (ret == excluded)
        {
            ret = game.GetRandInt(start, end);
        }
        return ret;
    }

    /// <summary>
    /// Linear search of the reserved room keys.
    /// </summary>
    bool RoomUsed(int x, int y)
    {
        return usedAreas.Contains(x + y * 10000);
    }

    /// <summary>
    /// Adds the key only once, so reserving a room twice is harmless.
    /// </summary>
    void UseRoom(int x, int y)
    {
        if (!usedAreas.Contains(x + y * 10000))
        {
            usedAreas.Add(x + y * 10000);
        }
    }
    /// <summary>
    /// World position of a room's origin cell plus a fixed offset. Update uses it as the camera
    /// target for that room and for section edge limits.
    /// </summary>
    public Vector3 GetRoomPosition(int x, int y)
    {
        int startXX = (x * 20) + startX;
        int startYY = (y * 15) + startY;
        return target.GetCellCenterWorld(new Vector3Int(startXX, startYY)) + new Vector3(6.6666f, 5.99994f, 0) + new Vector3(-0.33333f, 0, 0);
    }
    /// <summary>
    /// Inverse mapping from world position to room. Floor keeps negatives correct: a cell one left
    /// of startX gives -1/20, which floors to room -1, where truncation would give 0.
    /// </summary>
    public Vector3Int GetRoomPosition(Vector3 pos)
    {
        var cellPos = target.WorldToCell(pos);
        return new Vector3Int(Mathf.FloorToInt((cellPos.x - startX) / 20f), Mathf.FloorToInt((cellPos.y - startY) / 15f), 0);
    }

    /// <summary>
    /// Places piece roomNo at room (roomX, roomY) and marks the room used itself. The piece is
    /// copied into the collision tilemap and then the display tilemap with different sprite lists.
    /// Object tiles are replaced by objects under objectBase, and the new list overwrites any
    /// earlier entry for the key without destroying the old objects. Objects whose name lacks
    /// "Door" join generateSecInfo and start inactive; doors stay active.
    /// </summary>
    void SetupRoom(Tilemap source, List<Utils.SectionData> section, int roomNo, int roomX, int roomY)
    {
        int startXX = (roomX * 20) + startX;
        int startYY = (roomY * 15) + startY;

        int uid = roomX + roomY * 10000;
        if (!usedAreas.Contains(uid))
        {
            usedAreas.Add(uid);
        }
        List<Sprite> blockingSprites = Utils.GetSpriteList(objectReplace);
        List<Sprite> allBlockingSprites = new List<Sprite>();
        allBlockingSprites.AddRange(blockingSprites);
        allBlockingSprites.AddRange(noCollisionSprites);
        Utils.CopyTilemapH(source, section, roomNo, targetCollision, startXX, startYY, null, allBlockingSprites, true);
        Utils.CopyTilemapH(source, section, roomNo, target, startXX, startYY, noCollisionSprites, allBlockingSprites, true);
        List<GameObject> spawnedObjects = Utils.ReplaceObjects(source, target, section, roomNo, objectReplace, startXX, startYY, objectBase.transform, blockingSprites);
        if (sprites.ContainsKey(uid))
        {
            sprites.Remove(uid);
        }
        sprites.Add(uid, spawnedObjects);
        if (generateSecInfo != null)
        {
            for (int i = 0; i < spawnedObjects.Count; i++)
            {
                if (!spawnedObjects[i].name.Contains("Door"))
                {
                    generateSecInfo.sectionObjects.Add(spawnedObjects[i]);
                    spawnedObjects[i].SetActive(false);
                }
            }
        }
    }
    /// <summary>
    /// Runs one frame. A death countdown or room slide can use up the whole frame. Otherwise it
    /// runs sixteen physics substeps, then camera and section switching, the boost display, sprite
    /// visibility, and collectable and enemy overlaps.
    /// </summary>
    void Update()
    {
        //move player or section
        Vector2 move = InputManager.Instance.GetMovement(game.mpPlayerNo);
        // Gravity is -19.6 units per second squared; walking speed is 5 and boost speed 30 units
        // per second.
        float gravity = -98.0f / 5.0f;
        float xspeed = (5.0f);
        float boostSpeed = 30.0f;
        // Read once per frame but checked in every substep. The first substep that starts a boost
        // sets boostTimer, so later substeps take the boost branch and one press gives one boost.
        bool keyState = Utils.ButtonPressedThisFrame(game.mpPlayerNo, ref buttonHeld);
        int playerState = 0;
        // During death the method returns before invulnerable is decremented. The camera eases
        // from the death spot back to the checkpoint view. At the end the player respawns with
        // boosts full and still holds the 2 s invulnerability set in PlayerDead.
        if (deathtimer > 0.0f)
        {
            deathtimer -= Time.deltaTime * 0.6666f;
            game.cam.transform.position = Vector3.Lerp(camDeathOrigin, spawnCamPoint, 1.0f - deathtimer);
            if (deathtimer < 0)
            {
                player.transform.position = spawnPoint;
                player.gameObject.SetActive(true);
                velY = 0;
                boostTimer = 0;
                boostsLeft = maxBoosts;
            }
            return;
        }
        if (invulnerable > 0)
        {
            invulnerable -= Time.deltaTime;
        }

        // Room slide: only camera x moves, the player glides toward playToPos, and boosts are
        // refilled. When it ends, the checkpoint moves to the entry point and the new section's
        // objects are enabled; curSecInfo was already switched when the slide began.
        if (roomTrans > 0)
        {
            roomTrans -= Time.deltaTime * 4.0f;
            Vector3 transFromPos = GetRoomPosition(fromPos.x, fromPos.y);
            Vector3 transToPos = GetRoomPosition(toPos.x, toPos.y);
            Vector3 vCam = game.cam.transform.position;
            vCam.x = Mathf.Lerp(transFromPos.x, transToPos.x, 1.0f - roomTrans);
            game.cam.transform.position = vCam;
            player.transform.position = Vector3.Lerp(playFromPos, playToPos, 1.0f - roomTrans);
            boostTimer = 0;
            camInterp = 0;
            boostsLeft = maxBoosts;
            if (roomTrans <= 0)
            {
                spawnPoint = player.transform.position;
                spawnCamPoint = game.cam.transform.position;
                for (int i = 0; i < curSecInfo.sectionObjects.Count; i++)
                {
                    if (curSecInfo.sectionObjects[i] != null)
                    {
                        curSecInfo.sectionObjects[i].SetActive(true);
                    }
                }
            }
            return;
        }
        //physics checks
        float delta = Time.deltaTime * (1.0f/16.0f);
        // Sixteen substeps keep each step small for the collision casts. At 60 frames per second a
        // boost moves about 30 * 0.0167 / 16 ≈ 0.031 units per substep.
        for (int i = 0; i < 16; i++)
        {
            // A boost suspends gravity and zeroes velY. When it runs out the player gets 0.15 s of
            // invulnerability, which falls in the non-flickering band below.
            if (boostTimer > 0)
            {
                boostTimer -= delta;
                if (boostTimer <= 0)
                {
                    invulnerable = 0.15f;
                }
                player.transform.position += boostDir * boostSpeed * delta;
                velY = 0;
                // Boost pose: diagonal or sideways poses 3, 4 and 5 when x is significant,
                // straight up 2 and straight down 6. Facing follows the sign of x.
                if (Mathf.Abs(boostDir.x) > 0.1f)
                {
                    if (boostDir.x < -0.1f)
                    {
                        player.transform.localScale = new Vector3(-1, 1, 1);
                    }
                    if (boostDir.x > 0.1f)
                    {
                        player.transform.localScale = new Vector3(1, 1, 1);
                    }
                    if (boostDir.y > 0.1f)
                    {
                        playerState = 3;
                    }
                    else if (boostDir.y < -0.1f)
                    {
                        playerState = 5;
                    }
                    else
                    {
                        playerState = 4;
                    }
                }
                else
                {
                    if (boostDir.y > 0.1f)
                    {
                        playerState = 2;
                    }
                    else if (boostDir.y < -0.1f)
                    {
                        playerState = 6;
                    }
                }
            }
            else
            {
                velY += gravity * delta;
                // Caps fall speed at 20 units per second.
                if (velY < -20)
                {
                    velY = -20;
                }
                player.transform.position += new Vector3(0, velY * delta + 0.5f * gravity * delta * delta, 0);
                if (move.x > 0.5f)
                {
                    player.transform.position += new Vector3(xspeed * delta, 0.0f, 0.0f);
                    player.transform.localScale = new Vector3(1, 1, 1);
                    walkAnim.enabled = true;

                }
                else if (move.x < -0.5f)
                {
                    player.transform.position += new Vector3(-xspeed* delta, 0.0f, 0.0f);
                    player.transform.localScale = new Vector3(-1, 1, 1);
                    walkAnim.enabled = true;
                }
                else
                {
                    walkAnim.enabled = false;
                }
                //boost begin
                if (keyState && boostsLeft > 0)
                {
                    InputManager.PlayNoiseSFX(boost);
                    boostTimer = 0.18f;
                    Vector3 tmpNormalize = move;
                    tmpNormalize.y *= 1.5f;
                    boostDir = tmpNormalize.normalized;
                    if (boostDir.magnitude < 0.1f)
                    {
                        boostDir = new Vector3(0, 1, 0).normalized;
                    }
                    boostsLeft--;
                }
                //falling or idle
                if (onGround > 0)
                {
                    playerState = 0;
                }
                else
                {
                    playerState = 1;
                }
            }
            // Boosts refill only on ground, outside a boost and outside the hurt lockout. onGround
            // counts down, so the refill stops 0.05 s after the last ground contact.
            if (onGround > 0)
            {
                if (boostTimer <= 0 && cannotBoost <= 0)
                {
                    boostsLeft = maxBoosts;
                }
                onGround -= delta;
            }
            if (cannotBoost > 0)
            {
                cannotBoost -= delta;
                boostsLeft = 0;
            }
            // Four casts push the player out of overlaps; a negative distance is the overlap
            // depth. The downward cast lands the player only while velY is below 0.5, so rising
            // through a surface does not snap to it. A landing also sets onGround.
            float availDistance = CheckCast(new Vector3(0, -0.66666f, 0), player.transform, playerColl, 64);
            if ((availDistance < 0) && (velY < 0.5f))
            {
                velY = 0;
                player.transform.position += new Vector3(0, -availDistance, 0);
                onGround = 0.05f;
            }
            availDistance = CheckCast(new Vector3(0, 0.6666f, 0), player.transform, playerColl, 64);
            if ((availDistance < 0))
            {
                player.transform.position += new Vector3(0, availDistance, 0);
            }
            availDistance = CheckCast(new Vector3(0.6666f, 0, 0), player.transform, playerColl, 64);
            if (availDistance < 0)
            {
                player.transform.position += new Vector3(availDistance, 0, 0);
            }
            availDistance = CheckCast(new Vector3(-0.6666f, 0, 0), player.transform, playerColl, 64);
            if (availDistance < 0)
            {
                player.transform.position += new Vector3(-availDistance, 0, 0);
            }
            //spawn check

            if (deathtimer <= 0 && onGround > 0)
            {
                checkCast[0] = player.transform.position + new Vector3(0.3333f, 0, 0);
                if (Utils.GetRaycast(checkCast, new Vector3(0, -1), 64) < 0.5f)
                {
                    checkCast[0] = player.transform.position - new Vector3(0.3333f, 0, 0);
                    if (Utils.GetRaycast(checkCast, new Vector3(0, -1), 64) < 0.5f)
                    {
                        spawnPoint = player.transform.position;
                        spawnCamPoint = game.cam.transform.position;
                    }
                }
            }
        }
        //camera follow check
        if (hmove)
        {
            float screenHalfX = 5.3328f;
            float moveScreenX = 2.66664f;
            Vector3 camFollow = game.cam.transform.position;
            // Sections wider than one column scroll horizontally: the camera x is clamped between
            // the first and last room and y is locked to the row.
            if (curSecInfo.xMin != curSecInfo.xMax)
            {
                Vector3 minXPixel = GetRoomPosition(curSecInfo.xMin, curSecInfo.yMin);
                Vector3 maxXPixel = GetRoomPosition(curSecInfo.xMax, curSecInfo.yMin);
                camFollow.x = Mathf.Clamp(player.transform.position.x, minXPixel.x, maxXPixel.x);
                camFollow.y = minXPixel.y;
                
                Vector3 playerPos = player.transform.position;
                SectionInfo newSection =  null;

                // Walking more than screenHalfX past the first or last room asks for the
                // neighbouring section on that row. It also sets up a slide that carries the
                // player a further moveScreenX.
                if (playerPos.x < minXPixel.x - screenHalfX)
                {
                    newSection = FindSectionInfo(curSecInfo.xMin - 1, curSecInfo.yMin);
                    fromPos = new Vector3Int(curSecInfo.xMin, curSecInfo.yMin, 0);
                    toPos = new Vector3Int(curSecInfo.xMin - 1, curSecInfo.yMin, 0);
                    playFromPos = player.transform.position;
                    playToPos = player.transform.position - new Vector3(moveScreenX, 0, 0);
                }
                if (playerPos.x > maxXPixel.x + screenHalfX)
                {
                    newSection = FindSectionInfo(curSecInfo.xMax + 1, curSecInfo.yMin);
                    fromPos = new Vector3Int(curSecInfo.xMax, curSecInfo.yMin, 0);
                    toPos = new Vector3Int(curSecInfo.xMax + 1, curSecInfo.yMin, 0);
                    playFromPos = player.transform.position;
                    playToPos = player.transform.position + new Vector3(moveScreenX, 0, 0);
                }
                // The player is clamped to the exit line, so a side with no neighbouring section
                // acts as a wall.
                playerPos.x = Mathf.Clamp(playerPos.x, minXPixel.x - screenHalfX, maxXPixel.x + screenHalfX);
                player.transform.position = playerPos;
                
                // Starting a slide hides the current section's objects and switches curSecInfo;
                // the new section's objects are shown when the slide ends.
                if (newSection != null)
                {
                    roomTrans = 1;
                    for (int i = 0; i < curSecInfo.sectionObjects.Count; i++)
                    {
                        if (curSecInfo.sectionObjects[i] != null)
                        {
                            curSecInfo.sectionObjects[i].SetActive(false);
                        }
                    }
                    curSecInfo = newSection;
                }
            }
            else
            {
                // Single-column sections (shafts) scroll vertically, with the camera y clamped
                // between the bottom and top rooms.
                Vector3 minYPixel = GetRoomPosition(curSecInfo.xMin, curSecInfo.yMin);
                Vector3 maxYPixel = GetRoomPosition(curSecInfo.xMin, curSecInfo.yMax);
                camFollow.y = Mathf.Clamp(player.transform.position.y, minYPixel.y, maxYPixel.y);
                camFollow.x = minYPixel.x;

                Vector3 playerPos = player.transform.position;
                SectionInfo newSection = null;
                // The player's current row picks which neighbouring section a side exit leads to,
                // since a shaft has exits on several rows.
                Vector3Int curPos = GetRoomPosition(player.transform.position);
                if (playerPos.x < minYPixel.x - screenHalfX)
                {
                    newSection = FindSectionInfo(curSecInfo.xMin - 1, curPos.y);
                    fromPos = new Vector3Int(curSecInfo.xMin, curPos.y, 0);
                    toPos = new Vector3Int(curSecInfo.xMin - 1, curPos.y, 0);
                    playFromPos = player.transform.position;
                    playToPos = player.transform.position - new Vector3(moveScreenX, 0, 0);
                }
                if (playerPos.x > maxYPixel.x + screenHalfX)
                {
                    newSection = FindSectionInfo(curSecInfo.xMax + 1, curPos.y);
                    fromPos = new Vector3Int(curSecInfo.xMax, curPos.y, 0);
                    toPos = new Vector3Int(curSecInfo.xMax + 1, curPos.y, 0);
                    playFromPos = player.transform.position;
                    playToPos = player.transform.position + new Vector3(moveScreenX, 0, 0);
                }
                playerPos.x = Mathf.Clamp(playerPos.x, minYPixel.x - screenHalfX, maxYPixel.x + screenHalfX);
                player.transform.position = playerPos;
                
                if (newSection != null)
                {
                    roomTrans = 1;
                    for (int i = 0; i < curSecInfo.sectionObjects.Count; i++)
                    {
                        if (curSecInfo.sectionObjects[i] != null)
                        {
                            curSecInfo.sectionObjects[i].SetActive(false);
                        }
                    }
                    curSecInfo = newSection;
                }
            }
            // delta is a sixteenth of the frame time, so camInterp grows by deltaTime/8 per frame.
            // Vector3.Lerp caps the factor at 1, so the camera ends up locked to its target.
            camInterp += delta * 2.0f;
            game.cam.transform.position = Vector3.Lerp(game.cam.transform.position, camFollow, camInterp);
        }

        //score
        for (int i = 0; i < playerBoosts.Length; i++)
        {
            playerBoosts[i].SetActive(i < boostsLeft);
        }

        //invulnerability
        bool invFlicker = Utils.AlternateWithinTimer(invulnerable, 0.05f);
        if (invulnerable <= 0.15f)
        {
            invFlicker = true;
        }
        for (int i = 0; i < playerStates.Length; i++)
        {
            playerStates[i].SetActive(i == playerState && invFlicker);
        }

        //collectable check
        Collider2D[] colls = Physics2D.OverlapBoxAll(player.transform.position, new Vector2(0.4f, 0.4f), 0, 128);
        foreach (Collider2D coll in colls)
        {
            Collectable playerCollectable = coll.gameObject.GetComponent<Collectable>();
            if (playerCollectable != null)
            {
                playerCollectable.Collect(gameObject);
            }
        }

        // While boosting, a wider box hurts enemies whose component sits on the collider's object
        // or its parent.
        if (boostTimer > 0)
        {
            colls = Physics2D.OverlapBoxAll(player.transform.position, new Vector2(0.6f, 0.6f), 0, 512);
            foreach (Collider2D coll in colls)
            {
                BoostManEnemy playerEnemy = coll.gameObject.GetComponent<BoostManEnemy>();
                if (playerEnemy != null)
                {
                    playerEnemy.Hurt();
                }
                playerEnemy = coll.transform.parent.gameObject.GetComponent<BoostManEnemy>();
                if (playerEnemy != null)
                {
                    playerEnemy.Hurt();
                }
            } 
        }
        else if (invulnerable <= 0)
        {
            colls = Physics2D.OverlapBoxAll(player.transform.position, new Vector2(0.4f, 0.4f), 0, 512);
            foreach (Collider2D coll in colls)
            {
                BoostManEnemy playerEnemy = coll.gameObject.GetComponent<BoostManEnemy>();
                if (playerEnemy != null)
                {
                    PlayerHurt();
                }
                playerEnemy = coll.transform.parent.gameObject.GetComponent<BoostManEnemy>();
                if (playerEnemy != null)
                {
                    PlayerHurt();
                }
            }
        }
    }

    /// <summary>
    /// Returns Utils.GetDist's result so the caller can push the player out. When it is negative,
    /// each contact is sampled 0.1 units further along dir so a point on a tile edge maps to the
    /// tile inside. A breakable block is removed from the collision tilemap only during a boost,
    /// and the negative distance is still returned for this substep. A spike kills unless
    /// invulnerable.
    /// </summary>
    public float CheckCast(Vector3 dir, Transform t, BoxCollider2D coll, int layerMask, int iterations = 2)
    {
        int numHits = 0;
        float availDistance = Utils.GetDist(dir, t, coll, layerMask, iterations);
        if (availDistance < 0)
        {
            Utils.GetCollisions(dir, t, coll, layerMask, hits, out numHits, 2);

            for (int i = 0; i < numHits; i++)
            {
                //break blocks if possible (if part of breakable block sprite)
                Vector3Int collPos = targetCollision.WorldToCell(new Vector3(hits[i].point.x, hits[i].point.y) + dir * 0.1f);
                Tile collTile = targetCollision.GetTile<Tile>(collPos);
                if (collTile != null && collTile.sprite == breakableBlock && boostTimer > 0)
                {
                    targetCollision.SetTile(collPos, null);
                    Utils.SpawnParticles(blockDestroyParticleSprite, objectBase.transform, targetCollision.GetCellCenterWorld(collPos), 2, 10);
                    InputManager.PlayNoiseSFX(enemyDestroy);
                }
                if (collTile != null && collTile.sprite == spikeBlock && invulnerable <= 0)
                {
                    PlayerDead();
                }
            }
        }
        return availDistance;
    }
    /// <summary>
    /// Hides the player and starts the death countdown. The 2 s invulnerability stops further spike
    /// hits in the same frame from calling this again, and it lasts past respawn because Update
    /// does not decrement it while deathtimer runs.
    /// </summary>
    void PlayerDead()
    {
        Utils.SpawnParticles(playerDeadParticleSprite, objectBase.transform, player.transform.position, 5, 10);
        InputManager.PlaySFX(playerDeath);
        deathtimer = 1.0f;
        invulnerable = 2.0f;
        camDeathOrigin = game.cam.transform.position;
        player.gameObject.SetActive(false);
    }
    /// <summary>
    /// There is no health value. A hit gives 2 s of invulnerability and a 1.5 s boost lockout, and
    /// the guard makes further calls in the same frame do nothing.
    /// </summary>
    void PlayerHurt()
    {
        if (invulnerable <= 0)
        {
            InputManager.PlaySFX(playerHurt);
            invulnerable = 2.0f;
            cannotBoost = 1.5f;
            boostsLeft = 0;
            camDeathOrigin = game.cam.transform.position;
        }
    }    
    
    /// <summary>
    /// Returns the first section, in creation order, whose inclusive bounds contain room (x,y), or
    /// null; Update treats null as having no exit on that side.
    /// </summary>
    SectionInfo FindSectionInfo(int x, int y)
    {
        for(int i = 0; i < secInfos.Count; i++)
        {
            SectionInfo si = secInfos[i];

            if (x >= si.xMin && x <= si.xMax)
            {
                if (y >= si.yMin && y <= si.yMax)
                {
                    return si;
                }
            }

        }
        return null;
    }
}
