/*
 * Drifts a sprite at a constant velocity and wraps it around a box of ±xWrapDist by ±yWrapDist
 * centred on cam, so the sprite keeps reappearing on the far side. Start can scatter the starting
 * position and adds a random extra speed that keeps the velocity's sign. A velocity of zero stays
 * zero.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Playables;

public class SpriteRepeatMove : MonoBehaviour
{
    public float xWrapDist = 9.0f;
    public float yWrapDist = 6.0f;

    public float xVel = -4.0f;
    public float xVelRandAdd = 4.0f;

    public float yVelRandAdd = 4.0f;
    public Transform cam;
    public float yVel;
    public bool xRandom;
    public bool yRandom;

    // Use this for initialization
    void Start()
    {
        Vector3 pos = transform.position;
        // The random start range is centred on the world origin, not on cam.
        if (xRandom)
        {
            pos.x = Random.Range(-xWrapDist, xWrapDist);
        }
        if (yRandom)
        {
            pos.y = Random.Range(-yWrapDist, yWrapDist);
        }
        transform.position = pos;
        // Example: xVel -4 with xVelRandAdd 4 ends up between -8 and -4.
        if (xVel < 0)
        {
            xVel -= Random.Range(0, xVelRandAdd);
        }
        if (xVel > 0)
        {
            xVel += Random.Range(0, xVelRandAdd);
        }
        if (yVel < 0)
        {
            yVel -= Random.Range(0, yVelRandAdd);
        }
        if (yVel > 0)
        {
            yVel += Random.Range(0, yVelRandAdd);
        }
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 pos = transform.position;
        pos.x += xVel * Time.deltaTime;
        pos.y += yVel * Time.deltaTime;

        // The wrap shifts by the full box width. Example: with cam x 0 and wrap 9, x -9.1 becomes
        // 8.9.
        if (pos.x < cam.transform.position.x - xWrapDist)
        {
            pos.x += xWrapDist * 2.0f;
        }
        else if (pos.x > cam.transform.position.x + xWrapDist)
        {
            pos.x -= xWrapDist * 2.0f;
        }

        // Vertical wrapping works the same way, using yWrapDist.
        if (pos.y < cam.transform.position.y - yWrapDist)
        {
            pos.y += yWrapDist * 2.0f;
        }
        else if (pos.y > cam.transform.position.y + yWrapDist)
        {
            pos.y -= yWrapDist * 2.0f;
        }
        transform.position = pos;
    }
}
