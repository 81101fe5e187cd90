/*
 * Runs a falling-block stacking minigame over a scrolling tilemap backdrop. Start splits the
 * hidden source tilemap into sections and copies the first one into the visible target. Update
 * stacks another section on top whenever the top of the built area comes into view. Each puzzle
 * writes a random piece of up to five cells into the rows grid at once, then animates its sprites
 * down over 15 steps while shadows mark the columns. When the fall ends and the player is not in
 * the death sequence, filled rows advance curRow and raise the camera target, and the next piece
 * is generated.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;

public class PuzzleFallSystem : MonoBehaviour
{
 // Start is called before the first frame update
 void Start()
    {
        rows = new List<int[]>();
        shadowPos = new Dictionary<int, int>();
        game = GetComponent<Game>();
        source.gameObject.SetActive(false);
        target.gameObject.SetActive(true);

        character.playerNo = game.mpPlayerNo;

        // Starts 0.6666 above the camera's position; each filled row later adds 8/6 (about
        // 1.3333), which matches the row spacing in GetBlockPos.
        camTarget = cam.transform.position + new Vector3(0, 0.6666f, 0);

        // SetupRoom indexes these sections and stacks its copies upward from startY.
        sections = Utils.BreakupTilemapVUp(source, separator, out startY);

        y = startY;
        x = source.cellBounds.xMin;
        skyObjectY = y + 5;

        SetupRoom();
        GenerateNewPuzzle();
    }

    int prevIdx = -1;
    /// <summary>
    /// Copies one section of source into target at (x, y) and raises y by that section's height, so
    /// the next copy sits above it. The first room always uses section 0. Later rooms draw from
    /// index 1 up, with roomRandVal as a changing argument, and redraw while the pick equals the
    /// previous one; with two or fewer sections a repeat is accepted so the loop can end.
    /// </summary>
    void SetupRoom()
    {
        int i = 0;
        if (roomIdx > 0)
        {
            do
            {
                i = game.GetRandInt(1, sections.Count, roomRandVal++);
            } while (i == prevIdx && sections.Count > 2);
        }

        prevIdx = i;

        {
            var repl = Utils.GetSpriteList(objectReplace);

            Utils.CopyTilemapV(source, sections, i, target, x, y, null, repl);
            Utils.ReplaceObjectsV(source, target, sections, i, objectReplace, x, y, objectBase.transform, repl);

            // Height of the section just copied; Update checks the new y against the screen to
            // decide when to call this again.
            y += (sections[i].max - sections[i].min);
        }

        roomIdx++;
    }

    /// <summary>
    /// Needs the collections that Start creates. Recomputes each column's shadow row, destroys the
    /// previous shadows, resets the fall to 15 steps and places one new piece. The piece's cells go
    /// into rows immediately; only its sprites lag behind.
    /// </summary>
    void GenerateNewPuzzle()
    {
        while (rows.Count <= curRow)
        {
            int[] newRow = new int[numPerRow];
            rows.Add(newRow);
        }

        for (int i = 0; i < numPerRow; i++)
        {
            if (!shadowPos.ContainsKey(i))
                shadowPos.Add(i, 0);

            // Scans down from three rows above curRow while cells are empty. It stops on the
            // highest filled cell, or at -1 because IsAvailable rejects negative rows. Example:
            // with rows 0 and 1 filled and curRow 2, the result is 1.
            int row = curRow + 3;
            while (IsAvailable(i, row, false))
                row--;

            shadowPos[i] = row;
        }

        if (shadows != null)
        {
            for (int i = 0; i < shadows.Count; i++)
                Destroy(shadows[i].gameObject);
        }

        int attempts = 0;

        shadows = new List<GameObject>();
        fallingBlocks = new List<Transform>();
        fallDist = 15;

        do
        {
            int x = game.GetRandInt(0, numPerRow, -1);

            // The first try uses the narrower 2 to 6 range of GetRandInt and later tries use the
            // whole row. A try needs an empty, supported cell on curRow, and if 1001 tries fail,
            // no piece is placed.
            if (attempts == 0)
                x = game.GetRandInt(2, 6, -1);

            if (IsAvailable(x, curRow))
            {
                SpawnBlocks(x, curRow, 1);

                // Steps through the block prefabs in order and wraps at the end.
                blockIdx = (blockIdx + 1) % blocks.Length;
                break;
            }

            attempts++;
        } while (attempts <= 1000);
    }
    // Update is called once per frame
    void Update()
    {
        var mvm = InputManager.Instance.GetMovement(game.mpPlayerNo);

        if (fallDist > 0)
        {
            fallTimer += Time.deltaTime;

            // Holding up leaves a net 0.25x of frame time and holding down gives 2.5x. At 0.1 s
            // per step, the 15-step fall lasts about 1.5 s, 6 s or 0.6 s. Input is ignored during
            // the death sequence.
            if (mvm.y > 0.5f && deadTimer <= 0)
                fallTimer -= Time.deltaTime * 0.75f;
            if (mvm.y < -0.5f && deadTimer <= 0)
                fallTimer += Time.deltaTime * 1.5f;

            if (fallTimer > 0.1f)
            {
                fallTimer = 0;
                fallDist--;

                // Each step lowers every sprite by 0.66666, half a row, so 15 steps remove exactly
                // the offset they were spawned with.
                for (int i = 0; i < fallingBlocks.Count; i++)
                    fallingBlocks[i].position -= new Vector3(0.0f, 0.66666f, 0.0f);
            }
        }

        // Starts a 2 s death sequence: the character is hidden, and a separate sprite shown 2.6666
        // above it sinks at 7.5 units per second.
        if (character.Squished && deadTimer <= 0)
        {
            character.gameObject.SetActive(false);
            playerDead.gameObject.SetActive(true);
            playerDead.transform.position = character.transform.position + new Vector3(0.0f, 2.6666f, 0.0f);
            deadTimer = 2;

            InputManager.PlaySFX(gotHit, true);
        }

        if (deadTimer > 0)
        {
            deadTimer -= Time.deltaTime;
            playerDead.transform.position -= new Vector3(0, Time.deltaTime * 7.5f, 0.0f);
            // Respawn waits until the current fall has finished; the character goes to the
            // camera's x and y and keeps its own z.
            if (deadTimer <= 0 && fallDist <= 0)
            {
                var posSet = character.transform.position;
                posSet.x = cam.transform.position.x;
                posSet.y = cam.transform.position.y;
                character.transform.position = posSet;
                character.gameObject.SetActive(true);
                character.Squished = false;
            }
        }

        // Runs once per landed piece, because GenerateNewPuzzle sets fallDist back to 15.
        if (fallDist <= 0 && deadTimer <= 0)
        {
            int filled = 0;

            // Moves curRow past every row whose 8 cells are all nonzero and raises the camera
            // target one row height each time, so several rows can be passed in one frame.
            do
            {
                while (rows.Count <= curRow)
                {
                    int[] newRow = new int[numPerRow];
                    rows.Add(newRow);
                }

                filled = 0;
                for (int i = 0; i < numPerRow; i++)
                {
                    if (rows[curRow][i] != 0)
                        filled++;
                }

                if (filled >= numPerRow)
                {
                    curRow++;
                    camTarget += new Vector3(0.0f, 8.0f/6.0f, 0.0f);
                }
            } while (filled >= numPerRow);

            GenerateNewPuzzle();
        }

        // Compares the top edge y of the built backdrop, at source's middle column, with the
        // camera view.
        if (Utils.WithinScreen(cam, target, (source.cellBounds.xMin + source.cellBounds.xMax) / 2, y))
        {
            SetupRoom();
        }

        // The camera glides toward camTarget at 5 units per second instead of jumping a row.
        cam.transform.position = Vector3.MoveTowards(cam.transform.position, camTarget, Time.deltaTime * 5.0f);
    }

    /// <summary>
    /// Places one cell and may grow the piece by one neighbour through recursion, giving 1 to 5
    /// cells; the call with numPieces 5 places its cell and returns. The cell is marked in rows
    /// before its sprite exists, so later IsAvailable calls treat it as taken and as support for
    /// the cell above.
    /// </summary>
    void SpawnBlocks(int x, int row, int numPieces)
    {
        while (rows.Count <= row)
        {
            int[] newRow = new int[numPerRow];
            rows.Add(newRow);
        }

        rows[row][x] = 1;

        // The sprite starts fallDist * 0.66666 above its grid slot, and Update removes that offset
        // step by step.
        var block = Utils.Spawn(blocks[blockIdx], objectBase.transform, GetBlockPos(x, row) + new Vector3(0.0f, fallDist * 0.66666f, 0.0f));
        fallingBlocks.Add(block.transform);

        // Uses the shadow row computed before this piece was written into rows.
        var shadow = Utils.Spawn(shadowBlock, objectBase.transform, GetBlockPos(x, shadowPos[x]));
        shadows.Add(shadow);

        if (numPieces > 4)
            return;

        // randVal picks the neighbour order: right-left-up, left-right-up or up-right-left. The
        // first available neighbour is taken, and growth stops when none is available.
        int randVal = game.GetRandInt(0, 2, -1);
        if (numPieces <= 2)
            randVal = game.GetRandInt(0, 2, -1);

        if (randVal == 0)
        {
            if (IsAvailable(x + 1, row))
                SpawnBlocks(x + 1, row, numPieces + 1);
            else if (IsAvailable(x - 1, row))
                SpawnBlocks(x - 1, row, numPieces + 1);
            else if (IsAvailable(x, row + 1))
                SpawnBlocks(x, row + 1, numPieces + 1);
        }
        else if (randVal == 1)
        {
            if (IsAvailable(x - 1, row))
                SpawnBlocks(x - 1, row, numPieces + 1);
            else if (IsAvailable(x + 1, row))
                SpawnBlocks(x + 1, row, numPieces + 1);
            else if (IsAvailable(x, row + 1))
                SpawnBlocks(x, row + 1, numPieces + 1);
        }
        else if (randVal == 2)
        {
            if (IsAvailable(x, row + 1))
                SpawnBlocks(x, row + 1, numPieces + 1);
            else if (IsAvailable(x + 1, row))
                SpawnBlocks(x + 1, row, numPieces + 1);
            else if (IsAvailable(x - 1, row))
                SpawnBlocks(x - 1, row, numPieces + 1);
        }
    }

    /// <summary>
    /// A cell counts as available when it lies within the 8 columns and is empty; with checkBelow,
    /// it must also rest on a filled cell or on row 0. As a side effect, rows grows up to row,
    /// which lets callers index rows[row] afterwards. Example: an empty (3, 0) is available; an
    /// empty (3, 2) above an empty (3, 1) is not.
    /// </summary>
    bool IsAvailable(int x, int row, bool checkBelow = true)
    {
        if (row < 0)
            return false;

        while (rows.Count <= row)
        {
            int[] newRow = new int[numPerRow];
            rows.Add(newRow);
        }

        if (x < 0 || x >= numPerRow)
            return false;

        if (checkBelow && IsAvailable(x, row - 1, false))
            return false;

        if (rows[row][x] != 0)
            return false;

        return true;
    }

    Vector3 GetBlockPos(int x, int row)
    {
        // Columns and rows are both about 1.3333 units apart, measured from blockPosStart.
        return new Vector3(x * 1.3333f, row * 1.33333f, 0.0f) + blockPosStart.transform.position;
    }


    public Tilemap source;
    public Tilemap target;

    public Utils.ObjectReplace[] objectReplace;

    public Sprite separator;

    List<Utils.SectionData> sections;

    public GameObject objectBase;

    public Camera cam;

    public GameObject[] blocks;
    public GameObject shadowBlock;

    public GameObject blockPosStart;

    public PlatformerCharacter character;
    public AudioClip gotHit;

    Game game;

    int startY;
    int x;
    int y;
    int x2;

    int roomIdx;

    Vector3 camTarget;

    int skyObjectY;

    /// <summary>
    /// One int[numPerRow] per row, counting from the bottom; a nonzero entry means the cell holds a
    /// block.
    /// </summary>
    List<int[]> rows;

    /// <summary>
    /// The lowest row not yet completely filled; new pieces are placed on it.
    /// </summary>
    int curRow;

    const int numPerRow = 8;

    int blockIdx;

    List<Transform> fallingBlocks;

    List<GameObject> shadows;

    /// <summary>
    /// Maps a column index to its shadow row for the current piece.
    /// </summary>
    Dictionary<int, int> shadowPos;

    /// <summary>
    /// Half-row steps left before the falling sprites reach their slots; zero means the piece has
    /// landed.
    /// </summary>
    int fallDist;
    float fallTimer;

    public Transform playerDead;

    float deadTimer;

    /// <summary>
    /// Passed to GetRandInt for room picks and incremented after each draw.
    /// </summary>
    int roomRandVal;
}
