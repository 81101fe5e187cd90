using UnityEngine;
using UnityEngine.Tilemaps;

// Lays the tiles of the current gameplay level's difficulty onto the source map a level is cut from.
public class TilemapDifficultyGen : MonoBehaviour
{
    public Tilemap target;
    public Tilemap[] difficultyMaps;

    public void Generate()
    {
        if (difficultyMaps.Length == 0)
            return;
        int level = Mathf.Clamp(InputManager.Instance.GetGameplaylevelIndex(), 0, 20);
        Utils.CopyTilemap(difficultyMaps[level * (difficultyMaps.Length - 1) / 20], target, null, null);
    }
}
