/*
 * A horizontally drifting log is removed once it is more than 10 units from the camera. It moves a
 * touching player by the same per-frame offset, so the player rides along.
 */
using UnityEngine;

public class BarrelClimberLog : BarrelClimberObject
{
    public float xvel;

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
