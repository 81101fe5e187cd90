/*
 * A rolling hazard moves horizontally at xvel and is removed once it is more than 10 units left or
 * right of the camera. On touch it moves the player by its own per-frame offset, carrying the
 * player along.
 */
using UnityEngine;

public class BarrelClimberBall : BarrelClimberObject
{
    public float xvel;

    // Start is called before the first frame update
    void Start()
    {
        if (system.cam.transform.position.x < transform.position.x)
        {
            // Mirrors the velocity for balls placed right of the camera.
            xvel = -xvel;
        }
    }

    // Update is called once per frame
    void Update()
    {
        transform.position += new Vector3(xvel, 0f, 0f) * Time.deltaTime;
        if (transform.position.x < system.cam.transform.position.x - 10f)
        {
            Destroy(this.gameObject);
        }
        if (transform.position.x > system.cam.transform.position.x + 10f)
        {
            Destroy(this.gameObject);
        }
    }

    public override void PlayerTouch()
    {
        base.PlayerTouch();
        system.player.transform.position += new Vector3(xvel, 0f, 0f) * Time.deltaTime;
    }
}
