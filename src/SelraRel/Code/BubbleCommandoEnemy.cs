/*
 * Drives one enemy in a vertically scrolling shooter. Start applies a spawn offset and draws
 * starting values for its EnemyType from the shared Game random stream. Each frame, Update does
 * one of three things: plays out the pop animation, wobbles the enemy while it is trapped in a
 * bubble, or moves it with the per-type pattern in UpdateEnemyMove and fires according to
 * ShootType. Wall and floor tests go through BubbleCommandoSystem.HasCollision on the collision
 * tilemap. GotShot turns the enemy into a harmless bubble once its hit points run out. Destroy,
 * called when the player touches a bubble, starts the pop animation that Update waits on before
 * removing the object.
 */
using UnityEngine;

public class BubbleCommandoEnemy : MonoBehaviour
{
    public GameObject destroyPrefab;

    public enum EnemyType
    {
        Red,
        Green,
        Blue,
        Purple,
        Orange,
    }
    public enum ShootType
    {
        None,
        TowardsDirection,
        TowardsPlayer,
        SpawnObject,
    }

    public int score;
    /// <summary>
    /// Only vel.x is read as a speed by Green's falling step, Blue and Orange; Red and Green
    /// walking add the whole vector.
    /// </summary>
    public Vector3 vel;
    public Vector3 offset;
    public float sinewaveHeight;

    public GameObject bubble;
    public SpriteRenderer sprRen;
    public SpriteAnimation sprAnim;
    public Sprite DeadSprite;

    public EnemyType enemyType;

    public ShootType shootType;
    /// <summary>
    /// Also serves as the live countdown to the next shot. Start copies the set value into
    /// shootCooldown, Update subtracts the capped frame time, and the countdown is reloaded from
    /// shootCooldown after firing.
    /// </summary>
    public float shootRate;
    public Vector3 shootVel;
    /// <summary>
    /// Half-width in degrees of the random spread for TowardsDirection shots; for example, 10
    /// rotates shootVel by a value between -10 and 10 about Z.
    /// </summary>
    public float randomShootAngle;
    public GameObject shootObject;
    public Transform[] shootPositions;

    public AudioClip destroyAudio;

    public bool destroyOnOutOfScreen;

    public SpriteAnimation onShootAnim;

    /// <summary>
    /// Start switches on enableWhenAbove when the enemy spawns more than half a unit below the
    /// camera centre, and enableWhenBelow when it spawns more than half a unit above it; inside
    /// that band neither is touched.
    /// </summary>
    public GameObject enableWhenAbove;
    public GameObject enableWhenBelow;

    public SpriteAnimation destroyAnim;

    public BubbleCommandoSystem sys;

    public AudioClip enemyShoot;

    Game game;
    float shootCooldown;
    /// <summary>
    /// Per-type scratch value: Green's wait before falling, Purple's orbit angle, and Orange's 0 to
    /// 1 chase ramp.
    /// </summary>
    float timer;
    float shootTimer;
    bool bubbled;
    /// <summary>
    /// bubbleTimer drives the wobble phase while bubbled; bubbleMove is the 0 to 1 blend from
    /// bubbleOrigin into that wobble.
    /// </summary>
    float bubbleTimer;
    float bubbleMove;
    /// <summary>
    /// Centre for both the bubbled wobble and Purple's circle. It is set in Start after the offset
    /// and reset to the current position when the enemy is bubbled.
    /// </summary>
    Vector3 bubbleOrigin;
    /// <summary>
    /// Green's speed multiplier, drawn once from GetRandFloat(0.5f, 2f).
    /// </summary>
    private float ranValue;

    /// <summary>
    /// Index into the Game random stream. BubbleCommandoSystem sets it in steps of 10 per enemy in
    /// a room, and every draw here post-increments it so each call reads a fresh index.
    /// </summary>
    public int rndIdx { get; set; }

    void Start()
    {
        // The offset is added once here, so bubbleOrigin and the camera comparisons below use the
        // shifted spawn position.
        transform.position += offset;
        bubbleOrigin = transform.position;
        game = GetComponentInParent<Game>();
        // From here on, shootRate counts down from a full interval, and shootCooldown keeps the
        // interval for reloading.
        shootCooldown = shootRate;

        if (enableWhenAbove != null)
        {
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


        // Starting values are drawn per type so enemies of one type don't move in lockstep; each
        // draw advances rndIdx.
        switch (enemyType)
        {
            case EnemyType.Red:
                // Red's state is its walking direction: 0 walks left, 1 walks right.
                state = game.GetRandInt(0, 2, rndIdx++);
                break;
            case EnemyType.Green:
                timer = game.GetRandFloat(0f, 1f, rndIdx++);
                ranValue = game.GetRandFloat(0.5f, 2f, rndIdx++);
                break;
            case EnemyType.Blue:
                // Blue's state encodes both axes: 0 is left-down, 1 right-down, 2 left-up, 3
                // right-up.
                state = game.GetRandInt(0, 2, rndIdx++);
                break;
            case EnemyType.Purple:
                timer = game.GetRandFloat(0f, 1f, rndIdx++);
                shootTimer = game.GetRandFloat(0f, 1f, rndIdx++);
                break;
            case EnemyType.Orange:
                shootTimer = game.GetRandFloat(0f, 1f, rndIdx++);
                // Orange starts with its chase ramp at zero, so it only speeds up once the player
                // comes near.
                timer = 0f;
                break;
        }

    }

    public bool IsBubbled()
    {
        return bubbled;
    }

    void Update()
    {
        // Capped at 0.1 s so one long frame moves the enemy and runs down its timers by no more
        // than 0.1 s worth.
        float dt = Mathf.Min(0.1f, Time.deltaTime);
        // Once Destroy has switched on the pop animation, the enemy neither moves nor shoots; it
        // is removed when that animation reports it has finished.
        if (destroyAnim.gameObject.activeSelf)
        {
            if (destroyAnim.IsCompletelyFinished())
            {

                Destroy(gameObject);
            }

            return;
        }

        if (bubbled)
        {
            // bubbleMove reaches 1 after 0.5 s. For example, 0.25 s into being bubbled the enemy
            // sits halfway between bubbleOrigin and the wobble point, so the switch into the
            // wobble is smooth.
            bubbleMove = Mathf.Clamp01(bubbleMove + dt * 2);
            bubbleTimer += dt * 0.25f;
            // Sine and cosine run at different rates, 12 and 7.8, so the 0.33 unit offset traces a
            // looping path rather than a circle.
            transform.position = Vector3.Lerp(bubbleOrigin, bubbleOrigin + new Vector3(Mathf.Sin(bubbleTimer * 12), Mathf.Cos(bubbleTimer * 7.8f), 0) * 0.33f, bubbleMove);
        }
        else
        {
            // Movement runs before the screen test, but UpdateEnemyMove repeats the same
            // IsOutofScreen test and does nothing while off screen.
            UpdateEnemyMove();

            // Shooting only happens inside the same screen margins used for movement.
            if (!Utils.IsOutofScreen(game.cam, transform, 9f, 6f))
            {
                switch (shootType)
                {
                    case ShootType.None:
                        break;
                    case ShootType.TowardsDirection:
                        // Once the countdown drops below zero, one shot is spawned per shoot
                        // position and the countdown is reloaded. With no shoot positions it is
                        // never reloaded and keeps falling.
                        shootRate = shootRate - dt;
                        if (shootRate < 0)
                        {
                            for (int i = 0; i < shootPositions.Length; i++)
                            {
                                sys.PlaySFX(enemyShoot, false);
                                GameObject obj = Instantiate(shootObject, shootPositions[i].position, transform.rotation, transform.parent);
                                obj.SetActive(true);
                                // Each bullet gets shootVel rotated by its own random angle, so
                                // several shoot positions spread differently.
                                obj.GetComponent<HShooterEnemyBullet>().vel = Quaternion.Euler(0, 0, game.GetRandFloat(-randomShootAngle, randomShootAngle, rndIdx++)) * shootVel;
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
                        shootRate = shootRate - dt;
                        if (shootRate < 0)
                        {
                            // Here the sound plays once per volley, whereas TowardsDirection plays
                            // it once per bullet.
                            sys.PlaySFX(enemyShoot, false);
                            for (int i = 0; i < shootPositions.Length; i++)
                            {
                                GameObject obj = Instantiate(shootObject, shootPositions[i].position, transform.rotation, transform.parent);
                                obj.SetActive(true);

                                // Aim is taken from the enemy's centre rather than from the shoot
                                // position, and only the length of shootVel is kept.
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
                        shootRate = shootRate - dt;
                        if (shootRate < 0)
                        {
                            for (int i = 0; i < shootPositions.Length; i++)
                            {
                                // Spawned objects keep whatever active state the prefab has and
                                // get no velocity or sound here.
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
                }
            }
            else
            {
                // Off-screen enemies are kept frozen, neither moving nor shooting, unless
                // destroyOnOutOfScreen is set.
                if (destroyOnOutOfScreen)
                {
                    Destroy(this.gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Movement state shared by the per-type patterns; its meaning differs by EnemyType, as
    /// described at each case.
    /// </summary>
    int state;


    void UpdateEnemyMove()
    {
        if (Utils.IsOutofScreen(game.cam, transform, 9f, 6f)) return;
        Vector3 newPos = transform.position;
        // Offset from the camera, taken before this frame's move; only Blue reads it, to turn
        // around near the top and bottom of the view.
        Vector3 diffPos = newPos - game.cam.transform.position;

        float dt = Mathf.Min(0.1f, Time.deltaTime);
        // width is the reach of the leading-edge probes; smallWidth is the sideways spread of the
        // two probes on each side.
        float width = 0.33f;
        float smallWidth = 0.22f;
        switch (enemyType)
        {
            case EnemyType.Red:
                switch (state)
                {
                    case 0:
                        // Red walks at half of vel and still moves on the frame it touches a wall;
                        // the reversal applies from the next frame. For example, vel (2,0,0) at 60
                        // fps moves about 0.017 units per frame.
                        newPos += -vel * dt * 0.5f;
                        if (sys.HasCollision(newPos - new Vector3(width, 0)))
                        {
                            state = 1;
                        }
                        break;
                    case 1:
                        newPos += vel * dt * 0.5f;
                        if (sys.HasCollision(newPos + new Vector3(width, 0)))
                        {
                            state = 0;
                        }
                        break;
                }
                break;
            case EnemyType.Green:
                // IsCol probes two points 0.33 below the position, 0.22 to either side, and is
                // evaluated once before this frame's move.
                bool col = IsCol();
                switch (state)
                {
                    case 0:
                        // Green waits out its random start delay before it starts to fall.
                        timer -= dt;
                        if (timer < 0f)
                        {
                            state = 1;
                        }
                        break;
                    case 1: // down
                        if (!col)
                        {
                            // Falling speed is vel.x scaled by ranValue, applied downward.
                            newPos -= new Vector3(0, vel.x, 0) * dt * ranValue;
                        }
                        else
                        {
                            // On landing, Green turns to walk toward the camera's horizontal
                            // centre: left of centre goes to state 3 (walking right), otherwise to
                            // state 2 (walking left).
                            state = newPos.x - sys.cam.transform.position.x < 0 ? 3 : 2;
                        }
                        break;
                    case 2:
                        if (!col)
                        {
                            // Walking off a ledge drops it back into the falling state.
                            state = 1;
                        }
                        else
                        {
                            newPos += -vel * dt * ranValue;
                            if (sys.HasCollision(newPos - new Vector3(width, 0)))
                            {
                                state = 3;
                            }
                        }
                        break;
                    case 3:
                        if (!col)
                        {
                            state = 1;
                        }
                        else
                        {
                            newPos += vel * dt * ranValue;
                            if (sys.HasCollision(newPos + new Vector3(width, 0)))
                            {
                                state = 2;
                            }
                        }
                        break;
                }
                break;

            case EnemyType.Blue:
                // Horizontal pass: a hit on either leading probe flips the left/right choice (0
                // with 1, 2 with 3), but this frame's step still goes the old way.
                if (state == 0 || state == 2)
                {
                    // walking to the left
                    if (sys.HasCollision(newPos + new Vector3(-width, -smallWidth, 0)) || sys.HasCollision(newPos + new Vector3(-width, smallWidth, 0)))
                    {
                        state++;
                    }
                    newPos += vel.x * new Vector3(-1, 0, 0) * dt;
                }
                else if (state == 1 || state == 3)
                {
                    // walking to the right
                    if (sys.HasCollision(newPos + new Vector3(width, -smallWidth, 0)) || sys.HasCollision(newPos + new Vector3(width, smallWidth, 0)))
                    {
                        state--;
                    }
                    newPos += vel.x * new Vector3(1, 0, 0) * dt;
                }

                // The vertical pass reads the state already updated above. A floor hit, or being
                // more than 4.6666 below the camera, adds 2 to head up; a ceiling hit, or being
                // more than 4.16666 above, subtracts 2. Both axes use vel.x, so Blue bounces
                // diagonally.
                if (state == 0 || state == 1)
                {
                    if (sys.HasCollision(newPos + new Vector3(-smallWidth, -width, 0)) || sys.HasCollision(newPos + new Vector3(smallWidth, -width, 0)) || diffPos.y < -4.6666f)
                    {
                        state = state + 2;
                    }
                    newPos += vel.x * new Vector3(0, -1, 0) * dt;
                }
                else if (state == 2 || state == 3)
                {
                    if (sys.HasCollision(newPos + new Vector3(-smallWidth, width, 0)) || sys.HasCollision(newPos + new Vector3(smallWidth, width, 0)) || diffPos.y > 4.16666f)
                    {
                        state = state - 2;
                    }
                    newPos += vel.x * new Vector3(0, 1, 0) * dt;
                }
                break;
            case EnemyType.Purple:
                timer += dt;
                // Purple circles bubbleOrigin at radius 0.66 and 4 rad/s, one lap about every 1.57
                // s, starting from the random phase set in Start; it ignores collision.
                newPos = bubbleOrigin + new Vector3(Mathf.Sin(timer * 4f), Mathf.Cos(timer * 4f), 0) * 0.66f;
                break;
            case EnemyType.Orange:
                Vector3 diffPlayer = (game.player.transform.position - newPos);
                Vector3 dirPlayer = (game.player.transform.position - newPos).normalized;
                // Within 4.5 units on both axes, the chase ramp climbs to 1 in one second;
                // otherwise it falls back. This uses the uncapped frame time.
                if (Mathf.Abs(diffPlayer.x) < 4.5f && Mathf.Abs(diffPlayer.y) < 4.5f)
                {
                    timer = Mathf.Clamp01(timer + Time.deltaTime);
                    // Reloading shootRate to 2 on every frame in range keeps Update's countdown
                    // from reaching zero. Orange therefore holds fire while the player is close
                    // and can fire only about 2 s after the player leaves range.
                    shootRate = 2f;
                }
                else
                {
                    timer = Mathf.Clamp01(timer - Time.deltaTime);
                }

                if (!sys.player.IsActive())
                {
                    // While the player is exploding, the ramp is zeroed, so Orange stops at once.
                    timer = 0f;
                }
                // Each axis moves at vel.x times the ramp times that axis's share of the unit
                // direction to the player, but only if both probes on that side are clear. The
                // vertical probes use the position after the horizontal step.
                if (dirPlayer.x < 0)
                {
                    if (!(sys.HasCollision(newPos + new Vector3(-width, -smallWidth, 0)) || sys.HasCollision(newPos + new Vector3(-width, smallWidth, 0))))
                    {
                        newPos += vel.x * new Vector3(-1, 0, 0) * dt * timer * Mathf.Abs(dirPlayer.x);
                    }
                }
                else if (dirPlayer.x > 0)
                {
                    if (!(sys.HasCollision(newPos + new Vector3(width, -smallWidth, 0)) || sys.HasCollision(newPos + new Vector3(width, smallWidth, 0))))
                    {
                        newPos += vel.x * new Vector3(1, 0, 0) * dt * timer * Mathf.Abs(dirPlayer.x);
                    }
                }


                if (dirPlayer.y < 0)
                {
                    if (!(sys.HasCollision(newPos + new Vector3(-smallWidth, -width, 0)) || sys.HasCollision(newPos + new Vector3(smallWidth, -width, 0))))
                    {
                        newPos += vel.x * new Vector3(0, -1, 0) * dt * timer * Mathf.Abs(dirPlayer.y);
                    }
                }
                else if (dirPlayer.y > 0)
                {
                    if (!(sys.HasCollision(newPos + new Vector3(-smallWidth, width, 0)) || sys.HasCollision(newPos + new Vector3(smallWidth, width, 0))))
                    {
                        newPos += vel.x * new Vector3(0, 1, 0) * dt * timer * Mathf.Abs(dirPlayer.y);
                    }
                }

                break;
        }
        // Every pattern only writes the new position here, so the off-screen early return leaves
        // the enemy where it was.
        transform.position = newPos;

        bool IsCol()
        {
            return sys.HasCollision(newPos + new Vector3(-smallWidth, -width, 0)) || sys.HasCollision(newPos + new Vector3(smallWidth, -width, 0));
        }
    }

    /// <summary>
    /// One hit bubbles the enemy by default; GotShot decrements this only while the enemy is not
    /// bubbled.
    /// </summary>
    public int numHP = 1;
    public float sinewavespeed = 3f;

    /// <summary>
    /// Once hit points run out, the enemy is trapped: further shots are ignored, and it stops
    /// moving and shooting until the player touches it.
    /// </summary>
    public virtual void GotShot()
    {
        if(!bubbled)
        {
            numHP--;
            if(numHP <= 0)
            {
                bubbled = true;
                bubble.SetActive(true);
                bubbleOrigin = transform.position;
                // A random phase between 0 and 6.28 keeps several bubbled enemies from wobbling in
                // step.
                bubbleTimer = game.GetRandFloat(0, 6.28f, rndIdx++);

                sprRen.sprite = DeadSprite;
                sprAnim.enabled = false;
                sprRen.sortingOrder = 8;
            }
        }
    }
    public void Destroy()
    {
        // Disabling the collider keeps the player's overlap tests from counting this enemy again
        // while the pop animation plays; Update destroys the object once that animation finishes.
        GetComponent<BoxCollider2D>().enabled = false;
        GetComponent<SpriteRenderer>().enabled = false;
        destroyAnim.gameObject.SetActive(true);
    }
}
