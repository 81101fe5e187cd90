/*
 * A spark hazard walks along tilemap platforms, falls when nothing is below it and steps down
 * ladders one grid cell at a time. Update runs a state machine: state 0 walks or falls using box
 * casts against layer 6, and state 3 descends ladder cells on the targetCollision grid. The spark
 * is destroyed once it is 10 units below the camera.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class BarrelClimberSpark : BarrelClimberObject
{
    public float speed;
    public float acc;

    public Sprite ladderTop, ladderBottom;
    public BoxCollider2D coll, smallcoll;
    /// <summary>
    /// Current grid cell in targetCollision; ladder descent interpolates from the centre of this
    /// cell to the one below.
    /// </summary>
    private Vector3Int pos;

    /// <summary>
    /// Progress from 0 to 1 through the current cell step.
    /// </summary>
    private float trans;
    /// <summary>
    /// Fall speed multiplier; it is reset to 1 while walking, so every fall starts from the same
    /// speed.
    /// </summary>
    private float vel;
    private int state;
    /// <summary>
    /// Walking direction, 1 for right and -1 for left, picked at random in Start.
    /// </summary>
    private int dir;

    // Start is called before the first frame update
    void Start()
    {
        pos = system.targetCollision.WorldToCell(transform.position);
        trans = 0f;
        dir = system.game.GetRandInt(0, 2) == 0 ? 1 : -1;
    }

    // Update is called once per frame
    void Update()
    {
        switch (state)
        {
            case 0:
                pos = system.targetCollision.WorldToCell(transform.position);
                var below = system.targetCollision.GetTile<Tile>(pos + new Vector3Int(0, -1, 0));
                // Falling is checked first, so the ladder and walking branches only run when there
                // is ground below. A positive downward cast result is treated as room to fall.
                if (CheckCast(new Vector3(0f, -0.6666f, 0f), transform, coll, 1 << 6) > 0f)
                {
                    vel += acc * Time.deltaTime;
                    // Distance follows constant acceleration. With speed 2, acc 10, a 0.02 s frame
                    // and vel starting at 1, vel becomes 1.2 and the step is 0.048 + 0.002 = 0.05
                    // units.
                    float dist = Time.deltaTime * speed * vel + 0.5f * acc * Time.deltaTime * Time.deltaTime;
                    transform.position += new Vector3(0f, -dist, 0f);
                }
                else if (below != null && below.sprite == ladderTop)
                {
                    // Standing on a ladder top switches to descent from this cell; because the
                    // lerp starts at the cell centre, the spark snaps onto the ladder column.
                    vel = 1f;
                    trans = 0f;
                    state = 3;
                    pos = system.targetCollision.WorldToCell(transform.position);
                }
                else if (dir == -1)
                {
                    transform.position += new Vector3(-speed, 0f, 0f) * Time.deltaTime;
                    vel = 1f;
                    // A negative result from the sideways cast counts as a wall and turns the
                    // spark around.
                    if (CheckCast(new Vector3(-0.6666f, 0f, 0f), transform, smallcoll, 1 << 6) < 0f)
                    {
                        dir = -dir;
                    }
                }
                else if (dir == 1)
                {
                    transform.position += new Vector3(speed, 0f, 0f) * Time.deltaTime;
                    vel = 1f;
                    if (CheckCast(new Vector3(0.6666f, 0f, 0f), transform, smallcoll, 1 << 6) < 0f)
                    {
                        dir = -dir;
                    }
                }
                break;
            case 1:
                {
                    trans += Time.deltaTime * speed;
                    var start = system.targetCollision.GetCellCenterWorld(pos);
                    var end = system.targetCollision.GetCellCenterWorld(pos + new Vector3Int(dir, 0, 0));
                    transform.position = Vector3.Lerp(start, end, trans);
                    if (trans >= 1f)
                    {
                        pos += new Vector3Int(dir, 0, 0);
                        state = 0;
                    }
                    break;
                }
            case 2:
                {
                    vel += acc * Time.deltaTime;
                    trans += Time.deltaTime * speed * vel + 0.5f * acc * Time.deltaTime * Time.deltaTime;

                    var start = system.targetCollision.GetCellCenterWorld(pos);
                    var end = system.targetCollision.GetCellCenterWorld(pos + new Vector3Int(0, -1, 0));
                    transform.position = Vector3.Lerp(start, end, trans);
                    if (trans >= 1f)
                    {
                        pos += new Vector3Int(0, -1, 0);
                        if (system.targetCollision.GetTile<Tile>(pos + new Vector3Int(0, -1, 0)) == null)
                        {
                            trans -= 1f;
                        }
                        else
                        {
                            state = 0;
                            dir = system.game.GetRandInt(0, 2) == 0 ? 1 : -1;
                        }
                    }
                    break;
                }
            case 3:
                {
                    // Steps at speed cells per second; each completed step moves pos down one
                    // cell.
                    trans += Time.deltaTime * speed;

                    var start = system.targetCollision.GetCellCenterWorld(pos);
                    var end = system.targetCollision.GetCellCenterWorld(pos + new Vector3Int(0, -1, 0));
                    transform.position = Vector3.Lerp(start, end, trans);
                    if (trans >= 1f)
                    {
                        pos += new Vector3Int(0, -1, 0);
                        var nextBelow = system.targetCollision.GetTile<Tile>(pos + new Vector3Int(0, -1, 0));
                        // Descent continues while the cell under the new one is empty or a ladder
                        // bottom; otherwise the spark resumes walking in a random direction.
                        if (nextBelow == null || nextBelow.sprite == ladderBottom)
                        {
                            trans = 0f;
                        }
                        else
                        {
                            state = 0;
                            dir = system.game.GetRandInt(0, 2) == 0 ? 1 : -1;
                        }
                    }
                    break;
                }
        }

        if (transform.position.y < system.cam.transform.position.y - 10f)
        {
            Destroy(this.gameObject);
        }
    }

    /// <summary>
    /// Forwards to Utils.GetDist; its dir parameter is the cast offset, not the walking direction
    /// field.
    /// </summary>
    public float CheckCast(Vector3 dir, Transform t, BoxCollider2D coll, int layerMask, int iterations = 2, bool checkCollisions = false)
    {
        return Utils.GetDist(dir, t, coll, layerMask, iterations);
    }

    public override void PlayerTouch()
    {
        base.PlayerTouch();
    }
}
