/*
 * Moves an object downward in steps of stepDist, each lerped over 1/speed seconds, while its x
 * wanders within width either side of its start. Every random draw uses the race's shared
 * generator at RockRandIdx and advances that index.
 */
using UnityEngine;

public class SkiingRocks : MonoBehaviour
{
    public SkiRacing skiRacing;

    public float stepDist = 3f;
    public float speed = 1f;
    public float width = 5f;

    public Sprite neutralSprite;

    float timer;
    Vector3 origin;
    Vector3 prevTarget;
    Vector3 nextTarget;

    float xpos;

    void Start()
    {
        origin = transform.position;
        xpos = skiRacing.game.GetRandFloat(0f, width * 2, skiRacing.RockRandIdx++);
        GetNextTarget();
    }

    void GetNextTarget()
    {
        prevTarget = transform.position;
        nextTarget = prevTarget - new Vector3(0f, stepDist, 0f);
        // PingPong folds the wander into 0 to 2*width: with width 5, 9.5 plus 1.5 gives 11, folded
        // back to 9, so x ends 4 right of origin.
        xpos = Mathf.PingPong(xpos + skiRacing.game.GetRandFloat(-2f, 2f, skiRacing.RockRandIdx++), width * 2);
        nextTarget.x = origin.x + xpos - width;
        timer = 0f;
    }

    void Update()
    {
        transform.position = Vector3.Lerp(prevTarget, nextTarget, timer);
        timer += Time.deltaTime * speed;
        if (timer >= 1)
        {
            GetNextTarget();
        }
    }
}
