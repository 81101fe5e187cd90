/*
 * Moves a plane enemy in a straight line each frame after the shared enemy update. Horizontal
 * planes start 8 units higher and fly toward the camera's x position; other planes fly straight
 * down.
 */
using UnityEngine;

public class DragonShooterPlane : DragonShooterEnemy
{
    public bool horizontal;

    public float speed = 3f;

    private Vector3 dir;

    private void Start()
    {
        if (horizontal)
        {
            base.transform.position += new Vector3(0f, 8f, 0f);
            if (base.transform.position.x < system.cam.transform.position.x)
            {
                dir = new Vector3(1f, 0f, 0f);
            }
            else
            {
                dir = new Vector3(-1f, 0f, 0f);
                // Negates the y scale for planes flying left.
                base.transform.localScale = new Vector3(1f, -1f, 1f);
            }
        }
        else
        {
            dir = new Vector3(0f, -1f, 0f);
        }
    }

    private void Update()
    {
        BaseUpdate();
        base.transform.position += dir * speed * Time.deltaTime;
    }
}
