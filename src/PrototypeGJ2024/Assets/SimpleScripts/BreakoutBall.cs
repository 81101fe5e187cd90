/*
 * Moves a breakout ball in four substeps per frame, bouncing off the player paddle and the objects
 * on layers 6, 9 and 10 while breaking layer-9 blocks. A special ball breaks blocks without
 * bouncing until its timer runs out, and a fire ball shows its own sprite. The ball is destroyed
 * once it falls more than 6 units below the camera, and it does nothing while its velocity is near
 * zero.
 */
using UnityEngine;

public class BreakoutBall : MonoBehaviour
{
    public BreakoutSystem sys { get; set; }
    public bool specialBall;
    public bool isFireBall;
    public Sprite defaultBall;
    public Sprite fireBall;
    public AudioClip ping;
    float specialTimer = 2;
    float spd;
    public Vector3 vel { get; set; }
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        if (vel.magnitude <= 0.001f)
        {
            return;
        }

        // The speed is cached so that each reflection keeps the ball's speed.
        spd = vel.magnitude;

        if (isFireBall)
        {
            GetComponent<SpriteRenderer>().sprite = fireBall;
        }else if (specialBall)
        {
            // The special mode lasts 2 s by default or 3 s after EnableSpecialBall, then restores
            // the plain sprite.
            specialTimer -= Time.deltaTime;
            if(specialTimer <= 0)
            {
                specialBall = false;
                GetComponent<SpriteAnimation>().enabled = false;
                GetComponent<SpriteRenderer>().sprite = defaultBall;
            }
        }

        // Move four times this frame to make sure the ball doesn't go through a block
        for(int i = 0; i < 4; ++i)
        {
            transform.position += vel * Time.deltaTime*0.25f;
            CheckCollisions();
        }

        if(transform.position.y - sys.cam.transform.position.y < -6)
        {
            Destroy(gameObject);
        }
    }
    public void EnableSpecialBall()
    {
        specialTimer = 3;
        specialBall = true;
        GetComponent<SpriteAnimation>().enabled = true;
    }
    void CheckCollisions()
    {
        // Bit mask for layers 10, 9 and 6 in a 0.1-radius circle.
        var cols = Physics2D.OverlapCircleAll(transform.position, 0.1f, 1 << 10 | 1 << 9 | 1 << 6);
        for(int i = 0; i < cols.Length; ++i)
        {
            if (cols[i].gameObject.name.Contains("Laser"))
            {
                // Touching a collider whose name contains "Laser" skips every remaining collider
                // for this substep.
                break;
            }

            if(cols[i].gameObject.name == "Player")
            {
                // The paddle reacts only to a falling ball. A reflection about the contact normal
                // happens only when the ball moves into it (dot < 0).
                if (vel.y < 0)
                {
                    var p = cols[i].ClosestPoint(transform.position);
                    Vector2 dif = (transform.position - new Vector3(p.x, p.y)).normalized;
                    var dot = Vector3.Dot(dif, vel);
                    if(dot < 0)
                    {
                        vel = Vector2.Reflect(vel, dif);
                        vel = vel.normalized * spd;
                        InputManager.PlaySFX(ping, false);
                    }

                    // Paddle-ball interaction
                    // Player going left -> change angle to the left
                    // Player going right -> change angle to the right
                    // Player going firm -> change angle the other way
                    var curvel = vel.magnitude;
                    // The paddle steers the ball. Each unit the ball lies right of the paddle
                    // centre adds 4 to its x velocity, and the paddle's motion adds 3×sys.velx;
                    // the result is rescaled to the prior speed.
                    vel = (vel - new Vector3(cols[i].transform.position.x-transform.position.x, 0, 0)*4f + new Vector3(sys.velx*3, 0,0)).normalized * curvel;
                    if (Mathf.Abs(vel.y) < Mathf.Abs(vel.x))
                    {
                        // A ball heading more sideways than upward is forced to exactly 45° upward
                        // in its x direction.
                        vel = new Vector3(vel.x, Mathf.Abs(vel.x), 0).normalized * curvel;
                    }
                }
            }else if (cols[i].gameObject.layer == 9 &&
               specialBall)
            {
                // A special ball passes through blocks, breaking them without bouncing.
                DestroyBlock(cols[i].gameObject);
            }else
            {
                Vector2 p = cols[i].ClosestPoint(transform.position);
                Vector2 dif = (transform.position-new Vector3(p.x,p.y));
                dif = dif.normalized;
                var dot = Vector3.Dot(dif, vel);
                if(dot < 0)
                {
                    vel = Vector2.Reflect(vel, dif);
                    vel = vel.normalized * spd;
                    InputManager.PlaySFX(ping, false);
                }
                if (cols[i].gameObject.layer == 9)
                {
                    DestroyBlock(cols[i].gameObject);
                }
            }
        }
    }
    void DestroyBlock(GameObject obj)
    {
        // In a boss battle, hit objects get a GotShot message instead of being removed by the
        // system.
        if (sys.bossBattle)
        {
            obj.SendMessage("GotShot", SendMessageOptions.DontRequireReceiver);
            return;
        }
        sys.DestroyBlock(obj);
    }
}
