/*
 * Moves an object from its start position with constant acceleration, adding a sine/cosine wobble
 * whose amplitude eases in from zero. Frame delta is capped at 0.1 s and can ignore time scale.
 * When lifetime is set, it destroys the object on expiry and flickers the sprite once the flashing
 * delay runs out.
 */
using UnityEngine;

public class Floater : MonoBehaviour{

    public float easeInTime = 1f;
    public float lifetime;
    public float lifetimeBeforeFlashing;

    public Vector3 sineScalar;
    public Vector3 cosScalar;
    public float sineCosTimeScale;

    public Vector3 velocity;
    public Vector3 acceleration;

    public SpriteRenderer ren;

    public bool useUnscaledTime;

    private Vector3 pos;
    private float sinCosTime;
    private float easeIn;

    void Start() {
        pos = transform.position;
        sinCosTime = Random.Range(0, Mathf.PI * 2);
    }

    void Update() {
        float delta = Mathf.Min(0.1f, Time.deltaTime);
        if (useUnscaledTime) {
            delta = Mathf.Min(0.1f, Time.unscaledDeltaTime);
        }

        // easeInTime is a rate, not a duration: 0.5 reaches full wobble after 2 s.
        easeIn = Mathf.Clamp01(easeIn + delta * easeInTime);
        pos += velocity * delta + 0.5f * acceleration * delta * delta;
        velocity += acceleration * delta;
        sinCosTime += delta * sineCosTimeScale;

        transform.position = pos + (sineScalar * Mathf.Sin(sinCosTime) + cosScalar * Mathf.Cos(sinCosTime)) * easeIn;


        if (lifetime > 0) {
            lifetime -= delta;
            lifetimeBeforeFlashing -= delta;

            if (lifetime <= 0) {
                Destroy(gameObject);
            }

            if (lifetimeBeforeFlashing < 0 && ren != null) {
                // Toggles every frame, so the flicker rate follows the frame rate.
                ren.enabled = !ren.enabled; 
            }
        }
    }
}
