/*
 * Drives the player in the jumping game, which bounces on every landing, steers in the air and
 * breaks marked blocks with its head. JumperSystem supplies the camera, the collision tilemaps and
 * the object parent. Each frame runs the hurt and invulnerability timers, then the bounce
 * animation or the facing sprite, then four physics sub-steps with collision. It finishes by
 * making the camera follow, handling pickups and springboards, and checking for enemy hits.
 * ButtonPressed works with jumpTimer and jumpAllowTimer so that a press just before or just after
 * a bounce still makes the jump higher.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;


public class JumperPlayer : InputListener
{
    JumperSystem system;

    float yvel;
    float xvel;

    public BoxCollider2D coll, collV;

    public AudioClip jumpSFX, electricute, breakBlock;

    public Transform playerHurt;
    public Transform collision;

    public Utils.SpriteAnimInfo[] spriteAnimInfo;
    Utils.SpriteAnimProgress spriteProgress;

    public SpriteRenderer sprRen;

    public Sprite[] bunLeft, bunUp;
    public Sprite destructableBlock, destroyParticle;

    /// <summary>
    /// bouncing is true from landing until the bounce animation finishes. springboard picks the
    /// stronger launch for that bounce.
    /// </summary>
    bool bouncing;
    bool springboard;

    float hurtTimer;
    float invulnerableTimer;

    /// <summary>
    /// jumpTimer counts the time since the last press. jumpAllowTimer is a short window after a
    /// launch in which a late press still adds height.
    /// </summary>
    float jumpTimer;
    float jumpAllowTimer;

    Game game;

    void Start()
    {
        system = GetComponentInParent<JumperSystem>();

        spriteProgress = new Utils.SpriteAnimProgress();

        game = GetComponentInParent<Game>();
        playerNo = game.mpPlayerNo;
        // The listener is registered here and removed in OnDestroy, so InputManager keeps no
        // reference to a destroyed player.
        InputManager.Instance.listeners.Add(this);
    }

    private void OnDestroy()
    {
        InputManager.Instance.listeners.Remove(this);
    }

    /// <summary>
    /// A press restarts jumpTimer, so a press up to 0.2 s before launch earns the bonus at launch.
    /// A press within 0.1 s after launch adds 2.5 at once.
    /// </summary>
    public override void ButtonPressed()
    {
        jumpTimer = 0;
        if(jumpAllowTimer > 0)
        {
            yvel += 2.5f;
        }
    }

    void Update()
    {
        // Skips all timers and movement while the game is paused or nearly paused.
        if (Time.timeScale <= 0.1f) return;

        jumpTimer += Time.deltaTime;
        jumpAllowTimer -= Time.deltaTime;
        // During the hurt time, a separate hurt object shows at the player's position and the rest
        // of Update is skipped. Invulnerability only starts counting down after that. A hit sets
        // both timers to 1.5, so the player is safe for 3 s: 1.5 s hurt, then 1.5 s flashing.
        if(hurtTimer > 0)
        {
            playerHurt.position = transform.position;
            hurtTimer -= Time.deltaTime;
            if(hurtTimer <= 0)
            {
                playerHurt.gameObject.SetActive(false);
                sprRen.enabled = true;
            }
            return;
        }
        else if(invulnerableTimer > 0)
        {
            invulnerableTimer -= Time.deltaTime;
            sprRen.enabled = Utils.AlternateWithinTimer(invulnerableTimer, 0.05f);
            if(invulnerableTimer <= 0)
            {
                sprRen.enabled = true;
            }
        }

        Vector2 dirPref = InputManager.Instance.GetMovement(game.mpPlayerNo);
        bool button = InputManager.Instance.GetButton(game.mpPlayerNo);

        if (bouncing)
        {
            if(Utils.UpdateAnimation(spriteAnimInfo, spriteProgress, sprRen, 2.5f))
            {
                //bounced!
                bouncing = false;

            }
            // Until the animation reaches frame 3, the player stays in place on the ground.
            // Physics is skipped entirely during these frames.
            if (spriteProgress.index < 3)
            {
                xvel = 0;
                return;
            }
            else
            {
                //just began actually bouncing
                InputManager.PlayInterruptablePrioritySFX(jumpSFX);
                // Launch speed is 15, or 25 from a springboard, and the early-press bonus adds
                // 2.5.
                yvel = 15;
                if(springboard) yvel = 25;

                if (jumpTimer <= 0.2f)
                {
                    yvel += 2.5f;
                }
                else
                {
                    jumpAllowTimer = 0.1f;
                }
            }
        }
        else
        {
            // Picks the frame from vertical speed: above 1.5 is rising (0), below -1.5 is falling
            // (2), anything else is the peak (1).
            int frameNo = yvel > 1.5f ? 0 : yvel < -1.5f ? 2 : 1;
            if (dirPref.x < -0.5f)
            {
                sprRen.sprite = bunLeft[frameNo];

                // Sprites face left, so a scale of -1 mirrors them to face right.
                transform.localScale = new Vector3(1, 1, 1);
            }
            else if (dirPref.x > 0.5f)
            {
                sprRen.sprite = bunLeft[frameNo];

                transform.localScale = new Vector3(-1, 1, 1);
            }
            else
            {
                sprRen.sprite = bunUp[frameNo];
            }
        }

        Vector3 pos = transform.position;

        float maxVel = 5;
        float accel = 20;
        float xBound = 6.5f;
        float gravity = -15;

        float deltaTime = Time.deltaTime;
        // Above 1.5x time scale the step is cut to 80%, which limits how much faster the game
        // runs.
        if (Time.timeScale > 1.5f) deltaTime *= 0.8f;
        for (int i = 0; i < 4; i++)
        {
            // Four sub-steps, each 1.5/4 of the frame time, run the game 1.5 times faster with
            // smaller steps for collision. At 0.016 s per frame each sub-step is 0.006 s.
            float dt = deltaTime * 1.5f / 4;

            if (dirPref.x < -0.5f)
            {
                xvel = Mathf.Clamp(xvel - dt * accel, -maxVel, maxVel);
            }
            if (dirPref.x > 0.5f)
            {
                xvel = Mathf.Clamp(xvel + dt * accel, -maxVel, maxVel);
            }
            // With no right input, rightward speed decays toward zero. Pushing left while moving
            // right gets both this decay and the left acceleration.
            if(dirPref.x < 0.5f)
            {
                if(xvel > 0)
                {
                    xvel = Mathf.Clamp(xvel - dt * accel, -maxVel, maxVel);
                }
            }
            if (dirPref.x > -0.5f)
            {
                if (xvel < 0)
                {
                    xvel = Mathf.Clamp(xvel + dt * accel, -maxVel, maxVel);
                }
            }

            // Keeps the player within 6.5 units of the camera's x and cancels velocity that pushes
            // past that edge.
            if (pos.x < system.cam.transform.position.x - xBound && xvel < 0) xvel = 0;
            if (pos.x > system.cam.transform.position.x + xBound && xvel > 0) xvel = 0;
            pos.x = Mathf.Clamp(pos.x + xvel * dt, system.cam.transform.position.x - xBound, system.cam.transform.position.x + xBound);

            // Displacement uses speed capped at 10, while yvel itself may stay higher. A
            // springboard launch of 25 therefore rises at 10 until gravity of 15 brings it below
            // 10, about 1 s. This makes the jump longer, not faster.
            pos.y += Mathf.Clamp(yvel, -10, 10) * dt + 0.5f * gravity * dt * dt;
            yvel += gravity * dt;
            yvel = Mathf.Clamp(yvel, -10, 1000);

            if(yvel < 0)
            {
                // Landing is only checked while falling. Both probes, the second one shifted down
                // by 0.25, must show overlap before the player snaps up and a bounce starts.
                float dist = Utils.GetDist(new Vector3(0, -1, 0), collision, collV, 80, 2);
                float dist2 = Utils.GetDist(new Vector3(0, -1, 0), collision, collV, 80, new Vector3(0, -0.25f, 0), 2);
                if (dist < 0 && dist2 < 0)
                {
                    pos.y -= dist;
                    yvel = 0;
                    bouncing = true;
                    Utils.ResetAnim(spriteProgress);
                    springboard = false;
                }
            }

            if (yvel > 0)
            {
                // A head hit pushes the player back down and turns the rising speed into half that
                // speed downward.
                float dist = Utils.GetDist(new Vector3(0, 1, 0), collision, collV, 16, 2);
                if(dist < 0)
                {
                    pos.y += dist;
                    yvel = -yvel * 0.5f;

                    List<Vector3> points = new List<Vector3>();
                    Utils.GetDistGetPoints(new Vector3(0, 1, 0), collision, collV, ref points, 16, 2);
                    foreach(Vector3 point in points)
                    {
                        Vector3 v = point;
                        v.z = 0;    
                        // Each contact point is looked up a third of a cell higher in the second
                        // collision map. Tiles that use the destructible sprite are removed and
                        // score 50.
                        Tile t = system.targetCollision2.GetTile<Tile>(system.targetCollision2.WorldToCell(v + new Vector3(0, 1f/3, 0)));
                        if(t != null && t.sprite == destructableBlock)
                        {
                            Utils.SpawnParticles(destroyParticle, system.objectBase.transform, v, 3, 10);
                            system.targetCollision2.SetTile(system.targetCollision2.WorldToCell(v + new Vector3(0, 0.1f, 0)), null);
                            InputManager.PlayNoiseSFX(breakBlock);
                            InputManager.Instance.AddScore(this.gameObject, 50);
                        }
                    }
                }

                // Releasing the button while rising triples gravity, which gives a shorter hop.
                if (!button)
                {
                    yvel += gravity * dt;
                    yvel += gravity * dt;
                    yvel = Mathf.Clamp(yvel, -10, 1000);
                }
            }

            {
                // Wall probes run every sub-step in both directions and push the player out by any
                // overlap.
                float dist = Utils.GetDist(new Vector3(1, 0, 0), collision, coll, 16, 2);
                if(dist < 0)
                {
                    pos.x += dist;
                }
                dist = Utils.GetDist(new Vector3(-1, 0, 0), collision, coll, 16, 2);
                if (dist < 0)
                {
                    pos.x -= dist;
                }
            }
            
        }
        transform.position = pos;

        Vector3 camPos = system.cam.transform.position;
        // The camera keeps its x and follows the player's y, staying 2 units above.
        camPos.y = pos.y + 2;
        system.cam.transform.position = camPos;

        {
            Collider2D[] collectableCol = Utils.FindCollisions(transform.position + new Vector3(0, 0.35f, 0), new Vector2(0.5f, 0.5f), 7);
            foreach (Collider2D col in collectableCol)
            {
                Collectable collectable = col.gameObject.GetComponent<Collectable>();
                // A springboard is detected by object name and only triggers while falling faster
                // than 1. It starts a bounce with the stronger launch and restarts the
                // springboard's animation.
                if (col.gameObject.name.Contains("Springboard") && yvel < -1)
                {
                    yvel = 0;
                    bouncing = true;
                    Utils.ResetAnim(spriteProgress);
                    springboard = true;
                    col.gameObject.GetComponent<SpriteAnimation>().Restart();
                }
                else if (collectable != null)
                {
                    collectable.Collect(this.gameObject);
                }
            }
        }

        // Any overlap in the small box around the player counts as a hit. Nothing is checked while
        // invulnerable.
        if (invulnerableTimer <= 0)
        {
            Collider2D[] enemyCol = Utils.FindCollisions(transform.position + new Vector3(0, 0.35f, 0), new Vector2(0.3f, 0.3f), 9);
            if (enemyCol.Length > 0)
            {
                invulnerableTimer = 1.5f;
                hurtTimer = 1.5f;
                playerHurt.gameObject.SetActive(true);
                sprRen.enabled = false;
                InputManager.PlaySFX(electricute, true);
                MainArcadeSystem.numLives--;
            }
        }
    }
}
