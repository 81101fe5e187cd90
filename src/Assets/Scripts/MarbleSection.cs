/*
 * Aligns a tilemap section with the previous one using the two cells that hold the separation
 * sprite, each taken as its cell centre lowered by a third of a unit. SetStartPos moves the
 * section vertically so its first marker meets the given position and returns the second marker;
 * GetEndPos returns that marker without moving anything.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class MarbleSection : MonoBehaviour
{
    public MarblesSystem sys;
    public Tilemap mainTilemap;

    public float sectionHeight;

    public Vector3 SetStartPos(Vector3 pos)
    {
        Vector3 newPos = transform.position;
        var points = Utils.FindSprites(mainTilemap, sys.separation);
        Vector3 cellPos = mainTilemap.GetCellCenterWorld(new Vector3Int(points[0].x, points[0].y)) + new Vector3(0.0f, -0.33333f, 0.0f);
        // Only y changes; x stays at the section's own position.
        newPos.y += (pos - cellPos).y;
        transform.position = newPos;
        return mainTilemap.GetCellCenterWorld(new Vector3Int(points[1].x, points[1].y)) + new Vector3(0.0f, -0.33333f, 0.0f);
    }

    public Vector3 GetEndPos()
    {
        var points = Utils.FindSprites(mainTilemap, sys.separation);
        Vector3 cellPos = mainTilemap.GetCellCenterWorld(new Vector3Int(points[1].x, points[1].y)) + new Vector3(0.0f, -0.33333f, 0.0f);
        return cellPos;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
