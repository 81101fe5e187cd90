// Stand-in for Unity's Bounds and BoundsInt (the engine is not available here): only the members the game calls.
namespace UnityEngine
{
    public struct Bounds
    {
        private Vector3 m_Center;
        private Vector3 m_Extents;

        internal Bounds(Vector3 center, Vector3 size) { m_Center = center; m_Extents = size * 0.5f; }

        public Vector3 extents => m_Extents;
        internal Vector3 min => m_Center - m_Extents;
        internal Vector3 max => m_Center + m_Extents;

        /// <summary>
        /// Only x and y are tested, unlike Unity's Bounds, which also checks z; Intersects below
        /// does the same.
        /// </summary>
        internal bool Contains(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y;
        }

        internal bool Intersects(Bounds other)
        {
            Vector3 lo = min, hi = max, olo = other.min, ohi = other.max;
            return lo.x <= ohi.x && hi.x >= olo.x && lo.y <= ohi.y && hi.y >= olo.y;
        }

        /// <summary>
        /// z passes through unclamped, unlike in Unity.
        /// </summary>
        internal Vector3 ClosestPoint(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            return new Vector3(Mathf.Clamp(point.x, lo.x, hi.x), Mathf.Clamp(point.y, lo.y, hi.y), point.z);
        }
    }

    public struct BoundsInt
    {
        internal Vector3Int position;
        private Vector3Int m_Size;

        internal BoundsInt(Vector3Int position, Vector3Int size) { this.position = position; m_Size = size; }

        public Vector3Int size => m_Size;
        public Vector3Int min => position;
        public Vector3Int max => position + m_Size;
        public int xMin => position.x;
        public int yMin => position.y;
        public int xMax => position.x + m_Size.x;
        public int yMax { get => position.y + m_Size.y; set => m_Size.y = value - position.y; }
    }
}
