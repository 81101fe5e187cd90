/*
 * While on screen, the enemy plays its shoot animation and sound and fires a copy of projectile
 * aimed at the player, first after 0.66 seconds and then every 2 seconds. On or off screen, it
 * falls at 4 units per second while both downward Utils.GetDist checks, on layers 6 and 4, exceed
 * 0.1.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class DiggerEnemyShooter : Enemy
{
    public BoxCollider2D coll;
    public AudioClip shoot;
    public float timer;
    public DiggerEnemyProjectile projectile;

    void Start()
    {
        timer = 0.66f;
    }

    void Update()
    {
        if (gotDestroyed)
        {
            return;
        }

        if (Utils.WithinScreen(sys.cam, transform.position))
        {
            timer -= Time.deltaTime;
            if (timer < 0)
            {
                normalAnim.enabled = true;
                normalAnim.Restart();
                // Adding instead of resetting keeps the 2 second period when a frame overshoots
                // zero.
                timer += 2;
                InputManager.PlaySFX(shoot, false);

                var proj = Instantiate(projectile, transform.parent);
                proj.gameObject.SetActive(true);
                proj.transform.position = transform.position;
                proj.dir = (player.transform.position - transform.position).normalized;
            }
        }

        var v1 = Utils.GetDist(new Vector3(0, -1, 0), transform, coll, 1 << 6, 2);
        var v2 = Utils.GetDist(new Vector3(0, -1, 0), transform, coll, 1 << 4, 2);
        if (v1 > 0.1f && v2 > 0.1f)
        {
            transform.position += new Vector3(0, -1, 0) * Time.deltaTime * 4;
        }
    }
}
