/*
 * Drives the pinball table each frame: it counts down the display timers, steps every ball sixteen
 * times with a sixteenth of the frame time, replaces a ball that drops below the fall line, then
 * reads player input for the spring and the two paddles. Balls report target hits back through
 * GotOrbDot, GotSwitch, GotSlot and GotScore, which change sprites, credit score against the first
 * ball and start timers that Update later uses to reset those sprites. CanProcess keeps a
 * per-object cooldown list shared by slots and score targets. Balls read the paddle hit flags and
 * strengths during the ball steps, which run before UpdatePaddles, so they see the values set on
 * the previous frame.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the pinball table: spawns balls, steps their physics, and handles paddles, the spring and the scoring targets.
/// </summary>
public class PinballSystem : MonoBehaviour
{
	public Game game;
    public PinballBall ball;
    public GameObject[] springs;
    public GameObject fallLine;

    /// <summary>
    /// Read by each ball during its collision checks; UpdatePaddles recomputes it every frame from
    /// the hit timer.
    /// </summary>
    public bool paddleLeftHit {get;set;} // this could be an array but i'd save all the extra logic to make this an array
    public bool paddleRightHit {get;set;}
    /// <summary>
    /// Paddle strength between 0.5 and 1, fixed at press time from how long the paddle rested, and
    /// used to scale the ball's kick.
    /// </summary>
    public float leftPaddlePower {get;private set;}
    public float rightPaddlePower {get;private set;}

    public GameObject[] paddleLeft;
    public GameObject[] paddleRight;

    public SpriteRenderer[] orbsLeft;
    public SpriteRenderer[] orbsRight;
    public SpriteRenderer[] switches;
    public SpriteRenderer[] slots;
    public GameObject[] scores;
    
    public GameObject leftRightSeparate;

    public Sprite[] orbsAndSwitcheSprites;
    public Sprite[] slotSprites;

    /// <summary>
    /// Charge levels from 0 to 1; they choose which spring or paddle sprite is shown and, for the
    /// spring, the launch speed.
    /// </summary>
    float springPower = 0;
    float paddleLeftPower = 0;
    float paddleRightPower = 0;

    float paddleHitLeftTimer=0;
    float paddleHitRightTimer=0;

    bool leftPaddlePrevHit;
    bool rightPaddlePrevHit;

    float orbTimer1=0;
    float orbTimer2=0;
    float switchTimer=0;
    float slotTimer;

    /// <summary>
    /// Grow by 2 per second while a paddle is released and are zeroed on release, so they measure
    /// rest time in units of half a second.
    /// </summary>
    float leftPaddleIdleTimer=0;
    float rightPaddleIdleTimer=0;

    /// <summary>
    /// One cooldown entry per processed object: timer counts down in Update, and reenableSprite
    /// makes the object's sprite come back on when it expires.
    /// </summary>
    public class TimedHit
    {
        public GameObject obj;
        public float timer;
        public bool reenableSprite;
    }
    private List<TimedHit> timedHits=new List<TimedHit>();

    public List<PinballBall> balls = null;


    public AudioClip paddle;
    public AudioClip bumper;
    public AudioClip spring;
    public AudioClip springBump;
    public AudioClip slot;
    public AudioClip orb;

	public AudioClip slotDone;
	public AudioClip orbDone;

    public AudioClip scoreGet;

    // Start is called before the first frame update
    void Start()
    {
        // The list must exist before SpawnBall adds to it.
        balls = new List<PinballBall>();
        SpawnBall();
    }

    /// <summary>
    /// Spawns a new ball from the ball template at the template's own position and tracks its
    /// PinballBall component; Update calls this again whenever a ball falls out.
    /// </summary>
    void SpawnBall()
    {
        GameObject obj = Utils.Spawn(ball.gameObject, transform, ball.transform.position);
        balls.Add(obj.GetComponent<PinballBall>());
    }


    public void GotOrbDot(GameObject obj)
    {
        // The hit object is offered to both orb rows; only the row that contains it lights an orb,
        // but each row is also checked for completion on every call.
        ProcessOrbs(orbsLeft, obj, ref orbTimer1, orbsAndSwitcheSprites[1], 250);ProcessOrbs(orbsRight, obj, ref orbTimer2, orbsAndSwitcheSprites[1], 250);
    }

    /// <summary>
    /// Lights the orb that matches obj with spr, counts how many orbs in the row show spr, and
    /// scores once the whole row is lit and the row's timer has run out. The timer is passed by ref
    /// so this method arms the caller's own field and Update counts it down and resets the row's
    /// sprites. Example: a row of 3 with 2 lit; lighting the third makes ctr 3, sets the timer to
    /// 1.5 s and awards the score once; further hits during those 1.5 s award nothing.
    /// </summary>
    void ProcessOrbs(SpriteRenderer[] orbs, GameObject obj, ref float orbTimer, Sprite spr, int score)
    {
        int ctr = 0; // when this is orbs.Length the thing has been completed.
        for (int i = 0; i < orbs.Length; i++)
        {
            if (orbs[i].gameObject == obj && orbs[i].sprite != spr)
            {
                InputManager.PlaySFX(orb);
                orbs[i].sprite = spr;
            }
            // Counted after the possible sprite change, so the orb lit on this call is included.
            if (orbs[i].sprite == spr)
            {
                ctr++;
            }
        }
        // timer needed to wait until spot
        if (ctr >= orbs.Length && orbTimer <= 0)
        {
            orbTimer = 1.5f;
            // Score is credited against balls[0], so at least one ball must exist; Update respawns
            // immediately after removing one.
            InputManager.Instance.AddScore(balls[0].gameObject, score, true);
            InputManager.PlaySFX(orbDone, true);
        }
    }

    public void GotSwitch(GameObject obj)
    {
        // Switches use sprite 3 as lit and are reset to sprite 2 by Update, unlike orbs, which use
        // 1 and 0; a full row is worth 350.
        ProcessOrbs(switches, obj, ref switchTimer, orbsAndSwitcheSprites[3], 350);
    }

    public void GotScore(GameObject obj, int score)
    {
        // A disabled sprite means this target was already collected and is waiting to come back.
        SpriteRenderer sprr = obj.GetComponent<SpriteRenderer>();
        if (!sprr.enabled)
            return;
        // Within this class the sprite is only re-enabled when its entry expires, so here the
        // entry is missing or expired and this starts a fresh 2.5 s timer that later turns the
        // sprite back on.
        CanProcess(obj, true, 2.5f);
        InputManager.Instance.AddScore(balls[0].gameObject, score, true);
        InputManager.PlaySFX(scoreGet);
        sprr.enabled=false;
    }

    public void GotSlot(GameObject obj)
    {
        // While the matched-slots flash is running, slot hits are ignored.
        if (slotTimer > 0)
            return;
        // 0.25 s debounce; with reenableSpr false a blocked hit restarts the window, so a ball
        // staying in contact cycles the slot only once.
        if (!CanProcess(obj, false, 0.25f))
            return;
        SpriteRenderer slotRender = obj.GetComponent<SpriteRenderer>();
        // Advances the sprite through the first three slot sprites, 0 to 1 to 2 and back to 0; a
        // sprite outside those three is left as is.
        for (int i = 0; i < 3; i++)
        {
            if (slotSprites[i] == slotRender.sprite)
            {
                InputManager.PlaySFX(slot);
                slotRender.sprite = slotSprites[(i + 1) % 3];
                break;
            }
        }
        // check if all 3 is different from the first
        Sprite tgt = slots[0].sprite;
        // allFlag stays true only if every slot shows the same sprite as slot 0, e.g. all three on
        // slotSprites[1].
        bool allFlag = true;
        for (int i = 0; i < 3; i++)
        {
            if (slots[i].sprite != tgt)
            {
                allFlag = false;
            }
        }
        if (allFlag)
        {
            InputManager.Instance.AddScore(balls[0].gameObject, 500, true);
            InputManager.PlaySFX(slotDone, true);
            // Blocks further slot hits and starts the flash handled in Update.
            slotTimer = 2.5f;
        }
    }

    // idea: have a list of gameobjects which are on a very very short timer (we need a fix because of the cooldown timers)
    // these are gameObjects that the ball has hit and have yet to pass or they aren't coded properly
    // see if this gameObject is already on the list. If its not, add it with the time set and return that its processable, now we have something
    // otherwise return false
    bool CanProcess(GameObject obj, bool reenableSpr, float timeVal)
    {
        // Linear search by object; entries are never removed, so the list holds one entry per
        // distinct object ever processed.
        for (int i = 0; i < timedHits.Count; i++)
        {
            if (timedHits[i].obj == obj)
            {
                // An expired entry is rearmed and the hit is allowed.
                if (timedHits[i].timer <= 0)
                {
                    timedHits[i].timer = timeVal;
                    return true;
                }
                // For cooldown-only entries a blocked hit extends the window; re-enable entries
                // keep their running timer so the sprite returns on schedule.
                if (!reenableSpr)
                {
                    timedHits[i].timer = timeVal;
                }
                return false;

            }
        }
        // First hit on this object: register it and allow. Its reenableSprite setting is fixed by
        // this first call.
        TimedHit hit = new TimedHit();
        hit.obj = obj;
        hit.timer = timeVal;
        hit.reenableSprite = reenableSpr;
        timedHits.Add(hit);
        return true;
    }

    // Update is called once per frame
    void Update()
    {
        if (slotTimer > 0)
        {
            // The result of AlternateWithinTimer is compared before and after the decrement; each
            // change swaps every slot to another sprite, giving the flash.
            bool prev = Utils.AlternateWithinTimer(slotTimer, 0.5f);
            slotTimer -= Time.deltaTime;
            if (prev != Utils.AlternateWithinTimer(slotTimer, 0.5f))
            {
                Sprite cur = slots[0].sprite;
                Sprite newSpr = null;
                for (int i = 0; i < slotSprites.Length; i++)
                {
                    if (cur == slotSprites[i])
                    {
                        // Moves slot 0's sprite index by 3 modulo the array length; e.g. with six
                        // slot sprites, index 1 becomes 4 and 4 becomes 1. If slot 0's sprite is
                        // not in the array, newSpr stays null and the slots show no sprite.
                        newSpr = slotSprites[(i + 3) % slotSprites.Length];
                    }
                }
                for (int i = 0; i < 3; i++)
                {
                    slots[i].sprite = newSpr;
                }
            }
            // When the flash ends the slots are set to slotSprites 0, 1 and 2, so they no longer
            // match.
            if (slotTimer <= 0)
            {
                for (int i = 0; i < 3; i++)
                {
                    slots[i].sprite = slotSprites[i];
                }

            }
        }

        // Expired entries are skipped, so a sprite is re-enabled only on the frame its timer
        // crosses zero.
        for (int i = 0; i < timedHits.Count; i++)
        {
            if (timedHits[i].timer > 0)
            {
                timedHits[i].timer -= Time.deltaTime;
                if (timedHits[i].timer <= 0 && timedHits[i].reenableSprite)
                {
                    timedHits[i].obj.GetComponent<SpriteRenderer>().enabled = true;
                }
            }
        }
        // When a row's timer runs out its orbs go back to the unlit sprite, so the row has to be
        // lit again to score.
        if (orbTimer1 > 0)
        {
            orbTimer1 -= Time.deltaTime;
            if (orbTimer1 <= 0)
            {
                for (int i = 0; i < orbsLeft.Length; i++)
                {
                    orbsLeft[i].sprite = orbsAndSwitcheSprites[0];
                }
            }
        }
        if (orbTimer2 > 0)
        {
            orbTimer2 -= Time.deltaTime;
            if (orbTimer2 <= 0)
            {
                for (int i = 0; i < orbsRight.Length; i++)
                {
                    orbsRight[i].sprite = orbsAndSwitcheSprites[0];
                }
            }
        }
        if (switchTimer > 0)
        {
            switchTimer -= Time.deltaTime;
            if (switchTimer <= 0)
            {
                for (int i = 0; i < switches.Length; i++)
                {
                    switches[i].sprite = orbsAndSwitcheSprites[2];
                }
            }
        }

        // Sixteen substeps of 1/16 each add up to one full frame of movement per ball, which keeps
        // fast balls from passing through thin colliders.
        int steps = 16;
        int ballToDestroy = -1; // only 1 ball
        for (int st= 0; st < steps; st++)
        {
            for (int i = 0; i < balls.Count; i++)
            {
                balls[i].UpdateBall(i, 1.0f / steps);
                // Checked on every substep; ballToDestroy keeps the last index that was below the
                // line.
                if (balls[i].transform.position.y < fallLine.transform.position.y)
                {
                    ballToDestroy = i;
                }
            }
        }
        // Removing and respawning in the same frame keeps a ball in play, which UpdateSpring
        // relies on when it reads balls[0].
        if (ballToDestroy > -1)
        {
            Destroy(balls[ballToDestroy].gameObject);
            balls.RemoveAt(ballToDestroy);
            SpawnBall();
        }


        UpdateSpring();
        UpdatePaddles();
    }
    /// <summary>
    /// Turns input into paddle state. Holding a direction raises that paddle's charge by 10 per
    /// second (full in 0.1 s), and releasing lowers it at the same rate; the charge picks which
    /// paddle sprite is active. The hit flags stay true from the press until about 0.1 s after the
    /// paddle is fully raised.
    /// </summary>
    void UpdatePaddles()
    {
        // AI paddles
        bool paddleAI = false;
        // When the ball is on the left of the separator, holding the button fires both paddles;
        // UpdateSpring makes the same test so that the button does not charge the spring there.
        if (balls.Count > 0 && balls[0].transform.position.x < leftRightSeparate.transform.position.x)
        {
            if (InputManager.Instance.GetButton(game.mpPlayerNo))
            {
                paddleAI = true;
            }
        }


        Vector2 mov = InputManager.Instance.GetMovement(game.mpPlayerNo);
        bool kLeft = InputManager.Instance.GetLeftKeyboard(game.mpPlayerNo);
        bool kRight = InputManager.Instance.GetRightKeyboard(game.mpPlayerNo);

        float moveSpeed = 10;
        // Stick pushed up or down past 0.5 fires both paddles at once.
        if (mov.x < -0.5f || kLeft || Mathf.Abs(mov.y) > 0.5f || paddleAI)
        {
            if (paddleLeftPower < 1.0f)
            {
                paddleLeftHit = true;
                paddleHitLeftTimer = 0.1f;
            }
            if (paddleLeftPower <= 0)
            {
                InputManager.PlayNoiseSFX(paddle);
            }
            // The sound above plays only when the press starts from a fully lowered paddle.
            paddleLeftPower = Mathf.Clamp01(paddleLeftPower + Time.deltaTime * moveSpeed);

            // Strength is set while held, and the idle timer does not grow then, so it stays at
            // the value from the start of the press. Example: released for 0.2 s gives idle timer
            // 0.4 and strength 0.4 * 0.5 + 0.5 = 0.7; 0.5 s or more of rest gives 1.
            leftPaddlePower = Mathf.Clamp01(leftPaddleIdleTimer) * 0.5f + 0.5f;
            leftPaddlePrevHit = true;
        }
        else
        {
            if(leftPaddlePrevHit)
            {
                // Zeroed on the first released frame so that rest time is measured from the moment
                // of release.
                leftPaddleIdleTimer=0;
            }
            leftPaddlePrevHit = false;
            paddleLeftPower = Mathf.Clamp01(paddleLeftPower - Time.deltaTime * moveSpeed);
            leftPaddleIdleTimer += Time.deltaTime * 2;
        }
        if (mov.x > 0.5f || kRight || Mathf.Abs(mov.y) > 0.5f || paddleAI)
        {
            if (paddleRightPower < 1.0f)
            {
                // Kept at 0.1 while the paddle is still rising, so the countdown below starts only
                // once it reaches full charge.
                paddleHitRightTimer = 0.1f;
            }
            if (paddleRightPower <= 0)
            {
                InputManager.PlayNoiseSFX(paddle);
            }
            paddleRightPower = Mathf.Clamp01(paddleRightPower + Time.deltaTime * moveSpeed);

            rightPaddlePower = Mathf.Clamp01(rightPaddleIdleTimer) * 0.5f + 0.5f;
            rightPaddlePrevHit=true;
        }
        else
        {
            if(rightPaddlePrevHit)
            {
                rightPaddleIdleTimer=0;
            }
            rightPaddlePrevHit = false;
            paddleRightPower = Mathf.Clamp01(paddleRightPower - Time.deltaTime * moveSpeed);
            rightPaddleIdleTimer += Time.deltaTime * 2;
        }
        // Flags come from the timers before they are decremented, so the frame that sets a timer
        // also reports a hit.
        paddleLeftHit = paddleHitLeftTimer > 0;
        paddleRightHit = paddleHitRightTimer > 0;

        paddleHitLeftTimer-=Time.deltaTime;
        paddleHitRightTimer-=Time.deltaTime;

        
        // Charge maps to a sprite index by truncation: with 4 sprites and charge 0.5, (3 * 0.5) =
        // 1.5 becomes 1; only a charge of exactly 1 shows the last sprite.
        int paddleLeftidx = (int)((paddleLeft.Length - 1) * paddleLeftPower);
        for(int i=0; i< paddleLeft.Length; i++)
        {
            paddleLeft[i].SetActive(i == paddleLeftidx);
        }
        int paddleRightidx = (int)((paddleRight.Length - 1) * paddleRightPower);
        for(int i=0; i< paddleRight.Length; i++)
        {
            paddleRight[i].SetActive(i == paddleRightidx);
        }
    }
    /// <summary>
    /// Holding the button or the stick down charges the spring at 5 per second (full in 0.2 s);
    /// releasing it puts the stored charge in velOut and resets it. On the ball's left side the
    /// button acts as paddle input, so pressing it releases the spring instead of charging it. The
    /// spring then pushes up and launches any object standing in its column.
    /// </summary>
    void UpdateSpring()
    {
        float velOut = 0;

        bool paddleAI= false;
        // Reads balls[0] without a count check; Update's immediate respawn keeps the list
        // non-empty.
        if(balls[0].transform.position.x < leftRightSeparate.transform.position.x)
        {
            if(InputManager.Instance.GetButton(game.mpPlayerNo))
            {
                paddleAI = true;
            }
        }

        if (InputManager.Instance.GetButton(game.mpPlayerNo) || InputManager.Instance.GetMovement(game.mpPlayerNo).y < -0.5f)
        {
            if (!paddleAI)
            {
                if (springPower <= 0)
                {
                    InputManager.PlayNoiseSFX(spring);
                }
                springPower = Mathf.Clamp01(springPower + Time.deltaTime * 5);
            }
            else
            {
                if (springPower > 0)
                {
                    InputManager.PlayNoiseSFX(springBump);
                }
                velOut = springPower;
                springPower = 0;
            }
        }
        else
        {
            if (springPower > 0)
            {
                InputManager.PlayNoiseSFX(springBump);
            }
            velOut = springPower;
            springPower = 0;
        }

        // E.g. with 5 spring sprites and charge 0.5, idx is 2.
        int idx = (int)((springs.Length - 1) * springPower);
        for (int i = 0; i < springs.Length; i++)
        {

            springs[i].SetActive(i == idx);
        }
        // Height of the spring surface above springs[0]; with 5 sprites it is 0.3333 * 5 + 0.1667
        // = 1.83 at rest (idx 0) and 0.5 at full charge (idx 4), so charging lowers the surface.
        float maxy = 0.333333f * (springs.Length - idx) + 0.16666666f;
        // bounce balls nearby
        Vector3 mpos = springs[0].transform.position;
        // The box is 0.3 wide and 3 tall, centred on springs[0].
        Collider2D[] hits = Physics2D.OverlapBoxAll(mpos, new Vector2(0.3f, 3), 0, 1 << 10); // again 10 = "actors"
        for (int i = 0; i < hits.Length; i++)
        {
            Vector3 pos = hits[i].transform.position;
            if (pos.y < mpos.y + maxy && hits[i].gameObject.activeSelf/* ignore inactive paddles thats included here for some reason*/)
            {
                // Anything below the surface is lifted onto it, so the ball rides the spring as it
                // compresses.
                pos.y = mpos.y + maxy;
                hits[i].transform.position = pos;
                PinballBall rb = hits[i].transform.GetComponent<PinballBall>();
                if (rb != null)
                {
                    if (velOut > 0)
                    {
                        Vector3 cur = rb.vel;
                        // Launch speed is 35 times the released charge plus a random term from the
                        // game, so a full charge gives about 35 upward.
                        cur.y = velOut * 35 + game.GetRandFloat(0,5,-1);
                        rb.vel = cur;
                    }
                    else if (rb.vel.y < 0)
                    {
                        // only if negative, then elasticity
                        Vector3 cur = rb.vel;
                        // Without a launch, a falling ball bounces back up with a quarter of its
                        // speed, e.g. -8 becomes 2.
                        cur.y = -cur.y * 0.25f;
                        rb.vel = cur;
                    }
                }
            }
        }
    }
}
