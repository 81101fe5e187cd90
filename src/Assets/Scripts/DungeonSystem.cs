/*
 * Builds a dungeon one room at a time by copying room-sized column sections of a source tilemap
 * into shared target tilemaps, following a separate layout tilemap whose non-empty cells are
 * rooms. SetupMap resets all state, splits the source tilemaps into sections, picks a random start
 * cell among the mapStart sprites and builds the first room. CheckRoom then flood-fills the
 * layout, giving each reachable cell a section number that differs from its orthogonal neighbours.
 * MoveRoom steps to a neighbouring cell, hides the old room's objects and either reactivates a
 * visited room or builds a new one through SetupRoom. Update slides the camera, opens doors once
 * no layer-9 objects remain, culls stray projectiles and, in arcade mode, opens the gem-gated
 * door.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

#pragma warning disable CS0414 // The private field is assigned but its value is never used

public class DungeonSystem : MonoBehaviour
{


    public Game game;
    public Tilemap[] sources;
    public Tilemap[] bosssources;
    public Tilemap target;
    public Tilemap targetCollision;
    public Tilemap map;
    public Sprite separator;
    public Sprite[] ground1Sprites;
    public Sprite[] ground2Sprites;
    public Sprite[] doorSprites;
    public GameObject[] doors;
    public Sprite mapStart;
    public Sprite mapEnd;
    public GameObject objectBase;
    public GameObject heartObject;
    public Score gemCounterArcade;
    public Camera cam;
    public DungeonPlayer player;
    public Utils.ObjectReplace[] objectReplace;
    public TilemapDifficultyGen[] difficultyGens;
    public AudioClip DoorsCloseOrOpen;
    public AudioClip PlayerinDangerArcade;
    /// <summary>
    /// Filled by BreakupTilemapH through its out parameter; it is the source column that lines up
    /// with the first room, and InstantiateDoor measures room offsets from it.
    /// </summary>
    int startX = 0;
    public List<Sprite> collisionSprites;
    List<Utils.SectionData> sections;
    List<Utils.SectionData> sectionsBoss;
    List<Utils.SpriteLocations> mapLoc;
    List<Utils.SpriteLocations> mapEndLoc;
    GameObject[] instDoor;
    /// <summary>
    /// Ids (mapX + mapY * 10000) of rooms already built, so returning to one reuses its objects
    /// instead of copying tiles again.
    /// </summary>
    List<int> existingRooms = new List<int>();
    Dictionary<int, List<GameObject>> roomObjects = new Dictionary<int, List<GameObject>>();
    List<GameObject> projectiles = new List<GameObject>();
    /// <summary>
    /// Section index for each layout cell, keyed by x + y * 100; for example cell (3, 2) uses key
    /// 203.
    /// </summary>
    Dictionary<int, int> roomNumbers = new Dictionary<int, int>();
    /// <summary>
    /// One slot per door: 0 is the layout cell above (mapY + 1), 1 below, 2 left and 3 right.
    /// </summary>
    public bool[] hasDoor { get; set; }
    /// <summary>
    /// Target-tilemap cell where the current room's section starts; it moves by 20 columns or 14
    /// rows per room step.
    /// </summary>
    int x;
    int y;
    int mapNo;
    /// <summary>
    /// Current cell in the layout tilemap.
    /// </summary>
    int mapX;
    int mapY;
    /// <summary>
    /// Counts rooms built since SetupMap; while it is 0, SetupRoom uses section 0 instead of a
    /// number from roomNumbers.
    /// </summary>
    int roomIdx;
    int roomRandIdx;
    bool isLockedRoom = false;
    bool isBossRoom = false;
    bool isPreBossRoom = false;
    /// <summary>
    /// Countdown of newly built rooms with enemies until the next one is locked; it is then
    /// reloaded from numBetweenLockedRoom.
    /// </summary>
    int numBeforeLockedRoom;
    int numBetweenLockedRoom;
    /// <summary>
    /// Rooms built since the last heart spawned; SpawnGem only offers a heart after enough of them.
    /// </summary>
    int roomWithoutHeart = 0;
    Sprite ground1;
    Sprite ground2;
    public int numGems { get; set; }
    Tilemap source;
    Tilemap bosssource;

    GeneralArcade.SetupGamePackage package;
    SpriteRenderer preBossDoorSpr;
    GameObject preBossDoorCounter;
    bool containsEnemy = false;
    List<GameObject> objectList;
    List<GameObject> doorList;
    List<GameObject> allDoorList;
    private void Start()
    {
        // In arcade mode the map is built later by SetupArcadeGame, which gets its level index
        // from the package.
        if (!MainGameSystem.isArcadeMode)
        {
            int subNo = game.subGameNo;
            SetupMap(subNo);
        }
    }

    /// <summary>
    /// Keeps the package because Update and SetupRoom read param1 from it as the number of gems
    /// that opens the pre-boss door.
    /// </summary>
    public void SetupArcadeGame(GeneralArcade.SetupGamePackage package)
    {
        this.package = package;
        numGems = 0;
        roomWithoutHeart = 0;
        game.SetSubgame(package.levelIdx);
        SetupMap(package.levelIdx);

        // The player reference is replaced only after the map exists, so code run inside SetupMap
        // still sees the previous player.
        player = package.player.GetComponent<DungeonPlayer>();
    }

    /// <summary>
    /// subNo indexes the parallel arrays sources, bosssources, ground1Sprites and ground2Sprites,
    /// and difficultyGens when that array is not empty, so each must have an entry for it. Every
    /// counter, flag and object spawned by an earlier map is cleared first so the method can be
    /// called again for a new level.
    /// </summary>
    void SetupMap(int subNo)
    {
        x = 0;
        y = 0;
        mapNo = 0;
        mapX = 0;
        mapY = 0;
        roomIdx = 0;
        roomRandIdx = 0;
        isLockedRoom = false;
        isPreBossRoom = false;
        numBeforeLockedRoom = 0;
        numBetweenLockedRoom = 0;
        startX = 0;
        roomTransition = false;
        roomTrans = 0;
        existingRooms = new List<int>();
        isBossRoom = false;

        if (gemCounterArcade!=null) gemCounterArcade.gameObject.SetActive(false);
        if (projectiles != null)
        {
            foreach (GameObject go in projectiles) if (go != null) Destroy(go);
        }
        projectiles = new List<GameObject>();
        roomNumbers = new Dictionary<int, int>();
        if (allDoorList != null)
        {
            foreach (GameObject go in allDoorList) Destroy(go.gameObject);
        }
        allDoorList = new List<GameObject>();

        targetCollision.ClearAllTiles();
        target.ClearAllTiles();
        if (allDoorList != null)
        {
            foreach (GameObject go in allDoorList) Destroy(go.gameObject);
        }
        if (roomObjects != null)
        {
            foreach (KeyValuePair<int, List<GameObject>> pair in roomObjects)
            {
                foreach (GameObject go in pair.Value)
                {
                    Destroy(go);
                }
            }
        }
        roomObjects = new Dictionary<int, List<GameObject>>();

        source = sources[subNo];
        bosssource = bosssources[subNo];
        ground1 = ground1Sprites[subNo];
        ground2 = ground2Sprites[subNo];
        if (difficultyGens.Length>0 && difficultyGens[subNo]!=null)
        {
            difficultyGens[subNo].Generate();
        }
        // The source tilemaps and the layout are only read from; they are hidden so that only the
        // copied rooms in target and targetCollision are seen.
        source.gameObject.SetActive(false);
        if (bosssource!=null) bosssource.gameObject.SetActive(false);
        map.gameObject.SetActive(false);
        target.gameObject.SetActive(true);
        targetCollision.gameObject.SetActive(true);
        // The boss tilemap is split with the same separator; its call also overwrites startX.
        sections = Utils.BreakupTilemapH(source, separator, out startX);
        if (bosssource != null) sectionsBoss = Utils.BreakupTilemapH(bosssource, separator, out startX);
        mapLoc = Utils.FindSprites(map, mapStart);
        mapEndLoc = Utils.FindSprites(map, mapEnd);
        numBeforeLockedRoom = game.GetRandInt(3, 6,-1);
        numBetweenLockedRoom = game.GetRandInt(4, 6, -1);
        Debug.Log(mapLoc.Count);
        x = startX;
        y = source.cellBounds.yMin;
        // The start cell is drawn at random from all cells holding the mapStart sprite.
        mapNo = game.GetRandInt(0, mapLoc.Count,-1);
        mapX = mapLoc[mapNo].x;
        mapY = mapLoc[mapNo].y;
        // Door prefabs act as templates: InstantiateDoor clones them at an offset, so the
        // originals stay hidden.
        for (int i = 0; i < 4; i++) {
            doors[i].gameObject.SetActive(false);
        }
        SetupRoom();
        // For example, a start cell at (3, 2) gets room id 3 + 2 * 10000 = 20003.
        int roomId = mapX + mapY * 10000;
        existingRooms.Add(roomId);
        // Numbering starts at the cell above the start. If that cell is empty, roomNumbers stays
        // empty and every later room falls back to section 0 in SetupRoom.
        CheckRoom(mapX, mapY + 1);

        Debug.Log(roomNumbers.Count);
    }


    /// <summary>
    /// Recursive flood fill over the layout: a cell that is already numbered or has no layout tile
    /// stops the recursion, so each room cell gets a number only once.
    /// </summary>
    void CheckRoom( int x, int y) {
        if (roomNumbers.ContainsKey(x + (y * 100))) {
            return;
        }
        if (map.GetTile<Tile>(new Vector3Int(x, y, 0)) == null) {
            return;
        }
        bool success = false;
        int roomNo = 0;
        while (!success) {
            // Numbers are drawn with a lower bound of 1, and the draw repeats until none of the
            // four neighbours holds the same number. Neighbours not yet numbered give -1 and never
            // match.
            roomNo = game.GetRandInt(1,sections.Count,-1);
            success = true;

            //x-1
            if (roomNo == GetRoomNo(x - 1, y))
                success = false;
            //x+1
            if (roomNo == GetRoomNo(x + 1, y))
                success = false;
            //y-1
            if (roomNo == GetRoomNo(x, y - 1))
                success = false;
            //y+1
            if (roomNo == GetRoomNo(x, y +1))
                success = false;
        }

        roomNumbers.Add(x + (y * 100), roomNo);

        CheckRoom(x - 1, y);
        CheckRoom(x + 1, y);
        CheckRoom(x, y + 1);
        CheckRoom(x, y - 1);
    }

    /// <summary>
    /// Returns -1 for cells that have not been given a section yet, which CheckRoom treats as never
    /// clashing.
    /// </summary>
    int GetRoomNo(int x, int y) {
        if (!roomNumbers.ContainsKey(x + (y * 100))) {
            return -1;
        }
        return roomNumbers[x + (y * 100)];
    }

    /// <summary>
    /// Registered projectiles are destroyed when the player changes room and are culled by Update
    /// once they leave the room bounds.
    /// </summary>
    public void AddProjectile(GameObject obj) {
        projectiles.Add(obj);
    }

    /// <summary>
    /// Returns the list for the current room itself, so objects added to it are included in
    /// Update's enemy scan for locked rooms.
    /// </summary>
    public List<GameObject> GetRoomObjects() {
        int roomId = mapX + mapY * 10000;
        if (!roomObjects.ContainsKey(roomId)) {
            roomObjects.Add(roomId, new List<GameObject>());
        }
        return roomObjects[roomId];
    }

    /// <summary>
    /// Builds the room at layout cell (mapX, mapY) into the target tilemaps at cell offset (x, y),
    /// records the objects it spawns and creates one door for each neighbouring layout cell.
    /// roomIdx is raised at the end, so only the very first call uses section 0 directly.
    /// </summary>
    void SetupRoom()
    {
        roomWithoutHeart++;
        hasDoor = new bool[4];
        instDoor = new GameObject[4];
        int roomNo = 0;
        if (roomIdx > 0)
        {
            roomNo = 0;
            if (roomNumbers.ContainsKey(mapX + mapY*100))
            {
                roomNo = roomNumbers[mapX + mapY * 100];
            }
        }

        bool isEndRoom = false;
        // This local flag only decides whether the upward door gets the gem counter; MoveRoom sets
        // the field of the same name separately.
        bool isPreBossRoom = false;
        for (int i = 0; i < mapEndLoc.Count; i++)
        {
            if (mapEndLoc[i].x == mapX && mapEndLoc[i].y == mapY)
                isEndRoom = true;

            if (mapEndLoc[i].x == mapX && mapEndLoc[i].y == mapY + 1)
                isPreBossRoom = true;
        }

        Debug.Log("SETUP " + x + " " + y + " " + sections[roomNo].min + " " + sections[roomNo].max);

        int roomId = mapX + mapY * 10000;
        if (!roomObjects.ContainsKey(roomId)) {
            roomObjects.Add(roomId, new List<GameObject>());
        }


        if (isEndRoom) {
            // An end room copies a boss section. Outside arcade mode, gameplay levels below 6 use
            // boss section 2; otherwise a 2.5% roll seeded from the room position picks section 1.
            // Arcade mode always uses section 0.
            int subRoom = 0;
            if (!MainGameSystem.isArcadeMode)
            {
                if (InputManager.Instance.GetGameplaylevelIndex() < 6)
                {
                    subRoom = 2;
                }
                else if (game.GetRandFloat(0f, 1f, x + y * 15) < 0.025f)
                {
                    subRoom = 1;
                }
            }
            // Both calls copy the same section but swap collisionSprites between the last two
            // arguments, so the collision sprites and the other tiles go to different tilemaps.
            Utils.CopyTilemapH(bosssource, sectionsBoss, subRoom, target, x, y, null,collisionSprites);
            Utils.CopyTilemapH(bosssource, sectionsBoss, subRoom, targetCollision, x, y, collisionSprites,null);
            List<GameObject> objects = ReplaceObjects(bosssource, target, sectionsBoss, subRoom, objectReplace, x, y, objectBase.transform,null,null);
            roomObjects[roomId] = objects;
        }
        else {
            Utils.CopyTilemapH(source, sections, roomNo, target, x, y, null, collisionSprites);
            Utils.CopyTilemapH(source, sections, roomNo, targetCollision, x, y,  collisionSprites, null);
            List<GameObject> objects = ReplaceObjects(source, target, sections, roomNo, objectReplace, x, y, objectBase.transform, null, null);
            roomObjects[roomId] = objects;
        }

        // Objects on layer 9 are the ones Update waits on before unlocking a locked room, so this
        // flag decides whether MoveRoom counts the room toward the next lock.
        containsEnemy = false;
        objectList = roomObjects[roomId];
        for (int i = 0; i < roomObjects[roomId].Count; i++) {
            if (roomObjects[roomId][i].layer == 9) {
                containsEnemy = true;
            }
        }
        doorList = new List<GameObject>();
        if (map.GetTile<Tile>(new Vector3Int(mapX, mapY + 1, 0)) != null)
        {
            GameObject door = InstantiateDoor(0);
            doorList.Add(door);
            allDoorList.Add(door);
            // The upward door of the arcade pre-boss room uses the third door sprite and carries a
            // counter showing package.param1, the number of gems that Update needs before it
            // opens.
            if (MainGameSystem.isArcadeMode && isPreBossRoom)
            {
                    preBossDoorSpr = door.GetComponent<SpriteRenderer>();
                    preBossDoorSpr.sprite = doorSprites[2];
                    gemCounterArcade.transform.parent.gameObject.SetActive(true);
                    gemCounterArcade.transform.parent.position = door.transform.position;
                    gemCounterArcade.score = package.param1;
                    gemCounterArcade.SetScore();
                    gemCounterArcade.gameObject.SetActive(true);
                    preBossDoorCounter = gemCounterArcade.transform.parent.gameObject;
            }
        }
        if (map.GetTile<Tile>(new Vector3Int(mapX, mapY - 1, 0)) != null)
        {
            GameObject door = InstantiateDoor(1);
            doorList.Add(door);
            allDoorList.Add(door);
            // The downward door of an arcade end room is shown closed. isBossRoom keeps Update
            // from ever unlocking it, so the player cannot leave through it.
            if (MainGameSystem.isArcadeMode && isEndRoom)
            {
                door.GetComponent<SpriteRenderer>().sprite = doorSprites[0];
                isLockedRoom = true;
                isBossRoom = true;
            }
        }
        if (map.GetTile<Tile>(new Vector3Int(mapX - 1, mapY, 0)) != null) {
            GameObject door = InstantiateDoor(2);
            doorList.Add(door);
            allDoorList.Add(door);
        }
        if (map.GetTile<Tile>(new Vector3Int(mapX + 1, mapY, 0)) != null) {
            GameObject door = InstantiateDoor(3);
            doorList.Add(door);
            allDoorList.Add(door);
        }
            roomIdx++;
    }

    /// <summary>
    /// Scans columns sd.min up to but not including sd.max and rows yMin through yMax of the source
    /// section. Each tile whose sprite matches an objr entry is replaced by an instance of that
    /// entry's prefab, and its target cell is turned into floor. Source cells map to target cells
    /// by subtracting the section origin and adding (x, y); for example, with sd.min 40, yMin -5, x
    /// 20 and y -5, source cell (45, -3) goes to target cell (25, -3).
    /// </summary>
    public List<GameObject> ReplaceObjects(Tilemap objectMap, Tilemap targetObjectMap, List<Utils.SectionData> sectionData, int sectionIdx, Utils.ObjectReplace[] objr, int x, int y, Transform objectParent, List<Sprite> include, List<Sprite> exclude) {
        List<GameObject> objList = new List<GameObject>();
        int yMin = objectMap.cellBounds.yMin;
        int yMax = objectMap.cellBounds.yMax;

        Utils.SectionData sd = sectionData[sectionIdx];
        for (int cx = sd.min; cx<sd.max; cx++) {
            for (int cy = yMin; cy<=yMax; cy++) {
                Tile srcTile = objectMap.GetTile<Tile>(new Vector3Int(cx, cy, 0));
                if (srcTile != null && !Utils.Reject(srcTile, include, exclude) ) {
                    Sprite tileSprite = srcTile.sprite;
                    for (int i = 0; i < objr.Length; i++) {
                        if (objr[i].sprite == tileSprite) {

                            Vector3Int cellLocation = new Vector3Int(cx - sd.min + x, cy - yMin + y, 0);
                            Vector3 worldPos =   targetObjectMap.CellToWorld(cellLocation);
                            // CellToWorld gives the cell's corner, so half a cell is added to
                            // centre the object on its tile.
                            worldPos += new Vector3(targetObjectMap.cellSize.x/2,targetObjectMap.cellSize.y/2,0);
                            GameObject newObject =  Instantiate(objr[i].obj, worldPos, Quaternion.identity, objectParent.transform);
                            newObject.SetActive(true);
                            objList.Add(newObject);
                            Tile replaceTile = (Tile)ScriptableObject.CreateInstance("Tile");
                            Tile adjacentTileBefore = (Tile)targetObjectMap.GetTile(cellLocation+new Vector3Int(-1, 0, 0));
                            Tile adjacentTileRight = (Tile)targetObjectMap.GetTile(cellLocation+new Vector3Int(1, 0, 0));
                            // The floor sprite follows the target cell to the left or right, so a
                            // marker inside a ground2 area does not leave a ground1 patch.
                            if ((adjacentTileBefore!=null && adjacentTileBefore.sprite==ground2) || (adjacentTileRight!=null && adjacentTileRight.sprite == ground2)) {
                                replaceTile.sprite = ground2;
                            } else {
                                replaceTile.sprite = ground1;
                            }
                            targetObjectMap.SetTile(cellLocation, replaceTile);
                        }
                    }
                }
            }
        }
        return objList;

    }

    /// <summary>
    /// Door templates are placed for the first room, so the clone is shifted by the room's cell
    /// offset at 2/3 world units per cell. For example, the room one step to the right has x -
    /// startX = 20, which moves the door by about 13.33 units.
    /// </summary>
    GameObject InstantiateDoor(int idx)
    {
        Vector3 pos = doors[idx].transform.position;
        pos += new Vector3((x - startX) * (2.0f / 3.0f), (y - source.cellBounds.yMin) * (2.0f / 3.0f), 0.0f);
        GameObject door = Instantiate(doors[idx], pos, doors[idx].transform.rotation, objectBase.transform);
        door.SetActive(true);
        hasDoor[idx] = true;
        instDoor[idx] = door;
        return door;
    }

    /// <summary>
    /// Returns a world rectangle (minX, minY, maxX, maxY) with fixed offsets from the current
    /// room's cell origin; Update destroys projectiles that leave it by more than 0.25 units.
    /// </summary>
    public Vector4 GetBounds()
    {
        Vector3 pos = target.CellToWorld(new Vector3Int(x, y, 0));
        return new Vector4(pos.x + 1.7f, pos.y + 7.0f, pos.x + 11.7f, pos.y + 13.25f);
    }

    public bool NotLocked()
    {
        return !isLockedRoom;
    }

    public bool IsPrebossRoom() {
        return isPreBossRoom;
    }

    /// <summary>
    /// dir is expected to be a unit step along one axis. It is truncated to ints, so only
    /// components of 1 or -1 move the room.
    /// </summary>
    public void MoveRoom(Vector3 dir)
    {


        if (isLockedRoom) return;
        // Upward moves out of the pre-boss room are refused until Update clears the flag once
        // enough gems are collected.
        if (isPreBossRoom && dir.y>0.5f) return;
        int roomId = mapX + mapY * 10000;
        if (roomObjects.ContainsKey(roomId)) {
            List<GameObject> objList = roomObjects[roomId];
            for (int i = 0; i < objList.Count; i++) {
                if (objList[i] != null) {
                    objList[i].SetActive(false);
                }
            }
        }

        foreach (GameObject go in projectiles) {
            if (go != null ) {

                Destroy(go);
            }
        }
        projectiles = new List<GameObject>();

        int dx = (int)dir.x;
        int dy = (int)dir.y;
        mapX += dx;
        mapY += dy;
        // A room is 20 cells wide and 14 tall in the target tilemaps, so one step moves the cell
        // offset by that amount.
        x += (20 * dx);
        y += (14 * dy);
        isPreBossRoom = false;



        // Outside arcade mode the pre-boss flag stays false here, so upward moves are never
        // blocked.
        if (MainGameSystem.isArcadeMode) {
            for (int i = 0; i < mapEndLoc.Count; i++) {
                if (mapEndLoc[i].x == mapX && mapEndLoc[i].y == mapY + 1)
                    isPreBossRoom = true;
            }
        }
        // The camera moves the same room step converted to world units; for example, a step right
        // moves it 20 * 2/3, about 13.33 units.
        roomTargetPos = cam.transform.position + new Vector3(20.0f * dir.x, 14.0f * dir.y, 0.0f) * 2.0f / 3.0f;

        roomOriginPos = cam.transform.position;
        roomTransition = true;
        roomTrans = 0.0f;

        roomId = mapX + mapY * 10000;
        // A revisited room keeps its tiles and doors from its first visit; only the door flags are
        // rebuilt from the layout and its objects reactivated, and it is never locked again.
        if (existingRooms.Contains(roomId) ) {
            hasDoor = new bool[4];
            Tile t = map.GetTile<Tile>(new Vector3Int(mapX, mapY + 1, 0));
            hasDoor[0] =t!=null;
            t = map.GetTile<Tile>(new Vector3Int(mapX, mapY - 1, 0));
            hasDoor[1] = t != null;
            t = map.GetTile<Tile>(new Vector3Int(mapX - 1, mapY, 0));
            hasDoor[2] = t != null;
            t = map.GetTile<Tile>(new Vector3Int(mapX + 1, mapY, 0));
            hasDoor[3] = t != null;

            if (roomObjects.ContainsKey(roomId)) {
                List<GameObject> objList = roomObjects[roomId];
                for (int i = 0; i < objList.Count; i++) {
                    if (objList[i] != null) {
                        objList[i].SetActive(true);
                    }
                }
            }
        }
        else {
            existingRooms.Add(roomId);
            // Cleared before SetupRoom because building an arcade end room sets it to true again.
            isLockedRoom = false;
            SetupRoom();
            if (containsEnemy) {
                numBeforeLockedRoom--;
                // The pre-boss room is never locked, and the doors only switch to their closed
                // sprite when the camera transition ends in Update.
                if (numBeforeLockedRoom <= 0 && !isPreBossRoom) {
                    isLockedRoom = true;
                    numBeforeLockedRoom = numBetweenLockedRoom;
                }
            }
        }

    }

    /// <summary>
    /// Set by MoveRoom and cleared by Update once the camera reaches the new room.
    /// </summary>
    public bool roomTransition { get; set; }

    public void LifeUp()
    {
        if (MainGameSystem.isArcadeMode)
        {
            package.generalArcade.LifeUp();
        }
    }

    /// <summary>
    /// Spawns a drop with a chance of 1 in spawnChance, using the first objectReplace prefab or, on
    /// a further 1-in-5 roll, the second. In arcade mode a heart replaces it when lives are 2 and
    /// more than 12 rooms have been built since the last heart (1-in-10 roll), or when lives are 1
    /// and more than 6 rooms (1-in-3 roll).
    /// </summary>
    public void SpawnGem(Transform t) {
        int spawnChance = 5;
        if (MainGameSystem.isArcadeMode) {
            spawnChance = 2;
        }
        if (game.GetRandInt(0, spawnChance, -1) == 0)
        {
            GameObject gemPrefab = objectReplace[0].obj;

            if (game.GetRandInt(0, 5, -1) == 0)
            {
                gemPrefab = objectReplace[1].obj;
            }

            if (MainGameSystem.isArcadeMode)
            {
                if (MainArcadeSystem.numLives <= 2)
                {
                    if (game.GetRandInt(0, 10, -1) == 0 && MainArcadeSystem.numLives == 2 && roomWithoutHeart > 12)
                    {
                        gemPrefab = heartObject;
                        roomWithoutHeart = 0;
                    }
                    else if (game.GetRandInt(0, 3, -1) == 0 && MainArcadeSystem.numLives == 1 && roomWithoutHeart > 6)
                    {
                        gemPrefab = heartObject;
                        roomWithoutHeart = 0;
                    }
                }
               
            }
            Utils.Spawn(gemPrefab, t.gameObject);
        }
    }

    float roomTrans = 0.0f;
    Vector3 roomOriginPos;
    Vector3 roomTargetPos;
    float inDangerTimer;

    private void Update()
    {
        if (MainGameSystem.isArcadeMode)
        {
            ArcadeBase.Quantity = numGems;
            // Comparing against the current sprite makes the door open and its sound play once,
            // while clearing isPreBossRoom lets MoveRoom accept upward moves.
            if (package != null && package.param1 <= numGems)
            {
                if (preBossDoorSpr != null)
                {
                    if (preBossDoorSpr.sprite != doorSprites[1])
                    {
                        preBossDoorSpr.sprite = doorSprites[1];
                        preBossDoorCounter.gameObject.SetActive(false);


                        InputManager.PlayNoiseSFX(DoorsCloseOrOpen);
                    }
                    isPreBossRoom = false;
                }
            }

            // With one life left the warning sound repeats about once per second.
            if (MainArcadeSystem.numLives == 1)
            {
                inDangerTimer += Time.deltaTime;
                if (inDangerTimer > 1.0f)
                {
                    inDangerTimer = 0.0f;

                    InputManager.PlaySFX(PlayerinDangerArcade);
                }
            }
        }
        // Destroyed objects compare equal to null in Unity, so the room unlocks once every
        // remaining layer-9 object is gone; the boss room is skipped and stays locked.
        if (isLockedRoom && !isBossRoom) {
            bool hasEnemies = false;
            for (int i = 0; i < objectList.Count; i++) {
                if (objectList[i] != null ) {
                    if (objectList[i].layer == 9) {
                        hasEnemies = true;
                    }
                }
            }
            if (!hasEnemies) {
                isLockedRoom = false;
                for (int i = 0; i < doorList.Count; i++) {
                    doorList[i].GetComponent<SpriteRenderer>().sprite = doorSprites[1];
                }

                InputManager.PlayNoiseSFX(DoorsCloseOrOpen);
            }


        }
        if (roomTransition)
        {
            // Progress rises by twice the frame time, so the camera slide takes about half a
            // second.
            roomTrans = Mathf.Clamp01(roomTrans+Time.deltaTime * 2f);
            cam.transform.position = Vector3.Lerp(roomOriginPos, roomTargetPos, roomTrans);

            if (roomTrans >= 1.0f) {
                roomTransition = false;
                // A room locked by MoveRoom only shows closed doors once the camera has arrived.
                if (isLockedRoom) {
                    for (int i = 0; i < doorList.Count; i++) {
                        doorList[i].GetComponent<SpriteRenderer>().sprite = doorSprites[0];
                    }

                    InputManager.PlayNoiseSFX(DoorsCloseOrOpen);
                }
            }
        }
        Vector4 bounds = GetBounds();
        // Destroyed projectiles stay in the list as null entries until MoveRoom replaces the list.
        for (int i = 0; i < projectiles.Count; i++) {
            if (projectiles[i] != null ) {
                Vector3 pos = projectiles[i].transform.position;
                float border = 0.25f;

                if (pos.x < bounds.x - border ||
                    pos.x > bounds.z + border ||
                    pos.y < bounds.y - border ||
                    pos.y > bounds.w + border) {
                    Destroy(projectiles[i]);
                }
            }
        }


    }
}
