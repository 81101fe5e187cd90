/*
 * Enemy that fires a bullet moving 4 units per second along dir every 1.5 s, pausing while off
 * screen. Because timer starts at 1, the first shot comes 0.5 s after it becomes active.
 */
using UnityEngine;

public class SlimeFallShooter : Enemy
{
    public SlimeFallSystem sys;
    public float dir;
    public GameObject bullet;

    float timer;

    void Start()
    {
        timer = 1f;
    }

    void Update()
    {
        if ( Utils.IsOutofScreen( sys.cam, transform, 9, 6 ) == true ) {
            return;
        }

        timer += Time.deltaTime;
        if ( timer >= 1.5f ) {
            sys.PlaySFX( sys.flame, false );

            var go = Instantiate( bullet, transform.position, transform.rotation, transform.parent );
            go.SetActive( true );
            go.GetComponent<HShooterEnemyBullet>().vel = new Vector3( dir, 0, 0 ) * 4;
            timer -= 1.50f;
        }
    }
}
