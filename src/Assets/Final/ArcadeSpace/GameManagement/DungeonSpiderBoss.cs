/*
 * Spider boss that alternates between firing fans of projectiles at the player from the ground and
 * leaping to land on the player's position. While Idle, timer3 counts a 2-second cycle: just after
 * it passes 0.1 Shoot fires a fan, and once it passes 2 Jump lifts the boss. JumpingUp rises 10
 * units, then retargets origin and the detached shadow to the player. JumpingDown drops onto that
 * point, with both hit colliders off for the whole leap. Hurt also starts a jump and flashes the
 * sprites. At zero health it removes the shadow and the boss and flags the arcade run as won.
 */
using System;
using UnityEngine;

public class DungeonSpiderBoss : MonoBehaviour
{
    public int numHP = 20;

    public SpriteRenderer ren;
    public SpriteRenderer[] legs;
    public Sprite[] legSprites;

    public GameObject onDestroy;

    public int score;

    public GameObject projectile;

    public BoxCollider2D headCollider;
    public BoxCollider2D bodyCollider;

    public GameObject shadow;

    public enum State
    {
        Idle, JumpingUp,JumpingDown
    };

    BoxCollider2D boxColl;

    DungeonSystem system;
    public GameObject eye;

    public AudioClip shootAudio;

    float flashingTime;
    float timer;

    Vector4 bounds;

    int totalHP;

    Quaternion rotOrigin;
    Vector3 origin;
    Vector3 dir;

    State state;

    float timer2;

    float timer3;

    float y;

    // Start is called before the first frame update
    void Start()
    {
        totalHP = numHP;
        system = GetComponentInParent<DungeonSystem>();
        bounds = system.GetBounds();
        boxColl = GetComponent<BoxCollider2D>();
        origin = transform.position;

        // Moving the shadow under the parent keeps it on the ground while the boss rises, and it
        // marks the landing point during the descent.
        shadow.transform.parent = transform.parent;
        shadow.transform.position = transform.position;

        rotOrigin = transform.rotation;
    }

    // Update is called once per frame
    void Update()
    {
        bounds = system.GetBounds();
        flashingTime -= Time.deltaTime;
        bool en = true;
        if (flashingTime > 0f)
        {
            en = Utils.AlternateWithinTimer(flashingTime, 0.05f);
        }
        ren.enabled = en;
        for (int i=0;i<legs.Length;i++)
        {
            legs[i].enabled = en;
        }
        // Toggled every frame, so the shadow appears on alternate frames.
        shadow.SetActive(!shadow.activeSelf);

        // timer2 drops in every state but is only used in Idle, where it reshuffles each leg's
        // sprite every 0.15 seconds.
        timer2 -= Time.deltaTime;

        switch (state)
        {
            case State.Idle:
                if (timer2 < 0f)
                {
                    for (int i = 0; i < legs.Length; i++)
                    {
                        legs[i].sprite = legSprites[UnityEngine.Random.Range(0, legSprites.Length)];
                    }
                    timer2 = 0.15f;
                }

                float last = timer3;

                timer3 += Time.deltaTime;
                // Below 5 health timer3 advances twice as fast, which halves the cycle to 1
                // second.
                if (numHP < 5)
                {
                    timer3 += Time.deltaTime;
                }
                if(timer3 > 2f)
                {
                    timer3 = 0f;
                    Jump();
                }
                // Fires once per cycle, on the frame timer3 crosses 0.1. Because Jump zeroes
                // timer3, this also happens 0.1 seconds after each landing.
                if (last < 0.1f && timer3>=0.1f)
                {
                    // The base fan is 5 shots at 0, ±45 and ±90 degrees around the z axis from the
                    // direction to the player. Below 5 health, 4 more at ±22 and ±67 make 9.
                    Shoot((system.player.transform.position - transform.position).normalized);
                    Shoot(Quaternion.AngleAxis(-45f, new Vector3(0f, 0f, 1f)) * (system.player.transform.position - transform.position).normalized);
                    Shoot(Quaternion.AngleAxis(45f, new Vector3(0f, 0f, 1f)) * (system.player.transform.position - transform.position).normalized);
                    Shoot(Quaternion.AngleAxis(90f, new Vector3(0f, 0f, 1f)) * (system.player.transform.position - transform.position).normalized);
                    Shoot(Quaternion.AngleAxis(-90f, new Vector3(0f, 0f, 1f)) * (system.player.transform.position - transform.position).normalized);

                    if (numHP < 5)
                    {
                        Shoot(Quaternion.AngleAxis(-22f, new Vector3(0f, 0f, 1f)) * (system.player.transform.position - transform.position).normalized);
                        Shoot(Quaternion.AngleAxis(22f, new Vector3(0f, 0f, 1f)) * (system.player.transform.position - transform.position).normalized);
                        Shoot(Quaternion.AngleAxis(67f, new Vector3(0f, 0f, 1f)) * (system.player.transform.position - transform.position).normalized);
                        Shoot(Quaternion.AngleAxis(-67f, new Vector3(0f, 0f, 1f)) * (system.player.transform.position - transform.position).normalized);
                    }
                    
                    InputManager.PlaySFX(shootAudio, true);
                }
                break;
            case State.JumpingUp:
                // At 20 units per second the climb passes 10 after about 0.5 seconds.
                y += Time.deltaTime * 20f;
                transform.position = origin + new Vector3(0f, y, 0f);
                if(y > 10)
                {
                    // The landing point is wherever the player stands at the top of the jump, not
                    // where they stood at takeoff.
                    origin = system.player.transform.position;
                    shadow.transform.position = origin;
                    state = State.JumpingDown;
                    Vector3 d = (system.player.transform.position - transform.position).normalized;
                    transform.rotation = rotOrigin;
                    // Faces one of four ways based on the direction to the player. Mostly left
                    // (dot with -x above 0.5) turns -90 degrees and mostly right turns +90. An
                    // upward component above 0.1 turns 180; otherwise rotOrigin is kept. For d =
                    // (-0.8, -0.6) the left test gives 0.8, so the boss turns -90.
                    if (Vector3.Dot(d, new Vector3(-1f, 0f, 0f)) > 0.5f)
                    {
                        transform.rotation *= Quaternion.AngleAxis(-90f, new Vector3(0f, 0f, 1f));
                    }
                    else if (Vector3.Dot(d, new Vector3(1f, 0f, 0f)) > 0.5f)
                    {
                        transform.rotation *= Quaternion.AngleAxis(90f, new Vector3(0f, 0f, 1f));
                    }
                    else if (Vector3.Dot(d, new Vector3(0f, 1f, 0f)) > 0.1f)
                    {
                        transform.rotation *= Quaternion.AngleAxis(180f, new Vector3(0f, 0f, 1f));
                    }
                }
                break;
            case State.JumpingDown:
                y -= Time.deltaTime * 20f;
                // Mathf.Max keeps the last frame from sinking below the landing point when y
                // overshoots past zero.
                transform.position = origin + new Vector3(0f, Mathf.Max(0f,y), 0f);
                if (y < 0f)
                {
                    state = State.Idle;
                    // The colliders that Jump switched off come back only on landing.
                    headCollider.enabled = true;
                    bodyCollider.enabled = true;
                    Vector3 dd = (system.player.transform.position - transform.position).normalized;
                    transform.rotation = rotOrigin;
                    if (Vector3.Dot(dd, new Vector3(-1f, 0f, 0f)) > 0.5f)
                    {
                        transform.rotation *= Quaternion.AngleAxis(-90f, new Vector3(0f, 0f, 1f));
                    }
                    else if (Vector3.Dot(dd, new Vector3(1f, 0f, 0f)) > 0.5f)
                    {
                        transform.rotation *= Quaternion.AngleAxis(90f, new Vector3(0f, 0f, 1f));
                    }
                    else if (Vector3.Dot(dd, new Vector3(0f, 1f, 0f)) > 0.1f)
                    {
                        transform.rotation *= Quaternion.AngleAxis(180f, new Vector3(0f, 0f, 1f));
                    }
                }
                break;
        }
    }

    void Shoot(Vector3 dir)
    {
        GameObject proj = GameObject.Instantiate(projectile, transform.parent);
        proj.gameObject.SetActive(true);
        proj.transform.position = transform.position;
        proj.GetComponent<DungeonEnemyProjectile>().dir = dir;
        system.AddProjectile(proj.gameObject);
        timer = 0f;
    }

    void Jump()
    {
        state = State.JumpingUp;
        headCollider.enabled = false;
        bodyCollider.enabled = false;
        origin = transform.position;
        // Idle does not run while airborne, so resetting timer3 here makes the next shot and jump
        // count from the landing.
        timer3 = 0f;
        y = 0f;
    }

    public void Hurt(int hp)
    {
        // Being hurt starts a new jump from the current position. Leg sprite 2 stays shown until
        // the first Idle frame after landing reshuffles the legs.
        Jump();
        for (int i = 0; i < legs.Length; i++)
        {
            legs[i].sprite = legSprites[2];
        }
        numHP -= hp;
        if (numHP <= 0)
        {
            // The shadow no longer sits under this object, so it must be destroyed explicitly.
            Destroy(shadow);
            InputManager.Instance.AddScore(this.gameObject, score, true);
            Destroy(gameObject);
            Instantiate(onDestroy, transform.position, transform.rotation, transform.parent);

            MainArcadeSystem.arcadeSuccessFinish = true;
        }
        flashingTime = 1.5f;
    }
}
