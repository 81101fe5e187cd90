/*
 * Moves an enemy sideways each frame, turns it around at obstacles and keeps it on the ground. Its
 * walking direction is the negated sign of localScale.x, so flipping the scale also reverses the
 * walk.
 */
using UnityEngine;

public class JumperEnemyWalker : MonoBehaviour
{
    public float vel = 1f;
    public BoxCollider2D boxColl;
    float yVel;

    void Start()
    {

    }

    void Update()
    {
        float deltaTime = Time.deltaTime;

        transform.position += new Vector3(-transform.localScale.x * vel * deltaTime, 0, 0);

        if(Utils.HasObstacle(new Vector3(-transform.localScale.x, 0, 0), transform, boxColl, 80, 2))
        {
            Vector3 s = transform.localScale;
            s.x = -s.x;
            transform.localScale = s;
        }

        float dist = Utils.GetDist(new Vector3(0, -1, 0), transform, boxColl, 80, 2);
        // A negative distance counts as overlap and is pushed out. A gap above 0.01 makes the
        // enemy fall, speeding up by 5 per second.
        if(dist < 0)
        {
            transform.position += new Vector3(0, -dist, 0);
            yVel = 0;
        }
        else if(dist > 0.01f)
        {
            yVel -= deltaTime * 5;
            transform.position += new Vector3(0, yVel * deltaTime, 0); 
        }
        else
        {
            yVel = 0;
        }
    }
}
