/*
 * Moves one enemy projectile along a straight or accelerating path and picks its sprite from the
 * starting heading. It removes itself when it leaves the camera bounds or, when
 * destroyOnWallCollision is set, when it enters any tile of targetCollision.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class HShooterEnemyBullet : MonoBehaviour
{
    public Vector3 vel;
    public Vector3 acc;
    public float randVelAdd;
    public bool blocksPlayerShot;
    public bool destroyOnWallCollision;
    public Tilemap targetCollision;

    Game game;

    public Sprite[] directionalSprites;
    SpriteRenderer ren;

    private void Start()
    {
        // Start runs after the shooter has assigned vel, so up to randVelAdd in a random direction
        // is added on top of it; randVelAdd 0.5 changes the velocity by at most 0.5.
        Vector2 randvec = Random.insideUnitCircle;
        vel += new Vector3(randvec.x, randvec.y, 0f) * randVelAdd;
        game = GetComponentInParent<Game>();
        ren = GetComponentInParent<SpriteRenderer>();

        // Five sprites are read. Index 4 covers headings within 18 degrees of vertical and index 0
        // those within 18 degrees of horizontal, chosen from the absolute x of the normalized
        // velocity. Velocity (1, 1) has x 0.707, which lies between sin36 (0.588) and sin54
        // (0.809), so it gets index 2. Flipping localScale covers the other quadrants, so the
        // sprites are drawn facing up and left.
        if(directionalSprites != null && directionalSprites.Length > 0)
        {
            float sin18 = Mathf.Sin(Mathf.PI / 10f);
            float sin36 = Mathf.Sin(Mathf.PI / 5f);
            float sin54 = Mathf.Sin(Mathf.PI / 10f * 3);
            float sin72 = Mathf.Sin(Mathf.PI / 5f * 2);

            Vector3 normalized = vel.normalized;
            if(Mathf.Abs(normalized.x) < sin18)
            {
                ren.sprite = directionalSprites[4];
            }
            else if (Mathf.Abs(normalized.x) < sin36)
            {
                ren.sprite = directionalSprites[3];
            }
            else if (Mathf.Abs(normalized.x) < sin54)
            {
                ren.sprite = directionalSprites[2];
            }
            else if (Mathf.Abs(normalized.x) < sin72)
            {
                ren.sprite = directionalSprites[1];
            }
            else
            {
                ren.sprite = directionalSprites[0];
            }

            Vector3 ls = transform.localScale;
            if(normalized.y < 0)
            {
                ls.y = -ls.y;
            }
            if (normalized.x > 0)
            {
                ls.x = -ls.x;
            }
            transform.localScale = ls;
        }
    }

    private void Update()
    {
        float timemult = Mathf.Min(0.1f, Time.deltaTime);
        transform.position += vel * timemult;
        vel += (acc * timemult);

        if (Utils.IsOutofScreen(game.cam, transform, 9f, 6f))
        {
            Destroy(gameObject);
        }

        if (destroyOnWallCollision && HasCollision(transform.position))
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Any tile at all in the cell containing pos counts as a wall.
    /// </summary>
    private bool HasCollision(Vector3 pos)
    {
        var cell = targetCollision.GetTile(targetCollision.WorldToCell(pos));
        if (cell != null)
        {
            return true;
        }

        return false;
    }
}
