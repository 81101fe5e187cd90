/*
 * Models one floor or wall piece of a marble course whose surface height can vary across it. On
 * Start it snapshots its slope point positions and registers with the MarblesSystem. When
 * generateWall is set, it also clones itself onto layer 5 as a wall copy with the same height
 * offset. The system gives each piece a per-section height offset and calls GetHeight to
 * interpolate the height at a world point from four corner heights. Layer-5 copies also shift
 * vertically in HeightUpdated as the player's height changes, and WallBlock reports whether that
 * shift means they block.
 */
using UnityEngine;

public class MarbleFloor : MonoBehaviour
{
    public MarblesSystem sys;
    public PolygonCollider2D polyCollider;
    /// <summary>
    /// Heights at the slope points, in the same order as slopePoints; index 0 doubles as the flat
    /// height used when the counts differ.
    /// </summary>
    public float[] heightValues;
    public Transform[] slopePoints;

    /// <summary>
    /// World positions of slopePoints captured in Start; GetHeight compares its length with
    /// heightValues to choose between the interpolated and flat paths.
    /// </summary>
    public Vector3[] cachedPoints;

    public bool generateWall;

    /// <summary>
    /// Added to every height this piece reports; the system sets it per section so later sections
    /// sit at higher offsets.
    /// </summary>
    private float heightOffset;

    /// <summary>
    /// A non-zero value becomes the player's target slope velocity while standing on this floor.
    /// </summary>
    public Vector2 velAdd;

    /// <summary>
    /// Player height minus this wall's base height, written by HeightUpdated; only layer-5 copies
    /// ever set it.
    /// </summary>
    private float heightDifference;

    /// <summary>
    /// Position at Start; HeightUpdated offsets from this rather than from the current position.
    /// </summary>
    private Vector3 posCache;

    // Start is called before the first frame update
    void Start()
    {
        posCache = transform.position;

        if (slopePoints != null)
        {
            cachedPoints = new Vector3[slopePoints.Length];
            for (int i = 0; i < slopePoints.Length; i++)
            {
                cachedPoints[i] = slopePoints[i].position;
            }
        }

        // Registering triggers an immediate HeightUpdated with the player's current height.
        sys.RegisterMarbleFloor(this);
        if (generateWall)
        {
            Debug.Log("GEN WALL: " + transform.parent.name + " " + transform.name);
            // The clone's Start runs later, so clearing generateWall first stops it from cloning
            // again; heightOffset is a private unserialized field, so Instantiate does not carry
            // it over and it is set explicitly.
            GameObject newFloor = Instantiate(gameObject, transform.position, transform.rotation, transform.parent);
            newFloor.layer = 5;
            newFloor.GetComponent<MarbleFloor>().generateWall = false;
            newFloor.GetComponent<MarbleFloor>().SetHeightOffset(heightOffset);
        }
    }

    public void SetHeightOffset(float height)
    {
        heightOffset = height;
    }

    public float GetHeightValue()
    {
        return heightOffset + heightValues[0];
    }

    private void OnDestroy()
    {
        sys.UnregisterMarbleFloor(this);
    }

    public void HeightUpdated(float height)
    {
        // Only wall copies on layer 5 follow the player's height.
        if (gameObject.layer == 5)
        {
            // this is a wall
            height -= heightOffset;
            // Example: heightValues[0] = 1, offset 2, player height 5 gives height 3 and
            // difference 2, so the wall sits about 0.67 above its start position.
            transform.position = posCache + (height - heightValues[0]) * new Vector3(0.0f, 0.333333f, 0.0f);

            heightDifference = height - heightValues[0];
        }
    }

    /// <summary>
    /// Blocks only while the player is more than 0.8 below the wall's base height, as recorded by
    /// the last HeightUpdated.
    /// </summary>
    public bool WallBlock()
    {
        return heightDifference < -0.8f;
    }

    // Update is called once per frame
    void Update()
    {

    }

    /// <summary>
    /// Projects point onto the segment, clamped to its ends, and outputs its position along it as
    /// 0..1; e.g. point (1,5) on (0,0)-(4,0) gives (1,0) with ratio 0.25.
    /// </summary>
    private Vector2 GetClosestPoint(Vector2 point, Vector2 line_start, Vector2 line_end, out float ratio)
    {
        var line = line_end - line_start;
        var line_len = line.magnitude;
        line.Normalize();
        var v = point - line_start;
        var d = Vector2.Dot(v, line);
        d = Mathf.Clamp(d, 0f, line_len);
        ratio = d / line_len;
        return line_start + line * d;
    }

    /// <summary>
    /// With four heights, interpolates along edge p0-p1 and along edge p2-p3 at the points closest
    /// to pw, then between those two heights by where pw projects onto the segment joining the two
    /// closest points.
    /// </summary>
    public float GetHeight(Vector3 pw)
    {
        if (heightValues.Length == cachedPoints.Length)
        {
            Vector3 p0 = slopePoints[0].position;
            Vector3 p1 = slopePoints[1].position;
            Vector3 p2 = slopePoints[2].position;
            Vector3 p3 = slopePoints[3].position;

            float r1, r2, r3;

            var setA = GetClosestPoint((Vector2)pw, (Vector2)p0, (Vector2)p1, out r1);
            var h1 = Mathf.Lerp(heightValues[0], heightValues[1], r1);

            var setB = GetClosestPoint((Vector2)pw, (Vector2)p2, (Vector2)p3, out r2);
            var h2 = Mathf.Lerp(heightValues[2], heightValues[3], r2);

            GetClosestPoint((Vector2)pw, setA, setB, out r3);
            float f = Mathf.Lerp(h1, h2, r3) + heightOffset;
            return f;
        }
        // Otherwise the piece is treated as flat at its first height.
        return heightValues[0] + heightOffset;
    }
}
