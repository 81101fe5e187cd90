/*
 * SetState resets position and visibility and starts a countdown of stateTime; Update turns the
 * elapsed fraction into motion or flashing and returns to Idle when the countdown runs out.
 */
using UnityEngine;

// A battle sprite's state: an attack lunges forward and back, a hurt one flashes; then it stands idle.
public class RPGAttack : MonoBehaviour
{
    public enum State
    {
        Idle,
        Attack,
        Hurt,
    }

    public Vector3 attackMove = new Vector3(0.3333f, 0f, 0f);
    public float stateTime = 0.3f;

    private State state;
    private float timer;
    private Vector3 origin;
    private SpriteRenderer ren;

    void Awake()
    {
        ren = GetComponent<SpriteRenderer>();
        origin = transform.localPosition;
    }

    public void SetState(State state)
    {
        this.state = state;
        timer = stateTime;
        // Restoring origin lets a new state cut into a lunge without leaving the sprite offset.
        transform.localPosition = origin;
        ren.enabled = true;
    }

    void Update()
    {
        if (state == State.Idle)
            return;
        timer -= Time.deltaTime;
        // t runs from 0 to 1, and sin(tπ) peaks halfway: at 0.15 s of 0.3 the sprite is a full
        // attackMove out, back at origin by the end.
        float t = Mathf.Clamp01(1f - timer / stateTime);
        if (state == State.Attack)
            transform.localPosition = origin + attackMove * Mathf.Sin(t * Mathf.PI);
        else
            ren.enabled = Utils.AlternateWithinTimer(timer, 0.05f);
        if (timer <= 0)
            SetState(State.Idle);
    }
}
