/*
 * Runs a grid pipe puzzle: a cursor moves over walkable tiles, and each button press either places
 * the head of an eight-piece queue on the tilemap or, on a trash tile, throws it away. After every
 * change, the water path is traced again from the start pipe through connected pieces. The trace
 * lights the pieces it passes, pays bonus score and moves the water marker to where flow stops.
 * Start must run first: it builds the sprite lookups, finds the start pipe and the HUD arrow,
 * fills the queue and registers for input. In arcade mode, NewPending also adds time for each new
 * room.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using static Utils;
using System.Linq;
public class PipeMazeSystem : InputListener
{
    public Game game;
    public GameBuilder gameBuilder;
    public Tilemap mainTilemap, hudTilemap;
    public Sprite arrow;
    public Sprite startPipe;
    public Sprite trash;
    public Sprite pipeRight;
    public Sprite pipeFinish;
    public Transform player;
    public GameObject waterR, waterL, waterU, waterD;
    public List<Sprite> goThrough;
    public AudioClip select, place, trashsfx;
    public AudioClip destroyAudio, success, openDoor, closeDoor;
    /// <summary>
    /// Used both for pipe ends and for flow; during tracing, the direction is the side of the
    /// current tile that water enters through.
    /// </summary>
    public enum Direction
    {
        None,
        Left,
        Right,
        Top,
        Bottom
    }

    /// <summary>
    /// Cell coordinates in mainTilemap of the tile the cursor is on.
    /// </summary>
    int cursorX, cursorY;
    Vector3 cursorOrigin;
    /// <summary>
    /// The last stick direction and how long it has been held, which drive auto-repeat in
    /// UpdatePlayer.
    /// </summary>
    Vector2 cursorHeldDir;
    float cursorHeld;

    /// <summary>
    /// Longest water path so far; only growth beyond it earns score.
    /// </summary>
    int maxLen;
    List<PipeDoor> pipeDoors = new List<PipeDoor>();


    SpriteLocations waterOrigin, hudOrigin;
    public SpriteRenderer pipePlaceObject;
    public Transform nextCursor;
    public SpriteRenderer discardPiece;
    public Sprite neutral;
    public Sprite destroyBlock;

    public Sprite scoreA, scoreB, scoreC;

    /// <summary>
    /// Tiles lit by the last trace, set back to their normal sprite before the next trace.
    /// </summary>
    List<Tile> prevFilled = new List<Tile>();

    public GenerateTilemaps genTilemaps;
    /// <summary>
    /// One piece type. The A pair gives the two open sides of its channel, and water may enter
    /// through either one. spr is the placed look, filled is the lit look and cursor is the look
    /// used in the queue and placement preview.
    /// </summary>
    [System.Serializable]
    public class PipeData
    {
        public Sprite spr;
        public Sprite filled;
        public Sprite cursor;
        public Direction dirAIn;
        public Direction dirAOut;
        public Direction dirBIn;
        public Direction dirBOut;
    }
    private void Start()
    {
        genTilemaps.GenerateMap();

        playerNo = game.mpPlayerNo;

        cursorX = -2;

        // Where entries share a sprite, the first one wins, since later duplicates are skipped.
        fillToNormal = new Dictionary<Sprite, Sprite>();
        normalToFill = new Dictionary<Sprite, Sprite>();
        normalToPipeData = new Dictionary<Sprite, PipeData>();
        history = new List<PipeData>();
        for (int i = 0; i < pipeData.Length; i++)
        {
            if (!fillToNormal.ContainsKey(pipeData[i].filled))
            {
                fillToNormal.Add(pipeData[i].filled, pipeData[i].spr);
            }
            if (!normalToFill.ContainsKey(pipeData[i].spr))
            {
                normalToFill.Add(pipeData[i].spr, pipeData[i].filled);
            }
            if (!normalToPipeData.ContainsKey(pipeData[i].spr))
            {
                normalToPipeData.Add(pipeData[i].spr, pipeData[i]);
            }
        }

        // Assumes at least one start pipe and one HUD arrow exist; the first found of each is
        // used.
        var starts = FindSprites(mainTilemap, startPipe);
        waterOrigin = starts[0];

        var arrows = FindSprites(hudTilemap, arrow);
        hudOrigin = arrows[0];

        cursorOrigin = transform.position;

        pipePending = new List<PipeData>();
        for (int i = 0; i < 8; i++)
            pipePending.Add(GetNextPiece());

        // Puts the next-piece marker on the first queue slot, one cell right of the arrow.
        nextCursor.transform.position = 
            hudTilemap.GetCellCenterWorld(new Vector3Int(hudOrigin.x + 1, hudOrigin.y, 0));


        UpdateWater();
        UpdateNextPieces();

        InputManager.Instance.listeners.Add(this);
    }

    private void OnDestroy()
    {
        InputManager.Instance.listeners.Remove(this);
    }
    GeneralArcade.SetupGamePackage package;
    int levelNo;
    public void SetupArcadeGame(GeneralArcade.SetupGamePackage package)
    {
        this.package = package;

        package.generalArcade.SetAdditionalText2Text("ROOM " + (levelNo + 1), duration: 2);

    }



    public void RegisterDoor(PipeDoor door)
    {
        pipeDoors.Add(door);

        // Sorting by negative x in descending order is ascending x, so index 0 is the leftmost
        // door. Indices are given again on every registration.
        pipeDoors = pipeDoors.OrderByDescending(p => -p.transform.position.x).ToList();

        for (int i = 0; i < pipeDoors.Count; i++)
        {
            pipeDoors[i].SetDoorIdx(i);
        }
    }

    public void HidePending(bool hidden) => UpdateNextPieces(hidden);

    int pendingLevelNo;
    /// <summary>
    /// Clearing the queue makes UpdateNextPieces refill it with the new pendingLevelNo rules.
    /// </summary>
    public void NewPending()
    {
        pendingLevelNo++;
        pipePending = new List<PipeData>();
        UpdateNextPieces();

        if (MainGameSystem.isArcadeMode)
        {
            if (package.generalArcade.arcadeBase.timer >= 0f)
            {
                // The room index is clamped to the last entry. For example, with three bonus times
                // and levelNo 5, entry 2 is used. levelNo grows even when the timer is negative
                // and no bonus is given.
                int bonus = arcadeBonusTimes[Mathf.Min(levelNo, arcadeBonusTimes.Length - 1)];
                package.generalArcade.SetAdditionalText2Text("ROOM " + (levelNo + 1) + " +"+ bonus + "sec");
                package.generalArcade.arcadeBase.timer += bonus;
            }
            levelNo++;
        }
    }

    int numPipesComplete;
    public int GetPipeNo() => numPipesComplete;
    public PipeData[] pipeData;
    public int[] arcadeBonusTimes;
    List<PipeData> pipePending;
    int nextPendingPiece = -1;
    private Dictionary<Sprite, PipeData> normalToPipeData;
    private Dictionary<Sprite, Sprite> fillToNormal, normalToFill;
    List<PipeData> history;
    /// <summary>
    /// Before the first NewPending, every piece is pipeData[7]. A queued forced piece is returned
    /// next and skips the repeat check.
    /// </summary>
    private PipeData GetNextPiece()
    {
        if (pendingLevelNo == 0)
            return pipeData[7];

        if (nextPendingPiece > -1)
        {
            int next = nextPendingPiece;
            history.Add(pipeData[next]);
            if (history.Count > 2)
                history.RemoveAt(0);
            nextPendingPiece = -1;
            return pipeData[next];
        }
        
        // Rerolls until the index is not one of the last two pieces handed out.
        int idx = game.GetRandInt(0, pipeData.Length);

        while(history.Contains(pipeData[idx]))
        {
            idx = game.GetRandInt(0, pipeData.Length);
        }

        // In levels 1 and 2, one draw in three is replaced by piece 7, even if piece 7 was just
        // used.
        if(pendingLevelNo >= 1 && pendingLevelNo <= 2 && game.GetRandInt(0,3) < 1)
        {
            idx = 7;
        }

        // Pieces 0–3 come in pairs: drawing 1 or 3 gives 1 now and forces 3 next, and drawing 0 or
        // 2 gives 0 then 2.
        if(idx == 1 || idx == 3)
        {
            idx = 1;
            nextPendingPiece = 3;
        }
        if (idx == 0 || idx == 2)
        {
            idx = 0;
            nextPendingPiece = 2;
        }

        history.Add(pipeData[idx]);
        if (history.Count > 2)
            history.RemoveAt(0);

        return pipeData[idx];
    }

    float timer = 0f;
    Vector3 backSource;
    float backTimer;
    private void Update()
    {
        UpdatePlayer();
        if (backTimer > 0f)
        {
            // The discard slide lasts a quarter second. The target is 8/3 units, four cells, left
            // of the first queue slot.
            backTimer -= Time.deltaTime * 4;
            discardPiece.transform.position = Vector3.Lerp(backSource, nextCursor.position + new Vector3(-8f/3, 0), 1 - backTimer);
            if (backTimer <= 0f)
                discardPiece.gameObject.SetActive(false);
        }
    }
    private void UpdateNextPieces(bool hide = false)
    {
        while (pipePending.Count < 8)
        {
            pipePending.Add(GetNextPiece());
        }

        // A fresh Tile is made for each of the eight slots. Slot 0 shows the placed sprite and the
        // rest show cursor sprites. When hidden, the tiles have no sprite.
        for (int i = 0; i < 8; i++)
        {
            Tile t = (Tile)ScriptableObject.CreateInstance("Tile");

            if(!hide)
                t.sprite = i > 0 ? pipePending[i].cursor : pipePending[i].spr;

            hudTilemap.SetTile(new Vector3Int(hudOrigin.x + 1 + i, hudOrigin.y), t);
        }

        pipePlaceObject.sprite = pipePending[0].cursor;
    }

    void UpdateWater()
    {
        foreach (var prev in prevFilled)
        {
            Sprite spr = prev.sprite;
            if (fillToNormal.ContainsKey(spr))
            {
                prev.sprite = fillToNormal[spr];
            }
        }
        prevFilled = new List<Tile>();

        // Tracing begins one cell right of the start pipe, with water entering from the left.
        Vector3Int pos = new Vector3Int(waterOrigin.x, waterOrigin.y, 0);
        pos.x++;
        Direction flowDir = Direction.Left;

        numPipesComplete = 0;
        int tilesTravelled = 0;
        bool isFlowing = true;
        bool gameComplete = false;

        while (isFlowing)
        {
            isFlowing = false;

            Tile thisTile = mainTilemap.GetTile<Tile>(pos);
            if (thisTile != null)
            {
                if (normalToPipeData.ContainsKey(thisTile.sprite))
                {
                    var dirs = normalToPipeData[thisTile.sprite];
                    // Water enters through one listed side and leaves through the other. The new
                    // entry side is the opposite of the exit: leaving Right means entering the
                    // next tile from Left.
                    if (dirs.dirAIn == flowDir)
                    {
                        flowDir = GetCounterDir(dirs.dirAOut);
                        pos += GetVecDir(dirs.dirAOut);
                        isFlowing = true;
                    }
                    else if (dirs.dirAOut == flowDir)
                    {
                        flowDir = GetCounterDir(dirs.dirAIn);
                        pos += GetVecDir(dirs.dirAIn);
                        isFlowing = true;
                    }
                    if (isFlowing)
                    {
                        thisTile.sprite = normalToFill[thisTile.sprite];
                        prevFilled.Add(thisTile);
                        tilesTravelled++;
                    }
                }
                // A pipeRight tile passes water straight on to the right and counts as a completed
                // pipe.
                if (thisTile.sprite == pipeRight)
                {
                    pos += new Vector3Int(1, 0, 0);
                    tilesTravelled++;
                    numPipesComplete++;
                    isFlowing = true;
                }
                // The finish sets the flags, and the loop ends because nothing sets isFlowing
                // here. The loop otherwise stops on an empty cell, a non-pipe or a side mismatch,
                // leaving pos on the first cell water could not enter.
                if (thisTile.sprite == pipeFinish)
                {
                    MainArcadeSystem.arcadeSuccessFinish = true;
                    gameComplete = true;
                }
            }
        }
    
        {
            int bonusScore = 0;
            // A score tile where flow stops pays 200, 400 or 800 and is then swapped for a neutral
            // tile, so it pays only once.
            Tile nextTile = mainTilemap.GetTile<Tile>(pos);
            if (nextTile != null)
            {
                int val = 0;
                if (nextTile.sprite == scoreA)
                {
                    val = 200;
                    InputManager.PlaySFX(success);
                }
                if (nextTile.sprite == scoreB)
                {
                    val = 400;
                    InputManager.PlaySFX(success);
                }
                if (nextTile.sprite == scoreC)
                {
                    val = 800;
                    InputManager.PlaySFX(success);
                }
                if (val > 0)
                {
                    Tile t = (Tile)ScriptableObject.CreateInstance("Tile");
                    t.sprite = neutral;
                    mainTilemap.SetTile(pos, t);
                    bonusScore += val;
                }
            }

            // For example, with maxLen 5 and a new path of 8 tiles, the bonus is 300 and maxLen
            // becomes 8.
            if (tilesTravelled > maxLen)
            {
                bonusScore += 100 * (tilesTravelled - maxLen);
                maxLen = tilesTravelled;
            }

            if (bonusScore > 0)
            {
                InputManager.Instance.AddScore(player.gameObject, bonusScore, true, false);
            }
        }
        // The Tile objects were changed in place, so a refresh is needed for the map to redraw
        // them.
        mainTilemap.RefreshAllTiles();

        GameObject water = null;
        waterL.gameObject.SetActive(false);
        waterR.gameObject.SetActive(false);
        waterU.gameObject.SetActive(false);
        waterD.gameObject.SetActive(false);
        // flowDir is the entry side, so entering from the left shows the marker for water moving
        // right. The marker is moved even when hidden after a finish.
        switch(flowDir)
        {
            case Direction.Left:  water = waterR; break;
            case Direction.Right: water = waterL; break;
            case Direction.Top:   water = waterD; break;
            case Direction.Bottom:water = waterU; break;
        }

        if (!gameComplete)
        {
            water.gameObject.SetActive(true);
        }
        water.transform.position = mainTilemap.GetCellCenterWorld(pos);
    }

    Direction GetCounterDir(Direction dir)
    {
        switch(dir)
        {
            case Direction.Left : return Direction.Right;
            case Direction.Right: return Direction.Left;
            case Direction.Top  : return Direction.Bottom;
            case Direction.Bottom: return Direction.Top;
        }
        return Direction.None;
    }

    Vector3Int GetVecDir(Direction dir)
    {
        switch (dir)
        {
            case Direction.Left : return new Vector3Int(-1, 0, 0);
            case Direction.Right: return new Vector3Int(1, 0, 0);
            case Direction.Top  : return new Vector3Int(0, 1, 0);
            case Direction.Bottom: return new Vector3Int(0, -1, 0);
        }
        return new Vector3Int(0, 0, 0);
    }

    void UpdatePlayer()
    {
        // The cursor is frozen while the discard animation plays.
        if (backTimer > 0f)
            return;

        var deltaTime = Time.deltaTime;

        timer += deltaTime;

        pipePlaceObject.enabled = AlternateWithinTimerBiased(timer, 0.2f, 3,1);
        
        // Cells are 2/3 of a unit, with a one-column offset. For example, cell (2, 1) sits at
        // origin + (2, 2/3).
        player.transform.position = cursorOrigin + new Vector3((cursorX + 1) * 2f / 3, cursorY * 2f / 3);
        player.gameObject.SetActive(true);

        // A change in the stick moves the cursor at once and restarts the hold timer. After 0.3 s
        // of holding, it repeats about every 0.067 s, because the timer is wound back only by that
        // much.
        if ((cursorHeldDir - InputManager.Instance.GetMovement(game.mpPlayerNo)).magnitude > 0.2f)
        {
            cursorHeldDir = InputManager.Instance.GetMovement(game.mpPlayerNo);
            cursorHeld = 0f;

            ProcessCursorMovement();
        }
        else
        {
            cursorHeld += deltaTime;
            if (cursorHeld > 0.30f)
            {
                ProcessCursorMovement();
                cursorHeld -= 0.02f * 10f / 3;
            }
            else return;
        }
        

    }

    public override void ButtonPressed()
    {
        base.ButtonPressed();

        if (backTimer > 0f)
            return;

        Tile t = (Tile)mainTilemap.GetTile(new Vector3Int(cursorX, cursorY));

        // A trash tile drops the queue head. Any other cell receives a new tile with the head's
        // sprite, replacing whatever was there.
        if (t.sprite == trash)
        {
            InputManager.PlaySFX(trashsfx);
            pipePending.RemoveAt(0);
        }
        else
        {
            InputManager.PlaySFX(place);
            Tile tile = (Tile)ScriptableObject.CreateInstance("Tile");
            tile.sprite = pipePending[0].spr;
            mainTilemap.SetTile(new Vector3Int(cursorX, cursorY), tile);
            pipePending.RemoveAt(0);

            // Replacing a placed pipe, lit or not, plays the discard animation from the cursor.
            if (t != null)
            {
                for (int i = 0; i < pipeData.Length; i++)
                {
                    if (t.sprite == pipeData[i].spr || t.sprite == pipeData[i].filled)
                    { // Replace
                        backTimer = 1f;
                        backSource = player.transform.position;
                        discardPiece.sprite = pipeData[i].spr;
                        discardPiece.gameObject.SetActive(true);
                        InputManager.PlaySFX(trashsfx, false);
                    }
                }
            }
        }
        
        UpdateNextPieces();

        UpdateWater();
    }

    /// <summary>
    /// Empty cells and sprites not in goThrough block the cursor.
    /// </summary>
    bool CanMoveTo(int x, int y)
    {
        Tile t = (Tile)mainTilemap.GetTile(new Vector3Int(x, y));

        if (t != null && goThrough.Contains(t.sprite))
            return true;

        return false;
    }

    void ProcessCursorMovement()
    {
        Vector2 move = InputManager.Instance.GetMovement(game.mpPlayerNo);

        bool canSelect = false;

        // Each axis is checked separately, so a diagonal input can move one cell on both axes.
        if(move.x < -0.5f && CanMoveTo(cursorX - 1, cursorY))
        {
            cursorX--;
            canSelect = true;
        }

        if (move.x > 0.5f && CanMoveTo(cursorX + 1, cursorY))
        {
            cursorX++;
            canSelect = true;
        }

        if (move.y < -0.5f && CanMoveTo(cursorX, cursorY - 1))
        {
            cursorY--;
            canSelect = true;
        }

        if (move.y > 0.5f && CanMoveTo(cursorX, cursorY + 1))
        {
            cursorY++;
            canSelect = true;
        }

        if(canSelect)
        {
            InputManager.PlaySFX(select, false);
        }

        Vector3 diff = player.position - game.cam.transform.position;

        // Once the cursor is more than five cells from the camera horizontally, the camera, queue
        // marker and HUD move one cell together so the HUD stays in view.
        if(diff.x > 10/3f)
        {
            game.cam.transform.position += new Vector3(2 / 3f, 0);
            nextCursor.position += new Vector3(2/3f, 0);
            hudTilemap.transform.position += new Vector3(2 / 3f, 0);
        }

        if (diff.x < -10 / 3f)
        {
            game.cam.transform.position -= new Vector3(2 / 3f, 0);
            nextCursor.position -= new Vector3(2 / 3f, 0);
            hudTilemap.transform.position -= new Vector3(2 / 3f, 0);
        }


    }
}
