/*
 * Moves a bullet by vel each frame and destroys it when its lifetime ends or it leaves the screen.
 * A player bullet also checks for overlaps, calls GotShot on the first balloon-game enemy it
 * finds, and is destroyed by any overlap.
 */
using UnityEngine;

public class BalloonPopBullet : MonoBehaviour
{
    public float lifetime = 3;
    public Vector3 vel = new Vector3();
    public bool fromPlayer = true;
    Game game;
    BalloonPopSystem system;

    // Start is called before the first frame update
    void Start()
    {
        // Both references come from the parent chain, so the bullet must be created under the
        // game's hierarchy.
        game = GetComponentInParent<Game>();
        system = GetComponentInParent<BalloonPopSystem>();
    }

    // Update is called once per frame
    void Update()
    {
        // Capping dt at 0.1 limits how far the bullet moves during a long frame hitch.
        float dt = Mathf.Min(0.1f, Time.deltaTime);
        lifetime -= dt;
        transform.position += vel * dt;

        if (Utils.IsOutofScreen(game.cam, transform, 9, 6) || lifetime < 0)
        {
            Destroy(gameObject);
            return;
        }

        if(fromPlayer)
        {
            Collider2D[] cols = Utils.FindCollisionsLayerMask(transform.position, new Vector2(0.25f, 0.25f), 576);
            for (int i = 0; i < cols.Length; i++)
            {
                BalloonPopEnemy enemy = cols[i].gameObject.GetComponent<BalloonPopEnemy>();
                if (enemy != null)
                {
                    enemy.GotShot();
                    Destroy(gameObject);
                    return;
                }
            }

            // Any other overlap also destroys the bullet, even when it is not an enemy.
            if (cols.Length > 0)
            {
                Destroy(gameObject);
            }
        }

    }
}
