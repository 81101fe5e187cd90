/*
 * Draws a two-tile door on the maze system's main tilemap, animates it and follows the player
 * through it. Start records the cell under this object, draws the door closed and registers it
 * with the maze system. Update runs a small state machine: the door opens once the maze system's
 * pipe number exceeds doorIdx, closes again if that number drops back, and when the player goes
 * through it from left to right it scores 1000, asks for a new pending target and shuts. The
 * HidePending calls bracket the time the player stands in the doorway.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// This is the ladybug game door object (technically it's a tile not a gameObject). Handles the animations of the door.
/// </summary>
public class PipeDoor : MonoBehaviour
{
    public PipeMazeSystem mazeSystem;
    public Sprite topArea;
    public Sprite bottomArea;
    public Sprite clear;

    public int doorIdx;

    Vector3Int tilePos;

    int state=0;
    float timer=0;

    // Start is called before the first frame update
    void Start()
    {
        tilePos = mazeSystem.mainTilemap.WorldToCell(transform.position);

        // upper part door

        SetTiles(topArea, bottomArea);
        mazeSystem.RegisterDoor(this);
    }

    /// <summary>
    /// Each call creates new Tile instances for this cell and the cell below; a null sprite gives a
    /// tile with no picture. The tilemap is refreshed afterwards so the change is shown.
    /// </summary>
    void SetTiles(Sprite top, Sprite bottom)
    {
        Tile tile = ScriptableObject.CreateInstance<Tile>();
        tile.sprite = top;
        mazeSystem.mainTilemap.SetTile(tilePos, tile);

        tile = ScriptableObject.CreateInstance<Tile>();
        tile.sprite = bottom;
        mazeSystem.mainTilemap.SetTile(tilePos + new Vector3Int(0, -1, 0), tile);

        mazeSystem.mainTilemap.RefreshAllTiles();
    }

    public void SetDoorIdx(int idx)
    {
        doorIdx = idx;
    }

    // Update is called once per frame
    void Update()
    {
        // Positive when the player is to the right of the door.
        float distX = mazeSystem.player.transform.position.x - transform.position.x;

        switch (state)
        {
            case 0:
                // animation of door
                if (mazeSystem.GetPipeNo() > doorIdx)
                {
                    state = 1;
                    timer = 0;
                    SetTiles(bottomArea, null);
                    InputManager.PlaySFX(mazeSystem.openDoor, true);
                }
                break;
            case 1:
                timer += Time.deltaTime;
                // The door shows a half-open frame for 0.25 s before both cells are cleared.
                if (timer > 0.25f)
                {
                    SetTiles(clear, clear);

                    state = 2;
                }
                break;
            case 2:
                if (mazeSystem.GetPipeNo() <= doorIdx)
                {
                    state = 10; timer = 0;
                    SetTiles(bottomArea, null);
                    InputManager.PlaySFX(mazeSystem.closeDoor, true);
                }
                // The player counts as in the doorway within a third of a unit horizontally.
                if (Mathf.Abs(distX) < 0.333f)
                {
                    mazeSystem.HidePending(true);
                    state = 3;
                }
                break;
            case 3:
                // Stepping back out to the left cancels and returns to the open state.
                if (distX < -0.3333f)
                {
                    mazeSystem.HidePending(false);
                    state = 2;
                    break;
                }
                if (distX > 0.3333f)
                {
                    // if pending: return to idle and move the pending to the next not pending object
                    InputManager.Instance.AddScore(gameObject, 1000, true);
                    mazeSystem.HidePending(false);
                    mazeSystem.NewPending();
                    state = 4;
                    SetTiles(bottomArea, clear);
                    timer = 0;
                    InputManager.PlaySFX(mazeSystem.success, true);
                }
                break;
            case 4:
                timer += Time.deltaTime;
                if (timer > 0.25f)
                {
                    SetTiles(topArea, bottomArea);

                    // State 5 matches no case, so after a pass the door stays shut and Update
                    // changes nothing more.
                    state = 5;
                }
                break;
            // closing animation
            case 10:
                timer += Time.deltaTime;
                if (timer > 0.25f)
                {
                    SetTiles(topArea, bottomArea);

                    state = 0;
                }
                break;
        }
    }
}
