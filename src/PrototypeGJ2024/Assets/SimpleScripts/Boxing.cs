/*
 * Runs a one-on-one boxing minigame in which the player dodges, blocks and punches high or low
 * against an opponent. The opponent is either a scripted enemy run by UpdateEnemy or, when
 * game.isBossBattle is set, a spider boss run by UpdateBoss. Each frame, Update advances the
 * shared timers and lets the opponent act, then either plays the player's hurt recoil or turns
 * input into a State transition. A landing punch sets enemyHitUpTimer or enemyHitDownTimer plus
 * hitDelay, and the opponent update uses them to score or deal damage. Enemy attacks call
 * HitPlayer, which judges the hit by the player's current state. Start captures the origins that
 * the shake and lerp code offsets from.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;

public class Boxing : MonoBehaviour
{
    public Game game;

    public GameObject player;
    public GameObject enemy;
    public GameObject enemyHead;
    public GameObject enemyArms;
    public GameObject enemyAntennae;
    public GameObject scoreSpawn;
    public SpriteAnimation enemyHeadFlip;

    public GameObject playerBlock;
    public GameObject playerHurt;
    public Transform enemyScreenStates;

    public PlayableDirector dodgeLeft;
    public PlayableDirector dodgeRight;
    
    public PlayableDirector punchLow;
    public PlayableDirector punchHigh;

    public GameObject shieldUpper;
    public GameObject shieldLower;
    
    public GameObject missile;
    public GameObject missileOrigin;
    public GameObject missileTarget;
    public GameObject missileExplosion;

    public AudioClip missileLaunch;
    public AudioClip punch;
    public AudioClip punchBlocked;
    public AudioClip enemyWarningPunch;
    public AudioClip enemyPunch;
    public AudioClip shieldAudio;

    public GameObject bossSpider;
    public GameObject bossSpiderTarget;
    public SpriteRenderer bossSpiderRen;

    /// <summary>
    /// Taken from BossGameSystem.enemyHP for each landed boss punch and from
    /// BossGameSystem.playerHP for each hit that hurts the player.
    /// </summary>
    public int spiderBossHPDeduct = 25;
    public int playerBossHPDeduct = 50;
    
    /// <summary>
    /// Timeline last started by Play. The action states return to Idle once it stops, and the hurt
    /// recoil stops it early.
    /// </summary>
    PlayableDirector curDirector;
    /// <summary>
    /// Stays true while the button is down, so btn reads true only on the frame of the press.
    /// </summary>
    bool buttonHeld = false;
    float enemyTimer;
    float hurtTimer;
    /// <summary>
    /// Flips sign on every punch, so punches mirror the player sprite alternately, starting with
    /// scale 1.
    /// </summary>
    float punchDir = 1f;
    Vector3 spiderOrigin;
    State state;
    EnemyState enemyState;
    public enum State
    {
        Idle,
        DodgeLeft,
        DodgeRight,
        PunchLow,
        PunchHigh,
    }
    public enum EnemyState
    {
        Idle,
        PrepareShield,
        ShieldUp,
        ShieldDown,
        Missiles,
        ArmSmashUp,
        ArmSmashDown,
        Lasers,
    }
    /// <summary>
    /// Shared scratch value: it holds the shield variant (0 for up, 1 for down) during shields and
    /// the launch count during Missiles.
    /// </summary>
    int enemyValue;
    /// <summary>
    /// Set by a dodge; it blocks another dodge until the stick returns near the centre.
    /// </summary>
    bool moved = false;
    float enemyHitUpTimer;
    float enemyHitDownTimer;
    /// <summary>
    /// Wind-up before a punch connects. The frame it reaches zero scores the hit once.
    /// </summary>
    float hitDelay;
    Vector3 enemyOrigin;
    float gameTimer;
    /// <summary>
    /// Seconds into a repeating 10-second cycle that decides which attacks the enemy may pick.
    /// </summary>
    float gameTimer10sec;
    /// <summary>
    /// Name of the enemyScreenStates child that SetCurScreen shows.
    /// </summary>
    string curScreenName;
    /// <summary>
    /// Lowers the enemy by twice its value after an arm smash; it decays to zero.
    /// </summary>
    float smashDownTimer;
    Vector3 playerHurtOrigin;
    float spiderHurtTimer;
    /// <summary>
    /// Per-missile state. vel is the vertical speed in the regular fight. bossIdx is the boss
    /// missile's phase (0 rise, 1 hover, 2 home), with bossXVel as the sideways drift while rising
    /// and bossDelay as the hover time.
    /// </summary>
    public class Missile
    {
        public GameObject obj;
        public SpriteRenderer sprren;
        public float vel;
        public int bossIdx;
        public float bossXVel;
        public float bossDelay;
    }
    List<Missile> missiles = new List<Missile>();

    /// <summary>
    /// Index of the previous enemy attack, used to avoid repeating it.
    /// </summary>
    int lastIdx = -1;
    float bossTimer = 1f;
    float missileTimer = 5f;
    // Start is called before the first frame update
    void Start()
    {
        state = State.Idle;
        curScreenName = "Normal";
        enemyState = EnemyState.Idle;
        // The enemy waits 0.5 to 1 second before its first attack.
        enemyTimer = game.GetRandFloat(0.5f, 1f);
        playerBlock.SetActive(false);
        enemyOrigin = enemy.transform.position;
        playerHurtOrigin = playerHurt.transform.position;
        if (game.isBossBattle)
        {
            spiderOrigin = bossSpider.transform.position;
            // The boss starts in ShieldDown so the random shield swap in UpdateBoss applies from
            // the first frame.
            enemyState = EnemyState.ShieldDown;
        }
    }

    // Update is called once per frame
    void Update()
    {
        gameTimer += Time.deltaTime;
        gameTimer10sec += Time.deltaTime;

        if (gameTimer10sec > 10f)
        {
            // Subtracting keeps the overshoot, so the cycle does not drift.
            gameTimer10sec -= 10f;
        }
        
        if (game.isBossBattle)
        {
            UpdateBoss();
        }
        else
        {
            UpdateEnemy();
        }
        

        // Hurt mode
        if(hurtTimer > 0)
        {
            if (curDirector != null && curDirector.state == PlayState.Playing)
            {
                // Being hit cancels any dodge or punch timeline in progress.
                curDirector.Stop();
            }
            playerHurt.SetActive(true);
            player.SetActive(false);
            playerBlock.SetActive(false);
            hurtTimer -= Time.deltaTime;
            // The shake amplitude scales with hurtTimer. At 0.75 the horizontal swing reaches
            // 0.075 and the sprite sits about 0.11 below its origin; both shrink to zero as the
            // timer ends.
            playerHurt.transform.position = playerHurtOrigin + new Vector3(Mathf.Sin(hurtTimer*85f)*0.1f, Mathf.Cos(hurtTimer*25f)*0.005f - hurtTimer * 0.2f, 0) * hurtTimer;
            if (hurtTimer <= 0)
            {
                playerHurt.SetActive(false);
                player.SetActive(true);
                state = State.Idle;
            }
            // No input is read while hurt.
            return;
        }

        // Player movement
        var dir = (Vector3)(InputManager.Instance.GetNormalizedMovement(game.mpPlayerNo));
        bool btn = InputManager.Instance.GetButton(game.mpPlayerNo);

        // Press detection: after the first frame, a held button counts as released until it is let
        // go.
        if (buttonHeld){
            if (!btn) buttonHeld = false;
            btn = false;
        }

        if (btn) buttonHeld = true;

        switch (state)
        {
            case State.Idle:

                // Undoes the punch mirroring from Play.
                player.transform.localScale = Vector3.one;
                if (btn)
                {
                    if(dir.y < -0.5f){

                    }else if(dir.y > 0.5f)
                    {
                        // A high punch connects unless the enemy is in ShieldUp. After a 0.1 s
                        // wind-up it triggers a 0.5 s reaction. Zeroing the other timer keeps only
                        // one reaction running.
                        Play(punchHigh, true);
                        state = State.PunchHigh;
                        if(enemyState != EnemyState.ShieldUp)
                        {
                            enemyHitUpTimer = 0.5f;
                            enemyHitDownTimer = 0;
                            hitDelay = 0.1f;
                        }else{
                            InputManager.PlayNoiseSFX(punchBlocked);
                        }

                    }else{
                        // Any press with the stick neither up nor down past 0.5 is a low punch,
                        // which is stopped only by ShieldDown.
                        Play(punchLow, true);
                        state = State.PunchLow;
                        if (enemyState != EnemyState.ShieldDown)
                        {
                            enemyHitDownTimer = 0.5f;
                            enemyHitUpTimer = 0;
                            hitDelay = 0.1f;
                        }
                        else
                        {
                            InputManager.PlayNoiseSFX(punchBlocked);
                        }
                    }
                }
                else
                {
                    // Without a press, holding down blocks and a sideways push dodges once.
                    bool block = false;
                    if (dir.y < -0.5f){
                        block = true;
                    }else if (dir.x < -0.5f && !moved)
                    {
                        Play(dodgeLeft);
                        state = State.DodgeLeft;
                        moved = true;
                    }else if (dir.x > 0.5f && !moved){
                        Play(dodgeRight);
                        state = State.DodgeRight;
                        moved = true;
                    }else if(Mathf.Abs(dir.x) < 0.5f){
                        // Only a near-centred stick re-arms dodging, so holding sideways cannot
                        // chain dodges.
                        moved = false;
                    }

                    // HitPlayer reads playerBlock.activeSelf to decide whether a hit was blocked.
                    playerBlock.SetActive(block); 
                    player.SetActive(!block);
                }
                break;
            case State.DodgeLeft:
            case State.DodgeRight:
            case State.PunchLow:
            case State.PunchHigh:
                // Every action state lasts exactly as long as its timeline plays.
                if(curDirector.state != PlayState.Playing)
                {
                    state = State.Idle;
                }
            break;
        }
    }
    void SetScreen(string screenName)
    {
        // Shows the one child whose name matches and hides every other child. An unknown name
        // hides them all.
        foreach (Transform trans in enemyScreenStates) {
            trans.gameObject.SetActive(trans.name == screenName);
        }
    }
    void Play(PlayableDirector dir, bool setPunchDir = false)
    {
        // The timeline is recorded before playing so the action states can poll it.
        curDirector = dir;
        dir.Play();
        if (setPunchDir)
        {
            player.transform.localScale = new Vector3(punchDir, 1, 1);
            punchDir = -punchDir;
        }
    }
    void SetCurScreen()
    {
        SetScreen(curScreenName);
    }
    /// <summary>
    /// Drives the boss fight: it moves boss missiles, launches volleys, animates the spider,
    /// randomly swaps its shield side and applies the player's punches to BossGameSystem.enemyHP.
    /// </summary>
    void UpdateBoss()
    {
        Missile remove = null;
        // Entries whose object was destroyed are skipped, not removed.
        for (int i = 0; i < missiles.Count; i++)
        {
            if (missiles[i] != null && missiles[i].obj != null)
            {
                var p = missiles[i].obj.transform.position;
                var ms = missiles[i];
                switch (ms.bossIdx)
                {
                    case 0:
                        p.y += 5f * Time.deltaTime;
                        p.x += ms.bossXVel * Time.deltaTime;
                        // A missile rises at 5 units/s while drifting sideways by bossXVel, until
                        // it is 4 units above the target.
                        if (p.y > missileTarget.transform.position.y + 4)
                        {
                            ms.bossIdx = 1;
                        }
                        break;
                    case 1:
                        // Sorting order 9 draws the missile in front while it hovers for bossDelay
                        // seconds.
                        ms.sprren.sortingOrder = 9;
                        ms.bossDelay -= Time.deltaTime;
                        if (ms.bossDelay < 0)
                        {
                            ms.bossIdx = 2;
                        }
                        break;
                    case 2:
                        // The missile homes on the target at 7.5 units/s and explodes once below
                        // the target's height, calling HitPlayer(200).
                        var dir = (missileTarget.transform.position - missiles[i].obj.transform.position).normalized;
                        p += dir*7.5f*Time.deltaTime;
                        
                        if (p.y < missileTarget.transform.position.y)
                        {
                            remove = ms;
                            var expl = Utils.Spawn(missileExplosion, transform, ms.obj.transform.position);
                            var spr = expl.GetComponent<SpriteRenderer>();
                            spr.sortingOrder = 9;
                            Destroy(ms.obj);
                            HitPlayer(200);
                        }
                        break;
                }
                missiles[i].obj.transform.position = p;
            }
        }
        // remove holds at most one missile, the last one to explode this frame.
        if(remove != null)
        {
            missiles.Remove(remove);
        }

        missileTimer -= Time.deltaTime;
        // Volleys fire only while the round has between 4 and 4.5 seconds left. Resetting
        // missileTimer to 3 allows one volley per such window.
        if(missileTimer < 0 && BossGameSystem.roundTimeRemain > 4 && BossGameSystem.roundTimeRemain < 4.5f)
        {
            missileTimer = 3f;
            if(BossGameSystem.Instance != null && BossGameSystem.Instance.IsBossMidPanic)
            {
                for (int i = 0; i < 5; ++i)
                {
                    var ms = LaunchMissile(10f);
                    // For i = 0..4 the drifts are -10, -5, 0, 5 and 10, spreading five missiles
                    // around the centre. The calm branch below gives -5, 0 and 5.
                    ms.bossXVel = (i - 2) * 5;
                    ms.bossDelay = game.GetRandFloat(0.5f, 2.5f);
                }
            }
            else
            {
                for (int i = 0; i < 3; ++i)
                {
                    var ms = LaunchMissile(10f);
                    ms.bossXVel = (i - 1) * 5;
                    ms.bossDelay = game.GetRandFloat(0.5f, 2f);
                }
            }
        }
        
        if(spiderHurtTimer > 0)
        {
            spiderHurtTimer -= Time.deltaTime;
            // After a landed punch, visibility follows Utils.AlternateWithinTimer for 0.25 s.
            // Otherwise the renderer is forced back on.
            bossSpiderRen.enabled = Utils.AlternateWithinTimer(spiderHurtTimer, 0.05f);
        }
        else
        {
            bossSpiderRen.enabled = true;
        }

        bossTimer -= Time.deltaTime;
        switch (enemyState)
        {
            case EnemyState.ShieldUp:
                // Lerping by deltaTime*8 closes a fixed fraction of the remaining gap each frame,
                // easing the spider toward the shield pose or back to its origin.
                bossSpider.transform.position = Vector3.Lerp(
                    bossSpider.transform.position, 
                    bossSpiderTarget.transform.position, Time.deltaTime*8f);
                break;
            case EnemyState.ShieldDown:
                bossSpider.transform.position = Vector3.Lerp(
                    bossSpider.transform.position, 
                    spiderOrigin, Time.deltaTime*8f);
                break;
        }


        if (bossTimer < 0)
        {
            // Each tick picks ShieldUp or ShieldDown at random. The ticks come every 1 s, or every
            // 0.75 s in mid-panic, and += keeps the overshoot.
            if (enemyState == EnemyState.ShieldUp ||
                enemyState == EnemyState.ShieldDown)
            {
                enemyState = (game.GetRandInt(0, 2) == 0) ? EnemyState.ShieldUp : EnemyState.ShieldDown;
            }
            if (BossGameSystem.Instance != null && BossGameSystem.Instance.IsBossMidPanic)
            {
                bossTimer += 0.75f;
            }
            else
            {
                bossTimer += 1;
            }
        }

        // In boss mode a punch only counts down its wind-up. When hitDelay reaches zero, the hit
        // plays the sound, flashes the spider and removes spiderBossHPDeduct HP.
        if (enemyHitUpTimer > 0 && hitDelay > 0)
        {
            hitDelay -= Time.deltaTime;
            if (hitDelay <= 0)
            {
                InputManager.PlayNoiseSFX(punch);
                spiderHurtTimer = 0.25f;
                BossGameSystem.enemyHP -= spiderBossHPDeduct;
            }
        }
        if (enemyHitDownTimer > 0 && hitDelay > 0)
        {
            hitDelay -= Time.deltaTime;
            if (hitDelay <= 0)
            {
                InputManager.PlayNoiseSFX(punch);
                spiderHurtTimer = 0.25f;
                BossGameSystem.enemyHP -= spiderBossHPDeduct;
            }
        }
    }

    /// <summary>
    /// Drives the regular enemy: it flies missiles under gravity, animates punch reactions and runs
    /// the attack state machine.
    /// </summary>
    private void UpdateEnemy()
    {
        // Gravity arc: missiles launch at 8 units/s upward and lose 15 units/s each second, so
        // they peak after about 0.53 s, about 2.1 units up.
        float grav = -15;
        Missile remove = null;
        for (int i = 0; i < missiles.Count; i++)
        {
            if (missiles[i] != null && missiles[i].obj != null)
            {
                missiles[i].vel += grav*Time.deltaTime;
                var p = missiles[i].obj.transform.position;
                // Adding 0.5*g*dt² to v*dt matches the constant-acceleration position for a step
                // in which velocity is already updated.
                p.y += missiles[i].vel * Time.deltaTime + 0.5f * grav * Time.deltaTime * Time.deltaTime;
                missiles[i].obj.transform.position = p;
                if(missiles[i].vel < 0)
                {
                    // A falling missile is drawn in front of the scene.
                    missiles[i].sprren.sortingOrder = 9;
                }
                if (p.y < missileTarget.transform.position.y)
                {
                    remove = missiles[i];
                    var expl = Utils.Spawn(missileExplosion, transform, missiles[i].obj.transform.position);
                    var spr = expl.GetComponent<SpriteRenderer>();
                    spr.sortingOrder = 9;
                    Destroy(missiles[i].obj);
                    HitPlayer(200);
                }
            }
        }
        if (remove != null)
        {
            missiles.Remove(remove);
        }



        // Holds the remaining time of whichever hit reaction is active. It is zero when none is
        // active, which returns the enemy to enemyOrigin.
        float targetTimer = 0;
        if(enemyHitUpTimer > 0)
        {
            if(hitDelay > 0)
            {
                hitDelay -= Time.deltaTime;
                if(hitDelay <= 0)
                {
                    // A high hit swaps the head for its flip animation, adds 100 points and plays
                    // the sound. After 0.5 s the normal head is restored.
                    enemyHeadFlip.gameObject.SetActive(true);
                    enemyHead.SetActive(false);
                    enemyHeadFlip.Restart();
                    InputManager.Instance.AddScore(scoreSpawn, 100, true);
                    InputManager.PlayNoiseSFX(punch);
                }
            }
            else
            {
                enemyHitUpTimer -= Time.deltaTime;
                targetTimer = enemyHitUpTimer;
                if (enemyHitUpTimer <= 0)
                {
                    enemyHeadFlip.gameObject.SetActive(false);
                    enemyHead.SetActive(true);
                }
            }
        }
        if(enemyHitDownTimer > 0)
        {
            if(hitDelay > 0)
            {
                hitDelay -= Time.deltaTime;
                if (hitDelay <= 0)
                {   
                    InputManager.Instance.AddScore(scoreSpawn, 100, true);
                    InputManager.PlayNoiseSFX(punch);
                }
            }
            else
            {
                var prev = enemyHitDownTimer;

                enemyHitDownTimer -= Time.deltaTime;
                targetTimer = enemyHitDownTimer;
                // Fires once, on the frame the timer crosses 0.25, to re-show the current screen.
                if (enemyHitDownTimer <= 0.25f && prev >= 0.25f)
                {
                    SetCurScreen();
                }
            }
        }

        // The shake and rise scale with targetTimer: at 0.5 the enemy lifts 0.15 plus up to ±0.1
        // of wobble. smashDownTimer*2 drops it up to 1 unit after a smash.
        enemy.transform.position = enemyOrigin + new Vector3(Mathf.Sin(targetTimer*55)*0.05f * targetTimer, Mathf.Cos(targetTimer*125)*0.2f * targetTimer + targetTimer * 0.3f - smashDownTimer*2, 0);
        if(smashDownTimer > 0)
        {
            smashDownTimer = Mathf.Clamp01(smashDownTimer - Time.deltaTime);
        }

        enemyTimer -= Time.deltaTime;
        switch (enemyState)
        {
            case EnemyState.Idle:
                // No new attack starts while the player is still recovering.
                if(enemyTimer < 0 && hurtTimer <= 0)
                {
                    int maxEnums = 3;
                    // The first 10 seconds and the second half of each cycle exclude missiles
                    // (index 2). From 8 s into the cycle only shields (index 0) remain.
                    if(gameTimer10sec > 5f || gameTimer < 10f)
                    {
                        maxEnums = 2;
                    }
                    if(gameTimer10sec > 8f)
                    {
                        maxEnums = 1;
                    }

                    bool didPick = false;
                    int tries = 0;
                    while (!didPick)
                    {
                        int idx = game.GetRandInt(0, maxEnums);
                        // A repeat of lastIdx is rejected until more than 5 draws have failed, so
                        // the loop ends even when only one index can come up.
                        if(idx != lastIdx || tries > 5)
                        {
                            switch (idx)
                            {
                                case 0:
                                    // Shield attack: a 0.5 s warning shows the ShieldUp or
                                    // ShieldDown screen with the antennae before the shield goes
                                    // up.
                                    enemyValue = game.GetRandInt(0, 2);
                                    enemyState = EnemyState.PrepareShield;
                                    enemyTimer = 0.5f;
                                    curScreenName = (enemyValue == 0)?"ShieldUp":"ShieldDown";
                                    enemyAntennae.SetActive(true);
                                    SetCurScreen();
                                    didPick = true;
                                    break;
                                case 1:
                                    // Arm smash: flipped arms and a warning sound give the player
                                    // 0.75 s to react.
                                    enemyTimer = 0.75f;
                                    curScreenName = "Warning";
                                    SetCurScreen();
                                    enemyArms.transform.localScale = new Vector3(1, -1, 1);
                                    enemyState = EnemyState.ArmSmashUp;
                                    InputManager.PlayNoiseSFX(enemyWarningPunch);
                                    didPick = true;
                                    break;
                                case 2:
                                    // Missile attack: a short warning, then launches counted in
                                    // enemyValue from 0.
                                    enemyTimer = game.GetRandFloat(0.25f, 0.5f);
                                    curScreenName = "Warning";
                                    SetCurScreen();
                                    enemyState = EnemyState.Missiles;
                                    enemyValue = 0;
                                    didPick = true;
                                    break;
                            }
                            if (didPick)
                            {
                                lastIdx = idx;
                            }
                        }
                        tries++;
                    }
                }
                break;
            case EnemyState.PrepareShield:
                if (enemyTimer < 0)
                {
                    InputManager.PlaySFX(shieldAudio, false);
                    if (enemyValue == 0)
                    {
                        enemyState = EnemyState.ShieldUp;
                    }else
                    {
                        enemyState = EnemyState.ShieldDown;
                    }
                    // The shield holds for 1 to 1.25 seconds.
                    enemyTimer = game.GetRandFloat(1f, 1.25f);
                }
                break;
            case EnemyState.ShieldUp:
                // The shield sprite flickers through Utils.AlternateWithinTimer as the timer runs
                // out.
                shieldUpper.SetActive(Utils.AlternateWithinTimer(enemyTimer, 0.05f));
                if(enemyTimer < 0)
                {
                    BackToIdle();
                }
                break;
            case EnemyState.ShieldDown:
                shieldLower.SetActive(Utils.AlternateWithinTimer(enemyTimer, 0.05f));
                if (enemyTimer < 0)
                {
                    BackToIdle();
                }
                break;
            
            case EnemyState.ArmSmashUp:
                if(enemyTimer < 0)
                {
                    InputManager.PlayNoiseSFX(enemyPunch);
                    enemyArms.transform.localScale = new Vector3(1, 1, 1);
                    enemyState = EnemyState.ArmSmashDown;
                    // The smash hits for up to 250 points. A dodge scores 250, a block scores 200,
                    // and anything else hurts the player.
                    HitPlayer(250);
                    smashDownTimer = 0.5f;
                }
                break;
            case EnemyState.ArmSmashDown:
                // enemyTimer is already below zero on entry, so this returns to Idle on the next
                // frame.
                if(enemyTimer < 0)
                {
                    BackToIdle();
                }
                break;
            case EnemyState.Missiles:
                if(enemyTimer < 0)
                {
                    enemyValue++;
                    
                    // enemyValue counts 1, 2 and 3 as three missiles are launched 0.5 to 1 second
                    // apart. The fourth expiry ends the attack.
                    if (enemyValue < 4)
                    {
                        InputManager.PlaySFX(missileLaunch, false);

                        var ms = Utils.Spawn(missile, transform, missileOrigin.transform.position);
                        Missile chip = new Missile();
                        chip.obj = ms;
                        chip.sprren = ms.GetComponent<SpriteRenderer>();
                        chip.vel = 8;
                        missiles.Add(chip);
                        enemyTimer = game.GetRandFloat(0.5f, 1f);
                    }else
                    {
                        BackToIdle();
                    }
                }
                break;
        }
    }
    /// <summary>
    /// Spawns a missile at missileOrigin, registers it for the per-frame updates and returns it so
    /// the caller can set the boss drift and delay.
    /// </summary>
    Missile LaunchMissile(float vel)
    {
        InputManager.PlaySFX(missileLaunch, false);

        var ms = Utils.Spawn(missile, transform, missileOrigin.transform.position);
        Missile chip = new Missile();
        chip.obj = ms;
        chip.sprren = ms.GetComponent<SpriteRenderer>();
        chip.vel = vel;
        missiles.Add(chip);
        enemyTimer = game.GetRandFloat(0.5f, 1f);
        return chip;
    }
    void HitPlayer(int maxScore)
    {
        // A dodge earns full maxScore, and a block earns maxScore minus 50; for example, a
        // missile's 200 becomes 150.
        switch (state)
        {
            case State.DodgeLeft:
            case State.DodgeRight:
                InputManager.Instance.AddScore(player, maxScore, true);
                break;
            default:
                if (playerBlock.activeSelf)
                {
                    InputManager.Instance.AddScore(player, maxScore - 50, true);
                }else{
                    // HP drops only when a hit starts a new hurt period. A hit during recovery
                    // only restarts the 0.75 s timer.
                    if(hurtTimer <= 0)
                    {
                        BossGameSystem.playerHP -= playerBossHPDeduct;
                    }
                    hurtTimer = 0.75f;
                }
                break;
        }
    }
    void BackToIdle()
    {
        // Clears every attack visual and restores the Normal screen before the next 0.5 to 1
        // second idle wait.
        enemyState = EnemyState.Idle;
        curScreenName = "Normal";
        shieldLower.SetActive(false);
        shieldUpper.SetActive(false);
        enemyAntennae.SetActive(false);
        enemyTimer = game.GetRandFloat(0.5f, 1f);
        SetCurScreen();
    }
}
