/*
 * Moves a projectile by its velocity each frame and removes it when it leaves the camera area,
 * runs out of lifetime or hits something; player shots damage enemies, other shots only stop at
 * filled tiles.
 */
using System;
using UnityEngine;
using UnityEngine.Tilemaps;
public class ArenaShooterBullet : MonoBehaviour
{
    public Vector3 vel;
    public Single lifetime = 3f;
    public Boolean fromPlayer = true;
    private Game game;
    private ArenaShooterSystem system;

    void Start()
    {
        game = GetComponentInParent<Game>();
        system = GetComponentInParent<ArenaShooterSystem>();
    }

    void Update()
    {
        // Capping the step at 0.1 s limits one frame's travel to a tenth of vel, even after a long
        // frame hitch.
        Single dt = Mathf.Min(.1f, Time.deltaTime);
        lifetime -= dt;
        transform.position += vel * dt;
        if (Utils.IsOutofScreen(game.cam, transform, 9.0f, 6.0f) || lifetime < 0f)
        {
            Destroy(gameObject);
            return;
        }

        
        if (fromPlayer)
        {
            // A 0.25 by 0.25 box is tested against layers 6 and 9 only, and the first collider
            // carrying ArenaShooterEnemy takes the hit.
            Collider2D[] cols = Utils.FindCollisionsLayerMask(transform.position, new Vector2(0.25f, 0.25f), 1 << 6 | 1 << 9);
            for (Int32 i = 0; i < cols.Length; i++)
            {
                ArenaShooterEnemy e = cols[i].gameObject.GetComponent<ArenaShooterEnemy>();
                if (e != null)
                {
                    e.GotShot();
                    Destroy(gameObject);
                    return;
                }
            }
            // Colliders without an enemy component still stop the bullet.
            if(cols.Length > 0)
            {
                Destroy(gameObject);
                return;
            }
          }
        else
        {
            // Enemy shots check the tilemap cell under them and vanish on any non-null Tile.
            Vector3Int position = system.targetCollision.WorldToCell(transform.position);
            if(system.targetCollision.GetTile<Tile>(position) != null)
            {
                Destroy(gameObject);
                return;
            }
            
            
        }

    }
}
