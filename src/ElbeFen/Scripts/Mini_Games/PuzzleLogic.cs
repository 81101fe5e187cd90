/*
 * Runs a grid match puzzle on a Tilemap. Start measures the painted area of sourceMap to size the
 * board, Init fills it with shuffled colours that hold no match and parks them above the visible
 * rows, and Update drives a state machine from the opening drop and camera shake into play. In
 * Play the player moves a two-cell horizontal cursor and swaps its pair. Matched cells are
 * animated away, ClearBlocks removes them, scores each column and queues replacement pieces, and
 * fixed-step gravity brings those in, repeating as a cascade until nothing matches. The int grids
 * are shared state: playfield holds the pieces, playfieldDrop the expected settled layout used to
 * pick new colours, and the two check grids hold the match marks read by RefreshPlayfield and
 * ClearBlocks.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.UI;

public class PuzzleLogic : InputListener
{
    /// <summary>
    /// Length of one fixed simulation step in seconds; Update runs one gravity pass per whole step
    /// elapsed, so pieces fall about 30 cells per second whatever the frame rate.
    /// </summary>
    private const float STEP = 0.0333f;
    /// <summary>
    /// Cap on a frame's delta time, so one long frame advances at most three steps (0.1 / 0.0333)
    /// instead of moving pieces many cells at once.
    /// </summary>
    private const float MAX_DELTA = 0.1f;
    /// <summary>
    /// Duration of the camera shake after the opening drop; the shake amplitude scales with the
    /// remaining time, so it fades out as this counts down.
    /// </summary>
    private const float HIDE_SHOW_DURATION = 0.5f;

    /// <summary>
    /// sourceMap both defines the board, since its painted cells are measured and erased in Start,
    /// and displays the pieces; specialMap1 carries the blinking overlay for bomb pieces.
    /// </summary>
    public Tilemap sourceMap, specialMap1, specialMap2, specialMap3;
    public Camera cam;
    /// <summary>
    /// pieces is indexed by piece value minus one, modulo 100, so value 9 uses pieces[8] and value
    /// 10 uses pieces[9]; disappear holds the three frames shown while matched cells vanish.
    /// </summary>
    public Sprite[] pieces, disappear;
    public Sprite markedSprite, flashSprite1, flashSprite2, flashSprite3;
    public Transform cursor;
    public AudioClip moveAudio, swapAudio, crashAudio;
    public AudioClip[] getAudio;
    public AudioClip bombAudio;
    public GameObject BGM;

    public Game game;
    /// <summary>
    /// One of these objects is shown once after a random delay, on the runs where Init's roll
    /// selects it.
    /// </summary>
    public GameObject[] dog;

    /// <summary>
    /// Delay and AllDrop bring the opening board in, Shake follows it, Play accepts input, and
    /// Disappearing and Dropping loop once per clear of a cascade.
    /// </summary>
    public enum State { Delay, AllDrop, Shake, Play, Disappearing, Dropping }
    /// <summary>
    /// Board origin and size in tilemap cells; board cell (x, y) is drawn at (startX + x, startY +
    /// y), with y = 0 the bottom row.
    /// </summary>
    private int startX, sizeX, startY, sizeY;
    /// <summary>
    /// playfield is twice the board height: rows 0..sizeY-1 are visible and the rows above hold
    /// pieces waiting to fall in, with 0 meaning empty. playfieldDrop predicts where pieces will
    /// rest, and the check grids hold 0 unvisited, 1 seen and 2 matched.
    /// </summary>
    private int[,] playfield, playfieldDrop, playfieldCheck, playfieldCheck2;
    /// <summary>
    /// The cursor covers cells (cursorX, cursorY) and (cursorX + 1, cursorY), which is why cursorX
    /// stops at sizeX - 2.
    /// </summary>
    private int cursorX, cursorY;
    private Vector3 cursorOrigin;
    /// <summary>
    /// Last stick direction and how long it has been held, used to auto-repeat cursor moves.
    /// </summary>
    private Vector2 cursorHeldDir;
    private float cursorHeld;
    private bool buttonPressed;
    /// <summary>
    /// Number of clears already made in the current cascade; it raises the per-block score and
    /// selects the pickup sound.
    /// </summary>
    private int comboNo;

    private int flashNo;
    private float flashTimer;
    private float dogTimer;
    private int dogIndex;

    private Sprite matchedSprite;

    /// <summary>
    /// Threshold pairs: once the level number and the running score both reach an entry, a seventh
    /// colour joins the pool.
    /// </summary>
    [System.Serializable]
    public class LevelToScore
    { 
        public int levelNo;
        public int score; 
    }
    public LevelToScore[] levelToScore;
    /// <summary>
    /// Extra colours added to the random colour range, set from the arcade package.
    /// </summary>
    private int extraBlocks;
    private State state;
    private float timer, timerTick;
    private Vector3 origin;
    /// <summary>
    /// Score accumulated over the run, compared with levelToScore by CalculateNumBlocks; Init does
    /// not reset it.
    /// </summary>
    private int curScore;
    /// <summary>
    /// Score gathered since the last return to Play, shown as one popup when the cascade ends.
    /// </summary>
    private int totalScoreAdded;
    /// <summary>
    /// Count of generated pieces left before a special piece may appear.
    /// </summary>
    private int numUntilSpecial;
    private GeneralArcade.SetupGamePackage package;
    private int numBlocks = 6;
    public Image block;
    public GameObject score1, score2;
    /// <summary>
    /// True while a special piece is on the board, so only one is generated at a time.
    /// </summary>
    private bool hasSpecial;

    void Start()
    {
        // Base positions for the shake offset and the cursor; the cursor origin sits over the
        // top-left cell, since each row below the top moves the cursor down by 2/3 unit.
        origin = cam.transform.position;
        cursorOrigin = cursor.transform.position;
        playerNo = game.mpPlayerNo;

        // The painted cells of sourceMap mark the board shape: the scan keeps the bounding box of
        // every tile found and erases each cell so only generated pieces appear later.
        int x1 = sourceMap.cellBounds.xMin;
        int x2 = sourceMap.cellBounds.xMax;
        int y1 = sourceMap.cellBounds.yMin;
        int y2 = sourceMap.cellBounds.yMax;
        int minX = 1000;
        int maxX = -1000;
        int minY = 1000;
        int maxY = -1000;
        for (int x = x1; x <= x2; x++)
        {
            for (int y = y1; y <= y2; y++)
            {
                Tile t = sourceMap.GetTile<Tile>(new Vector3Int(x, y, 0));
                if (t != null)
                {
                    minX = Mathf.Min(minX, x);
                    minY = Mathf.Min(minY, y);
                    maxX = Mathf.Max(maxX, x);
                    maxY = Mathf.Max(maxY, y);
                }
                sourceMap.SetTile(new Vector3Int(x, y, 0), null);
            }
        }

        // Example: tiles painted from x = -3 to x = 4 give startX = -3 and sizeX = 8.
        startX = minX;
        sizeX = maxX - minX + 1;
        startY = minY;
        sizeY = maxY - minY + 1;

        Init();

        // Registering here lets the input manager call ButtonPressed; OnDestroy removes the
        // registration.
        InputManager.Instance.listeners.Add(this);
    }

    /// <summary>
    /// Can run again from SetupArcadeGame, so it rebuilds every grid and returns to the Delay
    /// state.
    /// </summary>
    private void Init()
    {
        Debug.Log("INIT");
        state = State.Delay;
        // Fixed start cell for the cursor, which requires a board at least 5 columns wide and 6
        // rows tall.
        cursorX = 3;
        cursorY = 5;
        cursor.gameObject.SetActive(false);
        matchedSprite = markedSprite;

        CalculateNumBlocks();

        hasSpecial = false;
        // Subgames 1 and up delay the first special piece by a random count of generated pieces.
        if (game.subGameNo >= 1) numUntilSpecial = game.GetRandInt(20, 35);

        // When the roll returns 7 a dog and a delay are chosen; Update counts the delay down.
        if (game.GetRandInt(0, 100, 4) == 7)
        {
            dogTimer = game.GetRandFloat(10f, 15f, 6);
            dogIndex = game.GetRandInt(0, dog.Length, 7);
        }
        
        playfield = new int[sizeX, sizeY * 2];
        playfieldDrop = new int[sizeX, sizeY];
        playfieldCheck = new int[sizeX, sizeY];
        playfieldCheck2 = new int[sizeX, sizeY];
        // Each new piece is copied into playfieldDrop as soon as it is chosen, because
        // GetRandomPiece reads neighbours from playfieldDrop; the left and lower neighbours are
        // already filled, so adjacent cells get different colours.
        for (int x = 0; x < sizeX; x++)
        {
            for (int y = 0; y < sizeY; y++)
            {
                playfield[x, y] = GetRandomPiece(x, y);
                playfieldDrop[x, y] = playfield[x, y];
            }
        }

        //Randomize it but check that doesn't match
        int swapNum = 5;
        // Twenty rounds of five random swaps each; a round that creates any match is undone,
        // leaving a shuffled board that starts with no match.
        Vector2Int[] swapData = new Vector2Int[swapNum * 2];
        for (int i = 0; i < 20; i++)
        {
            for (int x = 0; x < sizeX; x++)
                for (int y = 0; y < sizeY; y++)
                {
                    playfieldCheck[x, y] = 0;
                    playfieldCheck2[x, y] = 0;
                }

            // Each swap records its two cells so the round can be reverted.
            for (int s = 0; s < swapNum; s++)
            {
                swapData[s * 2] = new Vector2Int(game.GetRandInt(0, sizeX), game.GetRandInt(0, sizeY));
                swapData[s * 2 + 1] = new Vector2Int(game.GetRandInt(0, sizeX), game.GetRandInt(0, sizeY));
                int t = playfield[swapData[s * 2].x, swapData[s * 2].y];
                playfield[swapData[s * 2].x, swapData[s * 2].y] = playfield[swapData[s * 2 + 1].x, swapData[s * 2 + 1].y];
                playfield[swapData[s * 2 + 1].x, swapData[s * 2 + 1].y] = t;
            }

            bool m = CheckMatches();
            bool m2 = CheckMatches4();
            if (m || m2)
                for (int s = swapNum - 1; s >= 0; s--)
                {
                    // Undoing in reverse order matters because later swaps may touch cells moved
                    // by earlier ones; reversing restores the exact previous layout.
                    int t = playfield[swapData[s * 2].x, swapData[s * 2].y];
                    playfield[swapData[s * 2].x, swapData[s * 2].y] = playfield[swapData[s * 2 + 1].x, swapData[s * 2 + 1].y];
                    playfield[swapData[s * 2 + 1].x, swapData[s * 2 + 1].y] = t;
                }
        }


        for (int x = 0; x < sizeX; x++)
            for (int y = 0; y < sizeY; y++)
            {
                // The finished board moves into the upper half and the visible rows are emptied,
                // so AllDrop shows it falling into place.
                playfieldCheck[x, y] = 0;
                playfieldCheck2[x, y] = 0;
                playfield[x, y + sizeY] = playfield[x, y];
                playfield[x, y] = 0;
            }

        RefreshPlayfield();
    }

    private void OnDestroy()
    {
        InputManager.Instance.listeners.Remove(this);
    }

    /// <summary>
    /// Arcade entry point: param2 is the target quantity, param3 adds colours, levelIdx picks the
    /// subgame, and param1 selects a target of cleared blocks (0) or score (any other value). Init
    /// runs again so the board uses the new subgame and colour count.
    /// </summary>
    public void SetupArcadeGame(GeneralArcade.SetupGamePackage package)
    {
        this.package = package;
        ArcadeBase.Quantity = package.param2;
        extraBlocks = package.param3;
        game.subGameNo = package.levelIdx;
        game.SetSubgame(package.levelIdx);

        CalculateNumBlocks();

        Init();

        // Block mode shows the block icon and hides the score displays; score mode does the
        // opposite.
        if (package.param1 == 0)
        {
            block.enabled = true;
            score1.SetActive(false);
            score2.SetActive(false);
            package.generalArcade.additionalText1.text = "GET " + package.param2.ToString() + " BLOCKS";
        }
        else
        {
            block.enabled = false;
            score1.SetActive(true);
            score2.SetActive(true);
            package.generalArcade.additionalText1.text = "GET " + package.param2.ToString() + " SCORE";
        }
    }

    /// <summary>
    /// Subgame 1, and subgame 2 above row 5, count numUntilSpecial down per piece; when it drops
    /// below zero it resets to 10..15 and, if no special exists, returns a star (9) in subgame 1 or
    /// a bomb (10) in subgame 2. Example: numUntilSpecial 0 becomes -1 on the next call, so that
    /// call yields the special.
    /// </summary>
    private int GetRandomPiece(int x, int y)
    {
        if (game.subGameNo == 1 || (game.subGameNo == 2 && y > 5))
        {
            numUntilSpecial--;
            if (numUntilSpecial < 0)
            {
                numUntilSpecial = game.GetRandInt(10, 15);
                if (!hasSpecial)
                {
                    hasSpecial = true;
                    if (game.subGameNo == 2)
                    {
                        Debug.Log(y);
                        return 10;
                    }
                    else return 9;
                }
            }
        }

        int randNo = 0;
        // Rerolls until the colour differs, modulo 100, from all four neighbours in playfieldDrop;
        // neighbours outside the board read as 0.
        bool t;
        do
        {
            t = true;
            randNo = game.GetRandInt(1, numBlocks + extraBlocks);
            if (GetPiece(x - 1, y) % 100 == randNo || GetPiece(x + 1, y) % 100 == randNo ||
            GetPiece(x, y - 1) % 100 == randNo || GetPiece(x, y + 1) % 100 == randNo)
                t = false;
        } while (!t);
        return randNo;
    }

    /// <summary>
    /// Reads playfieldDrop, the predicted settled layout, rather than playfield, so new pieces are
    /// compared with the neighbours they will have after falling.
    /// </summary>
    private int GetPiece(int x, int y)
    {
        if (x < 0 || y < 0 || x >= sizeX || y >= sizeY)
            return 0;
        return playfieldDrop[x, y];
    }

    /// <summary>
    /// Redraws only the visible rows from playfield; the waiting rows above are never drawn. It
    /// also recalculates the colour count, keeping it in step with score changes.
    /// </summary>
    private void RefreshPlayfield()
    {
        CalculateNumBlocks();

        for (int x = 0; x < sizeX; x++)
            for (int y = 0; y < sizeY; y++)
            {
                int x2 = x + startX;
                int y2 = y + startY;

                Tile t = sourceMap.GetTile<Tile>(new Vector3Int(x2, y2, 0));

                if (playfield[x, y] == 0)
                {
                    sourceMap.SetTile(new Vector3Int(x2, y2, 0), null);
                    specialMap1.SetTile(new Vector3Int(x2, y2, 0), null);
                }
                else
                {
                    // Bombs below row 5 get a flashing overlay on specialMap1, which Update shows
                    // and hides every 0.1 seconds.
                    if (playfield[x, y] == 10 && y < 5)
                    {
                        Tile t2 = (Tile)ScriptableObject.CreateInstance("Tile");
                        t2.sprite = flashSprite1;
                        specialMap1.SetTile(new Vector3Int(x2, y2, 0), t2);
                    }
                    else specialMap1.SetTile(new Vector3Int(x2, y2, 0), null);

                    // A Tile already on the cell is reused with a new sprite; a fresh Tile
                    // instance is created only for empty cells.
                    if (t == null)
                        t = (Tile)ScriptableObject.CreateInstance("Tile");

                    // A cell marked 2 by either match check shows matchedSprite, which the
                    // Disappearing state steps through the disappear frames.
                    if (playfieldCheck[x, y] == 2 || playfieldCheck2[x, y] == 2)
                    {
                        t.sprite = matchedSprite;
                    }
                    else
                        t.sprite = pieces[(playfield[x, y] - 1) % 100];
                    sourceMap.SetTile(new Vector3Int(x2, y2, 0), t);
                }
            }

        // Re-renders every tile so sprite changes on Tile objects already placed become visible.
        sourceMap.RefreshAllTiles();

        specialMap1.RefreshAllTiles();
    }

    /// <summary>
    /// Chooses 6 or 7 colours. Example: with an entry {levelNo 3, score 5000}, level index 2
    /// (levelNo 3) and curScore 5200 give 7; curScore 4000 leaves 6 unless another entry qualifies.
    /// </summary>
    private void CalculateNumBlocks()
    {
        int levelNo = InputManager.Instance.GetGameplaylevelIndex() + 1;
        numBlocks = 6;
        for (int i = 0; i < levelToScore.Length; i++)
        {
            if (levelNo >= levelToScore[i].levelNo && curScore >= levelToScore[i].score)
                numBlocks = 7;
        }
    }

    /// <summary>
    /// One gravity pass over the full double-height grid: scanning each column upward, a piece with
    /// an empty cell below moves down one row. The cell it left is then empty, so the piece above
    /// moves in the same pass and a whole stack above a gap drops one row. Returns false once
    /// nothing moved, which the states read as settled.
    /// </summary>
    private bool CheckFallingBlocks()
    {
        bool isDropping = false;
        for (int x = 0; x < sizeX; x++)
            for (int y = 0; y < sizeY * 2 - 1; y++)
                if (playfield[x, y] == 0 && playfield[x, y + 1] != 0)
                {
                    playfield[x, y] = playfield[x, y + 1];
                    playfield[x, y + 1] = 0;
                    isDropping = true;
                }
        return isDropping;
    }
    
    /// <summary>
    /// The first pass empties every cell marked 2 by either check, resets both check grids and
    /// packs each column's surviving pieces to the bottom of playfieldDrop, predicting the settled
    /// column.
    /// </summary>
    private void ClearBlocks()
    {
        CalculateNumBlocks();
        for (int x = 0; x < sizeX; x++)
        {
            int oldNo = 0;
            for (int y = 0; y < sizeY; y++)
            {
                if (playfieldCheck[x, y] == 2)
                {
                    playfield[x, y] = 0;
                }

                if (playfieldCheck2[x, y] == 2)
                {
                    playfield[x, y] = 0;
                }

                playfieldCheck[x, y] = 0;
                playfieldCheck2[x, y] = 0;

                if (playfield[x, y] != 0)
                {
                    playfieldDrop[x, oldNo] = playfield[x, y];
                    oldNo++;
                }

            }

        }

        // The second pass counts empty visible cells per column and creates that many pieces in
        // the waiting rows from sizeY up; each is generated for the row it will rest in, sizeY -
        // clearNo + y, and recorded there in playfieldDrop.
        for (int x = 0; x < sizeX; x++)
        {
            int clearNo = 0;
            for (int y = 0; y < sizeY; y++)
            {
                //no, absence of block
                if (playfield[x, y] == 0)
                {
                    clearNo++;
                }
            }

            for (int y = 0; y < clearNo; y++)
            {
                playfield[x, y + sizeY] = GetRandomPiece(x, y + (sizeY - clearNo));
                playfieldDrop[x, y + (sizeY - clearNo)] = playfield[x, y + sizeY];
            }

            if (clearNo > 0)
            {
                // Each cleared block scores 50 plus 10 per combo level, capped at one level
                // normally and five in arcade mode. Example: in arcade with comboNo 2, clearing 3
                // blocks in a column adds 3 * (50 + 20) = 210.
                int value = 1;
                if (MainGameSystem.isArcadeMode) value = 5;
                int scoreToAdd = clearNo * (50 + Mathf.Min(value, comboNo) * 10);
                InputManager.Instance.AddScore(game.mpPlayerNo, null, scoreToAdd, false, false);
                totalScoreAdded += scoreToAdd;
                curScore += scoreToAdd;
                if (MainGameSystem.isArcadeMode)
                {
                    // Block mode lowers the target by the block count, score mode by the score;
                    // reaching zero or below flags success for the arcade system.
                    if (package.param1 == 0)
                        ArcadeBase.Quantity -= clearNo;
                    else ArcadeBase.Quantity -= scoreToAdd;

                    if (ArcadeBase.Quantity <= 0)
                    {
                        MainArcadeSystem.arcadeSuccessFinish = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Flood fill for the star: marks with 2 every cell connected to (x, y) whose value equals
    /// pieceNo exactly, skipping marked cells so each is visited once. Called on both swapped
    /// cells, it marks the star and the connected group of the piece it was swapped with.
    /// </summary>
    private void ProcessStar(int x, int y, int pieceNo)
    {
        if (pieceNo == 0)
            return;
        if (x < 0 || y < 0 || x >= sizeX || y >= sizeY)
            return;
        if (playfieldCheck[x, y] > 0)
            return;
        if (playfield[x, y] != pieceNo)
            return;

        playfieldCheck[x, y] = 2;

        ProcessStar(x - 1, y, pieceNo);
        ProcessStar(x + 1, y, pieceNo);
        ProcessStar(x, y - 1, pieceNo);
        ProcessStar(x, y + 1, pieceNo);
    }

    /// <summary>
    /// Marks runs of three or more in a line with 2 in playfieldCheck2. From each non-empty cell it
    /// scans right and up while the colour (value modulo 100) stays the same, and each step at
    /// distance 2 or more marks the last three cells. Example: a row 4 4 4 4 from x = 0 marks cells
    /// 0..2 at x2 = 2 and 1..3 at x2 = 3. Unmatched non-empty cells get 1.
    /// </summary>
    private bool CheckMatches()
    {
        bool hasMatch = false;

        for (int x = 0; x < sizeX; x++)
            for (int y = 0; y < sizeY; y++)
                playfieldCheck2[x, y] = 0;

        for (int x = 0; x < sizeX; x++)
            for (int y = 0; y < sizeY; y++)
                if (playfield[x, y] != 0)
                {
                    for (int x2 = x + 1; x2 < sizeX; x2++)
                    {
                        if (playfield[x2, y] % 100 != playfield[x, y] % 100)
                            break;
                        if (x2 - x >= 2)
                        {
                            playfieldCheck2[x2 - 2, y] = 2;
                            playfieldCheck2[x2 - 1, y] = 2;
                            playfieldCheck2[x2, y] = 2;
                            hasMatch = true;
                        }
                    }
                    for (int y2 = y + 1; y2 < sizeY; y2++)
                    {
                        if (playfield[x, y2] % 100 != playfield[x, y] % 100)
                            break;
                        if (y2 - y >= 2)
                        {
                            playfieldCheck2[x, y2 - 2] = 2;
                            playfieldCheck2[x, y2 - 1] = 2;
                            playfieldCheck2[x, y2] = 2;
                            hasMatch = true;
                        }
                    }
                    if (playfieldCheck2[x, y] == 0)
                        playfieldCheck2[x, y] = 1;
                }

        return hasMatch;
    }

    /// <summary>
    /// Marks connected same-colour groups of four or more with 2 in playfieldCheck, including
    /// shapes such as a 2x2 square or an L that hold no line of three. CheckNumSimilar sets counted
    /// cells to 1, so each group is counted once.
    /// </summary>
    private bool CheckMatches4()
    {
        bool hasMatch = false;

        for (int x = 0; x < sizeX; x++)
            for (int y = 0; y < sizeY; y++)
                playfieldCheck[x, y] = 0;

        for (int x = 0; x < sizeX; x++)
            for (int y = 0; y < sizeY; y++)
                if (playfieldCheck[x, y] == 0 && playfield[x, y] != 0)
                {
                    if (CheckNumSimilar(x, y, playfield[x, y] % 100) >= 4)
                    {
                        MarkMatches(x, y, playfield[x, y]);
                        hasMatch = true;
                    }
                }

        return hasMatch;
    }

    /// <summary>
    /// Returns the size of the unvisited connected group of the colour from (x, y), marking each
    /// counted cell 1 so the recursion never counts a cell twice.
    /// </summary>
    private int CheckNumSimilar(int x, int y, int color)
    {
        if (x < 0 || y < 0 || x >= sizeX || y >= sizeY)
            return 0;
        if (playfieldCheck[x, y] != 0)
            return 0;
        if (playfield[x, y] %100 != color)
            return 0;

        int sum = 1;
        playfieldCheck[x, y] = 1;

        return sum + CheckNumSimilar(x + 1, y, color) + CheckNumSimilar(x - 1, y, color) + CheckNumSimilar(x, y + 1, color) + CheckNumSimilar(x, y - 1, color);
    }

    /// <summary>
    /// Stops only on cells already at 2, so it walks across the cells CheckNumSimilar set to 1.
    /// </summary>
    private void MarkMatches(int x, int y, int color)
    {
        if (x < 0 || y < 0 || x >= sizeX || y >= sizeY)
            return;
        if (playfieldCheck[x, y] == 2)
            return;
        if (playfield[x, y] % 100 != color)
            return;

        playfieldCheck[x, y] = 2;

        MarkMatches(x + 1, y, color);
        MarkMatches(x - 1, y, color);
        MarkMatches(x, y + 1, color);
        MarkMatches(x, y - 1, color);
    }

    private void Update()
    {
        // A time scale of zero or less pauses everything, including the blinking and the dog
        // timer.
        if (Time.timeScale <= 0)
            return;

        // Toggles the bomb overlay layer every 0.1 seconds so bombs blink.
        flashTimer -= Time.deltaTime;
        if (flashTimer < 0f)
        {
            flashNo = (flashNo + 1) % 2;
            flashTimer = 0.1f;
        }
        specialMap1.gameObject.SetActive(flashNo == 0);

        // Fixed-step accumulator: updateNo counts whole STEP intervals elapsed and the remainder
        // carries to the next frame. Example: 0.1 plus a leftover 0.01 gives 3 steps with 0.0101
        // left over.
        float deltaTime = Mathf.Min(MAX_DELTA, Time.deltaTime);
        timerTick += deltaTime;
        int updateNo = 0;
        
        while (timerTick > STEP)
        {
            updateNo++;
            timerTick -= STEP;
        }

        switch (state)
        {
            // Short pause before the opening drop; timer counts up from its current value.
            case State.Delay:
                timer += deltaTime;
                if (timer >= 0.2f)
                    state = State.AllDrop;
                break;
            // Runs one gravity pass per elapsed step and redraws once; the first frame with steps
            // but no movement ends the drop.
            case State.AllDrop:
                if (updateNo > 0)
                {
                    bool updated = false;
                    for (int i = 0; i < updateNo; i++)
                    {
                        updated |= CheckFallingBlocks();
                    }
                    RefreshPlayfield();
                    if (!updated)//finish dropping
                    {
                        state = State.Shake;
                        timer = HIDE_SHOW_DURATION;
                        InputManager.PlayNoiseSFX(crashAudio);
                    }
                }

                break;
            case State.Shake:
                // The camera offset shrinks with the remaining time, from about 0.125 units down
                // to zero.
                timer -= deltaTime;
                cam.transform.position = origin + new Vector3(Mathf.Sin(timer * 180) * timer,
                            Mathf.Cos(timer * 250) * timer, 0) * 0.25f;
                if (timer <= 0f)
                {
                    cam.transform.position = origin;
                    state = State.Play;
                    // Presses made before play starts are discarded here.
                    buttonPressed = false;
                    comboNo = 0;
                    BGM.SetActive(true);
                }
                break;
            case State.Play:
                // Rows are counted down from the top when placing the cursor, since y = 0 is the
                // bottom row.
                cursor.transform.position = cursorOrigin + new Vector3(cursorX * 2f / 3, -(sizeY - cursorY - 1) * 2f / 3, 0f);
                cursor.gameObject.SetActive(true);

                // A change of stick direction moves at once and restarts the hold timer; holding
                // the same direction repeats the move after 0.3 seconds and then about every 0.067
                // seconds.
                if ((cursorHeldDir - InputManager.Instance.GetMovement(game.mpPlayerNo)).magnitude > 0.2f)
                {
                    cursorHeldDir = InputManager.Instance.GetMovement(game.mpPlayerNo);
                    cursorHeld = 0f;

                    ProcessCursorMovement();
                }
                else
                {
                    cursorHeld += deltaTime;
                    if (cursorHeld > 0.3f)
                    {
                        ProcessCursorMovement();
                        cursorHeld -= 0.06666f;
                    }
                }

                if (buttonPressed)
                {
                    // The swap stays in place whether or not it makes a match; only a match
                    // changes state.
                    InputManager.PlaySFX(swapAudio, false);

                    int t = playfield[cursorX, cursorY];
                    playfield[cursorX, cursorY] = playfield[cursorX + 1, cursorY];
                    playfield[cursorX + 1, cursorY] = t;

                    bool hasMatch = false;
                    // A star in either swapped cell clears its partner's connected group without
                    // needing a line or a group of four, and frees the slot for the next special.
                    if (playfield[cursorX, cursorY] == 9 || playfield[cursorX + 1, cursorY] == 9)
                    {
                        for (int x = 0; x < sizeX; x++)
                            for (int y = 0; y < sizeY; y++)
                            {
                                playfieldCheck[x, y] = 0;
                                playfieldCheck2[x, y] = 0;
                            }
                        
                        ProcessStar(cursorX, cursorY, playfield[cursorX, cursorY]);
                        ProcessStar(cursorX + 1, cursorY, playfield[cursorX + 1, cursorY]);
                        hasMatch = true;
                        hasSpecial = false;
                    }
                    else
                    {
                        hasMatch |= CheckMatches();
                        hasMatch |= CheckMatches4();
                    }

                    if (hasMatch)
                    {
                        // On any match, each bomb below row 5 also marks its 3x3 neighbourhood,
                        // clipped at the edges, and sets numUntilSpecial to 0 so the next counted
                        // piece becomes a new special.
                        for (int x = 0; x < sizeX; x++)
                            for (int y = 0; y < sizeY; y++)
                            {
                                if (playfield[x, y] == 10 && y < 5)
                                {
                                    for (int x2 = -1; x2 < 2; x2++)
                                        for (int y2 = -1; y2 < 2; y2++)
                                        {
                                            if (x + x2 >= 0 && x + x2 < sizeX && y + y2 >= 0 && y + y2 < sizeY)
                                                playfieldCheck[x + x2, y + y2] = 2;
                                        }
                                    InputManager.PlayNoiseSFX(bombAudio);
                                    hasSpecial = false;
                                    numUntilSpecial = 0;
                                }
                            }
                        matchedSprite = markedSprite;
                        state = State.Disappearing;
                        timer = 0.3f;
                        cursor.gameObject.SetActive(false);
                    }

                    RefreshPlayfield();
                    buttonPressed = false;
                }
                break;
            case State.Disappearing:
                // During the last 0.15 seconds the sprite advances one disappear frame every 0.05
                // seconds. Example: timer 0.07 gives (0.15 - 0.07) / 0.05 = 1.6, so frame 1.
                timer = Mathf.Max(0, timer - deltaTime);
                if (timer < 0.15f)
                {
                    matchedSprite = disappear[Mathf.Clamp((int)((0.15f - timer) / 0.05f), 0, 2)];
                    RefreshPlayfield();
                }
                if (timer <= 0f)
                {
                    // The pickup sound rises with the combo and stays on the last clip once
                    // comboNo passes the end of the array. comboNo increments after ClearBlocks,
                    // so a cascade's first clear scores at combo 0.
                    InputManager.PlaySFX(getAudio[Mathf.Min(getAudio.Length - 1, comboNo)], true);
                    ClearBlocks();
                    state = State.Dropping;
                    comboNo++;
                }
                break;
            // Once refilled pieces settle, a new match chains straight back to Disappearing at a
            // higher combo; otherwise play resumes and the cascade's total score is shown at the
            // cursor.
            case State.Dropping:
                if (updateNo > 0)
                {
                    bool updated = false;
                    for (int i = 0; i < updateNo; i++)
                    {
                        updated |= CheckFallingBlocks();
                    }
                    RefreshPlayfield();
                    if (!updated)//finish dropping
                    {
                        bool hasMatch = CheckMatches();
                        bool hasMatch2 = CheckMatches4();
                        if (hasMatch || hasMatch2)
                        {
                            matchedSprite = markedSprite;
                            state = State.Disappearing;
                            timer = 0.3f;
                            cursor.gameObject.SetActive(false); 
                        }
                        else {
                            state = State.Play;
                            buttonPressed = false;
                            comboNo = 0;

                            if (totalScoreAdded > 0)
                            {
                                InputManager.Instance.SpawnScoreHUD(game.mpPlayerNo, cursor.gameObject, totalScoreAdded, false);
                                totalScoreAdded = 0;
                            }
                        }
                    }
                }
                break;
        }

        // Uses the unclamped frame delta and shows the chosen dog once when the delay runs out;
        // afterwards dogTimer stays at or below zero.
        if (dogTimer > 0)
        {
            dogTimer -= Time.deltaTime;
            if (dogTimer <= 0)
            {
                dog[dogIndex].SetActive(true);
            }
        }
    }

    /// <summary>
    /// Moves one cell per axis for stick values beyond 0.5, so a diagonal moves both ways; each
    /// axis stays inside the board, and the sound plays only if a move happened.
    /// </summary>
    private void ProcessCursorMovement()
    {
        Vector2 movement = InputManager.Instance.GetMovement(game.mpPlayerNo);
        bool moved = false;
        if (movement.x < -0.5f && cursorX > 0)
        {
            cursorX--;
            moved = true;
        }
        if (movement.x > 0.5f && cursorX < sizeX - 2)
        {
            cursorX++;
            moved = true;
        }

        if (movement.y < -0.5f && cursorY > 0)
        {
            cursorY--;
            moved = true;
        }
        if (movement.y > 0.5f && cursorY < sizeY - 1)
        {
            cursorY++;
            moved = true;
        }

        if (moved)
        {
            InputManager.PlaySFX(moveAudio, false);
        }
    }

    /// <summary>
    /// Only records the press; Update performs the swap in its Play state, and the flag is cleared
    /// after each swap and whenever play begins.
    /// </summary>
    public override void ButtonPressed()
    {
        base.ButtonPressed();
        buttonPressed = true;
    }
}
