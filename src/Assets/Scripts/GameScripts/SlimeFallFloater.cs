/*
 * Enemy that sinks one unit per second while drifting sideways on a sine wave, with each instance
 * starting at a random phase.
 */
using UnityEngine;

public class SlimeFallFloater : Enemy
{
    public SlimeFallSystem sys;

    float timer;

    void Start()
    {
        timer = Random.Range( 0f, 6.28f );
    }

    void Update()
    {
        var pos = transform.position;

        timer += Time.deltaTime;

        pos.y -= Time.deltaTime * 1f;
        pos.x += Time.deltaTime * Mathf.Sin( timer );

        transform.position = pos;
    }
}
