/*
 * Drives one brawler, either the human player or an AI enemy, as a timed state machine that Update
 * advances each frame. Update picks the sprite and wait time for the current state. Once the timer
 * passes that wait, it switches to the next state and calls NextState, which records the fall
 * origin or runs the hit check for attack states. Attacks reach other fighters through SendMessage
 * to Hurt or KnockOut, and those methods set the state directly. Players move from InputManager
 * input and punch through ButtonPressed, while enemies run UpdateAI when idle, pacing near the
 * player and punching on a random timer.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Only players register as InputManager listeners; Start adds the registration and OnDestroy
/// removes it.
/// </summary>
public class FighterPlayer : InputListener
{
    public FighterSystem sys;
    /// <summary>
    /// Multiplies every walk speed, for both players and AI.
    /// </summary>
    public float moveScale = 1.0f;
    /// <summary>
    /// Horizontal half-range around the camera's x that movement, falls and AI retreats are clamped
    /// to.
    /// </summary>
    public float maxX;
    /// <summary>
    /// minY and maxY are offsets from the camera's y that bound the player's vertical movement.
    /// </summary>
    public float minY;
    public float maxY;
    public Sprite idleSprite;
    public SpriteAnimation walkAnim;
    public SpriteRenderer ren;
    /// <summary>
    /// Hurt removes one hp, HurtBadly sets it to 0 and KnockOut to -1. Recovery restores 3, and
    /// Update regenerates one every 5 s while below 3.
    /// </summary>
    public int hp = 3;
    public Sprite punchSpriteL;
    public Sprite punchSpriteR;
    public Sprite punchSpritePreUC;
    public Sprite punchSpriteUC;
    public Sprite fallingSprite;
    public Sprite onGroundSprite;
    public Sprite recoverySprite;
    public Sprite hurtSprite;
    public Sprite preJump;
    public Sprite jumpKick;
    public AnimationCurve fallCurve;
    public AudioClip punchSound;
    public EnemyType enemyType;

    public enum EnemyType
    {
        Normal,
        Strong,
    }

    public SpriteRenderer[] healths;
    public Sprite healthEmpty;
    public Sprite healthFull;
    /// <summary>
    /// Selects AI or input control, the physics layer the hit check searches, and whether a fall
    /// costs score or lives.
    /// </summary>
    public bool enemy;
    public bool allowKick;
    /// <summary>
    /// Seconds since hp last changed; it drives regeneration and how long a full health bar stays
    /// visible.
    /// </summary>
    float healthRecovery;
    /// <summary>
    /// Remaining invulnerability time; while positive, CanBeHurt returns false and the renderer
    /// blinks.
    /// </summary>
    float flashing;
    State state;
    /// <summary>
    /// Combo position: 0 is a left punch, 1 a right punch and 2 an uppercut.
    /// </summary>
    int punchState;
    /// <summary>
    /// Seconds spent in the current state; zeroed on each state change.
    /// </summary>
    float timer;
    int idx;
    /// <summary>
    /// Start of the current fall, captured by NextState on entering Falling and reused by Ground.
    /// </summary>
    Vector3 origin;
    public int numScore = 200;

    /// <summary>
    /// A lead enemy keeps closer distances and tracks the player's y.
    /// </summary>
    public bool leadEnemy
    {
        get;
        set;
    }

    public enum State
    {
        Idle,
        PunchL,
        PunchR,
        PreUppercut,
        UpperCut,
        Hurt,
        Falling,
        Ground,
        Recovery,
        PreKick,
        Kick,
        PostKick
    }

    // Start is called before the first frame update
    void Start()
    {
        playerNo = GetComponentInParent<Game>().mpPlayerNo;
        state = State.Idle;
        if(!enemy)
        {
            InputManager.Instance.listeners.Add(this);
        }
        else
        {
            // The first AI attack comes 2 to 2.5 s after spawning.
            aiFightTimer = Random.Range(2.0f, 2.5f);
            // Approach from whichever side the enemy is on: being right of the player means moving
            // left toward it.
            if(sys.player.transform.position.x < transform.position.x)
            {
                aiState = AIState.MoveLeftTowards;
            }
            else
            {
                aiState = AIState.MoveRightTowards;
            }
            ResetAIPositions();
        }
    }

    public enum AIState
    {
        MoveLeftTowards,
        MoveRightTowards,
        MoveLeftAway,
        MoveRightAway,
    }
    AIState aiState;
    float aiTargetX;
    float aiFightTimer = 0.0f;

    /// <summary>
    /// Recomputes the x the AI walks to for its current aiState, measured from where the player is
    /// now; it is called on every aiState change. targetDist2 is the near approach gap and
    /// targetDist the far retreat gap, each jittered by up to half a unit.
    /// </summary>
    void ResetAIPositions()
    {
        float targetDist2 = 2.5f + Random.Range(-0.5f, 0.5f);
        float targetDist = 3.25f + Random.Range(-0.5f, 0.5f);
        // Strong enemies stand closer (approach 1.5 to 2.0, retreat 2.5 to 3.0), and lead enemies
        // override both values.
        if(enemyType == EnemyType.Strong)
        {
            targetDist2 = 1.5f + Random.Range(0.0f, 0.5f);
            targetDist = 2.5f + Random.Range(0.0f, 0.5f);
        }
        if (leadEnemy)
        {
            targetDist2 = 1.0f;
            targetDist = 2.0f;
        }
        // Example with the player at x 0 and a near gap of 2.5: MoveLeftTowards aims at 2.5, on
        // the player's right, and MoveRightTowards aims at -2.5. The away states use the far gap
        // on the side the enemy already occupies.
        switch (aiState)
        {
            case AIState.MoveLeftAway:
                aiTargetX = sys.player.transform.position.x - targetDist;
                break;
            case AIState.MoveRightAway:
                aiTargetX = sys.player.transform.position.x + targetDist;
                break;
            case AIState.MoveLeftTowards:
                aiTargetX = sys.player.transform.position.x + targetDist2;
                break;
            case AIState.MoveRightTowards:
                aiTargetX = sys.player.transform.position.x - targetDist2;
                break;
        }
    }

    /// <summary>
    /// Runs only from the Idle case. The enemy approaches until it reaches the near target, then
    /// retreats to the far target on the same side. It switches to the other side's states when the
    /// player crosses it, and it also faces the player and counts down to the next punch.
    /// </summary>
    void UpdateAI()
    {
        float playerX = sys.player.transform.position.x;
        float thisX = transform.position.x;
        float MOVE_SPEED = 1.5f * moveScale;
        float MOVE_SPEED_Y = 0.75f * moveScale;
        Vector3 camPos = sys.cam.transform.position;
        switch (aiState)
        {
            case AIState.MoveLeftAway:
                // Retreats also stop at the camera edge, but the approach states have no such
                // bound.
                if (thisX > aiTargetX && thisX > (camPos.x - maxX))
                {
                    thisX -= MOVE_SPEED * Time.deltaTime;
                }
                else
                {
                    aiState = AIState.MoveRightTowards;
                    ResetAIPositions();
                }
                // The player has passed this enemy, so the enemy retreats on its new side.
                if (playerX < thisX)
                {
                    aiState = AIState.MoveRightAway;
                    ResetAIPositions();
                }
                break;
            case AIState.MoveRightAway:
                if (thisX < aiTargetX && thisX < (camPos.x + maxX))
                {
                    thisX += MOVE_SPEED * Time.deltaTime;
                }
                else
                {
                    aiState = AIState.MoveLeftTowards;
                    ResetAIPositions();
                }
                if (playerX > thisX)
                {
                    aiState = AIState.MoveLeftAway;
                    ResetAIPositions();
                }
                break;
            case AIState.MoveLeftTowards:
                if (thisX > aiTargetX)
                {
                    thisX -= MOVE_SPEED * Time.deltaTime;
                }
                else
                {
                    // The enemy has reached the approach point, so it backs off to the far
                    // distance on the same side.
                    aiState = AIState.MoveRightAway;
                    ResetAIPositions();
                }
                if (playerX > thisX)
                {
                    aiState = AIState.MoveLeftAway;
                    ResetAIPositions();
                }
                break;
            case AIState.MoveRightTowards:
                if (thisX < aiTargetX)
                {
                    thisX += MOVE_SPEED * Time.deltaTime;
                }
                else
                {
                    aiState = AIState.MoveLeftAway;
                    ResetAIPositions();
                }
                if (playerX < thisX)
                {
                    aiState = AIState.MoveRightAway;
                    ResetAIPositions();
                }
                break;
        }
        Vector3 thisPos = transform.position;
        thisPos.x = thisX;
        if (leadEnemy)
        {
            // Only the lead enemy follows the player's height, at 0.75 units per second times
            // moveScale.
            thisPos.y = Mathf.MoveTowards(thisPos.y, sys.player.transform.position.y, MOVE_SPEED_Y * Time.deltaTime);
        }
        // Depth follows height relative to the camera, matching UpdateMovement: 1 unit above the
        // camera gives a z of 0.2.
        thisPos.z = (thisPos.y - camPos.y) / 5.0f;
        transform.position = thisPos;

        if (!walkAnim.enabled)
        {
            walkAnim.enabled = true;
            walkAnim.Restart();
        }
        // A negative x scale faces the fighter left; NextState's hit box uses the same sign.
        if(thisX > playerX)
        {
            transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
        }
        else
        {
            transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }

        if(aiFightTimer > 0.0f)
        {
            aiFightTimer -= Time.deltaTime;
            if(aiFightTimer <= 0.0f)
            {
                // Adding to the overshoot keeps the gap near 2 to 2.5 s. In arcade mode each later
                // check overwrites the earlier ones, so once gameTimer passes 45 the gap is 0.5 to
                // 1.0 s.
                aiFightTimer += Random.Range(2.0f, 2.5f);
                if (MainGameSystem.isArcadeMode)
                {
                    if(sys.gameTimer > 15.0f)
                    {
                        aiFightTimer = Random.Range(1.5f, 2.0f);
                    }
                    if (sys.gameTimer > 30.0f)
                    {
                        aiFightTimer = Random.Range(1.0f, 1.5f);
                    }
                    if (sys.gameTimer > 45.0f)
                    {
                        aiFightTimer = Random.Range(0.5f, 1.0f);
                    }
                }
                Punch();
            }
        }
    }

    void OnDestroy()
    {
        if(!enemy)
        {
            InputManager.Instance.listeners.Remove(this);
        }
    }

    // Update is called once per frame
    void Update()
    {
        // While flashing is positive, visibility is left to Utils.AlternateWithinTimer; once it
        // runs out, the sprite stays shown.
        flashing -= Time.deltaTime;
        ren.enabled = flashing <= 0.0f || Utils.AlternateWithinTimer(flashing, 0.05f);

        // Each case sets how long its state lasts and where it goes next. A zero wait, as in Idle
        // and most of Ground, means no timed exit, and the default next state is Idle.
        float localWaitTime = 0.0f;
        State localNextState = State.Idle;

        bool enableHealth = true;
        switch (state)
        {
            case State.Idle:
                // The timer restarts at zero on returning to Idle, so the combo resets if the next
                // attack comes more than 0.3 s later.
                if (timer > 0.3f)
                {
                    punchState = 0;
                }
                if(enemy)
                {
                    UpdateAI();
                }
                else
                {
                    UpdateMovement();
                }
                break;
            case State.PunchL:
                walkAnim.enabled = false;
                ren.sprite = punchSpriteL;
                localWaitTime = 0.15f;
                break;
            case State.PunchR:
                walkAnim.enabled = false;
                ren.sprite = punchSpriteR;
                localWaitTime = 0.15f;
                break;
            // The kick runs PreKick for 0.1 s, then Kick for 0.15 s with a hit check on entry,
            // then PostKick for 0.1 s, then Idle.
            case State.PreKick:
                localNextState = State.Kick;
                ren.sprite = preJump;
                localWaitTime = 0.1f;
                break;
            case State.PostKick:
                walkAnim.enabled = false;
                ren.sprite = preJump;
                localWaitTime = 0.1f;
                localNextState = State.Idle;
                break;
            case State.Kick:
                walkAnim.enabled = false;
                ren.sprite = jumpKick;
                localNextState = State.PostKick;
                localWaitTime = 0.15f;
                break;
            // Only entering UpperCut runs the hit check; PreUppercut is a 0.1 s wind-up.
            case State.PreUppercut:
                walkAnim.enabled = false;
                ren.sprite = punchSpritePreUC;
                localWaitTime = 0.1f;
                localNextState = State.UpperCut;
                break;
            case State.UpperCut:
                walkAnim.enabled = false;
                ren.sprite = punchSpriteUC;
                localWaitTime = 0.2f;
                break;
            case State.Hurt:
                walkAnim.enabled = false;
                ren.sprite = (localWaitTime > 0.1f)? idleSprite : hurtSprite;
                localWaitTime = 0.15f;
                break;
            case State.Falling:
                enableHealth = false;
                walkAnim.enabled = false;
                ren.sprite = fallingSprite;
                localWaitTime = 0.5f;
                localNextState = State.Ground;
                // The fighter slides backward relative to its facing at 2 units per second while
                // fallCurve gives its height. Over the 0.5 s fall that is 1 unit, the same fixed
                // offset Ground uses. Hurt turned the fighter toward the attacker, so the slide
                // moves away from it.
                Vector3 thisPos = origin + new Vector3(-(timer * 2.0f) * transform.localScale.x, fallCurve.Evaluate(timer), 0.0f);
                Vector3 camPos = sys.cam.transform.position;
                thisPos.x = Mathf.Clamp(thisPos.x, camPos.x - maxX, camPos.x + maxX);
                transform.position = thisPos;
                break;
            case State.Ground:
                enableHealth = false;
                walkAnim.enabled = false;
                ren.sprite = onGroundSprite;
                // Ground has no timed exit by default: enemies are destroyed after 1.5 s, and
                // players move on below.
                localNextState = State.Ground;
                thisPos = origin + new Vector3(-1f * transform.localScale.x, 0.0f, 0.0f);
                camPos = sys.cam.transform.position;
                thisPos.x = Mathf.Clamp(thisPos.x, camPos.x - maxX, camPos.x + maxX);
                transform.position = thisPos;
                if (enemy)
                {
                    if(timer > 0.5f)
                    {
                        ren.enabled = !ren.enabled;
                    }
                    if(timer > 1.5f)
                    {
                        Object.Destroy(gameObject);
                    }
                }
                else if(timer > 1.0f)
                {
                    // The timer already exceeds 1.0 here, so the 1.0 s wait is met on this same
                    // frame and Recovery starts at once.
                    localNextState = State.Recovery;
                    localWaitTime = 1.0f;
                }
                break;
            case State.Recovery:
                enableHealth = false;
                walkAnim.enabled = false;
                ren.sprite = recoverySprite;
                localWaitTime = 0.2f;
                // flashing is held at 1.5 every frame, so the 1.5 s invulnerability countdown
                // starts only when Recovery ends after 0.2 s.
                hp = 3;
                healthRecovery = 0.0f;
                flashing = 1.5f;
                break;
        }

        // The timer advances after the case has run, so a state's first frame sees a timer of 0.
        timer += Time.deltaTime;
        if (localWaitTime > 0.0f && timer > localWaitTime)
        {
            // NextState runs after the new state is set, so it acts on the state being entered.
            state = localNextState;
            timer = 0.0f;
            NextState();
        }

        if (healths != null && healths.Length > 0)
        {
            healthRecovery += Time.deltaTime;
            // One hp returns after every 5 s without a hit, capped at 3.
            if (healthRecovery > 5.0f && hp < 3)
            {
                hp += 1;
                healthRecovery = 0.0f;
            }
            // At full health, the bar shows only for 1.5 s after the last change. With hp 3 and
            // 0.4 s since regenerating it stays visible; at 2 s it hides. Falling, Ground and
            // Recovery always hide it.
            enableHealth &= (hp < 3) || (healthRecovery < 1.5f);
            for (int i = 0; i < healths.Length; ++i)
            {
                bool healthFlag = hp > i;
                // When facing left, icons fill from the far end: with hp 2 and three icons,
                // indices 1 and 2 are full instead of 0 and 1.
                if(transform.localScale.x < 0.0f)
                {
                    healthFlag = hp > (healths.Length - i - 1);
                }
                healths[i].sprite = healthFlag ? healthFull : healthEmpty;
                healths[i].gameObject.SetActive(enableHealth);
            }
        }
    }

    /// <summary>
    /// Attackers call this before sending Hurt or KnockOut. Fighters that are down, or still
    /// flashing after Recovery, are immune.
    /// </summary>
    public bool CanBeHurt()
    {
        switch (state)
        {
            case State.Falling:
            case State.Ground:
                return false;
        }
        return (flashing <= 0.0f);
    }

    /// <summary>
    /// Entry actions for the state just set. Falling records the fall's start position. Each attack
    /// state runs a single hit check at the moment it begins, so one swing reaches each overlapping
    /// target once.
    /// </summary>
    void NextState()
    {
        switch (state)
        {
            case State.Falling:
                origin = transform.position;
                break;
            case State.PunchL:
            case State.PunchR:
            case State.UpperCut:
            case State.Kick:
                // Players and enemies query different physics layers.
                int layer = 9;
                if (enemy)
                {
                    layer = 10;
                }
                // Boss battles widen the box height and the vertical tolerance from 0.35 to 0.5.
                float waist = 0.35f;
                if(sys.IsBossBattle)
                {
                    waist = 0.5f;
                }
                // The box sits 0.9 units ahead in the facing direction and is 0.3 wide.
                Collider2D[] coll = Utils.FindCollisions(transform.position + new Vector3(transform.localScale.x * 0.9f, 0.0f, 0.0f), new Vector2(0.3f, waist), layer);
                for (int i = 0; i < coll.Length; ++i)
                {
                    // Targets whose position is too far up or down the lane are skipped, even if
                    // their colliders overlap the box.
                    if (Mathf.Abs(coll[i].transform.position.y - transform.position.y) < waist)
                    {
                        FighterPlayer otherPlayer = coll[i].gameObject.GetComponent<FighterPlayer>();
                        // Objects without a FighterPlayer are always sent the message, and
                        // DontRequireReceiver lets targets lacking the method ignore it.
                        if(otherPlayer == null || otherPlayer.CanBeHurt())
                        {
                            if(enemyType == EnemyType.Strong)
                            {
                                coll[i].gameObject.SendMessage("KnockOut", transform.position, SendMessageOptions.DontRequireReceiver);
                            }
                            else
                            {
                                coll[i].gameObject.SendMessage("Hurt", transform.position, SendMessageOptions.DontRequireReceiver);
                            }
                            // The sound plays once for each target hit.
                            InputManager.PlaySFX(punchSound);
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Drops the fighter straight into a fall with hp 0, facing the source at pos. Unlike Hurt, it
    /// costs a player a life even in boss battles and awards no score.
    /// </summary>
    public void HurtBadly(Vector3 pos)
    {
        if (pos.x < transform.position.x)
        {
            transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
        }
        else
        {
            transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }
        // Fighters already down or recovering ignore the hit, though the turn above still happens.
        switch(state)
        {
            case State.Falling:
            case State.Ground:
            case State.Recovery:
                return;
        }
        timer = 0.0f;
        idx = 0;
        state = State.Hurt;
        hp = 0;
        healthRecovery = 0.0f;
        // Falling replaces Hurt at once, so NextState records the fall origin.
        state = State.Falling;
        if (!enemy)
        {
            MainArcadeSystem.numLives -= 1;
        }
        NextState();
    }

    /// <summary>
    /// Receives a normal hit through SendMessage. It removes one hp and plays the 0.15 s hurt pose
    /// back to Idle, or starts a fall once hp reaches zero.
    /// </summary>
    public void Hurt(Vector3 pos)
    {
        if(pos.x < transform.position.x)
        {
            transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
        }
        else
        {
            transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }
        switch (state)
        {
            case State.Falling:
            case State.Ground:
            case State.Recovery:
                return;
        }
        timer = 0.0f;
        idx = 0;
        state = State.Hurt;
        hp -= 1;
        healthRecovery = 0.0f;
        // hp is 4 here only if it started above the default 3, for example a Strong enemy given 5
        // hp. Its first hit then makes it attack 0.25 s after returning to Idle.
        if(enemyType == EnemyType.Strong && hp == 4)
        {
            aiFightTimer = 0.25f;
        }
        // In boss battles a player's fall lowers BossGameSystem.playerHP by BossPlayerHurtHP
        // instead of costing a life, and no score is given.
        if(sys.IsBossBattle)
        {
            if(hp <= 0)
            {
                state = State.Falling;
                if(!enemy)
                {
                    BossGameSystem.playerHP -= sys.BossPlayerHurtHP;
                }
            }
            NextState();
        }
        else
        {
            if (hp <= 0)
            {
                if(enemy)
                {
                    InputManager.Instance.AddScore(gameObject, numScore, true);
                }
                if(!enemy)
                {
                    MainArcadeSystem.numLives -= 1;
                }
                state = State.Falling;
            }
            NextState();
        }
    }

    /// <summary>
    /// Sent by Strong attackers. Setting hp to -1 always passes the fall check, so any fighter not
    /// already down falls, and a player loses a life.
    /// </summary>
    public void KnockOut(Vector3 pos)
    {
        if (pos.x < transform.position.x)
        {
            transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
        }
        else
        {
            transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        }
        switch (state)
        {
            case State.Falling:
            case State.Ground:
            case State.Recovery:
                return;
        }
        timer = 0.0f;
        idx = 0;
        state = State.Hurt;
        hp = -1;
        if (hp <= 0 || sys.IsBossBattle)
        {
            state = State.Falling;
            if (!enemy)
            {
                MainArcadeSystem.numLives -= 1;
            }
        }
        NextState();
    }

    /// <summary>
    /// Player movement while Idle. Input is normalized, so any direction moves at full speed: 5
    /// units per second horizontally and 2.5 vertically, scaled by moveScale.
    /// </summary>
    void UpdateMovement()
    {
        Vector3 thisMove = Vector3.zero;
        if (!enemy)
        {
            thisMove = InputManager.Instance.GetMovement(playerNo).normalized;
        }

        float MOVE_SPEED = 5.0f * moveScale;
        float MOVE_SPEED_Y = 2.5f * moveScale;
        // A normalized vector's magnitude is 0 or 1, so this test separates no input from any
        // input. Facing changes only when the x part passes 0.25, so moving straight up or down
        // keeps the current facing.
        if (thisMove.magnitude > 0.25f)
        {
            if (thisMove.x < -0.25)
            {
                transform.localScale = new Vector3(-1.0f, 1.0f, 1.0f);
            }
            else if (thisMove.x > 0.25)
            {
                transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            }
            if (!walkAnim.enabled)
            {
                walkAnim.enabled = true;
                walkAnim.Restart();
            }
        }
        else
        {
            walkAnim.enabled = false;
            ren.sprite = idleSprite;
        }

        Vector3 thisPos = transform.position;
        Vector3 camPos = sys.cam.transform.position;
        // The position stays within maxX of the camera horizontally and between minY and maxY
        // above it vertically.
        thisPos.x = Mathf.Clamp(thisPos.x + thisMove.x * Time.deltaTime * MOVE_SPEED, camPos.x - maxX, camPos.x + maxX);
        thisPos.y = Mathf.Clamp(thisPos.y + thisMove.y * Time.deltaTime * MOVE_SPEED_Y, camPos.y + minY, camPos.y + maxY);
        thisPos.z = (thisPos.y - camPos.y) / 5.0f;
        transform.position = thisPos;
    }

    /// <summary>
    /// Input callback from InputManager; presses made outside Idle are dropped by Punch.
    /// </summary>
    public override void ButtonPressed()
    {
        base.ButtonPressed();
        Punch();
    }

    /// <summary>
    /// Starts an attack, but only from Idle; both the button and the AI timer call it. It picks a
    /// kick when kicks are allowed and the roll returns 2, and otherwise the next step of the left,
    /// right, uppercut combo.
    /// </summary>
    void Punch()
    {
        if (state == State.Idle)
        {
            timer = 0.0f;
            idx = 0;
            if (allowKick)
            {
                // The roll is drawn through sys.game with an index that advances on each draw.
                if(sys.game.GetRandInt(0, 4, sys.moveTypeRandIdx++) == 2)
                {
                    state = State.PreKick;
                }
            }
            if (state == State.Idle)
            {
                // Strong enemies skip the combo and always uppercut.
                if (enemyType == EnemyType.Strong)
                {
                    punchState = 2;
                }
                switch (punchState)
                {
                    case 0:
                        state = State.PunchL;
                        punchState = 1;
                        break;
                    case 1:
                        punchState = 2;
                        state = State.PunchR;
                        break;
                    case 2:
                        punchState = 0;
                        state = State.PreUppercut;
                        break;
                }
            }
            // Punches hit at once through NextState. The wind-up states do nothing there and hit
            // later, on their timed transition.
            if (state != State.Idle)
            {
                NextState();
            }
        }
    }
}
