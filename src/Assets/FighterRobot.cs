/*
 * Drives a boss that waits until the player comes within 3 units and then repeats a cycle. It
 * waits 2.5 seconds, rises 8 units, snaps above the player, slams down, shakes and fires three
 * missiles. Update runs this state machine and then re-derives depth from height, as the
 * projectile does. Hurt is the entry point for damage. At zero hp the state machine stops, and the
 * boss spawns explosions until it destroys itself and sets MainArcadeSystem.arcadeSuccessFinish.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FighterRobot : InputListener
{
    public FighterSystem sys;
    public AudioClip punchSound;
    public AudioSource engineSound;
    public SpriteRenderer sprRen;
    public SpriteRenderer shadow;
    public GameObject missile;
    public GameObject missileSource;
    public AudioClip shootSFX;
    public AudioClip crashSFX;
    public AudioClip launchSFX;
    public AudioClip destroySFX;
    public GameObject fires;
    public GameObject robot;
    public GameObject destroy;
    public BoxCollider2D coll;
    Vector3 pOfs = new Vector3(0.0f, 0.0f, 0.0f);
    public float zOfs;

    public bool leadEnemy
    {
        get;
        set;
    }

    public bool enemy;

    /// <summary>
    /// Starts at 50 and drops by one per Hurt call, so 50 hits defeat the boss.
    /// </summary>
    int hp = 50;

    /// <summary>
    /// After WaitPlayer is left once, the states run Idle through FireMissiles and then loop back
    /// to Idle.
    /// </summary>
    public enum State
    {
        WaitPlayer,
        Idle,
        FlyUp,
        FlyUpWait,
        FlyDown,
        Shake,
        FireMissiles,
    }

    State state;
    int punchState;
    float timer;
    int idx;
    Vector3 origin;
    float flashTimer;
    float yMove;
    int lastSortOrder;
    int numMissiles;
    float missileTimer;
    int missileIdx;
    Vector3 ofs;
    int numExplode;

    // Start is called before the first frame update
    void Start()
    {
        origin = transform.position;
        Vector3 camPos = sys.cam.transform.position;
        // Initial depth uses the same formula as the end of Update, shifted by zOfs.
        origin.z = (transform.position.y + pOfs.y - camPos.y) / 5.0f + zOfs;
        transform.position = origin;
        state = State.WaitPlayer;
        ofs = robot.transform.localPosition;
        sys.scrollables.Add(gameObject);
    }

    void OnDestroy()
    {
        sys.scrollables.Remove(gameObject);
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 camPos = sys.cam.transform.position;
        flashTimer -= Time.deltaTime;
        // The sprite is visible once flashTimer has run out. While flashTimer is positive,
        // visibility follows Utils.AlternateWithinTimer, which gives the hit flash.
        sprRen.enabled = (flashTimer < 0.0f) || Utils.AlternateWithinTimer(flashTimer, 0.05f);
        if(hp <= 0)
        {
            coll.enabled = false;
            // Re-arming the flash each time it expires keeps the boss flickering through the whole
            // death sequence.
            if (flashTimer < 0.0f)
            {
                flashTimer = 1.0f;
            }
            // An explosion spawns at a random point around the boss every 0.25 seconds. numExplode
            // passes 8 on the ninth, about 2 seconds after the first.
            timer -= Time.deltaTime;
            if(timer < 0.0f)
            {
                InputManager.PlayNoiseSFX(destroySFX);
                Utils.Spawn(destroy, transform.parent, transform.position + new Vector3(Random.Range(-1.0f, 1.0f), Random.Range(-1.65f, 1.66f), 0.0f));
                timer = 0.25f;
                numExplode++;
                if (numExplode > 8)
                {
                    Destroy(gameObject);
                    MainArcadeSystem.arcadeSuccessFinish = true;
                }
            }
            // Returning here skips both the state machine and the depth update below.
            return;
        }
        switch (state)
        {
            case State.WaitPlayer:
                Vector3 toPlayer = sys.player.transform.position - transform.position;
                if(toPlayer.magnitude < 3.0f)
                {
                    // Origin is refreshed here and again at the end of Idle, so the flight starts
                    // from wherever the boss stands.
                    origin = transform.position;
                    state = State.Idle;
                }
                break;
            case State.Idle:
                timer += Time.deltaTime;
                if (timer > 2.5f)
                {
                    origin = transform.position;
                    Vector3 thisCamPos = sys.cam.transform.position;
                    origin.z = (transform.position.y + pOfs.y - thisCamPos.y) / 5.0f + zOfs;
                    transform.position = origin;
                    state = State.FlyUp;

                    fires.SetActive(true);
                    InputManager.PlayNoiseSFX(launchSFX);
                    // The collider stays off from launch until landing, so the boss cannot be hit
                    // while airborne.
                    coll.enabled = false;
                }
                break;
            case State.FlyUp:
                // At 4 units per second, the rise to 8 units takes about 2 seconds. Only the robot
                // child moves during flight.
                yMove += Time.deltaTime * 4.0f;
                robot.transform.position = origin + new Vector3(0.0f, yMove, 0.0f) + ofs;
                if (yMove > 8.0f)
                {
                    fires.SetActive(false);
                    state = State.FlyUpWait;
                    shadow.enabled = false;
                    timer = 0.0f;
                }
                break;
            case State.FlyUpWait:
                timer += Time.deltaTime;
                if (timer > 0.75f)
                {
                    state = State.FlyDown;
                    // The root snaps to the player's position while the robot is out of view, so
                    // the boss lands where the player stood when the descent began.
                    transform.position = sys.player.transform.position + pOfs;
                    origin = sys.player.transform.position + pOfs;
                    origin.z = (sys.player.transform.position.y + pOfs.y - camPos.y) / 5.0f + zOfs;
                    shadow.enabled = true;
                }
                break;
            case State.FlyDown:
                // Falling at 16 units per second, the 8 unit drop takes about 0.5 seconds. Max
                // clamps yMove to exactly zero for the landing test.
                yMove = Mathf.Max(0.0f, yMove - Time.deltaTime * 16.0f);
                robot.transform.position = origin + new Vector3(0.0f, yMove, 0.0f) + ofs;
                if (yMove <= 0.0f)
                {
                    coll.enabled = true;
                    InputManager.PlayNoiseSFX(crashSFX);
                    timer = 0.0f;
                    state = State.Shake;
                    Vector3 diff = sys.player.transform.position - transform.position;
                    // The slam hurts only if the player is within 0.66 horizontally and 0.35
                    // vertically of the landing point.
                    if (Mathf.Abs(diff.y) < 0.35f && Mathf.Abs(diff.x) < 0.66f && sys.player.CanBeHurt())
                    {
                        sys.player.gameObject.SendMessage("HurtBadly", transform.position, SendMessageOptions.DontRequireReceiver);
                        InputManager.PlaySFX(punchSound);
                    }
                }
                break;
            case State.Shake:
                timer += Time.deltaTime;
                // Different sine and cosine rates on x and y give a jitter of up to 0.03 and 0.06
                // units.
                robot.transform.position = origin + new Vector3(Mathf.Sin(timer * 130.0f) * 0.03f, Mathf.Cos(timer * 270.0f) * 0.06f, 0.0f) + ofs;
                if (timer > 0.5f)
                {
                    // Resetting to origin plus ofs removes the leftover shake offset before
                    // firing.
                    robot.transform.position = origin + ofs;
                    state = State.FireMissiles;
                    numMissiles = 0;
                    timer = 0.0f;
                }
                break;
            case State.FireMissiles:
                timer -= Time.deltaTime;
                // timer is zero on entry, so the first missile fires at once and the other two
                // follow 0.25 seconds apart. After the third, the cycle returns to Idle with timer
                // cleared for the 2.5 second wait.
                if (timer < 0.0f)
                {
                    numMissiles++;
                    ShootMissile();
                    timer = 0.25f;
                    if (numMissiles >= 3)
                    {
                        state = State.Idle;
                        timer = 0.0f;
                    }
                }
                break;
        }

        Vector3 thisPos = transform.position;

        thisPos.z = (thisPos.y - camPos.y) / 5.0f + zOfs;
        transform.position = thisPos;
    }

    void ShootMissile()
    {
        GameObject newMissile = Utils.Spawn(missile, transform.parent, missileSource.transform.position);
        // The target is a random point in the player's movable area around the camera, flattened
        // to z 0 and lowered by one unit.
        Vector3 target = sys.cam.transform.position + new Vector3(Random.Range(-sys.player.maxX, sys.player.maxX), Random.Range(sys.player.minY, sys.player.maxY), 0.0f);
        target.z = 0.0f;
        target.y -= 1.0f;
        newMissile.GetComponent<Boss2Missile>().SetTargetPos(target);
        InputManager.PlayNoiseSFX(shootSFX);
    }

    public void Hurt(Vector3 pos)
    {
        // Each hit restarts a 0.25 second flash.
        flashTimer = 0.25f;
        hp -= 1;
        if (hp <= 0)
        {
            // Clearing timer makes the death sequence in Update spawn its first explosion on the
            // next frame.
            timer = 0.0f;
        }
    }
}
