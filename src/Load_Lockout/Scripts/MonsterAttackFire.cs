/*
 * A fire shot that flies along dir at speed, checking each frame first for overlapping crates or
 * tanks and then for the tile beneath it on sys.target. Crates explode and drop a fire upgrade or
 * a gem. Tanks are hurt. Tree (terrain[4]) and building tiles are swapped for destroyed sprites,
 * and the fire then sits on the cell burning for 1.5 seconds. Drop limits are shared through
 * MonsterAttackSystem fields: numFires, curFireItem and redGemGiven.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using UnityEngine.Animations;

public class MonsterAttackFire : MonoBehaviour
{
    public MonsterAttackSystem sys;
    int state = 0;//0) flying, 1) hit tree, 2) hit building
    float timer = 0.0f;
    public AudioClip destroyAudio;
    public AudioClip hitAudio;

    public float speed { get; set; } = 0.0f;
    public Vector3 dir { get; set; } = Vector3.zero;
    /// <summary>
    /// Lifetime in seconds. It only counts down while positive, so zero means the shot never
    /// expires on its own.
    /// </summary>
    public float time { get; set; } = 0.0f;

    // Use this for initialization
    void Start()
    {
        state = 0;
    }

    // Update is called once per frame
    void Update()
    {
        switch (state)
        {
            case 0:
                transform.position += dir * speed * Time.deltaTime;

                if (time > 0.0f)
                {
                    time -= Time.deltaTime;
                    if (time < 0.0f)
                    {
                        // Destroy takes effect at the end of the frame, so the collision and tile
                        // checks below still run this frame.
                        Destroy(gameObject);
                    }
                }
                Vector3Int coord = sys.target.WorldToCell(transform.position);
                // Null when the cell has no tile, which skips the burn branch.
                Tile tile = (Tile)sys.target.GetTile(coord);

                Collider2D[] col = Utils.FindCollisions(transform.position, new Vector2(0.1f, 0.1f), 9);
                if (col.Length > 0)
                {
                    Collider2D c = col[0];
                    if (c.gameObject.name.Contains("Crate"))
                    {
                        Utils.Spawn(sys.explosion, sys.transform, c.transform.position);
                        Destroy(gameObject);
                        Destroy(c.gameObject);

                        // i picks the drop below and is seeded from the cell coordinate.
                        int i = sys.game.GetRandInt(0, 20, Mathf.Abs(coord.x + coord.y));

                        // Fire upgrades come first and only while none is out: with numFires 0,
                        // i<=10 gives fireAddItem2; with numFires 1, i<=2 gives fireAddItem3.
                        // Otherwise i>=19 gives the single red gem per system, i>=10 a green gem,
                        // and anything lower a blue gem. Example: numFires 2, red already given,
                        // i=19 gives green.
                        if (sys.numFires == 0 && i <= 10 && sys.curFireItem == null)
                        {
                            sys.curFireItem = Utils.Spawn(sys.fireAddItem2, c.gameObject);
                            sys.curFireItemTimer = 0;
                        }
                        else if (sys.numFires == 1 && i <= 2 && sys.curFireItem == null)
                        {
                            sys.curFireItem = Utils.Spawn(sys.fireAddItem3, c.gameObject);
                            sys.curFireItemTimer = 0;
                        }
                        else if (i >= 19 && !sys.redGemGiven)
                        {
                            Utils.Spawn(sys.gemRed, c.gameObject);
                            sys.redGemGiven = true;
                        }
                        else if (i >= 10)
                        {
                            Utils.Spawn(sys.gemGreen, c.gameObject);
                        }
                        else
                        {
                            Utils.Spawn(sys.gemBlue, c.gameObject);
                        }

                        InputManager.PlayNoiseSFX(this.destroyAudio);
                    }
                    if (c.gameObject.name.Contains("Tank"))
                    {
                        c.transform.GetComponent<MonsterAttackTank>().Hurt();
                        Destroy(gameObject);
                    }
                }
                else if (tile != null)
                {
                    // Only tree and building tiles burn. Each one scores 50 and picks state 1 for
                    // a tree or 2 for a building.
                    if (tile.sprite == sys.terrain[4] || sys.buildings.Contains(tile.sprite))
                    {
                        InputManager.Instance.AddScore(gameObject, 50, true);
                        state = tile.sprite == sys.terrain[4] ? 1 : 2;
                        // Snaps to the cell centre, so the burning fire sits on the tile it hit.
                        // States 1 and 2 no longer move it.
                        transform.position = sys.target.GetCellCenterWorld(coord);
                        timer = 1.5f;
                        // A fresh Tile carrying the destroyed sprite replaces the hit tile. Its
                        // sprite no longer matches a tree or building, so the same cell can't burn
                        // twice.
                        Tile replacement = ScriptableObject.CreateInstance(typeof(Tile)) as Tile;
                        replacement.sprite = state == 1 ? sys.destroyedTree : sys.destroyedBuilding;
                        sys.target.SetTile(coord, replacement);
                        // A higher sorting order draws the fire in front of sprites with lower
                        // orders.
                        GetComponent<SpriteRenderer>().sortingOrder = 10;
                        InputManager.PlayNoiseSFX(this.hitAudio);
                    }
                }

                // A terrain[5] tile swallows the shot regardless of the checks above.
                if (tile != null && tile.sprite == sys.terrain[5])
                {
                    Destroy(gameObject);
                }
                break;
            case 1:
            case 2:
                timer -= Time.deltaTime;
                if(timer <= 0.0f)
                {
                    Destroy(gameObject);
                    // Destroy is deferred, so gameObject is still valid as the spawn point. Only
                    // buildings can drop a gem here: i>=19 gives green, 15 to 18 gives blue, and
                    // lower values give nothing.
                    if(state == 2)
                    {
                        Vector3Int gemCoord = sys.target.WorldToCell(transform.position);
                        int i = sys.game.GetRandInt(0, 20, Mathf.Abs(gemCoord.x + gemCoord.y));
                        if (i >= 19)
                        {
                            Utils.Spawn(sys.gemGreen, gameObject);
                        }
                        else if (i >= 15)
                        {
                            Utils.Spawn(sys.gemBlue, gameObject);
                        }
                    }
                }
                break;
        }
    }
}
