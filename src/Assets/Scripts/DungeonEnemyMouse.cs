/*
 * A grid-stepping enemy that idles, wanders in one of four directions in steps of two-thirds of a
 * unit, and speeds up while the player lies straight ahead along its travel direction. Update runs
 * a three-state machine whose states share timer, origin and dir. Idle counts timer down and then
 * picks a random direction through Move. Moving and Chasing slide from origin across one step as
 * timer rises to 1, then chain another step or fall back to Idle. CanMove gates every step with
 * the room bounds and a collision distance check, and Hurt drops a gem, adds score and swaps in
 * the onDestroy effect.
 */
using UnityEngine;

public class DungeonEnemyMouse : MonoBehaviour
{
    private DungeonSystem system;
    /// <summary>
    /// Room rectangle read once in Start: x and y are the minimum x and y, z and w the maximum, as
    /// compared in CanMove.
    /// </summary>
    private Vector4 bounds;
    /// <summary>
    /// In Idle this counts down to the next move; in Moving and Chasing it runs from 0 to 1 as
    /// progress through the current step.
    /// </summary>
    private float timer = 0f;

    public enum State {
        Idle,
        Moving,
        Chasing
    }

    private BoxCollider2D boxColl;
    public GameObject onDestroy;
    public int score;
    public Sprite[] animationFrames;
    private SpriteRenderer ren;
    private Vector3 origin;
    private Vector3 dir;
    private State state;
    /// <summary>
    /// Base index into animationFrames for the facing: 0 sideways, 3 down, 6 up, with the two
    /// walking frames at +1 and +2.
    /// </summary>
    private int animFrame = 0;

    public void Hurt(int numHP) {
        GetComponentInParent<DungeonSystem>().SpawnGem(transform);
        InputManager.Instance.AddScore(gameObject, score, true, false);
        // Destroy takes effect at the end of the frame, so transform is still readable by the
        // Instantiate below.
        Destroy(gameObject);
        Instantiate(onDestroy, transform.position, transform.rotation, transform.parent);
    }

    void Start() {
        system = GetComponentInParent<DungeonSystem>();
        ren = GetComponent<SpriteRenderer>();
        bounds = system.GetBounds();
        boxColl = GetComponent<BoxCollider2D>();
    }

    void Update()
    {
        switch (state) {
            case State.Idle:
                ren.sprite = animationFrames[animFrame];
                timer -= Time.deltaTime;
                if (timer < 0) {
                    // At most one branch matches; if the chosen direction is blocked, timer stays
                    // negative and a new pick is made next frame.
                    int x = system.game.GetRandInt(0, 4);
                    if (x == 0 && CanMove(new Vector3(0, -1, 0))) { 
                        Move(new Vector3(0, -1, 0));
                        animFrame = 3;
                    }
                    if (x == 1 && CanMove(new Vector3(0, 1, 0))) {
                        Move(new Vector3(0, 1, 0));
                        animFrame = 6;
                    }
                    if (x == 2 && CanMove(new Vector3(-1, 0, 0))) {
                        Move(new Vector3(-1, 0, 0));
                        animFrame = 0;
                        // The same sideways frames serve both directions, mirrored by a negative x
                        // scale when moving right.
                        transform.localScale = new Vector3(1, 1, 1);
                    }
                    if (x == 3 && CanMove(new Vector3(1, 0, 0))) {
                        Move(new Vector3(1, 0, 0));
                        animFrame = 0;
                        transform.localScale = new Vector3(-1, 1, 1);
                    }
                }
                break;
            case State.Moving:
                // At 3 per second a step takes about a third of a second; Chasing uses 6 for half
                // that time.
                timer = Mathf.Clamp01(timer + Time.deltaTime * 3f);
                // (int)(timer * 4) % 2 alternates the walking frames, e.g. timer 0.3 gives 1, so
                // animFrame + 2 is shown.
                ren.sprite = animationFrames[animFrame + 1 + (int)(timer * 4f) % 2];
                transform.position = origin + dir * timer * 2 / 3f;
                // A dot product above 0.99 means the player is almost exactly along dir, which
                // switches to the faster chase.
                if (Vector3.Dot((system.player.transform.position - transform.position).normalized, dir) > 0.99f) {
                    state = State.Chasing;
                }
                if (timer >= 1) {
                    // Wandering ends on one random value or a blocked next step, pausing 0.25
                    // seconds in Idle; otherwise the next step starts from here.
                    if (system.game.GetRandInt(0, 10) == 4 || !CanMove(dir)) {
                        timer = 0.25f;
                        state = State.Idle;
                    } else {
                        origin = transform.position;
                        timer = 0;
                    }
                }
                break;
            case State.Chasing:
                timer = Mathf.Clamp01(timer + Time.deltaTime * 6f);
                ren.sprite = animationFrames[animFrame + 1 + (int)(timer * 4f) % 2];
                transform.position = origin + dir * timer * 2 / 3f;
                if (Vector3.Dot((system.player.transform.position - transform.position).normalized, dir) <= 0.99f) {
                    state = State.Moving;
                }
                if (timer >= 1) {
                    if (!CanMove(dir)) {
                        timer = 0.25f;
                        state = State.Idle;
                    } else {
                        origin = transform.position;
                        timer = 0;
                    }
                }
                break;
            default:
                break;
        }
    }

    void Move(Vector3 d) {
        origin = transform.position;
        state = State.Moving;
        dir = d;
        timer = 0f;
    }

    bool CanMove(Vector3 dir) {
        Vector3 target = transform.position + dir * 2 / 3f;
        if (target.x < bounds.x || target.x > bounds.z || target.y > bounds.w || target.y < bounds.y) {
            return false;
        }

        // The step is also refused when Utils.GetDist reports less than 0.1 of free space along
        // dir.
        if (Utils.GetDist(dir, transform, boxColl, 64, 2) < 0.1f) {
            return false;
        }

        return true;
    }
}
