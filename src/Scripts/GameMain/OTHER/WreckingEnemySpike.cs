/*
 * Moves a hazard sideways through three states: it slides along the sign of dir until InitMoveDist
 * is used up, waits for waitTimer seconds, then plays the spawn clip and keeps moving at constant
 * speed until its total travel reaches dist, when it destroys itself.
 */
using UnityEngine;

public class WreckingEnemySpike : MonoBehaviour
{
    public float InitMoveDist = 1.9998f;
    public float waitTimer = 0.5f;
    public float speed = 3.0f;
    public float dir = 1.0f;
    public float dist = 10.0f;
    public AudioClip spawn;
    public AudioSource sfx;

    private int state;
    private float curDist;
    private float timer;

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
                InitMoveDist -= dt * speed;
                transform.position += new Vector3(dt * speed * dir, 0, 0);

                if (InitMoveDist < 0.0f)
                {
                    state = 1;
                }
                break;
            case 1:
                timer += dt;

                if (timer >= waitTimer)
                {
                    state = 2;
                    sfx.clip = spawn;
                    sfx.Play();
                }
                break;
            case 2:
                curDist += dt * speed;
                transform.position += new Vector3(dt * speed * dir, 0, 0);

                // curDist includes the intro slide, so with the defaults the second leg covers
                // roughly 10 - 2 = 8 units.
                if (curDist >= dist) Destroy(gameObject);
                break;
        }
    }
}
