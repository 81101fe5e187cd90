/*
 * Moves a player-controlled side-scrolling character. Each frame, Update reads input from
 * InputManager and integrates gravity and horizontal speed in several substeps. It resolves
 * collisions with raycasts from the foot, head and side transforms, then checks overlap boxes for
 * collectables, stompable enemies and harmful enemies. Update is taken over and physics skipped
 * while a textbox is open, time is paused, a hurt sequence set by Hurt or TimeOut is playing, or a
 * pipe flag set by one of the pipe methods is active until FinishPipe clears it. Jumps start in
 * ButtonPressed, which InputManager calls because Start registers the object as a listener.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

/// <summary>
/// Derives from InputListener: ButtonPressed overrides its handler, and playerNo, used for every
/// input query, comes from the base class.
/// </summary>
public class PlatformerCharacter : InputListener
{
    public Game game;
    public bool scrollField = true;
    public bool canDuck = true;
    
    /// <summary>
    /// Sets the upward speed of a jump, and also divides yVelocity before it is fed to
    /// velocityScaler.
    /// </summary>
    public float jumpVel;
    /// <summary>
    /// Added to yVelocity in every airborne substep, so a negative value pulls the character down.
    /// </summary>
    public float gravity;
    /// <summary>
    /// Taken off yVelocity only while rising with the button released, which cuts the jump short.
    /// </summary>
    public float jumpSlowdown;
    /// <summary>
    /// xVelMax caps xVelocity in both directions. xAccel is the run acceleration and also the
    /// ground deceleration.
    /// </summary>
    public float xVelMax, xAccel;
    /// <summary>
    /// Lets the character build up xVelocityAdd, a bonus speed of up to ±6, while running.
    /// </summary>
    public bool canAccelerate;

    /// <summary>
    /// Number of physics substeps per frame. A 0.02 s frame split 4 ways gives 0.005 s per substep.
    /// </summary>
    public int numIterDivide = 4;

    /// <summary>
    /// Ray origins for GetRaycast: feet probe down, top probes up, and the side arrays probe right
    /// and left.
    /// </summary>
    public Transform[] footPos;
    public Transform[] topPos;
    public Transform[] rightPositions;
    public Transform[] leftPositions;
    
    public Sprite idle, jump, duck;
    public SpriteAnimation walking;
    public Sprite hurt;
    public SpriteAnimation dizzy;

    public Camera platCamera;

    public AudioClip jumpSFX, stompSFX, pipeSFX, hurtSFX;

    private float yVelocity;

    private float xVelocity;
    /// <summary>
    /// Bonus horizontal speed added on top of xVelocity. It is cleared whenever the character is
    /// airborne or below 75% of xVelMax.
    /// </summary>
    private float xVelocityAdd;
    private bool jumpHeld;
    private Vector2 movement;
    /// <summary>
    /// Time since the feet last touched ground. While it stays under 0.1 s the character counts as
    /// grounded and may still jump.
    /// </summary>
    private float groundTimer;
    private float minCamPos;
    /// <summary>
    /// While any of these is set, Update only slides the character toward pipeTargetX or
    /// pipeTargetY and skips physics and collisions.
    /// </summary>
    private bool goingUpPipe, goingDownPipe, goingRightPipe, goingLeftPipe, exitDownPipe;
    private bool ducking;
    private float pipeTargetY, pipeTargetX;
    /// <summary>
    /// Passed to PlatformerEnemy.Squish and raised after each stomp that returns true. It resets
    /// whenever the character is grounded.
    /// </summary>
    private int comboNo;
    /// <summary>
    /// When true, every substep runs the crush test that sets Squished. This class never sets
    /// Squished back to false.
    /// </summary>
    public bool checkSquished;
    public bool Squished { get; set; }

    /// <summary>
    /// Counts down from 0.1 s at Start. ButtonPressed refuses to jump until it reaches zero.
    /// </summary>
    private float jumpStart;
    /// <summary>
    /// 0 means normal play. Update plays values 1 and 2 as the hit sequence and value 10 as the
    /// fall sequence that respawns at the checkpoint.
    /// </summary>
    private int hurtState;
    private float hurtTimer;
    /// <summary>
    /// Set to 2 s after each hurt sequence. While it is positive the sprite blinks and Hurt does
    /// nothing.
    /// </summary>
    private float invincibleTimer;

    /// <summary>
    /// Set to the spawn point in Start, then updated when the character overlaps an object whose
    /// name contains "Checkpoint". Read back by hurt state 10.
    /// </summary>
    private Vector3 checkpointPosition;
    private Vector3 checkpointCamPosition;
    private PlatformerSystem system;

    private bool hitRightBlock;
    /// <summary>
    /// Set when the camera's left edge pushes the character out of view. The end of the hurt
    /// sequence then drops the character 3.5 units above the camera centre.
    /// </summary>
    private bool squishLeft;
    public bool DisableInput { get; set; }
    public bool DisableJump { get; set; }

    public SpriteRenderer charSprite;
    /// <summary>
    /// Maps |yVelocity| / jumpVel to a factor that reshapes vertical displacement. The sign is
    /// restored afterward.
    /// </summary>
    public AnimationCurve velocityScaler;
    
    public Sprite iceBlock;
    public bool isStandaloneGame;
    public GameObject textbox;
    /// <summary>
    /// Taken from BossGameSystem.playerHP on each Hurt that takes effect while isBossBattle is set.
    /// </summary>
    public int BossModeHPLoss = 15;
    public bool isBossBattle;
    /// <summary>
    /// When set, the left screen edge stops holding the character back if a wall blocks its right
    /// side, so the scrolling camera can push it off screen.
    /// </summary>
    public bool autoScrollCompatible;
    // Start is called before the first frame update
    void Start()
    {
        // Without a Game reference, playerNo keeps the value from the base class.
        if (game != null)
        {
            playerNo = game.mpPlayerNo;
        }
        walking.enabled = false;
        dizzy.enabled = false;
        
        charSprite.sprite = idle;

        minCamPos = platCamera.transform.position.x;
        
        // Registers for ButtonPressed callbacks. OnDestroy removes the registration.
        InputManager.Instance.listeners.Add(this);
        jumpStart = 0.1f;
        
        checkpointPosition = transform.position;
        checkpointCamPosition = platCamera.transform.position;

        // May be null. Each use below checks for null first.
        system = GetComponentInParent<PlatformerSystem>();
    }

    /// <summary>
    /// Returns the current vertical velocity, whether rising from a jump, bouncing or falling.
    /// </summary>
    public float GetJumpVelocity()
    {
        return yVelocity;
    }

    private void OnDestroy()
    {
        InputManager.Instance.listeners.Remove(this);
    }

    /// <summary>
    /// Overwrites the base horizontal speed only. xVelocityAdd is left as it is.
    /// </summary>
    public void SetHVelocity(float vel)
    {
        xVelocity = vel;
    }
    public void SetIdle()
    {
        walking.enabled = false;
        charSprite.sprite = idle;
        xVelocity = 0;
    }
    // Update is called once per frame
    void Update()
    {
        // An open textbox freezes the character in its idle pose. ButtonPressed is what closes it.
        if (textbox != null && textbox.activeSelf)
        {
            walking.enabled = false;
            charSprite.sprite = idle;
            return;
        }

        if (Time.timeScale == 0f)
        {
            return;
        }
        // A hurt sequence owns the whole frame: no input, physics or enemy checks run until
        // hurtState returns to 0.
        if (hurtState > 0)
        {
            switch (hurtState)
            {
                // Shows the hurt sprite for just over 0.075 s, then moves on to state 2 with the
                // dizzy animation.
                case 1:
                    walking.enabled = false;
                    charSprite.sprite = hurt;
                    hurtTimer += Time.deltaTime;

                    if (hurtTimer > 0.075f)
                    {
                        hurtState = 2;
                        hurtTimer = 0;
                        dizzy.enabled = true;
                    }

                    break;

                case 2:
                    hurtTimer += Time.deltaTime;
                    // After 1.35 s the character stays where it is, unless squishLeft moves it. It
                    // gets 2 s of invincibility and a life is reported lost.
                    if (hurtTimer > 1.35f)
                    {
                        invincibleTimer = 2f;
                        hurtState = 0;
                        dizzy.enabled = false;

                        if (system != null)
                        {
                            system.LostLife();
                        }

                        if (squishLeft)
                        {
                            Vector3 pos = platCamera.transform.position;
                            pos.z = 0;
                            pos.y += 3.5f;
                            transform.position = pos;
                            squishLeft = false;
                        }
                    }

                    break;
                
                case 10:
                    hurtTimer += Time.deltaTime;

                    // After 1.5 s the character respawns. A ray cast 10 units down from the
                    // checkpoint on layer 6 places it 1 unit above the hit point; if nothing is
                    // hit, it goes to the raw checkpoint. The camera also returns.
                    if (hurtTimer > 1.5f)
                    {
                        var hit = Physics2D.Raycast(checkpointPosition, new Vector2(0, -1), 10f, 1<<6);
                        if (hit)
                        {
                            transform.position = new Vector3(hit.point.x, hit.point.y, checkpointPosition.z) + new Vector3(0,1);
                        }
                        else {
                            transform.position = checkpointPosition;
                        }
                        platCamera.transform.position = checkpointCamPosition;
                        minCamPos = platCamera.transform.position.x;
                        invincibleTimer = 2f;
                        hurtState = 0;

                        if (system != null)
                        {
                            system.LostLife();
                        }
                        
                        // The squishLeft reposition in this state only happens in boss battles.
                        if (squishLeft && isBossBattle)
                        {
                            Vector3 pos = platCamera.transform.position;
                            pos.z = 0;
                            pos.y += 3.5f;
                            transform.position = pos;
                            squishLeft = false;
                        }
                    }

                    break;
                    
                
            }
            
            return;
        }

        // Pipe travel runs at 3 units per second. These flags stay set until FinishPipe is called.
        if (goingUpPipe)
        {
            Vector3 newPos = transform.position;
            newPos.y = Mathf.Min(pipeTargetY, newPos.y + Time.deltaTime * 3f);
            transform.position = newPos;
            return;
        }
        
        if (goingDownPipe)
        {
            Vector3 newPos = transform.position;
            newPos.y = Mathf.Min(pipeTargetY, newPos.y - Time.deltaTime * 3f);
            transform.position = newPos;
            return;
        }
        
        if (exitDownPipe)
        {
            Vector3 newPos = transform.position;
            // MoveTowards stops exactly on pipeTargetY from either side.
            newPos.y = Mathf.MoveTowards(newPos.y, pipeTargetY, Time.deltaTime * 3f);
            transform.position = newPos;
            return;
        }
        
        if (goingRightPipe)
        {
            Vector3 newPos = transform.position;
            // The right pipe is capped at its target by Min and the left pipe by Max, so neither
            // overshoots.
            newPos.x = Mathf.Min(pipeTargetX, newPos.x + Time.deltaTime * 3f);
            transform.position = newPos;
            return;
        }
        
        if (goingLeftPipe)
        {
            Vector3 newPos = transform.position;
            newPos.x = Mathf.Max(pipeTargetX, newPos.x - Time.deltaTime * 3f);
            transform.position = newPos;
            return;
        }
        
        // Input is sampled once per frame and shared by all substeps.
        jumpHeld = InputManager.Instance.GetButton(playerNo);
        movement = InputManager.Instance.GetMovement(playerNo);

        if (DisableInput)
        {
            jumpHeld = false;
            movement = new Vector2();
        }

        // Clears only the held state, so jumpSlowdown shortens any jump already rising.
        // ButtonPressed separately refuses new jumps.
        if (DisableJump)
        {
            jumpHeld = false;
        }
        
        jumpStart -= Time.deltaTime;

        if (invincibleTimer > 0)
        {
            invincibleTimer -= Time.deltaTime;
            // Utils.AlternateWithinTimer decides visibility from the remaining time, which
            // produces the blink. Once the timer runs out, the sprite is forced visible.
            charSprite.enabled = Utils.AlternateWithinTimer(invincibleTimer, 0.05f);
        }
        else
        {
            charSprite.enabled = true;
        }
        
        int iterNo = numIterDivide;
        bool onGround = false;
        
        for(int i = 0; i < iterNo; i ++)
        {
            // Caps the frame at 0.1 s before splitting it. A 0.25 s hitch with 4 substeps gives
            // 0.025 s each, so 0.15 s of motion is dropped. A time scale above 1.5 shrinks each
            // step by a further 20%.
            float deltaTime = Mathf.Min(0.1f, Time.deltaTime) / iterNo;
            if (Time.timeScale > 1.5f)
            {
                deltaTime *= 0.8f;
            }
            float fricMul = 1f;
            // Standing on a tile whose sprite is iceBlock cuts acceleration, braking and wall drag
            // to 20%.
            if (iceBlock != null && FindSpriteRaycast(footPos, new Vector3(0, -1, 0), Vector3.zero, iceBlock))
            {
                fricMul = 0.2f;
            }
            

            // Gap between the feet and the nearest surface on layer 6. It is negative when
            // overlapping, and 10 when no ray hits.
            float yDist = GetRaycast(footPos, new Vector3(0, -1, 0), Vector3.zero);
            // Integrates vertically only when airborne or rising, so a grounded, still character
            // does not sink.
            if(yDist >= 0.01f || yVelocity > 0)
            {
                if (yVelocity > 0)
                {
                    // The head ray also triggers any Toggle it overlaps. A head hit flips the rise
                    // into a fall at half speed.
                    float topDist = GetRaycast(topPos, new Vector3(0,1,0), Vector3.zero, true);
                    if (topDist < 0)
                    {
                        yVelocity = -yVelocity * 0.5f;
                    }
                }

                if (yVelocity > 0 && !jumpHeld)
                {
                    yVelocity -= jumpSlowdown * deltaTime;
                }

                Vector3 newPos = transform.position;

                float maxJumpVel = jumpVel;

                float scale = velocityScaler.Evaluate(Mathf.Abs(yVelocity/maxJumpVel)) * Mathf.Sign(yVelocity) * maxJumpVel;
                
                // Moves by the gravity term ½·g·dt² plus the reshaped velocity times dt, then
                // applies gravity to the velocity.
                newPos.y += 0.5f * gravity * deltaTime * deltaTime + deltaTime * scale;
                yVelocity += gravity * deltaTime;

                transform.position = newPos;
            }
            

            // Lifts the character out of the floor by exactly the overlap.
            if (yDist < 0)
            {
                transform.position += new Vector3(0, -yDist, 0);
            }

            // Landing needs both contact within 0.01 and no upward speed, so a jump that has just
            // started is not cancelled.
            if (yDist < 0.01f && yVelocity <= 0)
            {
                yVelocity = 0;
                groundTimer = 0;
            }
            else
            {
                groundTimer += Time.deltaTime;
            }

            onGround = groundTimer < 0.1f;

            float xAcceleration = xAccel * fricMul;

            // Air control is half as strong as ground control.
            if (!onGround)
            {
                xAcceleration *= 0.5f;
            }
            else
            {
                comboNo = 0;
            }

            // Moves horizontally before the wall checks, so any overlap this creates is resolved
            // in the same substep.
            transform.position += new Vector3((xVelocity + xVelocityAdd) * deltaTime, 0, 0);
            
            if (checkSquished)
            {
                // The centre is the average of all side probe positions. Three tiny boxes, at the
                // centre and 1 and 2 units below it, must all touch layer 6 to mark the character
                // squished.
                Vector3 centerPos = Vector3.zero;
                foreach (Transform p in leftPositions)
                {
                    centerPos += p.position;
                }

                foreach (Transform p in rightPositions)
                {
                    centerPos += p.position;
                }

                centerPos /= leftPositions.Length + rightPositions.Length;

                var checkAdjoin = Physics2D.OverlapBoxAll(centerPos, new Vector2(0.01f, 0.01f), 0f, 1<<6);
                
                var checkBottom = Physics2D.OverlapBoxAll(centerPos + new Vector3(0, -1f, 0), new Vector2(0.01f, 0.01f), 0f, 1<<6);
                var checkSecondFromBottom = Physics2D.OverlapBoxAll(centerPos + new Vector3(0, -2f, 0), new Vector2(0.01f, 0.01f), 0f, 1<<6);

                if (checkAdjoin.Length > 0 && checkBottom.Length > 0 && checkSecondFromBottom.Length > 0)
                {
                    Squished = true;
                }
            }
            
            // yDist is negative on overlap, so adding it moves the character left out of the wall.
            // Rightward speed then bleeds off at 15 per second, scaled by friction.
            yDist = GetRaycast(rightPositions, new Vector3(1, 0, 0), Vector3.zero);
            
            if (yDist < 0)
            {
                transform.position += new Vector3(yDist, 0, 0);
                if (xVelocity > 0)
                {
                    xVelocity = Mathf.MoveTowards(xVelocity, 0f, Time.deltaTime * 15f * fricMul);
                }
            }
            else if (movement.x > 0.5f && !ducking)
            {
                // Accelerates only when no wall overlaps on that side and the character is not
                // ducking.
                xVelocity = Mathf.Min(xVelocity + xAcceleration * deltaTime, xVelMax);
                if (canAccelerate)
                {
                    xVelocityAdd = Mathf.Clamp(xVelocityAdd + Time.deltaTime * 0.75f,
                        0, 6f);
                }
            }

            yDist = GetRaycast(leftPositions, new Vector3(-1, 0, 0), Vector3.zero);
            if (yDist < 0)
            {
                // Mirror of the right side: subtracting the negative overlap moves the character
                // right.
                transform.position -= new Vector3(yDist, 0, 0);
                if (xVelocity < 0)
                {
                    xVelocity = Mathf.MoveTowards(xVelocity, 0f, Time.deltaTime * 15f * fricMul);
                }
            }
            else if (movement.x < -0.5f && !ducking)
            {
                xVelocity = Mathf.Max(xVelocity - xAcceleration * deltaTime, -xVelMax);
                if (canAccelerate)
                {
                    xVelocityAdd = Mathf.Clamp(xVelocityAdd - Time.deltaTime * 0.75f,
                        -6f, 0);
                }
            }

            if (Mathf.Abs(xVelocity) < xVelMax * 0.75f || !onGround)
            {
                xVelocityAdd = 0;
            }
            
            

            if (platCamera != null)
            {

                // The left screen edge sits 6.5 units left of the camera centre. The right ray
                // starts 0.1 units back, so a result below 0.11 means a wall touches the right
                // side.
                if (transform.position.x < platCamera.transform.position.x - 6.5f)
                {
                    yDist = GetRaycast(rightPositions, new Vector3(1, 0, 0), new Vector3(-0.1f,0,0));
                    if (!autoScrollCompatible || yDist >= 0.11f)
                    {
                        Vector3 newPos = transform.position;
                        newPos.x = Mathf.Max(newPos.x, platCamera.transform.position.x - 6.5f);
                        transform.position = newPos;
                        if (xVelocity < 0)
                        {
                            xVelocity = 0;
                        }
                    }
                }

                // Falling 7 units behind the camera centre costs a life through the normal hit
                // sequence.
                if (autoScrollCompatible && transform.position.x < platCamera.transform.position.x - 7f)
                {
                    Hurt(1);
                    squishLeft = true;
                }
                
                // The right screen edge also sits 6.5 units from the camera centre and stops
                // rightward speed there.
                if (transform.position.x > platCamera.transform.position.x + 6.5f)
                {
                    Vector3 newPos = transform.position;
                    newPos.x = Mathf.Min(newPos.x, platCamera.transform.position.x + 6.5f);
                    transform.position = newPos;
                    if (xVelocity > 0)
                    {
                        xVelocity = 0;
                    }
                }
            }

            // The camera only follows to the right, so its x position never decreases here. With
            // scrollField false, it stays put.
            if (transform.position.x > platCamera.transform.position.x && scrollField)
            {
                Vector3 newPos = platCamera.transform.position;
                newPos.x = Mathf.Max(newPos.x, transform.position.x);
                platCamera.transform.position = newPos;
                minCamPos = newPos.x;
            }

            // Recomputed every substep. Ducking is only possible while grounded.
            ducking = false;
            if (onGround)
            {
                // Ground braking applies only when there is no push in the direction of motion and
                // down is not held. Holding down keeps the slide going unbraked.
                if (xVelocity > 0 && movement.x < 0.1f && movement.y >= -0.5f)
                {
                    xVelocity = Mathf.Max(xVelocity - xAccel * deltaTime * fricMul, 0);
                }

                if (xVelocity < 0 && movement.x > -0.1f && movement.y >= -0.5f)
                {
                    xVelocity = Mathf.Min(xVelocity + xAccel * deltaTime * fricMul, 0);
                }

                bool hasMoved = Mathf.Abs(xVelocity) > 0.1f;

                if (movement.x < -0.5f)
                {
                    // The art faces left at scale 1, so the sprite is mirrored when moving right.
                    charSprite.transform.localScale = new Vector3(1, 1, 1);
                    hasMoved = true;
                }

                if (movement.x > 0.5f)
                {
                    charSprite.transform.localScale = new Vector3(-1, 1, 1);
                    hasMoved = true;
                }

                if (movement.y < -0.5f && canDuck)
                {
                    ducking = true;
                    walking.enabled = false;
                    charSprite.sprite = duck;
                }
                else if (hasMoved)
                {
                    // Restarts the walk cycle only when it was off, so continued walking does not
                    // reset the animation.
                    if (!walking.enabled)
                    {
                        walking.enabled = true;
                        walking.Restart();
                    }
                }
                else
                {
                    walking.enabled = false;
                    charSprite.sprite = idle;
                }
            }
            else
            {
                walking.enabled = false;
                charSprite.sprite = jump;
            }
        }


        // Collectables on layer 7 are picked up from a 0.5×1 box raised 0.5 above the character's
        // position. Checkpoints are recognised by name and are not collected.
        var collectables = Physics2D.OverlapBoxAll(transform.position + new Vector3(0, 0.5f), new Vector2(0.5f, 1f), 0f, 1<<7);
        
        for(int i = 0; i < collectables.Length; i ++)
        {
            if (collectables[i].gameObject.name.Contains("Checkpoint"))
            {
                checkpointPosition = transform.position;
                checkpointCamPosition = platCamera.transform.position;
                continue;
            }
            var collectable = collectables[i].gameObject.GetComponent<Collectable>();
            if (collectable != null)
            {

                collectable.Collect(gameObject);
            }
        }

        Vector3 enemyColliderAdjust = new Vector3(0, 0.5f);
        Vector2 enemyColliderSize = new Vector2(0.5f, 1f);
        
        // Ducking lowers and shortens both the stomp box and the hurt box.
        if (ducking)
        {
            enemyColliderAdjust = new Vector3(0, 0.2f);
            enemyColliderSize = new Vector2(0.5f, 0.4f);
        }
        
        var enemyCollider = Physics2D.OverlapBoxAll(transform.position + enemyColliderAdjust, enemyColliderSize, 0f, 1<<9);
        foreach (var enemy in enemyCollider)
        {
            var enem = enemy.gameObject.GetComponent<PlatformerEnemy>();
            if (enem != null)
            {
                // A stomp needs the character to be airborne and either above the enemy or
                // falling. Enemies with HurtsOnStep are never squished. A stomp sets yVelocity to
                // 12 for a bounce.
                if (onGround) continue;

                if (enem.transform.position.y < transform.position.y || yVelocity < 0)
                {
                    if (!enem.HurtsOnStep)
                    {
                        InputManager.PlaySFX(stompSFX, false);
                        yVelocity = 12f;
                        if (enem.Squish(comboNo))
                        {
                            comboNo++;
                        }
                    }
                }
            }
        }

        enemyColliderAdjust = new Vector3(0, 0.5f);
        // The hurt box is narrower than the stomp box. Contact hurts when grounded or when the
        // enemy is level with or above the character. An airborne character above an enemy is not
        // hurt by this loop.
        enemyColliderSize = new Vector2(0.35f, 1f);
        if (ducking)
        {
            enemyColliderAdjust = new Vector3(0, 0.2f);
            enemyColliderSize = new Vector2(0.35f, 0.4f);
        }
        enemyCollider = Physics2D.OverlapBoxAll(transform.position + enemyColliderAdjust, enemyColliderSize, 0f, 1 << 9);
        foreach (var enemy in enemyCollider)
        {
            var enem = enemy.gameObject.GetComponent<PlatformerEnemy>();
            if (enem != null)
            {
                if (onGround || enem.transform.position.y >= transform.position.y)
                {
                    if (invincibleTimer <= 0)
                    {
                        Hurt();
                    }
                }
            }
        }
        
        // Dropping more than 7.5 units below the camera centre clears invincibility so that
        // Hurt(10) is sure to take effect.
        if (transform.position.y - platCamera.transform.position.y < -7.5f && hurtState == 0)
        {
            invincibleTimer = 0;
            xVelocity = 0;
            yVelocity = 0;
            Hurt(10);
        }
    }

    public bool IsInPipe()
    {
        return goingUpPipe || goingDownPipe || goingRightPipe || exitDownPipe || goingLeftPipe;
    }
    /// <summary>
    /// Ignored during a hurt sequence or while invincible. Otherwise it costs one life at once,
    /// before the sequence plays, and also boss HP in boss battles.
    /// </summary>
    public void Hurt(int hState = 1)
    {
        if (hurtState == 0 && invincibleTimer <= 0)
        {
            MainArcadeSystem.numLives--;
            hurtState = hState;
            hurtTimer = 0;
            InputManager.PlaySFX(hurtSFX, true);

            if (isBossBattle)
            {
                BossGameSystem.playerHP -= BossModeHPLoss;
            }
        }
    }

    /// <summary>
    /// Unlike Hurt, this ignores invincibility. If a sequence is already running, it restarts it in
    /// the new state without costing another life.
    /// </summary>
    public void TimeOut(int hState = 1)
    {
        if (hurtState == 0)
        {
            MainArcadeSystem.numLives--;
            hurtState = hState;
            hurtTimer = 0;
            InputManager.PlaySFX(hurtSFX, true);
        }
        else
        {
            hurtState = hState;
            hurtTimer = 0;
        }
    }
    public override void ButtonPressed()
    {
        // DisableInput and DisableJump block both jumping and textbox dismissal.
        base.ButtonPressed();

        if (DisableInput || DisableJump)
        {
            return;
        }

        if (textbox != null && textbox.activeSelf)
        {
            // Closes the textbox only once its text has finished. The press never doubles as a
            // jump.
            if (textbox.GetComponent<TextBox>().IsTextDone())
            {
                textbox.gameObject.SetActive(false);
            }
            return;
        }
        
        // Allows a jump within 0.1 s of ground contact, after the start-up delay, and outside a
        // hurt sequence. yVelocity must also be at most half of jumpVel, so with jumpVel 10 a jump
        // needs yVelocity of 5 or less.
        if (groundTimer < 0.1f && yVelocity <= jumpVel/2 && jumpStart <= 0 && hurtState <= 0)
        {
            yVelocity = jumpVel;
            InputManager.PlaySFX(jumpSFX, true);
        }
    }

    /// <summary>
    /// Each ray starts 0.2 units behind its origin, casts 2 units along dir on layer 6, and the
    /// nearest hit minus 0.2 is kept. Example: a surface 0.05 behind a foot point gives a hit
    /// distance of 0.15, so the result is -0.05. With no hits, the result is 10.
    /// </summary>
    public float GetRaycast(Transform[] pos, Vector3 dir, Vector3 ofs, bool checkToggle = false)
    {
        float dist = 10;

        float playerSize = 0.2f;
        for(int i = 0; i < pos.Length; i ++)
        {
            var hits = Physics2D.RaycastAll(pos[i].position - dir * playerSize + ofs, dir, 2.0f, 1<<6);
            for (int j = 0; j < hits.Length; j++)
            {
                dist = Mathf.Min(dist, hits[j].distance - playerSize);
                if (checkToggle && dist < 0)
                {
                    Toggle tog = hits[j].transform.GetComponent<Toggle>();
                    if (tog != null)
                    {
                        tog.Toggled();
                    }
                }
            }
        }

        return dist;
    }
    
    /// <summary>
    /// Looks up the tilemap cell 0.333 below each hit point, so the lookup lands below the hit
    /// surface. Returns true at the first tile whose sprite matches.
    /// </summary>
    public bool FindSpriteRaycast(Transform[] pos, Vector3 dir, Vector3 ofs, Sprite spr)
    {
        float playerSize = 0.2f;
        for(int i = 0; i < pos.Length; i ++)
        {
            var hits = Physics2D.RaycastAll(pos[i].position - dir * playerSize + ofs, dir, 2.0f, 1<<6);
            foreach (var hit in hits)
            {
                var map = hit.transform.GetComponent<Tilemap>();
                if (map != null)
                {
                    var tile = map.GetTile<Tile>(map.WorldToCell(hit.point + new Vector2(0, -0.333f)));
                    if (tile != null)
                    {
                        if (tile.sprite == spr)
                        {
                            return true;
                        }
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Snaps the character onto the pipe's x and targets a point 1.3 units higher. The move then
    /// runs in Update.
    /// </summary>
    public void GoUpPipe(float xPos)
    {
        goingUpPipe = true;
        Vector3 pos = transform.position;
        pos.x = xPos;
        transform.position = pos;
        pipeTargetY = pos.y + 1.3f;
        
        InputManager.PlaySFX(pipeSFX, true);
        walking.enabled = false;
        charSprite.sprite = jump;
    }
    
    /// <summary>
    /// targetY is an offset from the current height, not an absolute position.
    /// </summary>
    public void GoDownPipe(float xPos, float targetY = 1.1f)
    {
        goingDownPipe = true;
        Vector3 pos = transform.position;
        pos.x = xPos;
        transform.position = pos;
        pipeTargetY = pos.y + targetY;
        
        InputManager.PlaySFX(pipeSFX, true);
        walking.enabled = false;
        charSprite.sprite = jump;
    }

    /// <summary>
    /// The default negative offset moves the character down by 1.1 units.
    /// </summary>
    public void ExitDownPipe(float xPos, float targetY = -1.1f)
    {
        exitDownPipe = true;
        Vector3 pos = transform.position;
        pos.x = xPos;
        transform.position = pos;
        pipeTargetY = pos.y + targetY;
        
        InputManager.PlaySFX(pipeSFX, true);
        walking.enabled = false;
        charSprite.sprite = jump;
    }
    
    /// <summary>
    /// Snaps onto the pipe's y and targets 1.1 units to the right. GoLeftPipe mirrors this to the
    /// left.
    /// </summary>
    public void GoRightPipe(float yPos)
    {
        goingRightPipe = true;
        Vector3 pos = transform.position;
        pos.y = yPos;
        transform.position = pos;
        pipeTargetX = pos.x + 1.1f;
        
        InputManager.PlaySFX(pipeSFX, true);
        walking.enabled = false;
        charSprite.sprite = jump;
    }
    
    public void GoLeftPipe(float yPos)
    {
        goingLeftPipe = true;
        Vector3 pos = transform.position;
        pos.y = yPos;
        transform.position = pos;
        pipeTargetX = pos.x - 1.1f;
        
        InputManager.PlaySFX(pipeSFX, true);
        walking.enabled = false;
        charSprite.sprite = jump;
    }

    /// <summary>
    /// Clears every pipe flag so physics resumes, and zeroes both velocities so the character does
    /// not carry momentum out of the pipe. xVelocityAdd is not reset.
    /// </summary>
    public void FinishPipe()
    {
        goingDownPipe = false;
        goingUpPipe = false;
        goingRightPipe = false;
        goingLeftPipe = false;
        exitDownPipe = false;
        
        yVelocity = 0;
        xVelocity = 0;
    }
}
