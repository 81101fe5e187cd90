/*
 * Runs an enemy that rises on a stack of balloons and loses one balloon per hit. While alive, it
 * turns toward the player, rises at a random speed and fires a horizontal bullet every shootTime
 * seconds. When the last balloon pops, it falls faster and faster until it leaves the screen,
 * which destroys it.
 */
using UnityEngine;

public class BalloonPopBalloonEnemy : BalloonPopEnemy
{
    public GameObject[] balloons;
    int shotIdx;
    bool dead;
    public float shootTime = 1.5f;
    public int score = 100;
    float speed, acc;
    public GameObject bullet;
    public GameObject shootPoint;
    public Sprite fallingReaction;

    public float flySpeedScalar;
    /// <summary>
    /// Only one balloon object is shown at a time: the hit one is hidden and the next one is shown.
    /// Each hit halves the speed. With 3 balloons, hit one scores 50, hit two scores 100, and hit
    /// three starts the fall and awards score.
    /// </summary>
    public override void GotShot()
    {
        base.GotShot();
        balloons[shotIdx].SetActive(false);
        shotIdx++;

        speed *= 0.5f;
        if (shotIdx >= balloons.Length)
        {
            GetComponent<BoxCollider2D>().enabled = false;
            GetComponent<SpriteRenderer>().sprite = fallingReaction;
            dead = true;
            speed = 0;
            acc = 0;
            InputManager.Instance.AddScore(gameObject, score, true);
            InputManager.PlaySFX(system.balloonEnemyFall, true);
        }
        else
        {
            balloons[shotIdx].SetActive(true);
            InputManager.PlaySFX(system.balloonPop, false);
            InputManager.Instance.AddScore(gameObject, shotIdx == 1 ? 50 : 100, true);
        }
    }
    // Start is called before the first frame update
    void Start()
    {
        speed = system.game.GetRandFloat(4, 6, -1) * flySpeedScalar;
        // A random starting timer keeps balloon enemies from firing in sync.
        bulletTime = system.game.GetRandFloat(0, shootTime, -1);
    }

    // Update is called once per frame
    float bulletTime;
    void Update()
    {
        if (Utils.IsOutofScreen(system.game.cam, transform, 12, 15))
        {
            Destroy(gameObject);
            return;
        }

        if (!dead)
        {
            if (system.player.transform.position.x < transform.position.x)
            {
                transform.localScale = new Vector3(-1, 1, 1);
            }
            else
            {
                transform.localScale = new Vector3(1, 1, 1);
            }

            transform.position += new Vector3(0, speed * Time.deltaTime, 0);


            bulletTime += Time.deltaTime;
            if (bulletTime >= shootTime)
            {
                BalloonPopBullet bullet = Instantiate(this.bullet, system.objectBase.transform).GetComponent<BalloonPopBullet>(); 
                // The sign of localScale.x, which is set toward the player above, sends the bullet
                // left or right at speed 5.
                bullet.vel.x = 5 * transform.localScale.x;
                bullet.gameObject.SetActive(true);
                bullet.transform.position = shootPoint.transform.position;
                bullet.transform.localScale = transform.localScale;

                // Subtracting shootTime keeps any leftover time, so shots stay on a steady
                // interval.
                bulletTime -= shootTime;
            }

        }
        else
        {
            // The drop each frame is v*dt + ½*a*dt², and a itself grows by 9 per second. For
            // example, 1 s after death a is about 9, and the downward speed is about 4.5.
            transform.position -= new Vector3(0, speed * Time.deltaTime + 0.5f * acc * Time.deltaTime * Time.deltaTime, 0);
            acc += Time.deltaTime * 9;
            speed += acc * Time.deltaTime;
        }
    }
}
