using UnityEngine;

// A gem that flies in an arc from where it is to its target, peaking heightPeakAdd above the line, in timeToFly.
public class GemFly : MonoBehaviour
{
    public Vector3 target;
    public float timeToFly = 1f;
    public float heightPeakAdd = 2f;

    private Vector3 start;
    private float timer;

    void OnEnable()
    {
        start = transform.position;
        timer = 0;
    }

    void Update()
    {
        if (timer >= timeToFly)
            return;
        timer += Time.deltaTime;
        float t = Mathf.Clamp01(timer / timeToFly);
        transform.position = Vector3.Lerp(start, target, t) + new Vector3(0f, Mathf.Sin(t * Mathf.PI) * heightPeakAdd, 0f);
    }
}
