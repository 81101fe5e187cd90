/*
 * Moves an enemy bullet by a fixed velocity each frame and destroys it once it leaves the camera's
 * padded view or, when enabled, lands on a filled cell of the given tilemap.
 */
using Unity.VisualScripting;
using UnityEngine;

public class FutureShooterEnemyBullet : MonoBehaviour
{
    public Vector3 vel;
    public bool blocksPlayerShot;
    public bool destroyOnWallCollision;
    public UnityEngine.Tilemaps.Tilemap targetCollision;
    Game game;
    SpriteRenderer ren;
    // Start is called before the first frame update
    void Start()
    {
        game = GetComponentInParent<Game>();
        ren = GetComponentInParent<SpriteRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        // The step is capped at 0.1 s, so one long frame moves the bullet at most vel*0.1, e.g. 2
        // units at speed 20.
        float deltaTime = Mathf.Min(0.1f, Time.deltaTime);
        transform.position += vel * deltaTime;
        if (Utils.IsOutofScreen(game.cam, transform, 9f, 6f))
        {
            Destroy(gameObject);
        }
        if (destroyOnWallCollision && HasCollision(transform.position))
        {
            Destroy(gameObject);
        }
    }
    bool HasCollision(Vector3 pos)
    {
        return targetCollision.GetTile(targetCollision.WorldToCell(pos)) != null ;
    }
}
