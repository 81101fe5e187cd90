/*
 * Each frame, moves the fireball along its direction and bounces it off the edges of a box of
 * halfSize around its parent's position.
 */
using UnityEngine;

// A fireball that bounces around the block grid; the player it touches (layer 9) is hurt by WreckingSystem.
public class WreckingFireball : MonoBehaviour
{
    public float speed = 2f;
    public Vector3 dir = new Vector3(1f, 1f, 0f);
    public Vector2 halfSize = new Vector2(1f, 1f);

    void Update()
    {
        // dir is normalized, so its length never changes the speed.
        Vector3 pos = transform.position + dir.normalized * speed * Time.deltaTime;
        Vector3 centre = transform.parent.position;
        if (Mathf.Abs(pos.x - centre.x) > halfSize.x)
        {
            // Aims x back toward the centre whatever its old sign; with centre 0, halfSize 1 and
            // pos.x 1.1, dir.x turns negative and pos.x is clamped to 1.
            dir.x = -Mathf.Sign(pos.x - centre.x) * Mathf.Abs(dir.x);
            pos.x = Mathf.Clamp(pos.x, centre.x - halfSize.x, centre.x + halfSize.x);
        }
        if (Mathf.Abs(pos.y - centre.y) > halfSize.y)
        {
            dir.y = -Mathf.Sign(pos.y - centre.y) * Mathf.Abs(dir.y);
            pos.y = Mathf.Clamp(pos.y, centre.y - halfSize.y, centre.y + halfSize.y);
        }
        transform.position = pos;
    }
}
