/*
 * Moves a character one tilemap cell at a time. UpdateMove slides the object from (playX, playY)
 * toward the target cell and commits the target when moveTrans reaches zero. It then reads the
 * input vector and calls MoveTo, which asks the overridable CanMoveTo and either calls StartMove
 * or only turns to face that way. The same call swaps idle sprites and walk animations for the
 * facing direction.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class FixedCharMove : Player {

    private void Start() {
    }

    /// <summary>
    /// Hook run by UpdateMove right after a step lands on its target cell; it does nothing unless
    /// overridden.
    /// </summary>
    public virtual void CheckFall() { }

    #region Movement related

    public enum MoveState {
        Up,
        Left,
        Right,
        Down
    }

    protected MoveState moveState;

    private float moveTimer = 0f;

    public Sprite upIdleSprite;
    public Sprite downIdleSprite;
    public Sprite leftRightIdleSprite;

    public SpriteAnimation upAnim;
    public SpriteAnimation downAnim;
    public SpriteAnimation leftRightAnim;

    /// <summary>
    /// Fraction of the current step still to travel: 1 right after StartMove, 0 when standing on a
    /// cell.
    /// </summary>
    protected float moveTrans;
    protected int playX, playY;
    protected int playXTarget, playYTarget;

    protected void UpdateMove(Tilemap source, float speed, Vector3 movement, bool updateSprite) {
        Vector3 pos = source.CellToWorld(new Vector3Int(playX, playY, 0));
        if (moveTrans > 0f) {
            moveTrans = Mathf.Clamp01(moveTrans - Time.deltaTime * speed);
            // Lerp runs from the target back to the current cell, so moveTrans 1 means still on
            // the start cell and 0 means arrived. With speed 4 at 60 fps, each frame removes about
            // 0.067, so one step takes roughly 15 frames.
            pos = Vector3.Lerp(source.CellToWorld(new Vector3Int(playXTarget, playYTarget, 0)), pos, moveTrans);

            if (moveTrans <= 0) {
                playX = playXTarget;
                playY = playYTarget;

                CheckFall();
            }
        }

        // Each axis test uses the unchanged playX and playY, so with diagonal input both steps may
        // be accepted and the later call wins. For example, right then up leaves the target one
        // cell up.
        if (moveTrans <= 0 && CanMove()) {
            if (movement.x < -0.5f) {
                MoveTo(-1, 0, MoveState.Left);
            }

            if (movement.x > 0.5f) {
                MoveTo(1, 0, MoveState.Right);
            }

            if (movement.y < -0.5f) {
                MoveTo(0, -1, MoveState.Down);
            }

            if (movement.y > 0.5f) {
                MoveTo(0, 1, MoveState.Up);
            }

            // This branch also runs on the frame a step starts, so the idle sprite shows for that
            // frame before the walk animation is enabled on the next one.
            if (updateSprite) {
                if (upAnim != null) {
                    upAnim.enabled = false;
                }

                if (downAnim != null) {
                    downAnim.enabled = false;
                }

                if (leftRightAnim != null) {
                    leftRightAnim.enabled = false;
                }

                switch (moveState) {
                    case MoveState.Up:
                        playerRen.sprite = upIdleSprite;
                        break;
                    case MoveState.Down:
                        playerRen.sprite = downIdleSprite;
                        break;
                    case MoveState.Left:
                        playerRen.transform.localScale = new Vector3(-1, 1, 1);
                        playerRen.sprite = leftRightIdleSprite;
                        break;
                    case MoveState.Right:
                        playerRen.transform.localScale = new Vector3(1, 1, 1);
                        playerRen.sprite = leftRightIdleSprite;
                        break;
                }
            }
        }
        else {
            // While sliding, the up and down animations restart only on the frame they become
            // enabled. The left/right animation is just enabled, and Left is drawn by mirroring
            // with a localScale x of -1.
            if (updateSprite) {
                switch (moveState) {
                    case MoveState.Up:
                        if (upAnim != null) {
                            if (!upAnim.enabled) {
                                upAnim.enabled = true;
                                upAnim.Restart();
                            }
                        }
                        else {
                            playerRen.sprite = upIdleSprite;
                        }
                        break;
                    case MoveState.Down:
                        if (downAnim != null) {
                            if (!downAnim.enabled) {
                                downAnim.enabled = true;
                                downAnim.Restart();
                            }
                        }
                        else {
                            playerRen.sprite = downIdleSprite;
                        }
                        break;
                    case MoveState.Left:
                        if (leftRightAnim != null) {
                            leftRightAnim.enabled = true;
                        }
                        else {
                            playerRen.sprite = leftRightIdleSprite;
                        }
                        playerRen.transform.localScale = new Vector3(-1, 1, 1);
                        break;
                    case MoveState.Right:
                        if (leftRightAnim != null) {
                            leftRightAnim.enabled = true;
                        }
                        else {
                            playerRen.sprite = leftRightIdleSprite;
                        }
                        playerRen.transform.localScale = new Vector3(1, 1, 1);
                        break;
                }
            }
        }


        // CellToWorld gives the cell's corner, so a fixed offset is added before placing the
        // object.
        pos += new Vector3(0.3333f, 0.33333f, 0);
        transform.position = pos;
    }

    /// <summary>
    /// The base version rejects every cell, so no step starts unless a derived class overrides it.
    /// </summary>
    protected virtual bool CanMoveTo(int x, int y) { return false; }
    protected bool CanMove() { return moveTrans <= 0.0f; }

    protected Vector2Int GetTilePos() => new Vector2Int(playX, playY);

    protected virtual void MoveTo(int xs, int ys, MoveState ms) { 
        if (CanMoveTo(playX + xs, playY + ys)) {
            StartMove(playX + xs, playY + ys, ms);
        } else if (moveState != ms) {
            moveState = ms;
        }
    }

    protected void StartMove(int x, int y, MoveState ms) {
        moveTrans = 1;
        playXTarget = x;
        playYTarget = y;

        if (moveState != ms) {
            moveState = ms;
        }
    }
    #endregion
}
