/*
 * Drives a boss that shuttles across the screen in a six-state loop: it creeps to a waypoint,
 * pauses, then races to the far waypoint, turns to face the other way and repeats. During a pause
 * it fires missile volleys when the boss game system is missing or in panic. Each Update first
 * settles draw order against the player, then advances the state machine, and while racing checks
 * for contact with the player. MoveTowards and CheckTimer share the timer field and both switch
 * state; Hurt is called from outside to start a blink and lower the shared enemy HP.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FighterBoss : InputListener
{
    /// <summary>
    /// The states cycle in declared order: approach, delay, then move, first on the right side and
    /// then on the left, after which MovingLeft returns to ApproachingRight.
    /// </summary>
    public enum State
    {
        ApproachingRight,
        DelayRight,
        MovingRight,
        ApproachingLeft,
        DelayLeft,
        MovingLeft
    }

    public FighterSystem sys;

    public float maxX;
    public float minY;
    public float maxY;

    public AudioClip punchSound;
    public AudioSource engineSound;

    /// <summary>
    /// MoveTowards indexes these by waypoint: index 1 for the right approach, 3 for the rightward
    /// race, 2 for the left approach and 0 for the leftward race, so at least four entries are
    /// needed.
    /// </summary>
    public GameObject[] bossHPositions;
    public GameObject[] bossVPositions;

    public GameObject smoke1;
    public GameObject smoke2;

    public SpriteRenderer sprRen;

    public float moveTowardsSpeed = 2.0f;
    public float raceTowardsSpeed = 16.0f;

    public GameObject missile;
    public GameObject missileSource;
    public AudioClip shootSFX;

    public bool leadEnemy { get; set; }

    State state;
    int punchState;
    float timer;
    int hp = 3;
    int idx;
    Vector3 origin;
    /// <summary>
    /// When false, OnDestroy removes this object from InputManager's listener list.
    /// </summary>
    public bool enemy = false;
    float flashTimer;

    /// <summary>
    /// Starts at 0, which never equals 1 or 3, so the first Update always applies a sorting order
    /// unless the player is already overlapping.
    /// </summary>
    int lastSortOrder;

    private void Start()
    {
        state = State.ApproachingRight;
    }

    private void OnDestroy()
    {
        if (!enemy)
        {
            InputManager.Instance.listeners.Remove(this);
        }
    }

    void SetBossVPos()
    {
        // The integer Random.Range excludes its upper bound, so any index of bossVPositions can be
        // picked.
        GameObject target = bossVPositions[UnityEngine.Random.Range(0, bossVPositions.Length)];
        Vector3 tempPos = transform.position;
        tempPos.y = target.transform.position.y;
        transform.position = tempPos;
    }

    void Update()
    {
        // Order 3 is used when the player is higher on screen than the boss, and order 1
        // otherwise.
        int sortOrder = sys.player.transform.position.y > transform.position.y ? 3 : 1;
        if (sortOrder != lastSortOrder)
        {
            // While overlapping horizontally, the layering is not flipped; the player is pushed
            // back to 0.1 on the side they came from. For example, a player stepping below the
            // boss gets sortOrder 1 and is moved to boss y + 0.1. lastSortOrder stays unchanged,
            // so the check repeats next frame.
            if (Mathf.Abs(sys.player.transform.position.x - transform.position.x) < 1.66f)
            {
                Vector3 tempPos = sys.player.transform.position;
                if (sortOrder == 1)
                    tempPos.y = transform.position.y + 0.1f;
                else
                    tempPos.y = transform.position.y - 0.1f;

                sys.player.transform.position = tempPos;
            }
            else
            {
                sprRen.sortingOrder = sortOrder;
                this.lastSortOrder = sortOrder;
            }
        }

        flashTimer -= Time.deltaTime;
        // After Hurt sets 0.25, the sprite blinks in 0.05 s steps until the timer goes negative,
        // and after that it stays visible.
        sprRen.enabled = flashTimer < 0.0f || Utils.AlternateWithinTimer(flashTimer, 0.05f);

        bool raceTowards = false;

        switch (state)
        {
            case State.ApproachingRight:
                transform.localScale = Vector3.one;
                if (MoveTowards(State.DelayRight, 1, moveTowardsSpeed))
                {
                    smoke1.SetActive(true);
                    smoke2.SetActive(true);

                    // Primed so that the first missile of the pause fires 0.1 s after arriving.
                    this.missileTimer = 0.1f;
                    this.missileIdx = 0;
                }
                break;

            case State.DelayRight:
                // Missiles and a 2.5 s pause happen only without a boss game instance or during
                // panic; otherwise the pause is 1 s.
                if (BossGameSystem.Instance == null || BossGameSystem.Instance.IsBossPanic)
                {
                    UpdateMissiles();
                    CheckTimer(State.MovingRight, 2.5f);
                }
                else
                    CheckTimer(State.MovingRight, 1.0f);
                break;

            case State.MovingRight:
                if (!engineSound.isPlaying)
                    engineSound.Play();

                if (MoveTowards(State.ApproachingLeft, 3, raceTowardsSpeed))
                {
                    engineSound.Stop();
                    // A random row is picked before the next approach begins.
                    SetBossVPos();

                    smoke1.SetActive(false);
                    smoke2.SetActive(false);
                }

                raceTowards = true;
                break;


            case State.ApproachingLeft:
                // A negative x scale mirrors the sprite so it faces left.
                transform.localScale = new Vector3(-1f, 1.0f, 1.0f);
                if (MoveTowards(State.DelayLeft, 2, moveTowardsSpeed))
                {
                    smoke1.SetActive(true);
                    smoke2.SetActive(true);
                    this.missileTimer = 0.1f;
                    this.missileIdx = 0;
                }
                break;

            case State.DelayLeft:
                if (BossGameSystem.Instance == null || BossGameSystem.Instance.IsBossPanic)
                {
                    UpdateMissiles();
                    CheckTimer(State.MovingLeft, 2.5f);
                }
                else
                    CheckTimer(State.MovingLeft, 1.0f);
                break;

            case State.MovingLeft:
                if (!engineSound.isPlaying)
                    engineSound.Play();

                if (MoveTowards(State.ApproachingRight, 0, raceTowardsSpeed))
                {
                    SetBossVPos();
                    engineSound.Stop();

                    smoke1.SetActive(false);
                    smoke2.SetActive(false);
                }

                raceTowards = true;
                break;
        }

        if (raceTowards)
        {
            Vector3 delta = sys.player.transform.position - transform.position;
            // The contact box is 0.35 units vertically by 1.66 units horizontally, and it is
            // checked only while racing.
            if (Mathf.Abs(delta.y) < 0.35f && Mathf.Abs(delta.x) < 1.66f && sys.player.CanBeHurt())
            {
                sys.player.gameObject.SendMessage("HurtBadly", transform.position, SendMessageOptions.DontRequireReceiver);
                InputManager.PlaySFX(punchSound, true);
                BossGameSystem.playerHP -= sys.BossPlayerHurtHP;
            }
        }
    }

    float missileTimer;
    int missileIdx;

    void UpdateMissiles()
    {
        if (BossGameSystem.Instance == null || BossGameSystem.Instance.IsBossPanic)
        {
            missileTimer -= Time.deltaTime;
            if (missileTimer < 0.0f)
            {
                // A volley fires at 0.1 s, then after 0.75 s gaps. After the third shot it waits 3
                // s, which outlasts the 2.5 s pause, so each pause gets one volley.
                missileIdx++;
                GameObject missileInst = Utils.Spawn(missile, transform.parent, missileSource.transform.position);
                // The target is a random point inside the player's movement bounds around the
                // camera, flattened to z 0 and lowered by one unit.
                Vector3 tpos = sys.cam.transform.position + new Vector3(UnityEngine.Random.Range(-sys.player.maxX, sys.player.maxX),
                     UnityEngine.Random.Range(sys.player.minY, sys.player.maxY), 0.0f);
                tpos.z = 0.0f;
                tpos.y--;
                missileInst.GetComponent<Boss2Missile>().SetTargetPos(tpos);
                InputManager.PlayNoiseSFX(shootSFX);

                missileTimer = 0.75f;

                if (missileIdx >= 3)
                {
                    missileIdx = 0;
                    missileTimer = 3.0f;
                }
            }
        }
    }

    bool MoveTowards(State newState, int posIdx, float speed)
    {
        Vector3 tempPos = transform.position;
        tempPos.x = Mathf.MoveTowards(tempPos.x, bossHPositions[posIdx].transform.position.x, speed * Time.deltaTime);
        transform.position = tempPos;

        // Mathf.MoveTowards lands exactly on the target without overshooting, so the near-exact
        // comparison is reached. The timer is reset so that the following pause counts from zero.
        if(Mathf.Abs(tempPos.x - bossHPositions[posIdx].transform.position.x) < float.Epsilon)
        {
            state = newState;
            timer = 0.0f;
            return true;
        }
        return false;
    }

    void CheckTimer(State newState, float time)
    {
        timer += Time.deltaTime;
        // The state changes on the first frame where the accumulated time exceeds the limit.
        if (timer > time)
        {
            state = newState;
            timer = 0.0f;
        }
    }

    public void Hurt(Vector3 pos)
    {
        flashTimer = 0.25f;
        BossGameSystem.enemyHP -= sys.BossHurtHP;
    }
}
