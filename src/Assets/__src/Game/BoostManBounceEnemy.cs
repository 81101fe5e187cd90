/*
 * Moves an enemy diagonally at a fixed speed, starting toward sys's position on each axis, and
 * reflects each velocity component off colliders. Awake records the spawn point; OnDisable returns
 * the enemy there and re-aims it.
 */
using UnityEngine;
using UnityEngine.UI;

public class BoostManBounceEnemy : BoostManEnemy
{
    float speed = 3f;
    private Vector3 origin;
    private Vector3 vel;

    private void OnDisable()
    {
        transform.position = origin;
        Check();

    }

    void Awake()
    {
        origin = transform.position;
        Check();
    }
    /// <summary>
    /// Aims each axis toward sys, e.g. an enemy below-left gets (+3, +3). An equal coordinate picks
    /// the negative direction.
    /// </summary>
    void Check()
    {
        vel = Vector3.zero;
        if (transform.position.x < sys.transform.position.x)
        {
            vel.x = speed;
        }
        else
        {
            vel.x = -speed;
        }
        if (transform.position.y < sys.transform.position.y)
        {
            vel.y = speed;
        }
        else
        {
            vel.y = -speed;
        }
    }

    void Update()
    {
        if (!IsVisible())
            return;

        transform.position += vel * Time.deltaTime;

        // A negative distance means overlap: the enemy is pushed back along that side. Velocity
        // flips only if it was heading into that side.
        float dist = GetColliderDist(new Vector3(-1f, 0f, 0f));
        if (dist < 0)
        {
            transform.position += new Vector3(-1f, 0f, 0f) * dist;
            if (vel.x < 0)
            {
                vel.x = speed;
            }
        }
        dist = GetColliderDist(new Vector3(1f, 0f, 0f));
        if (dist < 0)
        {
            transform.position += new Vector3(1f, 0f, 0f) * dist;
            if (vel.x > 0)
            {
                vel.x = -speed;
            }
        }

        dist = GetColliderDist(new Vector3(0f, 1f, 0f));
        if (dist < 0)
        {
            transform.position += new Vector3(0f, 1f, 0f) * dist;
            if (vel.y > 0)
            {
                vel.y = -speed;
            }
        }
        dist = GetColliderDist(new Vector3(0f, -1f, 0f));
        if (dist < 0)
        {
            transform.position += new Vector3(0f, -1f, 0f) * dist;
            if (vel.y < 0)
            {
                vel.y = speed;
            }
        }
    }
}
