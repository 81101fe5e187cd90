/*
 * Enemy that ignores its own x and sweeps across the camera's view: pos runs between 0 and 1 over
 * 3 s and maps to camera x ± 4.125, reversing at each end. It starts at a random point and
 * direction.
 */
using UnityEngine;

public class SlimeFallSpike : Enemy
{
    public SlimeFallSystem sys;
    float pos;
    int dir;
    void Start()
    {
        pos = Random.Range(0f, 1f);
        dir = Random.Range( 0, 2 );

        transform.position += new Vector3(0f, -0.66666f, 0f);
    }

    void Update()
    {
        var v = transform.position;
        float width = 9f - 0.75f;
        float start = sys.cam.transform.position.x;
        v.x = start + ( pos - 0.5f ) * width;

        transform.position = v;

        if ( dir == 1 ) {
            pos += Time.deltaTime / 3;
            if ( pos >= 1 ) {
                dir = 0;
            }
        } else {
            pos -= Time.deltaTime / 3;
            if ( pos <= 0 ) {
                dir = 1;
            }
        }
    }
}
