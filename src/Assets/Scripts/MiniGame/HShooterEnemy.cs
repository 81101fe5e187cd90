/*
 * Drives one enemy of the side-scrolling minigame. Start records the placed position, applies
 * offset and picks which of two child objects to show from the enemy's height against the camera.
 * Update does nothing until the enemy is inside the bounds tested by Utils.IsOutofScreen; then it
 * moves by vel and accel plus an optional vertical sine wave and fires according to shootType. The
 * three boss modes halt scrolling by writing the player's scrollSpeed. GotShot spends numHP,
 * spawns destroyPrefab, awards score and restores scrolling when a boss dies; subclasses may
 * override it.
 */
using UnityEngine;

public class HShooterEnemy : MonoBehaviour
{
    public enum ShootType
    {
        None,
        TowardsDirection,
        TowardsPlayer,
        SpawnObject,
        MiniBoss,
        MiniBoss2,
        MiniBoss3
    }

    public GameObject destroyPrefab;
    public int score;
    public Vector3 vel;
    public Vector3 accel;
    public Vector3 offset;
    public float sinewaveHeight;
    public float sinewavespeed = 3f;
    public bool finalBoss;
    public ShootType shootType;
    public float shootRate;
    public Vector3 shootVel;
    public float randomShootAngle;
    public GameObject shootObject;
    public Transform[] shootPositions;
    public AudioClip destroyAudio;
    public AudioClip gotHitAudio;
    public bool destroyOnOutOfScreen;
    /// <summary>
    /// Hits the enemy survives minus one: GotShot subtracts one per hit, so 3 means the third hit
    /// destroys it.
    /// </summary>
    public int numHP = 1;
    public SpriteAnimation onShootAnim;
    public GameObject enableWhenAbove;
    public GameObject enableWhenBelow;
    public GameObject[] extras;
    public SpriteRenderer ren;

    /// <summary>
    /// When set, GotShot returns at once: no hit timer, no HP loss, no sound.
    /// </summary>
    public bool invulnerable;

    Game game;
    /// <summary>
    /// Copy of the inspector shootRate, taken in Start; from then on shootRate is the live
    /// countdown and is reset to this after every volley.
    /// </summary>
    private float shootCooldown;
    private float timer;
    /// <summary>
    /// Set to 0.5 by GotShot and counted down in Update; the boss modes drive the renderer's
    /// visibility from it while it is positive.
    /// </summary>
    private float gotHitTimer;
    /// <summary>
    /// Position before offset is added; MiniBoss2 computes its whole orbit from it.
    /// </summary>
    private Vector3 origin;
    /// <summary>
    /// MiniBoss2 state: orbit angle, current bullet angle in radians, pause before the next burst,
    /// and shots fired so far in the current burst.
    /// </summary>
    private float boss2Timer;
    private float boss2shootRad;
    private float boss2shootDelay;
    private int boss2shootRemain = 0;

    private void Start()
    {
        // origin is stored before offset, so MiniBoss2 orbits the placed position rather than the
        // shifted one.
        origin = transform.position;
        transform.position += offset;
        game = GetComponentInParent<Game>();
        shootCooldown = shootRate;
        if (enableWhenAbove != null)
        {
            // More than 0.5 below the camera centre shows enableWhenAbove; for example, camera y 0
            // and enemy y -1 chooses it. Between -0.5 and 0.5 neither branch runs, and both
            // children keep their prefab state.
            if (transform.position.y < -0.5f + game.cam.transform.position.y)
            {
                enableWhenAbove.SetActive(true);
                enableWhenBelow.SetActive(false);
            }
        }
        if (enableWhenBelow != null)
        {

            if (transform.position.y > 0.5f + game.cam.transform.position.y)
            {
                enableWhenBelow.SetActive(true);
                enableWhenAbove.SetActive(false);
            }
        }
    }

    private void Update()
    {
        // While outside the bounds nothing moves, shoots or counts down, so enemies placed ahead
        // of the camera wait until it reaches them.
        if (!Utils.IsOutofScreen(game.cam, transform, 9f, 6f))
        {
            gotHitTimer -= Time.deltaTime;
            // The step is capped at 0.1 s, so a 0.5 s frame moves and counts down as if only 0.1 s
            // had passed.
            float timemult = Mathf.Min(0.1f, Time.deltaTime);
            transform.position += vel * timemult;
            vel += (accel * timemult);

            if (sinewaveHeight > 0f)
            {
                timer += timemult;
                // Adds a vertical velocity of sinewaveHeight*cos(timer*sinewavespeed), so the
                // swing is plus or minus sinewaveHeight/sinewavespeed; height 3 with speed 3 moves
                // one unit either way.
                transform.position += new Vector3(0f, Mathf.Cos(timer * sinewavespeed) * sinewaveHeight * timemult, 0f);
            }

            switch (shootType)
            {
                case ShootType.TowardsDirection:
                    shootRate -= timemult;
                    // One volley fires from every shootPositions entry, each shot rotated by its
                    // own random angle within plus or minus randomShootAngle degrees around
                    // shootVel.
                    if (shootRate < 0)
                    {
                        for (int i = 0; i < shootPositions.Length; i++)
                        {
                            GameObject obj = Instantiate(shootObject, shootPositions[i].position, transform.rotation, transform.parent);
                            obj.GetComponent<HShooterEnemyBullet>().vel = Quaternion.Euler(0f, 0f, Random.Range(-randomShootAngle, randomShootAngle)) * shootVel;
                            shootRate = shootCooldown;
                            if (onShootAnim != null)
                            {
                                onShootAnim.enabled = true;
                                onShootAnim.Restart();
                            }
                        }
                    }
                    break;
                case ShootType.TowardsPlayer:
                    shootRate -= timemult;
                    if (shootRate < 0)
                    {
                        for (int i = 0; i < shootPositions.Length; i++)
                        {
                            GameObject obj = Instantiate(shootObject, shootPositions[i].position, transform.rotation, transform.parent);
                            // The direction is measured from the enemy's centre, not from the
                            // muzzle, and only the length of shootVel is kept as speed.
                            Vector3 dir = (game.player.transform.position - transform.position).normalized;
                            obj.GetComponent<HShooterEnemyBullet>().vel = shootVel.magnitude * dir;
                            shootRate = shootCooldown;
                            if (onShootAnim != null)
                            {
                                onShootAnim.enabled = true;
                                onShootAnim.Restart();
                            }
                        }
                    }
                    break;
                case ShootType.SpawnObject:
                    shootRate -= timemult;
                    if (shootRate < 0)
                    {
                        for (int i = 0; i < shootPositions.Length; i++)
                        {
                            Instantiate(shootObject, shootPositions[i].position, transform.rotation, transform.parent);
                            shootRate = shootCooldown;
                            if (onShootAnim != null)
                            {
                                onShootAnim.enabled = true;
                                onShootAnim.Restart();
                            }
                        }
                    }
                    break;
                case ShootType.MiniBoss:
                    UpdateMiniBoss();
                    break;
                case ShootType.MiniBoss2:
                    UpdateMiniBoss2();
                    break;
                case ShootType.MiniBoss3:
                    UpdateMiniBoss3();
                    break;
                default:
                    break;
            }
        }
        else 
        {
            // Off-screen enemies are removed only when destroyOnOutOfScreen is set; the others
            // stay dormant and resume if they come back into bounds.
            if (destroyOnOutOfScreen)
            {
                Destroy(gameObject);
            }
        }
    }

    void UpdateMiniBoss()
    {
        // Engages once the camera centre is within 3 units horizontally. scrollSpeed is zeroed
        // every frame, so the camera stays parked over the boss until GotShot restores it.
        if(Mathf.Abs(game.cam.transform.position.x - transform.position.x) < 3f)
        {
            game.player.GetComponent<HShooterPlayer>().scrollSpeed = 0f;
            shootRate -= Time.deltaTime;
            if (shootRate < 0)
            {
                for (int i = 0; i < shootPositions.Length; i++)
                {
                    GameObject obj = Instantiate(shootObject, shootPositions[i].position, transform.rotation, transform.parent);
                    obj.GetComponent<HShooterEnemyBullet>().vel = Quaternion.Euler(0f, 0f, Random.Range(-randomShootAngle, randomShootAngle)) * shootVel;
                    shootRate = shootCooldown;

                    if (onShootAnim != null)
                    {
                        onShootAnim.enabled = true;
                        onShootAnim.Restart();
                    }
                }
            }
        }

        // While the 0.5 s hit timer runs, the renderer's visibility follows
        // Utils.AlternateWithinTimer with 0.05; afterwards it is forced back on.
        if (gotHitTimer > 0)
        {
            ren.enabled = Utils.AlternateWithinTimer(gotHitTimer, 0.05f);
        }
        else
        {
            ren.enabled = true;
        }
    }

    void UpdateMiniBoss2()
    {
        float radius = 6f;
        // The orbit is an ellipse 12 wide and 6 tall whose right end is origin: boss2Timer 0 gives
        // origin, and pi gives origin moved 12 to the left.
        transform.position = origin + new Vector3(Mathf.Cos(boss2Timer) * radius - radius, Mathf.Sin(boss2Timer) * 3f, 0f);
        // The ring radius for the extras swings between 1 and 4 (2.5 plus or minus 1.5), three
        // times per orbit.
        float extraRadius = 1f + Mathf.Sin(boss2Timer * 3f) * 1.5f + 1.5f;

        int remain = 0;
        for (int i = 0; i < extras.Length; i++)
        {
            if (extras[i] != null)
            {
                remain++;
                // Extras are spaced by their index, so a destroyed one leaves a gap instead of the
                // others closing up; 4 extras sit 90 degrees apart, and the ring spins at twice
                // the orbit rate.
                float angle = (float)i / extras.Length * Mathf.PI * 2f + boss2Timer * 2f;
                extras[i].transform.position = transform.position + new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f) * extraRadius;
            }
        }

        // The orbit speeds up as extras are destroyed: all alive gives 1 radian per second, half
        // gone gives 1.35, none left gives 1.7.
        boss2Timer += Time.deltaTime * 1f * (1f + ((1f - (float)remain / extras.Length) * 0.7f));


        // True once camera x exceeds origin.x - 6; with origin.x 20, a camera at 15 engages.
        if (origin.x - game.cam.transform.position.x - radius < 0)
        {

            game.player.GetComponent<HShooterPlayer>().scrollSpeed = 0f;
            boss2shootDelay -= Time.deltaTime;
            // Shooting starts only after numHP drops below 50.
            if (numHP < 50 && boss2shootDelay < 0f)
            {
                shootRate -= Time.deltaTime;
                if (shootRate < 0)
                {

                    // Each bullet turns 45 degrees clockwise from the last, starting at -45
                    // degrees. Sixteen shots make two full turns, then boss2shootDelay pauses the
                    // next burst for 1.5 s.
                    boss2shootRad -= Mathf.PI / 4;
                    GameObject obj = Instantiate(shootObject, transform.position, transform.rotation, transform.parent);
                    obj.GetComponent<HShooterEnemyBullet>().vel = new Vector3(Mathf.Cos(boss2shootRad), Mathf.Sin(boss2shootRad), 0f) * shootVel.magnitude;
                    shootRate = shootCooldown;
                    boss2shootRemain++;
                    if(boss2shootRemain >= 16)
                    {
                        boss2shootRemain = 0;
                        boss2shootDelay = 1.5f;
                    }
                }
            }
        }

        if (gotHitTimer > 0)
        {
            ren.enabled = Utils.AlternateWithinTimer(gotHitTimer, 0.05f);
        }
        else
        {
            ren.enabled = true;
        }
    }

    void UpdateMiniBoss3()
    {
        // Within 3 units, x is pinned to 3 right of the camera centre, so this boss travels with
        // the scrolling view instead of halting it.
        if (Mathf.Abs(game.cam.transform.position.x - transform.position.x) < 3f)
        {
            Vector3 pos = transform.position;
            pos.x = game.cam.transform.position.x + 3;
            transform.position = pos;
            shootRate -= Time.deltaTime;
            if (shootRate < 0)
            {
                for (int i = 0; i < shootPositions.Length; i++)
                {
                    GameObject obj = Instantiate(shootObject, shootPositions[i].position, transform.rotation, transform.parent);
                    obj.GetComponent<HShooterEnemyBullet>().vel = Quaternion.Euler(0f, 0f, Random.Range(-randomShootAngle, randomShootAngle)) * shootVel;
                    shootRate = shootCooldown;

                    if (onShootAnim != null)
                    {
                        onShootAnim.enabled = true;
                        onShootAnim.Restart();
                    }
                }
            }
        }

        if (gotHitTimer > 0)
        {
            ren.enabled = Utils.AlternateWithinTimer(gotHitTimer, 0.05f);
        }
        else
        {
            ren.enabled = true;
        }
    }

    /// <summary>
    /// Unity defers Destroy to the end of the frame, so the score, sound and scroll changes after
    /// it still run on this object.
    /// </summary>
    public virtual void GotShot()
    {
        if (invulnerable)
        {
            return;
        }

        gotHitTimer = 0.5f;

        // With numHP 3, the first two hits play gotHitAudio and the third destroys the enemy.
        numHP--;
        if(numHP <= 0)
        {
            // SetActive(true) is called on the clone, so destroyPrefab can be stored inactive.
            Instantiate(destroyPrefab, transform.position, transform.rotation, transform.parent).SetActive(true);
            Destroy(gameObject);
            if(score > 0)
            {
                InputManager.Instance.AddScore(gameObject, score, true, false);
            }
            InputManager.PlayNoiseSFX(destroyAudio);
            // Restores a scroll speed of 2 after MiniBoss or MiniBoss2, the two modes that set it
            // to 0.
            if (shootType == ShootType.MiniBoss || shootType == ShootType.MiniBoss2)
            {
                game.player.GetComponent<HShooterPlayer>().scrollSpeed = 2f;
            }
            if (finalBoss)
            {
                MainArcadeSystem.arcadeSuccessFinish = true;
            }
        }
        else
        {
            if(gotHitAudio != null)
            {
                InputManager.PlayNoiseSFX(gotHitAudio);
            }
        }
    }
}
