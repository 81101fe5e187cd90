/*
 * Moves a projectile each frame by its velocity and removes it once its lifetime runs out or it
 * leaves the camera view. Player shots also hit map tiles and enemies. Building tiles become
 * concrete and give 20 points, and crate tiles become grass and spawn an item. Both tile hits show
 * an explosion and play a sound. Start reads the parent Game and DragonShooterSystem, which Update
 * and CheckTile need.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class DragonShooterBullet : MonoBehaviour
{
    public Vector3 vel;
    Game game;
    DragonShooterSystem system;
    public float lifetime = 3;
    // Start is called before the first frame update
    void Start()
    {
        game = GetComponentInParent<Game>();
        system = GetComponentInParent<DragonShooterSystem>();
    }

    public bool fromPlayer = true;
    // Update is called once per frame
    void Update()
    {
        // The step is capped at 0.1 s so a long frame cannot jump the bullet past targets; a 0.5 s
        // hitch still moves it only vel*0.1 and takes 0.1 from lifetime.
        float dt = Mathf.Min(0.1f, Time.deltaTime);

        lifetime -= dt;
        transform.position += vel * dt;
        if (Utils.IsOutofScreen(game.cam, transform, 9, 6) || lifetime < 0) {
            Destroy(gameObject);
            return;
        }
        if (fromPlayer) {
            // The right probe runs only when the left one changed nothing, so at most one tile
            // changes per frame.
            if (!CheckTile(transform.position + new Vector3(-0.1f,0,0))) {
                CheckTile(transform.position + new Vector3(0.1f,0,0));
            }
            var collisions = Utils.FindCollisionsLayerMask(transform.position, new Vector2(0.25f, 0.25f), 576);
            // Destroy takes effect only after the frame's updates, so the break is what limits a
            // bullet to hitting one enemy.
            foreach (var o in collisions) {
                var enemy = o.gameObject.GetComponent<DragonShooterEnemy>();
                if (enemy != null) {
                    enemy.GotShot();
                    Destroy(gameObject);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Returns true only when the cell was replaced. It swaps in a new Tile rather than changing
    /// the sprite of the existing tile, which other cells may share.
    /// </summary>
    bool CheckTile(Vector3 pos) {
        var tile = system.target.GetTile<Tile>(system.target.WorldToCell(pos));
        if (tile != null) {
            if (system.buildings.Contains(tile.sprite)) {
                var copy = ScriptableObject.CreateInstance<Tile>();
                copy.sprite = system.concrete;
                system.target.SetTile(system.target.WorldToCell(pos), copy);
                var worldPos = system.target.GetCellCenterWorld(system.target.WorldToCell(pos));
                system.SpawnExplosion(worldPos);
                InputManager.Instance.AddScore(gameObject, 20);
                InputManager.PlayNoiseSFX(system.destroyObject);
                return true;
            } else if (system.crate == tile.sprite) {
                var copy = ScriptableObject.CreateInstance<Tile>();
                copy.sprite = system.grass;
                system.target.SetTile(system.target.WorldToCell(pos), copy);
                var worldPos = system.target.GetCellCenterWorld(system.target.WorldToCell(pos));
                system.SpawnExplosion(worldPos);
                system.SpawnItem(worldPos);

                InputManager.PlayNoiseSFX(system.destroyObject);
                return true;
            }
        }
        return false;
    }
}
