/*
 * Setup must run after the bomb is placed, because it records the start position and resets the
 * timer. Update then moves the bomb along a sine arc and, once flyTime has passed, asks the system
 * to explode at the target before destroying the bomb.
 */
using UnityEngine;

// A thrown bomb: it flies in an arc to its target, then explodes there.
public class BomberBomb : MonoBehaviour
{
    public float flyTime = 0.5f;
    public float height = 1f;

    private BomberSystem system;
    private Vector3 start;
    private Vector3 target;
    private float timer;

    public void Setup(Vector3 target, BomberSystem system)
    {
        this.system = system;
        this.target = target;
        start = transform.position;
        timer = 0f;
    }

    void Update()
    {
        timer += Time.deltaTime;
        float t = Mathf.Clamp01(timer / flyTime);
        transform.position = Vector3.Lerp(start, target, t) + new Vector3(0f, Mathf.Sin(t * Mathf.PI) * height, 0f);
        if (t >= 1f)
        {
            system.Explode(target, true);
            Destroy(gameObject);
        }
    }
}
