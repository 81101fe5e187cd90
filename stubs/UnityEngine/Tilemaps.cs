// Stand-in for Unity's GridLayout and Tilemaps (the engine is not available here): only the members the game calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps tiles per cell in a dictionary, maps cells to world points through the transform and
    /// cell size, and turns occupied cells into collider boxes.
    /// </summary>
    public class GridLayout : Behaviour
    {
        public Vector3 cellSize { get; set; } = new Vector3(1f, 1f, 0f);

        /// <summary>
        /// Rectangular only, with no gap, unlike Unity's GridLayout, which also applies cellGap and
        /// hexagonal or isometric layouts.
        /// </summary>
        internal Vector3 CellToLocal(float x, float y, float z) => new Vector3(x * cellSize.x, y * cellSize.y, z * cellSize.z);

        public Vector3 CellToWorld(Vector3Int cellPosition) => transform.TransformPoint(CellToLocal(cellPosition.x, cellPosition.y, cellPosition.z));

        // The small tolerance keeps a cell's own corner (CellToWorld) in that cell despite float rounding.
        public Vector3Int WorldToCell(Vector3 worldPosition)
        {
            Vector3 p = transform.InverseTransformPoint(worldPosition);
            Vector3 s = cellSize;
            return new Vector3Int(Cell(p.x, s.x), Cell(p.y, s.y), Cell(p.z, s.z));
        }

        static int Cell(float v, float size) => size == 0f ? 0 : (int)Math.Floor((double)v / size + 1e-5);
    }
}

namespace UnityEngine.Tilemaps
{
    public abstract class TileBase : ScriptableObject { }

    public class Tile : TileBase
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public Matrix4x4 transform { get; set; } = Tilemap.identity;
        public TileFlags flags { get; set; }
    }

    [Flags]
    public enum TileFlags { LockTransform = 2 }

    public class Tilemap : GridLayout
    {
        internal static readonly Matrix4x4 identity = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);

        internal Dictionary<Vector3Int, TileBase> cells = new Dictionary<Vector3Int, TileBase>();
        bool hasBounds;
        Vector3Int boundsMin, boundsMax;

        public Color color { get; set; } = Color.white;

        // Grows with every tile set since the last ClearAllTiles; removing a tile does not shrink it.
        public BoundsInt cellBounds => hasBounds ? new BoundsInt(boundsMin, boundsMax - boundsMin) : default;

        public TileBase GetTile(Vector3Int position) => cells.TryGetValue(position, out TileBase tile) ? tile : null;

        public T GetTile<T>(Vector3Int position) where T : TileBase => GetTile(position) as T;

        public void SetTile(Vector3Int position, TileBase tile)
        {
            if (tile == null)
            {
                cells.Remove(position);
                return;
            }
            cells[position] = tile;
            Vector3Int end = position + new Vector3Int(1, 1, 1);
            if (!hasBounds)
            {
                boundsMin = position;
                boundsMax = end;
                hasBounds = true;
                return;
            }
            boundsMin = new Vector3Int(Math.Min(boundsMin.x, position.x), Math.Min(boundsMin.y, position.y), Math.Min(boundsMin.z, position.z));
            boundsMax = new Vector3Int(Math.Max(boundsMax.x, end.x), Math.Max(boundsMax.y, end.y), Math.Max(boundsMax.z, end.z));
        }

        public void ClearAllTiles()
        {
            cells.Clear();
            hasBounds = false;
        }

        public Vector3 GetCellCenterWorld(Vector3Int position) =>
            transform.TransformPoint(CellToLocal(position.x + 0.5f, position.y + 0.5f, position.z));

        public Matrix4x4 GetTransformMatrix(Vector3Int position) => GetTile(position) is Tile tile ? tile.transform : identity;

        /// <summary>
        /// Both refresh calls are empty here; in Unity they update the tiles' rendered data.
        /// </summary>
        public void RefreshAllTiles() { }

        public void RefreshTile(Vector3Int position) { }
    }

    // The collider a scene gives a tilemap: every cell that holds a tile with a sprite is a box of the cell's size.
    public class TilemapCollider2D : Collider2D
    {
        internal override IEnumerable<Bounds> shapes => Boxes(GetComponent<Tilemap>().cells.Keys);

        internal override IEnumerable<Bounds> ShapesNear(Bounds area) => Boxes(Near(area));

        IEnumerable<Vector3Int> Near(Bounds area)
        {
            var map = GetComponent<Tilemap>();
            Vector3Int a = map.WorldToCell(area.min), b = map.WorldToCell(area.max);
            for (int x = Math.Min(a.x, b.x) - 1; x <= Math.Max(a.x, b.x) + 1; x++)
                for (int y = Math.Min(a.y, b.y) - 1; y <= Math.Max(a.y, b.y) + 1; y++)
                    yield return new Vector3Int(x, y, 0);
        }

        IEnumerable<Bounds> Boxes(IEnumerable<Vector3Int> cells)
        {
            var map = GetComponent<Tilemap>();
            Vector3 size = Scaled(map.cellSize);
            foreach (Vector3Int cell in cells)
                if (map.GetTile(cell) is TileBase t && !(t is Tile tile && tile.sprite == null))
                    yield return new Bounds(map.GetCellCenterWorld(cell), size);
        }
    }
}
