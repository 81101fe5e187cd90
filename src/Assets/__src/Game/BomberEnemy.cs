/*
 * Update moves the truck one cell at a time. While idle, it picks a one-cell step toward the
 * player and starts moving only if the tile there is empty. It then glides to that cell at speed,
 * and only after arriving does it choose again.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

// A truck of the bomber's town: it drives along the roads towards the player, hurts the player it reaches, and a
// bomb's blast (Death) destroys it.
public class BomberEnemy : MonoBehaviour
{
    public BomberSystem system;
    public float speed = 2f;
    public int score = 100;

    private Vector3 moveTarget;
    private bool moving;

    void Update()
    {
        if (Time.timeScale == 0 || system.IsPlayerDead())
            return;

        if (!moving)
        {
            Vector3 diff = system.player.position - transform.position;
            // The larger gap decides the axis, and ties go to y: a diff of (2, 2) gives the step
            // (0, 1).
            Vector3 step = Mathf.Abs(diff.x) > Mathf.Abs(diff.y) ? new Vector3(Mathf.Sign(diff.x), 0, 0) : new Vector3(0, Mathf.Sign(diff.y), 0);
            Vector3Int cell = system.source.WorldToCell(transform.position + step * system.source.cellSize.x);
            Tile t = (Tile)system.source.GetTile(cell);
            // A cell with a sprite blocks the step, so the truck stays idle and tries the same
            // choice again next frame.
            if (t == null || t.sprite == null)
            {
                moveTarget = transform.position + step * system.source.cellSize.x;
                moving = true;
            }
        }
        else
        {
            transform.position = Vector3.MoveTowards(transform.position, moveTarget, speed * Time.deltaTime);
            // MoveTowards lands exactly on the target, so moving turns false on arrival.
            moving = (transform.position - moveTarget).magnitude > 0f;
        }

        // The contact check runs every frame, whether the truck is moving or not.
        if ((system.player.position - transform.position).magnitude < 0.5f && system.CanPlayerBeHurt())
            system.HurtPlayer();
    }

    void Death(bool fromPlayer)
    {
        if (fromPlayer)
            InputManager.Instance.AddScore(gameObject, score);
        Destroy(gameObject);
    }
}
