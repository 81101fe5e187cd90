using UnityEngine;
using UnityEngine.Tilemaps;

// Now and then lays a rare bonus map onto the source map a level is cut from, by the game's own random numbers.
public class TilemapRareBonusGen : MonoBehaviour
{
    public Tilemap target;
    public Tilemap[] bonusMaps;
    public int chance = 10;

    public void Generate(Game game)
    {
        if (bonusMaps.Length == 0 || game.GetRandInt(0, chance) != 0)
            return;
        Utils.CopyTilemap(bonusMaps[game.GetRandInt(0, bonusMaps.Length)], target, null, null);
    }
}
