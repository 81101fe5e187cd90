/*
 * Moves an object left at xvel, keeping it on the ground with the same below-probe and push-up
 * limit as the player and falling under its own gravity otherwise; it does nothing while outside
 * the camera's view.
 */
using UnityEngine;

public class SkateboardTire : MonoBehaviour
{
    public float grav = -20f;
    public float xvel = -5f;
    public BoxCollider2D coll;
    public Camera cam;

    float velY;

    void Update()
    {
        if (!Utils.WithinScreen(cam, transform.position))
        {
            return;
        }

        transform.position += new Vector3(xvel * Time.deltaTime, 0f, 0f);
        float dist = Utils.GetDist(new Vector3(0f, -0.66666f, 0f), transform, coll, 64, 2);

        if (dist < 0 && velY < 0.5f)
        {
            dist = Mathf.Clamp(dist, -Time.deltaTime * 5, 0f);
            transform.position += new Vector3(0, -dist);
            velY = 0;
        }
        else
        {
            velY += grav * Time.deltaTime;
            transform.position += new Vector3(0, velY * Time.deltaTime + 0.5f * grav * Time.deltaTime * Time.deltaTime);
        }
    }
}
