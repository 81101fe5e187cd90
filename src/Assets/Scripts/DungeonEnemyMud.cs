/*
 * Moves an enemy in fixed 2/3-unit steps inside its room, switching between an Idle state that
 * picks a direction and a Moving state that slides there over one second. Start caches the parent
 * DungeonSystem, its room bounds and the collider, which CanMove needs before any Move call. Move
 * seeds the origin, direction and timer that Update's Moving branch reads. Hurt handles damage,
 * flashing, reward and removal.
 */
using UnityEngine;

public class DungeonEnemyMud : MonoBehaviour
{
    private DungeonSystem system;
    private Vector4 bounds;
    private float timer = 0f;

    public enum State {
        Idle,
        Moving,
    }

    private BoxCollider2D boxColl;
    public GameObject onDestroy;
    public int score;
    public int numHP;
    public SpriteRenderer ren;
    private Vector3 origin;
    private Vector3 dir;
    private State state;
    private float hurtTimer = 0;

    /// <summary>
    /// Subtracts the damage and starts a half-second flash; at zero or below it drops a gem, adds
    /// the score and replaces itself with the onDestroy object. Destroy only takes effect after the
    /// current frame, so transform is still valid for the Instantiate that follows.
    /// </summary>
    public void Hurt(int numHP) {
        this.numHP -= numHP;
        hurtTimer = 0.50f;

        if (this.numHP <= 0) {
            system.SpawnGem(transform);
            InputManager.Instance.AddScore(gameObject, score, true, false);
            Destroy(gameObject);
            Instantiate(onDestroy, transform.position, transform.rotation, transform.parent);
        }
    }

    void Start() {
        system = GetComponentInParent<DungeonSystem>();
        bounds = system.GetBounds();
        boxColl = GetComponent<BoxCollider2D>();
    }

    void Update()
    {
        if (hurtTimer > 0) {
            hurtTimer -= Time.deltaTime;
            ren.enabled = Utils.AlternateWithinTimer(hurtTimer, 0.05f);
        } else {
            ren.enabled = true;
        }

        switch (state) {
            case State.Idle:
                timer -= Time.deltaTime;
                // Idle re-rolls every frame, so a step starts as soon as a roll names a direction
                // CanMove allows. Values 0 to 3 are fixed down, up, left and right; 4 steps
                // vertically toward the player and 5 steps horizontally toward the player.
                int rand = system.game.GetRandInt(0, 6);

                if (rand == 0 && CanMove(new Vector3(0, -1, 0))) { 
                    Move(new Vector3(0, -1, 0));
                }
                if (rand == 1 && CanMove(new Vector3(0, 1, 0))) {
                    Move(new Vector3(0, 1, 0));
                }
                if (rand == 2 && CanMove(new Vector3(-1, 0, 0))) {
                    Move(new Vector3(-1, 0, 0));
                }
                if (rand == 3 && CanMove(new Vector3(1, 0, 0))) {
                    Move(new Vector3(1, 0, 0));
                }
                if (rand == 4 && CanMove(new Vector3(0, -1, 0)) && system.player.transform.position.y < transform.position.y) {
                    Move(new Vector3(0, -1, 0));
                }
                if (rand == 4 && CanMove(new Vector3(0, 1, 0)) && system.player.transform.position.y >= transform.position.y) {
                    Move(new Vector3(0, 1, 0));
                }
                if (rand == 5 && CanMove(new Vector3(-1, 0, 0)) && system.player.transform.position.x < transform.position.x) {
                    Move(new Vector3(-1, 0, 0));
                }
                if (rand == 5 && CanMove(new Vector3(1, 0, 0)) && system.player.transform.position.x >= transform.position.x) {
                    Move(new Vector3(1, 0, 0));
                }
                break;
            case State.Moving:
                // timer climbs at one unit per second and is clamped to 1, so a step takes one
                // second; at timer 0.5 the enemy sits 1/3 unit from origin along dir.
                timer = Mathf.Clamp01(timer + Time.deltaTime * 1f);
                transform.position = origin + dir * timer * 2 / 3f;
                if (timer >= 1) {
                    timer = 0.25f;
                    state = State.Idle;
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
        // The target cell is blocked if it lies outside the room bounds (x and y minimum, z and w
        // maximum) or if the collider probe in that direction reports less than 0.1.
        Vector3 target = transform.position + dir * 2 / 3f;
        if (target.x < bounds.x || target.x > bounds.z || target.y > bounds.w || target.y < bounds.y) {
            return false;
        }

        if (Utils.GetDist(dir, transform, boxColl, 64, 2) < 0.1f) {
            return false;
        }

        return true;
    }
}
