/*
 * Moves sideways along dir while a vertical velocity falls under gravity, and jumps again when two
 * collision tiles lie directly below it. A jump restarts the animation and then freezes movement
 * for 0.25 seconds. Leaving the cell bounds wraps it to the centre of the cell on the opposite
 * edge.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class DonutCastleBounce : DonutEnemy
{
    public float speed;
    public float jumpVel;
    public float grav;
    public SpriteAnimation anim;

    float vel;
    float jumpAnimDelay = 0f;

    public override void Hurt()
    {
        DestroyMe();
    }
    void Start()
    {
    }

    void Update()
    {
        // During the jump delay the object is fully frozen and does not even fall.
        if (jumpAnimDelay > 0f)
        {
            jumpAnimDelay -= Time.deltaTime;
            return;
        }
        transform.position += dir * speed * Time.deltaTime + new Vector3(0f, vel, 0f) * Time.deltaTime;
        vel -= Time.deltaTime * grav;
        // Ground is only checked once falling faster than 1 unit per second, so the check cannot
        // fire again straight after a jump sets vel upward.
        if (vel < -1f)
        {

            // Both points, a third of a unit and about 0.56 units below the centre, must hit a
            // tile before it jumps.
            var t = sys.targetCollision.GetTile<Tile>(sys.target.WorldToCell(transform.position + new Vector3(0f,-1f /3f, 0f)));
            var t2 = sys.targetCollision.GetTile<Tile>(sys.target.WorldToCell(transform.position + new Vector3(0f, -1.666f / 3f, 0f)));
            if (t != null)
            {
                if (t2 != null)
                {
                    vel = jumpVel;
                    anim.enabled = true;
                    anim.Restart();
                    jumpAnimDelay = 0.25f;
                }
            }
        }
        var cellCoords = sys.target.WorldToCell(transform.position);
        // Wrapping keeps the other coordinate, e.g. a cell below yBottom moves to the same column
        // at yTop and snaps to that cell's centre.
        if (cellCoords.y < sys.yBottom)
        {
            cellCoords.y = sys.yTop;
            transform.position = sys.target.GetCellCenterWorld(cellCoords);
        }
        if (cellCoords.y > sys.yTop)
        {
            cellCoords.y = sys.yBottom;
            transform.position = sys.target.GetCellCenterWorld(cellCoords);
        }
        if (cellCoords.x < sys.xLeft)
        {
            cellCoords.x = sys.xRight;
            transform.position = sys.target.GetCellCenterWorld(cellCoords);
        }
        if (cellCoords.x > sys.xRight)
        {
            cellCoords.x = sys.xLeft;
            transform.position = sys.target.GetCellCenterWorld(cellCoords);
        }
    }
}
