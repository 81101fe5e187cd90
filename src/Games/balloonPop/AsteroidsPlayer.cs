/*
 * Runs the player ship in a wrap-around shooter. Each frame it reads movement input for the game's
 * player number, accelerates and clamps the velocity, moves the ship and centres the shared camera
 * on it. A direction held for more than 0.1 s becomes one of eight facings, which sets the sprite,
 * the rotation and the shot direction. Holding the button fires one or two bullets through
 * SpawnBullet. Touching enemies or enemy bullets costs a life and starts a 2 s respawn countdown.
 * Init must run before the first Update, because nearly every step reads the shared Asteroids
 * object.
 */
using UnityEngine;

public class AsteroidsPlayer : MonoBehaviour
{
    public Vector4 bounds;
    public float maxVel, accel;
    public Sprite lookingUp, lookingDiag;
    public SpriteRenderer sprRen;
    public GameObject fireUp, fireDiag, bullet, bulletDiag, destroyFX;

    public AudioClip pickupItem;

    /// <summary>
    /// Starts as up, so the first held direction is compared against up.
    /// </summary>
    Vector2Int prevDir = new Vector2Int(0, 1);
    Vector2 vel;
    Camera cam;

    Asteroids asteroids;

    public void Init(Asteroids asteroids)
    {
        this.asteroids = asteroids;
    }
    /// <summary>
    /// heldDir counts how many seconds the current rounded direction has been held. shootDir stays
    /// zero until the first facing is chosen, and the magnitude check before firing blocks shots
    /// until then.
    /// </summary>
    float heldDir;
    Vector3 shootDir;
    bool fireFlash;
    float cooldown, deathCooldown, invulnerability, buttonHeldTimer;
    private void Update()
    {
        // While dead, the flames are hidden and every other step is skipped until the countdown
        // expires.
        if (deathCooldown > 0)
        {
            fireUp.SetActive(false);
            fireDiag.SetActive(false);

            deathCooldown -= Time.deltaTime;
            // The ship respawns where it died, because the position is never reset: velocity is
            // zeroed, it is invulnerable for 2 s and it drops back to a single shot.
            if (deathCooldown <= 0)
            {
                vel = new Vector2(0, 0);
                sprRen.enabled = true;
                invulnerability = 2;
                asteroids.bullets = 1;
            }
            return;
        }
        Vector2 walkdir = InputManager.Instance.GetMovement(asteroids.game.mpPlayerNo);
        vel += walkdir * Time.deltaTime * 20;
        float smallLimit = 5f;
        // The clamp is applied per axis, so diagonal speed can reach about 7.07 (5 times the
        // square root of 2), not 5.
        vel.x = Mathf.Clamp(vel.x, -smallLimit, smallLimit);
        vel.y = Mathf.Clamp(vel.y, -smallLimit, smallLimit);

        transform.position = transform.position + new Vector3(vel.x, vel.y, 0) * Time.deltaTime;

        // The camera keeps z at -10 and takes only the ship's x and y.
        Vector3 pos = transform.position;
        pos.z = -10;
        asteroids.cam.transform.position = pos;

        // Each input axis is rounded to -1, 0 or 1. For example, a stick at (0.6, 0.4) becomes (1,
        // 0), which means right.
        Vector2Int dir = new Vector2Int(Mathf.RoundToInt(walkdir.x), Mathf.RoundToInt(walkdir.y));
        bool firing = false;
        if (dir != new Vector2Int(0, 0))
        {
            // Encodes the direction as (x+1) + (y+1)*10, giving values from 0 to 22. Up-right
            // (1,1) gives 2+20=22, and left (-1,0) gives 0+10=10; the case labels below use the
            // same sums.
            int dirTotal = (dir.x + 1) + (dir.y * 10 + 10);
            heldDir += Time.deltaTime;
            // Changing direction restarts the hold timer, so a new facing takes effect only after
            // 0.1 s of a steady hold.
            if (dir != prevDir)
            {
                heldDir = 0;
            }

            if (heldDir > 0.1f)
            {
                // Here "firing" only drives the thruster flame below; shooting is handled
                // separately by the button.
                firing = true;
                // Cardinal directions use the up sprite rotated in 90-degree steps. Each diagonal
                // uses the up-right diagonal sprite, rotated by the same angle as its case; for
                // example, up-left (20) is that sprite turned 90 degrees.
                switch (dirTotal)
                {
                    case 1 + 20:
                        transform.rotation = Quaternion.AngleAxis(0, new Vector3(0, 0, 1));
                        sprRen.sprite = lookingUp;
                        shootDir = new Vector3(0, 1, 0);
                        break;
                    case 2 + 20:
                        transform.rotation = Quaternion.AngleAxis(0, new Vector3(0, 0, 1));
                        sprRen.sprite = lookingDiag;
                        shootDir = new Vector3(1, 1, 0);
                        break;
                    case 0 + 10:
                        transform.rotation = Quaternion.AngleAxis(90, new Vector3(0, 0, 1));
                        sprRen.sprite = lookingUp;
                        shootDir = new Vector3(-1, 0, 0);
                        break;
                    case 0 + 20:
                        transform.rotation = Quaternion.AngleAxis(90, new Vector3(0, 0, 1));
                        sprRen.sprite = lookingDiag;
                        shootDir = new Vector3(-1, 1, 0);
                        break;
                    case 2 + 10:
                        transform.rotation = Quaternion.AngleAxis(-90, new Vector3(0, 0, 1));
                        sprRen.sprite = lookingUp;
                        shootDir = new Vector3(1, 0, 0);
                        break;
                    case 2 + 0:
                        transform.rotation = Quaternion.AngleAxis(-90, new Vector3(0, 0, 1));
                        sprRen.sprite = lookingDiag;
                        shootDir = new Vector3(1, -1, 0);
                        break;
                    case 1 + 0:
                        transform.rotation = Quaternion.AngleAxis(180, new Vector3(0, 0, 1));
                        sprRen.sprite = lookingUp;
                        shootDir = new Vector3(0, -1, 0);
                        break;
                    case 0 + 0:
                        transform.rotation = Quaternion.AngleAxis(180, new Vector3(0, 0, 1));
                        sprRen.sprite = lookingDiag;
                        shootDir = new Vector3(-1, -1, 0);
                        break;


                }
            }

            // prevDir changes only while there is input. Releasing the stick resets heldDir in the
            // else branch instead.
            prevDir = dir;
        }
        else
        {
            heldDir = 0;
            if(vel.magnitude > 0)
            {
                // With no input, drag pulls the speed toward zero at 10 units per second per
                // second.
                vel = Vector3.MoveTowards(vel, new Vector3(0, 0), Time.deltaTime * 10f);
            }
        }


        if (firing)
        {
            // The flame flips on or off every frame, so it flickers at the frame rate.
            fireFlash = !fireFlash;
            if (sprRen.sprite == lookingDiag)
            {
                fireUp.SetActive(false);
                fireDiag.SetActive(fireFlash);
            }
            else
            {
                fireUp.SetActive(fireFlash);
                fireDiag.SetActive(false);
            }
        }
        else
        {
            fireUp.SetActive(false);
            fireDiag.SetActive(false);
        }

        float dt = Time.deltaTime;
        // The button keeps counting as held for 0.1 s after release, so a quick tap still fires
        // once the cooldown expires.
        buttonHeldTimer -= dt;
        if (InputManager.Instance.GetButton(asteroids.game.mpPlayerNo) || buttonHeldTimer > 0)
        {
            if(InputManager.Instance.GetButton(asteroids.game.mpPlayerNo))
            {
                buttonHeldTimer = 0.1f;
            }
            // cooldown starts at 0 and the test is strictly below zero, so the first shot comes
            // one frame after the start. After that, shots (or shot pairs) come at most every 0.2
            // s.
            if (cooldown < 0 && shootDir.magnitude > 0.5f)
            {
                cooldown = 0.2f;

                asteroids.PlaySFX(asteroids.bulletSFX, false);
                // In double-shot mode, two bullets spread 15 degrees either side of the facing.
                if (asteroids.bullets == 2)
                {
                    SpawnBullet(-15);
                    SpawnBullet(15);
                }
                else
                {
                    SpawnBullet(0);
                }
            }
        }

        // The pickup box is 0.5 by 0.5 and sits 0.35 above the ship's pivot.
        Collider2D[] collectableCol = Utils.FindCollisions(transform.position + new Vector3(0, 0.35f), new Vector2(0.5f, 0.5f), 7);
        for(int i = 0; i < collectableCol.Length; i++)
        {
            var item = collectableCol[i].gameObject.GetComponent<Collectable>();
            if (item != null)
            {
                item.Collect(this.gameObject);
            }
            else if (collectableCol[i].gameObject.name.Contains("Double"))
            {
                Destroy(collectableCol[i].gameObject);
                asteroids.bullets = 2;
                asteroids.PlaySFX(pickupItem, true);
            }
        }


        cooldown -= dt;
        invulnerability -= dt;
        // While invulnerable, the sprite toggles every frame to blink and collisions are not
        // checked. When the timer runs out, the sprite is shown again.
        if(invulnerability <= 0)
        {
            sprRen.enabled = true;
            // The hurtbox, at 0.15, is much smaller than the pickup box.
            Collider2D[] enemyCol = Utils.FindCollisions(transform.position, new Vector2(0.15f, 0.15f), 9);
            for (int i = 0; i < enemyCol.Length; i++)
            {
                var enemy = enemyCol[i].gameObject.GetComponent<AsteroidEnemy>();
                var enemy2 = enemyCol[i].gameObject.GetComponent<HShooterEnemyBullet>();

                if ((enemy != null || enemy2 != null))
                {

                    Instantiate(destroyFX, transform.position, transform.rotation, transform.parent).SetActive(true);
                    sprRen.enabled = false;
                    deathCooldown = 2;
                    asteroids.PlaySFX(asteroids.destroyPlayerSFX, true);
                    MainArcadeSystem.numLives--;


                    if(asteroids.game.isBossBattle)
                    {
                        BossGameSystem.playerHP -= asteroids.BossPlayerHPDeduct;
                    }

                    // Returning right after the first hit makes one collision cost only one life
                    // in this frame.
                    return;
                }
            }
        }
        else
        {
            sprRen.enabled = !sprRen.enabled;
        }

    }

    /// <summary>
    /// angle is in degrees around the z axis. The bullet starts 0.33 ahead along the facing and
    /// moves at speed 10 for 0.5 s, which gives about 5 units of range. For a facing of (1,1), the
    /// velocity is about (7.07, 7.07) before any spread.
    /// </summary>
    private void SpawnBullet(float angle)
    {
        GameObject bullet = null;
        // The diagonal bullet prefab is chosen from the current sprite, so its art matches the
        // ship's facing.
        if (sprRen.sprite == lookingDiag)
        {
            bullet = Instantiate(bulletDiag, transform.position + shootDir.normalized * 0.33f, transform.rotation, transform.parent);
        }
        else
        {
            bullet = Instantiate(this.bullet, transform.position + shootDir.normalized * 0.33f, transform.rotation, transform.parent);
        }
        bullet.SetActive(true);
        bullet.GetComponent<HShooterBullet>().lifetime = 0.5f;
        bullet.GetComponent<HShooterBullet>().vel = Quaternion.AngleAxis(angle, new Vector3(0, 0, 1)) * shootDir.normalized * 10;
        bullet.GetComponent<HShooterBullet>().asteroids = asteroids;
    }
}
