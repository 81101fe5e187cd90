/*
 * Moves in a straight line at speed and bounces inside the cell bounds held by sys, flipping
 * whichever direction component would carry it out.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class DonutCastleBall : DonutEnemy
{
    public float speed;
    public float climbSpeed;

    public override void Hurt()
    {
        DestroyMe();
    }

    void Start()
    {
    }

    void Update()
    {
        transform.position += dir * speed * Time.deltaTime;
        var cellCoords = sys.target.WorldToCell(transform.position);
        // Each flip also checks the current sign, so a ball still outside the bounds on the next
        // frame is not turned back outward.
        if (cellCoords.y <= sys.yBottom && dir.y < 0f)
        {
            dir.y = 1f;
        }
        if (cellCoords.y >= sys.yTop && dir.y > 0f)
        {
            dir.y = -1f;
        }
        if (cellCoords.x <= sys.xLeft && dir.x < 0f)
        {
            dir.x = 1f;
        }
        if (cellCoords.x >= sys.xRight && dir.x > 0f)
        {
            dir.x = -1f;
        }
    }
}
