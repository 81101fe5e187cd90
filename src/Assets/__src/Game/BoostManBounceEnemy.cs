using UnityEngine;
using UnityEngine.UI;

public class BoostManBounceEnemy : BoostManEnemy
{
    float xvel = 3f;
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
    void Check()
    {
        vel = Vector3.zero;
        if (transform.position.x < sys.transform.position.x)
        {
            vel.x = xvel;
        }
        else
        {
            vel.x = -xvel;
        }
        if (transform.position.y < sys.transform.position.y)
        {
            vel.y = xvel;
        }
        else
        {
            vel.y = -xvel;
        }
    }

    void Update()
    {
        if (!IsVisible())
            return;

        transform.position += vel * Time.deltaTime;

        float dist = GetColliderDist(new Vector3(-1f, 0f, 0f));
        if (dist < 0)
        {
            transform.position += new Vector3(-1f, 0f, 0f) * dist;
            if (vel.x < 0)
            {
                vel.x = xvel;
            }
        }
        dist = GetColliderDist(new Vector3(1f, 0f, 0f));
        if (dist < 0)
        {
            transform.position += new Vector3(1f, 0f, 0f) * dist;
            if (vel.x > 0)
            {
                vel.x = -xvel;
            }
        }

        dist = GetColliderDist(new Vector3(0f, 1f, 0f));
        if (dist < 0)
        {
            transform.position += new Vector3(0f, 1f, 0f) * dist;
            if (vel.y > 0)
            {
                vel.y = -xvel;
            }
        }
        dist = GetColliderDist(new Vector3(0f, -1f, 0f));
        if (dist < 0)
        {
            transform.position += new Vector3(0f, -1f, 0f) * dist;
            if (vel.y < 0)
            {
                vel.y = xvel;
            }
        }
    }
}
