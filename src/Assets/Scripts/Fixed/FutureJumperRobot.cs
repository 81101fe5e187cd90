/*
 * Makes an enemy wander on the sys.target tilemap. While idle, it picks a random neighbouring
 * direction, and if that cell holds a tile other than the fall tile, it faces that way and glides
 * there over one second.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class FutureJumperRobot : FutureJumperEnemy
{
    public bool robot;

    public Sprite[] dirSpr;
    public SpriteRenderer ren;

    private Vector3Int[] dirs = new[] {
        new Vector3Int(0, 1, 0),
        new Vector3Int(-1, 0, 0),
        new Vector3Int(0, -1, 0),
        new Vector3Int(1, 0, 0),
        new Vector3Int(1, 1, 0),
    };

    private int state;
    private float timer;
    private Vector3Int pos;
    private Vector3Int dest;
    
    private void Start() {
        pos = sys.target.WorldToCell(transform.position);
    }

    private void Update() {
        if (!robot) return;

        if (isDead) {
            return;
        }

        if (state == 0) {
            // Each roll advances the shared sys.randIdx2 counter; dirSpr is indexed in the same
            // order as dirs.
            int idx = sys.game.GetRandInt(0, 4, sys.randIdx2++);
            var t = sys.target.GetTile<Tile>(pos + dirs[idx]);

            // A missing tile or the fall tile leaves state at 0, so a new direction is tried on
            // the next frame.
            if (t != null && t.sprite != sys.fallTile) {
                ren.sprite = dirSpr[idx];
                state = 1;
                dest = pos + dirs[idx];
                timer = 0;
            }
        }
        else {
            timer += Time.deltaTime;

            Vector3 p = sys.target.GetCellCenterWorld(pos);
            Vector3 d = sys.target.GetCellCenterWorld(dest);

            transform.position = Vector3.Lerp(p, d, timer);

            if (timer > 1) {
                pos = dest;
                state = 0;
            }
        }
    }
}
