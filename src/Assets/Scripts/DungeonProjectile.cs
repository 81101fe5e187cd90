/*
 * A player projectile that each frame sends Hurt to colliders overlapping a half-unit box around
 * it. It destroys itself on touching anything other than an enemy projectile, or on leaving the
 * room bounds, and otherwise advances by velocity.
 */
using UnityEngine;

public class DungeonProjectile : MonoBehaviour
{
    public Vector3 velocity;
    public DungeonSystem system;
    public AudioClip punchHit;
    void Start()
    {
        
    }

    void Update()
    {
        Collider2D[] coll = Utils.FindCollisions(transform.position, new Vector2(0.5f, 0.5f), 9);
        for (int i = 0; i < coll.Length; i++) {
            if (coll[i] != null) {
                // DontRequireReceiver lets objects without a Hurt method be hit without an error.
                coll[i].gameObject.SendMessage("Hurt", 1, SendMessageOptions.DontRequireReceiver);
            }
        }
        if (coll.Length != 0) {
            for (int i = 0; i < coll.Length; i++) {
                if (coll[i].GetComponent<DungeonEnemyProjectile>() == null) {
                    InputManager.PlaySFX(punchHit);
                    Destroy(gameObject);
                }
            }
        }
        // The bounds test uses the position from before this frame's move.
        Vector4 bounds = system.GetBounds();
        Vector3 newPos = transform.position;

        if (newPos.x < bounds.x || newPos.x > bounds.z || newPos.y < bounds.y || newPos.y > bounds.w) {
            Destroy(gameObject);
        }

        newPos += velocity * Time.deltaTime;
        transform.position = newPos;
    }

}
