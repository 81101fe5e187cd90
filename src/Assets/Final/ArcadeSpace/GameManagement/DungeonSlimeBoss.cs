/*
 * Random-walking boss that moves two-thirds of a unit at a time inside the room bounds reported by
 * the parent DungeonSystem. While Idle, Update rolls a direction and checks it with CanMove. Move
 * then records the start point, and the Moving state slides there over 0.2 seconds. Hurt spawns a
 * small slime into the room's object list and subtracts health. It also starts a 1.5-second flash
 * and, at zero health, awards score, swaps in the onDestroy object and flags the arcade run as
 * won.
 */
using UnityEngine;

public class DungeonSlimeBoss : MonoBehaviour
{
    public int numHP = 20;

    public SpriteRenderer ren;
    public Sprite[] slimeSprites;

    public GameObject onDestroy;

    public int score;

    public GameObject smallSlime;

    public enum State
    {
        Idle,Moving
    };

    BoxCollider2D boxColl;

    DungeonSystem system;

    float flashingTime;
    float timer;

    Vector4 bounds;

    int totalHP;

    Vector3 origin;
    Vector3 dir;

    State state;

    float animTimer;

    int iter;

    // Start is called before the first frame update
    void Start()
    {
        totalHP = numHP;
        system = GetComponentInParent<DungeonSystem>();
        bounds = system.GetBounds();
        boxColl = GetComponent<BoxCollider2D>();
    }

    // Update is called once per frame
    void Update()
    {
        bounds = system.GetBounds();
        flashingTime -= Time.deltaTime;
        if (flashingTime > 0f)
        {
            ren.enabled = Utils.AlternateWithinTimer(flashingTime, 0.05f);
        }
        else
        {
            ren.enabled = true;
        }

        animTimer += Time.deltaTime;

        // The damage stage is ((totalHP - numHP) * 5 - 1) / totalHP in integer division, plus 0 or
        // 1 for the two-frame animation, so slimeSprites needs six entries. With totalHP 20, numHP
        // 20 gives -1/20 = 0, numHP 15 gives 24/20 = 1 and numHP 1 gives 94/20 = 4.
        ren.sprite = slimeSprites[(((totalHP - numHP) * 5 - 1) / totalHP) + (Utils.AlternateWithinTimer(animTimer,0.1f) ? 0 : 1)];

        switch (state)
        {
            case State.Idle:
                timer -= Time.deltaTime;
                // timer is left at 0 after each step, so it drops below zero on the first Idle
                // frame. A roll that is blocked does not move, and the next frame rolls again.
                if(timer < 0)
                {
                    // Rolls 0 to 3 select down, up, left and right.
                    int rand = system.game.GetRandInt(0, 4);

                    if (rand == 0 && CanMove(new Vector3(0f, -1f, 0f)))
                    {
                        Move(new Vector3(0f, -1f, 0f));
                    }
                    if (rand == 1 && CanMove(new Vector3(0f, 1f, 0f)))
                    {
                        Move(new Vector3(0f, 1f, 0f));
                    }
                    if (rand == 2 && CanMove(new Vector3(-1f, 0f, 0f)))
                    {
                        Move(new Vector3(-1f, 0f, 0f));
                    }
                    if (rand == 3 && CanMove(new Vector3(1f, 0f, 0f)))
                    {
                        Move(new Vector3(1f, 0f, 0f));
                    }
                }
                break;
            case State.Moving:
                // timer runs from 0 to 1 at five per second, so a step lasts 0.2 seconds and ends
                // exactly two-thirds of a unit from origin.
                timer = Mathf.Clamp01(timer + Time.deltaTime*5f);
                transform.position = origin + dir * timer * (2f / 3f);
                if(timer >= 1f)
                {
                    timer = 0f;
                    state = State.Idle;
                }
                break;
        }
    }

    void Move(Vector3 d)
    {
        origin = transform.position;
        state = State.Moving;
        dir = d;
        timer = 0f;
    }

    bool CanMove(Vector3 dir)
    {
        Vector3 pos = transform.position + dir * (2f / 3f);
        // bounds holds min x, min y, max x and max y in its x, y, z and w components.
        if (pos.x < bounds.x || pos.x > bounds.z || pos.y > bounds.w || pos.y < bounds.y)
            return false;
        // A Utils.GetDist result below 0.1 against layer 6 (mask 1 << 6) blocks the step.
        if (Utils.GetDist(dir, transform, boxColl, 1 << 6,2) < 0.1f)
            return false;
        return true;
    }

    public void Hurt(int hp)
    {
        GameObject slime = Utils.Spawn(smallSlime, transform.parent, transform.position);

        system.GetRoomObjects().Add(slime);

        iter++;

        numHP -= hp;
        if (numHP <= 0)
        {
            InputManager.Instance.AddScore(this.gameObject, score, true);
            Destroy(gameObject);
            // Destroy takes effect at the end of the frame, so transform can still be read here.
            Instantiate(onDestroy, transform.position, transform.rotation, transform.parent);

            MainArcadeSystem.arcadeSuccessFinish = true;
        }
        flashingTime = 1.5f;
    }
}
