/*
 * Drives a falling hazard through three states: it slides down until InitMoveDist is used up,
 * shakes in place for waitTimer seconds, then plays the spawn clip and drops with rising speed
 * until its total travel reaches dist, when it destroys itself.
 */
using UnityEngine;

public class WreckingEnemyIcicle : MonoBehaviour
{
    public float InitMoveDist = 1.9998f;
    public float waitTimer = 0.5f;
    public float speed = 3.0f;
    public float dir = 1.0f;
    public float dist = 10.0f;
    public float shakeDist = 0.05f;

    public float acc = 2.0f;
    public AudioClip spawn;
    public AudioSource sfx;

    private int state;
    private float curDist;
    private float timer;
    private Vector3 lastPos;

    private void Start()
    {
        state = 0;
    }

    // Update is called once per frame
    void Update()
    {
        float dt = Time.deltaTime;
        switch (state)
        {
            case 0:
                curDist += dt * speed;
                // This consumes the intro distance. With the defaults, 1.9998 / 3 gives about 0.67
                // seconds of descent before the shake starts.
                InitMoveDist -= dt * speed;

                transform.position += new Vector3(0, -dt * speed, 0);

                if (InitMoveDist < 0.0f)
                {
                    lastPos = transform.position;
                    state = 1;
                }
                break;
            case 1:
                timer += dt;

                transform.position = lastPos + new Vector3(Mathf.Sin((timer * 3140.0f)), Mathf.Cos((timer * 1240.0f)), 0) * 0.05f;

                if (timer >= waitTimer)
                {
                    state = 2;
                    // Snaps back to the recorded spot so the last shake offset does not carry into
                    // the fall.
                    transform.position = lastPos;
                    sfx.clip = spawn;
                    sfx.Play();
                }
                break;
            case 2:
                curDist += dt * speed;
                // curDist grows using the speed from before this frame's acceleration, and the
                // intro descent already counts toward dist.
                speed += acc * dt;

                transform.position += new Vector3(0, -dt * speed, 0);

                if (curDist >= dist) Destroy(gameObject);
                break;
        }
    }
}
