/*
 * Static helpers shared by gameplay code: they shuffle arrays, test positions against the camera
 * view, detect button presses, run box overlaps and multi-ray probes around a BoxCollider2D, spawn
 * prefabs (one, chosen at random, or weighted per grid cell), assemble levels from tilemaps, draw
 * text as tiles, and step small timers and sprite animations. The tilemap routines work as a
 * pipeline. BreakupTilemapH or BreakupTilemapVUp split a source map into SectionData ranges at
 * separator sprites. CopyTilemapH/CopyTilemapV then copy one section to a target map at an offset,
 * and the ReplaceObjects family turns marker tiles in the same range into prefab instances, all
 * filtered through Reject. The class keeps no static state: button flags, flash timers and
 * animation progress live in objects the caller owns and passes in.
 */
using System.Collections.Generic;
using UnityEngine;
using Tilemaps = UnityEngine.Tilemaps;

public static class Utils
{
    /// <summary>
    /// Shuffles the array in place. Each slot i is swapped with a random slot from i to the end;
    /// Random.Range with int arguments excludes its maximum, so dest stays a valid index. Every
    /// ordering is equally likely, and an empty array is left untouched.
    /// </summary>
    public static void Jumble<T>(T[] ints)
    {
        for (int i = 0; i < ints.Length; i++)
        {
            T tmp = ints[i];
            int dest = Random.Range(i, ints.Length);
            ints[i] = ints[dest];
            ints[dest] = tmp;
        }
    }

    /// <summary>
    /// Returns true when the transform lies outside an axis-aligned box centred on the camera's
    /// position, with half-width xDist and half-height yDist in world units. The camera's actual
    /// view size plays no part. Example: with the camera at x = 0 and the default 9, an object at x
    /// = -9.5 counts as off screen, while one at x = 9 does not, because the comparisons are
    /// strict.
    /// </summary>
    public static bool IsOutofScreen(Camera cam, Transform t,float xDist = 9f,float yDist = 6f)
    {
        if (t.position.x < cam.transform.position.x - xDist)
        {
            return true;
        }
        if (t.position.x > cam.transform.position.x + xDist)
        {
            return true;
        }
        if (t.position.y < cam.transform.position.y - yDist)
        {
            return true;
        }
        if (t.position.y > cam.transform.position.y + yDist)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Edge detector that returns true only on the first call after the button goes down. The
    /// caller owns held and must pass the same variable every frame. Release is noticed only while
    /// the method is being called, so calls must continue even when the result is ignored.
    /// </summary>
    public static bool ButtonPressedThisFrame(int playerNo,ref bool held)
    {
        if (InputManager.Instance.GetButton(playerNo))
        {
            // While the button stays down, held is already true, so later calls fall through and
            // return false.
            if (held == false)
            {
                held = true;
                return true;
            }
        }
        else
        {
            held = false;
        }
        return false;
    }

    /// <summary>
    /// Takes a single layer index rather than a mask. For example, layer 8 becomes the mask 1
    /// &lt;&lt; 8 = 256. The box is axis-aligned (angle 0) and centred on pos.
    /// </summary>
    public static Collider2D[] FindCollisions(Vector3 pos,Vector2 size,int layer)
    {
        Collider2D[] ret = Physics2D.OverlapBoxAll(pos, size, 0f, 1 << layer);
        return ret;
    }
    /// <summary>
    /// Same query, but the caller supplies a ready-made mask, so several layers can be combined.
    /// </summary>
    public static Collider2D[] FindCollisionsLayerMask(Vector3 pos, Vector2 size, int layerMask)
    {
        Collider2D[] ret = Physics2D.OverlapBoxAll(pos, size, 0f, layerMask);
        return ret;
    }

    /// <summary>
    /// Instantiates obj at the source's position as a sibling of source under the same parent. The
    /// clone's name is reset to the template's name so it carries no "(Clone)" suffix, and it is
    /// activated so that inactive template objects can be used.
    /// </summary>
    public static GameObject Spawn(GameObject obj, GameObject source)
    {
        GameObject ret = Object.Instantiate(obj, source.transform.position, Quaternion.identity,source.transform.parent);
        ret.name = obj.name;
        ret.SetActive(true);
        return ret;
    }
    /// <summary>
    /// Places the clone at pos under parent, using the parent's rotation rather than the
    /// template's.
    /// </summary>
    public static GameObject Spawn(GameObject obj, Transform parent,Vector3 pos)
    {
        GameObject ret = Object.Instantiate(obj,pos,parent.transform.rotation, parent);
        ret.name = obj.name;
        ret.SetActive(true);
        return ret;
    }
    /// <summary>
    /// Chooses one template uniformly at random; the int overload of Random.Range keeps sel in
    /// 0..Length-1. An empty array has no valid index. The chosen index is logged each call.
    /// </summary>
    public static GameObject Spawn(GameObject[] obj, GameObject source)
    {
        int sel = UnityEngine.Random.Range(0, obj.Length);
        Debug.Log(sel);
        return Spawn(obj[sel], source);
    }

    /// <summary>
    /// Pairs one prefab with its spawn weight for the grid spawner below.
    /// </summary>
    [System.Serializable]
    public class SpawnObjects
    {
        public GameObject obj;
        public float weight;
    }

    /// <summary>
    /// Inclusive cell range for the grid spawner: both xMin..xMax and yMin..yMax are visited.
    /// </summary>
    [System.Serializable]
    public class RectBounds
    {
        public int xMin;
        public int xMax;
        public int yMin;
        public int yMax;
    }

   /// <summary>
   /// Rolls once per cell of rect, and at most one prefab spawns per cell. Weights are treated as
   /// absolute per-cell chances: a cell stays empty when the roll is not below the sum of weights.
   /// Example: weights 0.1 and 0.2 give totalWeight 0.3. A roll of 0.25 passes the first running
   /// total 0.1, lands under 0.3 and spawns the second prefab; a roll of 0.5 spawns nothing. The
   /// object's position is the cell index times tileSize, plus offset and spawnOrigin.
   /// </summary>
   public static void Spawn(Game game,Transform spawnParent,Vector3 tileSize,SpawnObjects[] spawns,Vector3 spawnOrigin,RectBounds rect, Vector3 offset)
   {
        float totalWeight = 0f;
        for (int i = 0; i < spawns.Length; i++)
        {
            totalWeight += spawns[i].weight;
        }
        for (int x = rect.xMin; x <= rect.xMax; x++)
        {
            for (int y = rect.yMin; y <= rect.yMax; y++)
            {
                float weight = game.GetRandFloat(0f, 1f);
                // Rejecting the roll here avoids walking the list when no entry can match.
                if (weight < totalWeight)
                {
                    float tw = 0f;
                    for (int k = 0; k < spawns.Length; k++)
                    {
                        tw += spawns[k].weight;
                        if (weight < tw)
                        {
                            //spawn
                            GameObject obj = Object.Instantiate(spawns[k].obj, spawnParent);
                            obj.SetActive(true);
                            // Position is set after Instantiate, so any local position under
                            // spawnParent is overwritten by this world position.
                            obj.transform.position = new Vector3(x * tileSize.x, y * tileSize.y, 0);
                            obj.transform.position += offset+spawnOrigin;
                            break;
                        }
                    }
                }
            }
        }
   }

    /// <summary>
    /// Returns true when a probe ray finds something closer than the collider edge itself.
    /// GetRaycast measures distances from the edge, so a negative result means an obstacle already
    /// overlaps, or sits within 0.1 units behind, the edge facing dir.
    /// </summary>
    public static bool HasObstacle(Vector3 dir,Transform t, BoxCollider2D coll, int layerMask,int iterations = 2)
    {
        Vector3[] posArr = new Vector3[iterations];
        Vector3 perp;
        // Rotating dir by 90 degrees about z gives the direction along the edge. For dir =
        // (1,0,0), perp = (0,1,0), so the samples spread vertically along the right edge.
        perp = Quaternion.Euler(0, 0, 90) * dir;
        for (int i = 0; i < iterations; i++)
        {

            // Moves from the transform's position to the middle of the edge facing dir by scaling
            // the extents per axis. Example: with extents (0.5, 1) and dir = right, this adds
            // (0.5, 0).
            posArr[i] = t.position + new Vector3(coll.bounds.extents.x * dir.x, coll.bounds.extents.y * dir.y, 0);
            // Spreads the samples evenly from +90% to -90% of the edge's half length. Stopping
            // short of the corners keeps the rays off the perpendicular faces. With two iterations
            // and the example above, the points are offset by (0, 0.9) and (0, -0.9); a third
            // sample would sit at the edge's centre.
            posArr[i] += Vector3.Lerp(new Vector3(coll.bounds.extents.x * perp.x * 0.9f, coll.bounds.extents.y * perp.y * 0.9f, 0f), new Vector3(-coll.bounds.extents.x * perp.x * 0.9f, -coll.bounds.extents.y * perp.y * 0.9f, 0f), ((float)i) / (iterations - 1));
        }
        return GetRaycast(posArr, dir, layerMask) < 0f;

    }
    /// <summary>
    /// Returns the shortest distance from the collider's edge facing dir to anything on layerMask.
    /// It uses the same edge sampling as HasObstacle and returns GetRaycast's value directly: 10
    /// means no hit within the 2-unit rays, and negative means overlap.
    /// </summary>
    public static float GetDist(Vector3 dir, Transform t, BoxCollider2D coll, int layerMask, int iterations = 2)
    {
        Vector3[] posArr = new Vector3[iterations];
        Vector3 perp;
        perp = Quaternion.Euler(0, 0, 90) * dir;
        for (int i = 0; i < iterations; i++)
        {

            posArr[i] = t.position + new Vector3(coll.bounds.extents.x * dir.x, coll.bounds.extents.y * dir.y, 0);
            posArr[i] += Vector3.Lerp(new Vector3(coll.bounds.extents.x * perp.x * 0.9f, coll.bounds.extents.y * perp.y * 0.9f, 0f), new Vector3(-coll.bounds.extents.x * perp.x * 0.9f, -coll.bounds.extents.y * perp.y * 0.9f, 0f), ((float)i) / (iterations - 1));
        }
        return GetRaycast(posArr, dir, layerMask);

    }
    /// <summary>
    /// Works like GetDist but also appends every hit point to points. The list is only added to,
    /// never cleared or replaced, so the caller must reset it between probes if needed.
    /// </summary>
    public static float GetDistGetPoints(Vector3 dir, Transform t, BoxCollider2D coll, ref List<Vector3> points, int layerMask, int iterations = 2)
    {
        Vector3[] posArr = new Vector3[iterations];
        Vector3 perp;
        perp = Quaternion.Euler(0, 0, 90) * dir;
        for (int i = 0; i < iterations; i++)
        {

            posArr[i] = t.position + new Vector3(coll.bounds.extents.x * dir.x, coll.bounds.extents.y * dir.y, 0);
            posArr[i] += Vector3.Lerp(new Vector3(coll.bounds.extents.x * perp.x * 0.9f, coll.bounds.extents.y * perp.y * 0.9f, 0f), new Vector3(-coll.bounds.extents.x * perp.x * 0.9f, -coll.bounds.extents.y * perp.y * 0.9f, 0f), ((float)i) / (iterations - 1));
        }
        return GetRaycastGetPoints(posArr, dir, layerMask,ref points);
    }

    /// <summary>
    /// Variant of GetDist in which every sample point is also shifted by offset. This lets the
    /// caller probe from a position other than the transform's current one, for example where it
    /// will be next step.
    /// </summary>
    public static float GetDist(Vector3 dir, Transform t, BoxCollider2D coll, int layerMask, Vector3 offset,int iterations = 2)
    {
        Vector3[] posArr = new Vector3[iterations];
        Vector3 perp;
        perp = Quaternion.Euler(0, 0, 90) * dir;
        for (int i = 0; i < iterations; i++)
        {

            posArr[i] = t.position + new Vector3(coll.bounds.extents.x * dir.x, coll.bounds.extents.y * dir.y, 0)+ offset;
            posArr[i] += Vector3.Lerp(new Vector3(coll.bounds.extents.x * perp.x * 0.9f, coll.bounds.extents.y * perp.y * 0.9f, 0f), new Vector3(-coll.bounds.extents.x * perp.x * 0.9f, -coll.bounds.extents.y * perp.y * 0.9f, 0f), ((float)i) / (iterations - 1));
        }
        return GetRaycast(posArr, dir, layerMask);

    }
    /// <summary>
    /// Casts a 2-unit ray along dir from each point, started rayOffset units behind it, and keeps
    /// the nearest hit distance minus rayOffset. The result is therefore measured from the sample
    /// points and can drop to -0.1 for something touching the start. Example: a wall 0.3 beyond the
    /// edge is hit at distance 0.4 and reported as 0.3. The starting value 10 is longer than any
    /// ray, so it means no hit. All hits along each ray are considered, not only the first.
    /// </summary>
    public static float GetRaycast(Vector3[] pos, Vector3 dir, int layerMask)
    {
        float minDist = 10f;
        float rayOffset = 0.1f;
        for (int i = 0; i < pos.Length; i++)
        {
            RaycastHit2D[] hits = Physics2D.RaycastAll(pos[i] - dir * rayOffset, dir, 2f, layerMask);
            for (int j = 0; j < hits.Length; j++)
            {
                minDist = Mathf.Min(minDist, hits[j].distance - rayOffset);
            }
        }

        return minDist;
    }

    /// <summary>
    /// Same distance search as GetRaycast; it additionally records each hit point into pts, in ray
    /// order then hit order.
    /// </summary>
    public static float GetRaycastGetPoints(Vector3[] pos, Vector3 dir, int layerMask, ref List<Vector3> pts)
    {
        float minDist = 10f;
        float rayOffset = 0.1f;
        for (int i = 0; i < pos.Length; i++)
        {
            RaycastHit2D[] hits = Physics2D.RaycastAll(pos[i] - dir * rayOffset, dir, 2f, layerMask);
            for (int j = 0; j < hits.Length; j++)
            {
                minDist = Mathf.Min(minDist, hits[j].distance - rayOffset);
                pts.Add(hits[j].point);
            }
        }

        return minDist;
    }

   /// <summary>
   /// Collects into the caller's hits buffer every hit that lies at or behind the collider's edge
   /// facing dir, meaning anything overlapping or exactly touching that edge. numHits is zeroed
   /// first and ends as the count of filled slots. Entries past numHits keep whatever they held
   /// before.
   /// </summary>
   public static void GetCollisions(Vector3 dir, Transform t, BoxCollider2D coll, int layerMask, RaycastHit2D[] hits, out int numHits, int iterations = 2)
    {
        numHits = 0;
        Vector3[] posArr = new Vector3[iterations];
        Vector3 perp;
        perp = Quaternion.Euler(0, 0, 90) * dir;
        for (int i = 0; i < iterations; i++)
        {

            posArr[i] = t.position + new Vector3(coll.bounds.extents.x * dir.x, coll.bounds.extents.y * dir.y, 0);
            posArr[i] += Vector3.Lerp(new Vector3(coll.bounds.extents.x * perp.x * 0.9f, coll.bounds.extents.y * perp.y * 0.9f, 0f), new Vector3(-coll.bounds.extents.x * perp.x * 0.9f, -coll.bounds.extents.y * perp.y * 0.9f, 0f), ((float)i) / (iterations - 1));
        }
        GetRaycastCollisions(posArr, dir, layerMask, hits,ref numHits);
    }

    /// <summary>
    /// Appends to hits starting at the incoming numHits and stops filling once the buffer is full;
    /// extra hits are dropped silently. Only hits with an edge distance of 0 or less are kept. A
    /// single collider crossed by several sample rays is stored once per ray.
    /// </summary>
    public static void GetRaycastCollisions(Vector3[] pos, Vector3 dir, int layerMask, RaycastHit2D[] hits, ref int numHits)
    {
        float rayOffset = 0.1f;
        for (int i = 0; i < pos.Length; i++)
        {
            RaycastHit2D[] hits2 = Physics2D.RaycastAll(pos[i] - dir * rayOffset, dir, 2f, layerMask);
            for (int j = 0; j < hits2.Length; j++)
            {
                if ((hits2[j].distance - rayOffset) <= 0f && numHits < hits.Length)
                {
                    hits[numHits++] = hits2[j];
                }
            }
        }
    }

    /// <summary>
    /// Creates numParticles separate GameObjects, each with a SpriteRenderer and a Floater. Each
    /// gets the same sprite, downward acceleration of 18, a 2-second lifetime and a random launch
    /// velocity: x in -4..4 and y in -2..6. The y range is biased upward.
    /// </summary>
    public static void SpawnParticles(Sprite spr,Transform parent,Vector3 pos,int numParticles,int sortOrder = 10)
    {
        for (int i = 0; i < numParticles; i++)
        {
            GameObject go = new GameObject("Particle");
            // Parent is assigned before the world position, so the particle ends at pos regardless
            // of the parent's transform.
            go.transform.parent = parent;
            go.transform.position = pos;
            SpriteRenderer ren = go.AddComponent<SpriteRenderer>();
            ren.sprite = spr;
            ren.sortingOrder = sortOrder;
            Floater floater = go.AddComponent<Floater>();
            floater.ren = ren;
            floater.acceleration = new Vector3(0f, -18f, 0f);
            floater.velocity = new Vector3(Random.Range(-4f, 4f),Random.Range(-2f,6f), 0f);

            floater.lifetime = 2f;

        }
    }

    /// <summary>
    /// One horizontal or vertical slice of a tilemap. min and max bound the slice on the split
    /// axis, and copy loops treat max as exclusive. containsData flags which existCheck sprites
    /// were seen in the slice; it is null when no check list is given. startY records the map's
    /// lower y bound.
    /// </summary>
    public class SectionData
    {
        public int min;
        public int max;
        public bool[] containsData;
        public int startY;
    }
    /// <summary>
    /// Splits the map into column ranges, scanning left to right and bottom to top within each
    /// column. The first occupied column begins the first section and is reported in actualStartX.
    /// Each separator tile closes the current section, with max set to the separator's column, so
    /// exclusive copy loops leave that column out. A final section up to the last occupied column
    /// is added if it spans more than one column. Example: tiles in columns 3..10 with a separator
    /// at 6 give {3, 6} and {7, 11}, which copy columns 3..5 and 7..10.
    /// </summary>
    public static List<SectionData> BreakupTilemapH(Tilemaps.Tilemap sourceMap, Sprite separator,out int actualStartX,Sprite[] existCheck = null)
    {
        List<SectionData> ret = new List<SectionData>();
        int minX = sourceMap.cellBounds.xMin;
        int maxX = sourceMap.cellBounds.xMax;
        int YMin = sourceMap.cellBounds.yMin;
        int YMax = sourceMap.cellBounds.yMax;
        //start of the section
        int cellXMin = minX;
        //last x in the section
        int cellTrueMax = minX;
        actualStartX = minX;
        bool beginning = true;
        bool[] containsData = null;
        if (existCheck != null)
            containsData = new bool[existCheck.Length];
        for (int x = minX; x <= maxX; x++)
        {
            for (int y = YMin; y <= YMax; y++)
            {
                Tilemaps.Tile tile = sourceMap.GetTile<Tilemaps.Tile>(new Vector3Int(x, y, 0));
                if (tile != null)
                {
                    if (beginning)
                    {
                        cellXMin = x;
                        actualStartX = x;
                        beginning = false;
                    }
                    cellTrueMax = x;
                    //separator object found
                    if (tile.sprite == separator)
                    {
                        SectionData section = new SectionData();
                        section.min =cellXMin;
                        section.max = x;
                        section.containsData = containsData;
                        section.startY = YMin;
                        ret.Add(section);
                        // The next section begins just after the separator column.
                        cellXMin = x + 1;
                        if (existCheck != null)
                            containsData = new bool[existCheck.Length];
                    }
                    if (existCheck != null)
                    {
                        for (int i = 0; i < existCheck.Length; i++)
                        {
                            if (tile.sprite == existCheck[i])
                                containsData[i] = true;
                        }
                    }
                }
            }
        }
        // A separator in the last occupied column leaves cellXMin beyond cellTrueMax, so no empty
        // trailing section is added.
        if (cellXMin < cellTrueMax)
        {
            SectionData section = new SectionData();
            section.min = cellXMin;
            // The final section gets an exclusive max of one past the last occupied column, unlike
            // separator-closed sections, whose max is the separator column itself.
            section.max = cellTrueMax+1;
            section.containsData = containsData;
            section.startY = YMin;
            ret.Add(section);
        }
        return ret;
    }
    /// <summary>
    /// Maps a marker sprite found on an object tilemap to the prefab that should be spawned in its
    /// place.
    /// </summary>
    [System.Serializable]
    public class ObjectReplace
    {
        public UnityEngine.Sprite sprite;
        public GameObject obj;
    }
    /// <summary>
    /// Like ObjectReplace, but also names the sprite of a new tile to put in the marker's cell.
    /// </summary>
    [System.Serializable]
    public class ObjectAndTileReplace
    {
        public UnityEngine.Sprite sprite;
        public UnityEngine.Sprite newTileSprite;
        public GameObject obj;
    }
    /// <summary>
    /// Decides whether a tile is skipped during copying. A non-empty include list takes precedence:
    /// only sprites in it pass, and exclude is then ignored. Otherwise the tile is rejected only if
    /// its sprite is in a non-empty exclude list. When both lists are null or empty, nothing is
    /// rejected.
    /// </summary>
    public static bool Reject(Tilemaps.Tile tile, List<UnityEngine.Sprite> include, List<UnityEngine.Sprite> exclude)
    {
        if (include != null && include.Count > 0)
        {
            if (include.Contains(tile.sprite))
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        else if (exclude != null && exclude.Count > 0)
        {
            if (exclude.Contains(tile.sprite))
                return true;
        }
        return false;
    }
    /// <summary>
    /// Copies one section's columns [min, max) across every row of the source bounds into
    /// targetMap. The section's first column lands at x and the source's lower y bound lands at y.
    /// Example: section min 7 with x = 20 sends source column 9 to target column 22. The target's
    /// existing tiles outside the copied cells are left alone.
    /// </summary>
    public static void CopyTilemapH(Tilemaps.Tilemap sourceMap, List<SectionData> sectionData, int sectionIdx, Tilemaps.Tilemap targetMap, int x, int y, List<Sprite> include, List<Sprite> exclude, bool setTileRotation = false)
    {
        int YMin = sourceMap.cellBounds.yMin;
        int YMax = sourceMap.cellBounds.yMax;

        SectionData section = sectionData[sectionIdx];

        for (int srcX = section.min; srcX < section.max; srcX++)
        {
            for (int srcY = YMin; srcY <= YMax; srcY++)
            {
                Tilemaps.Tile tile = sourceMap.GetTile<Tilemaps.Tile>(new Vector3Int(srcX, srcY, 0));
                if (tile!= null && !Reject(tile, include, exclude))
                {
                    Vector3Int newPos = new Vector3Int(srcX - section.min + x, srcY - YMin + y, 0);
                    // The tile asset is cloned before its transform is set, so the cell's rotation
                    // or flip does not change the shared source asset or other cells that use it.
                    if (setTileRotation)
                    {
                        Matrix4x4 mat = sourceMap.GetTransformMatrix(new Vector3Int(srcX, srcY, 0));
                        tile = Object.Instantiate(tile);
                        tile.transform = mat;
                    }

                    targetMap.SetTile(newPos, tile);
                }

            }
        }
        // Refreshes the target once after all writes rather than once per tile.
        targetMap.RefreshAllTiles();
    }
    /// <summary>
    /// For one horizontal section, spawns a prefab for every accepted tile whose sprite matches an
    /// objr entry. Each prefab is placed at the centre of the corresponding destination cell, using
    /// the same offset mapping as CopyTilemapH. Tiles are not copied here. If several entries share
    /// a sprite, each of them spawns. The spawned objects are returned so the caller can track
    /// them.
    /// </summary>
    public static List<GameObject> ReplaceObjects(Tilemaps.Tilemap objectMap, Tilemaps.Tilemap targetObjectMap, List<SectionData> sectionData,int sectionIdx, ObjectReplace[] objr, int x, int y, Transform objectParent, List<Sprite> include, List<Sprite> exclude = null)
    {
        List<GameObject> ret = new List<GameObject>();
        int YMin = objectMap.cellBounds.yMin;
        int YMax = objectMap.cellBounds.yMax;
        SectionData section = sectionData[sectionIdx];

        for (int srcX = section.min; srcX < section.max; srcX++)
        {
            for (int srcY = YMin; srcY <= YMax; srcY++)
            {
                Tilemaps.Tile tile = objectMap.GetTile<Tilemaps.Tile>(new Vector3Int(srcX, srcY, 0));
                if (tile != null && !Reject(tile, include, exclude))
                {
                    Sprite tileSprite = tile.sprite;

                    //output pos to be used for both tilemap and object
                    Vector3Int newPos = new Vector3Int(srcX - section.min + x, srcY - YMin + y, 0);

                    for (int i = 0; i < objr.Length; i++)
                    {

                        if (objr[i].sprite == tileSprite)
                        {
                            Vector3 worldPos = targetObjectMap.CellToWorld(newPos);
                            // CellToWorld gives the cell's corner; adding half the cell size
                            // centres the object in the cell.
                            worldPos += new Vector3(targetObjectMap.cellSize.x / 2f, targetObjectMap.cellSize.y / 2f, 0f);
                            GameObject g = GameObject.Instantiate(objr[i].obj, worldPos, Quaternion.identity, objectParent);
                            g.SetActive(true);
                            ret.Add(g);
                        }
                    }

                }
            }
        }

        return ret;
    }
    /// <summary>
    /// Whole-map variant without sections or offsets. Cells keep their source coordinates, and
    /// refMap converts them to world positions, so objectMap and refMap are expected to share a
    /// cell layout.
    /// </summary>
    public static List<GameObject> ReplaceObjects(Tilemaps.Tilemap objectMap, Tilemaps.Tilemap refMap, ObjectReplace[] objr, Transform objectParent, List<Sprite> include, List<Sprite> exclude = null)
    {
        List<GameObject> ret = new List<GameObject>();
        int YMin = objectMap.cellBounds.yMin;
        int YMax = objectMap.cellBounds.yMax;
        int XMin = objectMap.cellBounds.xMin;
        int XMax = objectMap.cellBounds.xMax;

        for (int srcX = XMin; srcX < XMax; srcX++)
        {
            for (int srcY = YMin; srcY <= YMax; srcY++)
            {
                Tilemaps.Tile tile = objectMap.GetTile<Tilemaps.Tile>(new Vector3Int(srcX, srcY, 0));
                if (tile != null && !Reject(tile, include, exclude))
                {
                    Sprite tileSprite = tile.sprite;

                    //output pos to be used for both tilemap and object
                    Vector3Int newPos = new Vector3Int(srcX , srcY, 0);
                    
                    for (int i = 0; i < objr.Length; i++)
                    {

                        if (objr[i].sprite == tileSprite)
                        {
                            Vector3 worldPos = refMap.CellToWorld(newPos);
                            worldPos += new Vector3(refMap.cellSize.x / 2f, refMap.cellSize.y / 2f, 0f);
                            GameObject g = GameObject.Instantiate(objr[i].obj, worldPos, Quaternion.identity, objectParent);
                            g.SetActive(true);
                            ret.Add(g);
                        }
                    }

                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Vertical counterpart of BreakupTilemapH. It scans rows from the bottom up and splits them at
    /// separator tiles into row ranges with the same min/max rules: a separator row closes a
    /// section and is excluded, and the final section runs to one past the last occupied row. No
    /// existCheck flags are collected. actualStartY reports the first occupied row, and the section
    /// count is logged.
    /// </summary>
    public static List<SectionData> BreakupTilemapVUp(Tilemaps.Tilemap sourceMap, Sprite separator, out int actualStartY)
    {
        List<SectionData> ret = new List<SectionData>();
        int minX = sourceMap.cellBounds.xMin;
        int maxX = sourceMap.cellBounds.xMax;
        int minY = sourceMap.cellBounds.yMin;
        int maxY = sourceMap.cellBounds.yMax;
        int cellYMin = minY;
        int cellTrueMax = minY;
        actualStartY = minY;
        bool beginning = true;
        for (int y = minY; y <= maxY; y++)
        {
            for (int x = minX; x <= maxX; x++)
            {
                Tilemaps.Tile tile = sourceMap.GetTile<Tilemaps.Tile>(new Vector3Int(x, y, 0));
                if (tile != null)
                {
                    if (beginning == true)
                    {
                        cellYMin = y;
                        actualStartY = y;
                        beginning = false;
                    }
                    cellTrueMax = y;
                    //separator object found
                    if (tile.sprite == separator)
                    {
                        SectionData section = new SectionData();
                        section.min = cellYMin;
                        section.max = y;
                        section.startY = minY;
                        ret.Add(section);
                        cellYMin = y + 1;
                        
                    }
                }
            }
        }
        if (cellYMin < cellTrueMax)
        {
            SectionData section = new SectionData();
            section.min = cellYMin;
            section.max = cellTrueMax+1;
            section.startY = minY;
            ret.Add(section);
        }

        Debug.Log("Found " + ret.Count + " sections.");
        return ret;
    }

    /// <summary>
    /// Collects the marker sprites from the replacement table, one per entry and in order,
    /// duplicates included, for use as an include or exclude list.
    /// </summary>
    public static List<Sprite> GetSpriteList(ObjectReplace[] objectReplace)
    {
        List<Sprite> ret = new List<Sprite>();
        for (int i=0;i< objectReplace.Length; i++)
        {
            ret.Add(objectReplace[i].sprite);
        }
        return ret;
    }
    public static List<Sprite> GetSpriteList(ObjectAndTileReplace[] objectReplace)
    {
        List<Sprite> ret = new List<Sprite>();
        for (int i = 0; i < objectReplace.Length; i++)
        {
            ret.Add(objectReplace[i].sprite);
        }
        return ret;
    }

    /// <summary>
    /// Copies one vertical section's rows [min, max) across the source's x range into targetMap,
    /// with the source's left x bound landing at x and the section's first row landing at y.
    /// Sprites found in replace are checked first and take priority over the include/exclude
    /// filter, so a mapped sprite is written even if Reject would skip it.
    /// </summary>
    public static void CopyTilemapV(Tilemaps.Tilemap sourceMap, List<SectionData> sectionData, int sectionIdx, Tilemaps.Tilemap targetMap, int x, int y,List<Sprite> include, List<Sprite> exclude = null, Dictionary<Sprite,Sprite> replace = null, bool setTileRotation = false)
    {
        int XMin = sourceMap.cellBounds.xMin;
        int XMax = sourceMap.cellBounds.xMax;
    

        SectionData section = sectionData[sectionIdx];
        for (int srcX = XMin; srcX < XMax; srcX++)
        {
            for (int srcY = section.min; srcY < section.max; srcY++)
            {

                Tilemaps.Tile tile = sourceMap.GetTile<Tilemaps.Tile>(new Vector3Int(srcX, srcY, 0));
                if (tile != null && replace!= null && replace.ContainsKey(tile.sprite))
                {
                    // A new tile carries the mapped sprite, so the source tile asset is never
                    // modified.
                    Tilemaps.Tile newTile = new Tilemaps.Tile();
                    newTile.sprite = replace[tile.sprite];
                    Vector3Int newPos = new Vector3Int(srcX - XMin + x, srcY - section.min + y, 0);
                    if (setTileRotation)
                    {
                        Matrix4x4 mat = sourceMap.GetTransformMatrix(new Vector3Int(srcX, srcY, 0));
                        newTile.transform = mat;
                    }
                    targetMap.SetTile(newPos, newTile);

                }

                else if (tile!= null &&!Reject(tile,include,exclude))
                {
                    Vector3Int newPos = new Vector3Int(srcX - XMin + x, srcY - section.min + y, 0);
                    if (setTileRotation)
                    {
                        Matrix4x4 mat = sourceMap.GetTransformMatrix(new Vector3Int(srcX, srcY, 0));
                        tile = Object.Instantiate(tile);
                        tile.transform = mat;
                    }
                    targetMap.SetTile(newPos, tile);
                }

            }
        }
        targetMap.RefreshAllTiles();
    }
    /// <summary>
    /// Copies the whole source map to the same cell coordinates in targetMap. It applies the same
    /// replace-then-filter order and optional per-cell transform as CopyTilemapV.
    /// </summary>
    public static void CopyTilemap(Tilemaps.Tilemap sourceMap,  Tilemaps.Tilemap targetMap, List<Sprite> include, List<Sprite> exclude = null, Dictionary<Sprite, Sprite> replace = null, bool setTileRotation = false)
    {
        int XMin = sourceMap.cellBounds.xMin;
        int XMax = sourceMap.cellBounds.xMax;
        int YMin = sourceMap.cellBounds.yMin;
        int YMax = sourceMap.cellBounds.yMax;
        for (int srcX = XMin; srcX < XMax; srcX++)
        {
            for (int srcY = YMin; srcY < YMax; srcY++)
            {

                Tilemaps.Tile tile = sourceMap.GetTile<Tilemaps.Tile>(new Vector3Int(srcX, srcY, 0));
                if (tile != null && replace != null && replace.ContainsKey(tile.sprite))
                {
                    Tilemaps.Tile newTile = new Tilemaps.Tile();
                    newTile.sprite = replace[tile.sprite];
                    Vector3Int newPos = new Vector3Int(srcX, srcY, 0);
                    if (setTileRotation)
                    {
                        Matrix4x4 mat = sourceMap.GetTransformMatrix(new Vector3Int(srcX, srcY, 0));
                        newTile.transform = mat;
                    }
                    targetMap.SetTile(newPos, newTile);

                }

                else if (tile != null && !Reject(tile, include, exclude))
                {
                    Vector3Int newPos = new Vector3Int(srcX, srcY, 0);
                    if (setTileRotation)
                    {
                        Matrix4x4 mat = sourceMap.GetTransformMatrix(new Vector3Int(srcX, srcY, 0));
                        tile = Object.Instantiate(tile);
                        tile.transform = mat;
                    }
                    targetMap.SetTile(newPos, tile);
                }

            }
        }
        targetMap.RefreshAllTiles();
    }
    /// <summary>
    /// Vertical-section version of ReplaceObjects. It spawns matching prefabs at the centre of each
    /// destination cell, using the same offset mapping as CopyTilemapV.
    /// </summary>
    public static List<GameObject> ReplaceObjectsV(Tilemaps.Tilemap objectMap, Tilemaps.Tilemap targetObjectMap, List<SectionData> sectionData,int sectionIdx, ObjectReplace[] objr, int x, int y, Transform objectParent, List<Sprite> include, List<Sprite> exclude = null, Dictionary<Sprite, Sprite> replace = null)
    {
        List<GameObject> ret = new List<GameObject>();
        int XMin = objectMap.cellBounds.xMin;
        int XMax = objectMap.cellBounds.xMax;
        SectionData section = sectionData[sectionIdx];

        for (int srcX = XMin; srcX < XMax; srcX++)
        {
            for (int srcY = section.min; srcY < section.max; srcY++)
            {
                Tilemaps.Tile tile = objectMap.GetTile<Tilemaps.Tile>(new Vector3Int(srcX, srcY, 0));
                if (tile != null && !Reject(tile, include, exclude))
                {
                    Sprite tileSprite = tile.sprite;
                    //output pos to be used for both tilemap and object
                    Vector3Int newPos = new Vector3Int(srcX - XMin + x, srcY - section.min + y, 0);

                    for (int i = 0; i < objr.Length; i++)
                    {

                        if (objr[i].sprite == tileSprite)
                        {
                            Vector3 worldPos = targetObjectMap.CellToWorld(newPos);
                            worldPos += new Vector3(targetObjectMap.cellSize.x / 2f, targetObjectMap.cellSize.y / 2f, 0f);
                            GameObject g = GameObject.Instantiate(objr[i].obj, worldPos, Quaternion.identity, objectParent);
                            g.SetActive(true);
                            ret.Add(g);
                        }
                    }

                }
            }
        }

        return ret;
    }
    /// <summary>
    /// Like ReplaceObjectsV, but also writes tileToSet into the destination cell of targetObjectMap
    /// for every spawned object. The same tile instance is shared by all those cells.
    /// </summary>
    public static List<GameObject> ReplaceObjectsVSetTile(Tilemaps.Tilemap objectMap, Tilemaps.Tilemap targetObjectMap, Tilemaps.Tile tileToSet, List<SectionData> sectionData, int sectionIdx, ObjectReplace[] objr, int x, int y, Transform objectParent, List<Sprite> include = null, List<Sprite> exclude = null, Dictionary<Sprite, Sprite> replace = null)
    {
        List<GameObject> ret = new List<GameObject>();
        int XMin = objectMap.cellBounds.xMin;
        int XMax = objectMap.cellBounds.xMax;
        SectionData section = sectionData[sectionIdx];

        for (int srcX = XMin; srcX < XMax; srcX++)
        {
            for (int srcY = section.min; srcY < section.max; srcY++)
            {
                Tilemaps.Tile tile = objectMap.GetTile<Tilemaps.Tile>(new Vector3Int(srcX, srcY, 0));
                if (tile != null && !Reject(tile, include, exclude))
                {
                    Sprite tileSprite = tile.sprite;
                    //output pos to be used for both tilemap and object
                    Vector3Int newPos = new Vector3Int(srcX - XMin + x, srcY - section.min + y, 0);

                    for (int i = 0; i < objr.Length; i++)
                    {

                        if (objr[i].sprite == tileSprite)
                        {
                            Vector3 worldPos = targetObjectMap.CellToWorld(newPos);
                            worldPos += new Vector3(targetObjectMap.cellSize.x / 2f, targetObjectMap.cellSize.y / 2f, 0f);
                            GameObject g = GameObject.Instantiate(objr[i].obj, worldPos, Quaternion.identity, objectParent);
                            g.SetActive(true);
                            ret.Add(g);
                            targetObjectMap.SetTile(newPos, tileToSet);
                        }
                    }

                }
            }
        }

        return ret;
    }
    /// <summary>
    /// Like ReplaceObjectsVSetTile, except that each match spawns its prefab with the prefab's own
    /// rotation and writes a newly created tile showing that entry's newTileSprite. Each cell
    /// therefore gets its own tile instance.
    /// </summary>
    public static List<GameObject> ReplaceObjectsVSetTile(Tilemaps.Tilemap objectMap, Tilemaps.Tilemap targetObjectMap, List<SectionData> sectionData, int sectionIdx, ObjectAndTileReplace[] objr, int x, int y, Transform objectParent, List<Sprite> include, List<Sprite> exclude = null, Dictionary<Sprite, Sprite> replace = null)
    {
        List<GameObject> ret = new List<GameObject>();
        int XMin = objectMap.cellBounds.xMin;
        int XMax = objectMap.cellBounds.xMax;
        SectionData section = sectionData[sectionIdx];

        for (int srcX = XMin; srcX < XMax; srcX++)
        {
            for (int srcY = section.min; srcY < section.max; srcY++)
            {
                Tilemaps.Tile tile = objectMap.GetTile<Tilemaps.Tile>(new Vector3Int(srcX, srcY, 0));
                if (tile != null && !Reject(tile, include, exclude))
                {
                    Sprite tileSprite = tile.sprite;
                    //output pos to be used for both tilemap and object
                    Vector3Int newPos = new Vector3Int(srcX - XMin + x, srcY - section.min + y, 0);

                    for (int i = 0; i < objr.Length; i++)
                    {

                        if (objr[i].sprite == tileSprite)
                        {
                            Vector3 worldPos = targetObjectMap.CellToWorld(newPos);
                            worldPos += new Vector3(targetObjectMap.cellSize.x / 2f, targetObjectMap.cellSize.y / 2f, 0f);
                            GameObject g = GameObject.Instantiate(objr[i].obj, worldPos, objr[i].obj.transform.rotation, objectParent);
                            g.SetActive(true);
                            ret.Add(g);

                            //create the tile to set
                            Tilemaps.Tile tileToSet = ScriptableObject.CreateInstance<Tilemaps.Tile>();
                            tileToSet.sprite = objr[i].newTileSprite;
                            targetObjectMap.SetTile(newPos, tileToSet);
                        }
                    }

                }
            }
        }

        return ret;
    }
    /// <summary>
    /// One animation frame: the sprite to show and how long to hold it before advancing.
    /// </summary>
    [System.Serializable]
    public class SpriteAnimInfo
    {
        public Sprite spr;
        public float time;
    }
    /// <summary>
    /// Playback position within a SpriteAnimInfo array: the current frame index and the time
    /// already spent on it.
    /// </summary>
    [System.Serializable]
    public class SpriteAnimProgress
    {
        public int index;
        public float time;
    }

    /// <summary>
    /// Leaves only anims[idx] enabled and disables every other component without deactivating its
    /// GameObject. The chosen animation is activated and restarted only if it was disabled, so
    /// calling this every frame with the same idx does not restart it. An idx outside the array
    /// disables all of them.
    /// </summary>
    public static void PlayAnim(SpriteAnimation[] anims, int idx)
    {
        for (int i = 0; i < anims.Length; i++)
        {
            if (i == idx)
            {
                //restart animation
                if (anims[i].enabled == false)
                {
                    anims[i].gameObject.SetActive(true);
                    anims[i].enabled = true;
                    anims[i].Restart();
                }
            }
            else
            {
                anims[i].enabled = false;
            }
        }
    }
    /// <summary>
    /// Tests whether the lower-left corner of cell (x, y), which is what CellToWorld returns, falls
    /// inside the camera's viewport. Both bounds are inclusive, so a corner exactly on a screen
    /// edge counts as inside. Depth is not checked.
    /// </summary>
    public static bool WithinScreen(Camera cam, Tilemaps.Tilemap sourceMap, int x, int y)
    {
        Vector3 pos = sourceMap.CellToWorld(new Vector3Int(x, y, 0));
        Vector3 viewport = cam.WorldToViewportPoint(pos);
        if (viewport.x < 0f)
        {
            return false;
        }
        if (viewport.x > 1f)
        {
            return false;
        }
        if (viewport.y < 0f)
        {
            return false;
        }
        if (viewport.y > 1f)
        {
            return false;
        }
        return true;
    }
    /// <summary>
    /// Returns viewport coordinates, where 0..1 spans the view on each axis, for the cell's corner
    /// rather than pixel positions.
    /// </summary>
    public static Vector3 GetScreenCoords(Camera cam, Tilemaps.Tilemap sourceMap, int x, int y)
    {
        Vector3 pos = sourceMap.CellToWorld(new Vector3Int(x, y, 0));
        return cam.WorldToViewportPoint(pos);
    }
    /// <summary>
    /// Same inclusive 0..1 viewport test applied to an arbitrary world point.
    /// </summary>
    public static bool WithinScreen(Camera cam, Vector3 p)
    {
        var viewportPos = cam.WorldToViewportPoint(p);
        if (viewportPos.x < 0f)
        {
            return false;
        }
        if (viewportPos.x > 1f)
        {
            return false;
        }
        if (viewportPos.y < 0f)
        {
            return false;
        }
        if (viewportPos.y > 1f)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Splits time into slots of timeBetween and returns true on even slots. Example: with 0.05, a
    /// time of 0.12 falls in slot 2 and returns true, while 0.07 falls in slot 1 and returns false.
    /// The int cast truncates toward zero.
    /// </summary>
    public static bool AlternateWithinTimer(float time,float timeBetween = 0.05f)
    {
        return (((int)(time / timeBetween)) % 2 == 0);
    }

    /// <summary>
    /// Blinks the renderer while timer is positive and shows it steadily once the timer reaches
    /// zero. The visibility test runs before the decrement, and timer keeps dropping below zero on
    /// later calls, so any positive value restarts the flashing.
    /// </summary>
    public static void ProcessFlashTimer(ref float timer, SpriteRenderer ren,float flashTimeBetween = 0.05f)
    {
        ren.enabled = (timer <= 0f || AlternateWithinTimer(timer, flashTimeBetween));
        timer -= Time.deltaTime;
    }
    /// <summary>
    /// Generalised blink in which slot number modulo divisor must not exceed maxval. Example:
    /// divisor 4 and maxval 0 give true in one slot out of four.
    /// </summary>
    public static bool AlternateWithinTimerBiased(float time, float timeBetween, int divisor, int maxval)
    {
        return (((int)(time / timeBetween)) % divisor <= maxval);
    }

    /// <summary>
    /// Cell coordinates of one match returned by FindSprites.
    /// </summary>
    public class SpriteLocations
    {
        public int x;
        public int y;
    }

    /// <summary>
    /// Returns every cell whose tile shows spr. Rows are scanned from the top down (maxY - 1 to
    /// minY) and left to right within a row, so the list is ordered top row first.
    /// </summary>
    public static List<SpriteLocations> FindSprites(Tilemaps.Tilemap sourceMap, Sprite spr)
    {
        List<SpriteLocations> ret = new List<SpriteLocations>();
		int minX = sourceMap.cellBounds.xMin;
		int maxX = sourceMap.cellBounds.xMax;
		int minY = sourceMap.cellBounds.yMin;
		int maxY = sourceMap.cellBounds.yMax;
		for (int y = maxY - 1; y >= minY; y--)
		{
			for (int x = minX; x < maxX; x++)
			{
				Tilemaps.Tile tile = sourceMap.GetTile<Tilemaps.Tile>(new Vector3Int(x, y, 0));
				if (tile != null)
				{
                    if (tile.sprite == spr)
                    {
                        SpriteLocations loc = new SpriteLocations();
                        loc.x = x;
                        loc.y = y;
                        ret.Add(loc);
                    }
				}
			}
		}
        return ret;
    }
    /// <summary>
    /// Replaces every tile showing spr with a new tile showing spr2, or clears those cells when
    /// spr2 is null. Each replaced cell gets its own tile instance.
    /// </summary>
    public static void ReplaceSprites(Tilemaps.Tilemap sourceMap,Sprite spr,Sprite spr2)
    {
        int minX = sourceMap.cellBounds.xMin;
        int maxX = sourceMap.cellBounds.xMax;
        int minY = sourceMap.cellBounds.yMin;
        int maxY = sourceMap.cellBounds.yMax;
        for (int y = maxY - 1; y >= minY; y--)
        {
            for (int x = minX; x < maxX; x++)
            {
                Tilemaps.Tile tile = sourceMap.GetTile<Tilemaps.Tile>(new Vector3Int(x, y, 0));
                if (tile != null)
                {
                    if (tile.sprite == spr)
                    {
                        if (spr2 == null)
                        {
                            sourceMap.SetTile(new Vector3Int(x, y, 0), null);
                        }
                        else
                        {
                            tile = (Tilemaps.Tile)ScriptableObject.CreateInstance("Tile");
                            tile.sprite = spr2;
                            sourceMap.SetTile(new Vector3Int(x, y, 0), tile);
                        }

                    }
                }
            }
        }
    }
    /// <summary>
    /// Writes a new tile showing spr at every listed location, whatever was there before, including
    /// empty cells.
    /// </summary>
    public static void ReplaceSprites(Tilemaps.Tilemap sourceMap, List<SpriteLocations> loc, Sprite spr)
    {
        for (int i = 0; i < loc.Count; i++)
        {
            Tilemaps.Tile tile = (Tilemaps.Tile)ScriptableObject.CreateInstance("Tile");
            tile.sprite = spr;
            sourceMap.SetTile(new Vector3Int(loc[i].x, loc[i].y, 0), tile);
        }

    }
    /// <summary>
    /// Sets one cell to a new tile showing spr; the z of vec is ignored and 0 is used.
    /// </summary>
    public static void ReplaceSprite(Tilemaps.Tilemap sourceMap, Vector3Int vec,Sprite spr)
    {
        Tilemaps.Tile tile = (Tilemaps.Tile)ScriptableObject.CreateInstance("Tile");
        tile.sprite = spr;
        sourceMap.SetTile(new Vector3Int(vec.x, vec.y, 0), tile);
    }
    /// <summary>
    /// Returns the world position of the cell's lower-left corner, not its centre.
    /// </summary>
    public static Vector3 GetWorldPos(Tilemaps.Tilemap tilemap, int x, int y)
    {
        return tilemap.CellToWorld(new Vector3Int(x, y, 0));
    }
    public static void ResetAnim(SpriteAnimProgress progress)
    {
        progress.time = 0f;
        progress.index = 0;
    }
    /// <summary>
    /// Advances a frame animation by one update and returns true once every frame has been played.
    /// The current frame's sprite is shown first, then its timer advances by deltaTime times
    /// timeScale. When the frame's duration is reached, the index moves on and leftover time is
    /// discarded. Example: 0.1-second frames at about 0.0167 per update advance every sixth call.
    /// The update that steps past the last frame still returns false and leaves its sprite showing;
    /// the next call returns true.
    /// </summary>
    public static bool UpdateAnimation(SpriteAnimInfo[] animInfo, SpriteAnimProgress progress,SpriteRenderer spr,float timeScale = 1f)
    {
        if (progress.index >= animInfo.Length)
        {
            return true;
        }
        spr.sprite = animInfo[progress.index].spr;
        progress.time += Time.deltaTime*timeScale;
        if (progress.time >= animInfo[progress.index].time)
        {
            progress.index++;
            progress.time = 0f;
        }
        return false;
    }

    [System.Serializable]
    public class SpriteAnimPairs
    {
        public Sprite src;
        public Sprite anim;
    }
    [System.Serializable]
    public class SpriteReplacePairs
    {
        public Sprite src;
        public Sprite replace;
    }
    /// <summary>
    /// Serializable sprite substitution list with a lazily built lookup dictionary.
    /// </summary>
    [System.Serializable]
    public class SpriteReplacePairList
    {
        public List<SpriteReplacePairs> pairs;

        private Dictionary<Sprite, Sprite> dict;
        /// <summary>
        /// Rebuilds the dictionary when it is missing or its size differs from the pairs list, so
        /// entries added to pairs later are picked up. A duplicate source sprite is logged and the
        /// first mapping is kept.
        /// </summary>
        public void CheckDictionary()
        {
            if (dict == null || dict.Count != pairs.Count)
            {
                dict = new Dictionary<Sprite, Sprite>();
                for (int i = 0; i < pairs.Count; i++)
                {
                    if (!dict.ContainsKey(pairs[i].src))
                        dict.Add(pairs[i].src, pairs[i].replace);
                    else
                        Debug.LogError("Sprite Replace List Error: Duplicate key - " + pairs[i].src.name);
                }
            }
        }
        /// <summary>
        /// Returns the mapped replacement, or the source itself when it has no mapping.
        /// </summary>
        public Sprite GetReplace(Sprite source)
        {
            CheckDictionary();
            if (dict.ContainsKey(source))
            {
                return dict[source];
            }
            return source;
        }
    }

    /// <summary>
    /// Looks up the glyph sprite for a character, ignoring case. The letter table is indexed in
    /// reverse: 'a' reads letters[25] and 'z' reads letters[0]. Digits index numbers directly. Any
    /// other character is searched for in additionalFonts, and null is returned if it is not found
    /// there.
    /// </summary>
    public static Sprite GetCharacter(char c)
    {
        if (c >= 'a' && c <= 'z')
        {
            return InputManager.Instance.letters[25 - (c - 'a')];
        }
        else if (c >= 'A' && c <= 'Z')
        {
            return InputManager.Instance.letters[25 - (c - 'A')];
        }
        else if (c >= '0' && c <= '9')
        {
            return InputManager.Instance.numbers[c - '0'];
        }
        else
        {
            for (int i = 0; i < InputManager.Instance.additionalFonts.Length; i++)
            {
                if (InputManager.Instance.additionalFonts[i].character == c)
                    return InputManager.Instance.additionalFonts[i].sprite;
            }
        }
        return null;
    }
    /// <summary>
    /// Glyph lookup for the transparent set. Letters are indexed forward, so 'a' reads
    /// lettersTransparent[0], and digits map directly. Any other character returns null, because
    /// additionalFonts is not consulted here.
    /// </summary>
    public static Sprite GetCharacterTransparent(char c)
    {
        if (c >= 'a' && c <= 'z')
        {
            return InputManager.Instance.lettersTransparent[c - 'a'];
        }
        else if (c >= 'A' && c <= 'Z')
        {
            return InputManager.Instance.lettersTransparent[c - 'A'];
        }
        else if (c >= '0' && c <= '9')
        {
            return InputManager.Instance.numbersTransparent[c - '0'];
        }
        return null;
    }
    /// <summary>
    /// Shorthand for drawing in white.
    /// </summary>
    public static void OutputString(Tilemaps.Tilemap tilemap, int x, int y, string str, int maxLen)
    {
        OutputString(tilemap, x, y, str, maxLen, Color.white);
    }
    /// <summary>
    /// Draws str as a row of tiles starting at cell (x, y) and spanning exactly maxLen cells;
    /// characters beyond maxLen are dropped. Each cell gets its own tile instance so col applies
    /// per cell. Characters without a glyph are drawn with the space glyph.
    /// </summary>
    public static void OutputString(Tilemaps.Tilemap tilemap,int x,int y,string str,int maxLen,Color col)
    {
        Sprite blank = GetCharacter(' ');
        for (int i=0;i<maxLen;i++)
        {
            if (i < str.Length)
            {
                Sprite spr = GetCharacter(str[i]);
                if (spr == null)
                {
                    Tilemaps.Tile t = (Tilemaps.Tile)ScriptableObject.CreateInstance("Tile");
                    t.sprite = blank;
                    t.color = col;
                    tilemap.SetTile(new Vector3Int(x + i, y, 0), t);
                }
                else
                {
                    Tilemaps.Tile tile = (Tilemaps.Tile)ScriptableObject.CreateInstance("Tile");
                    tile.sprite = spr;
                    tile.color = col;
                    tilemap.SetTile(new Vector3Int(x + i, y, 0), tile);
                }
            }
            else
            {
                // Past the end of the text, only cells that already hold a tile are blanked. This
                // wipes leftovers from longer earlier text without filling empty cells.
                if (tilemap.GetTile(new Vector3Int(x + i, y, 0))!=null)
                {
                    Tilemaps.Tile tile = (Tilemaps.Tile)ScriptableObject.CreateInstance("Tile");
                    tile.sprite = blank;
                    tile.color = col;
                    tilemap.SetTile(new Vector3Int(x + i, y, 0), tile);
                }
            }
        }
    }
    /// <summary>
    /// Same layout rules as OutputString but with the transparent glyph set. Since ' ' has no glyph
    /// there, blank is null, and both unknown characters and cleared padding cells receive tiles
    /// with no sprite.
    /// </summary>
    public static void OutputStringTransparent(Tilemaps.Tilemap tilemap, int x, int y, string str, int maxLen, Color col)
    {
        Sprite blank = GetCharacterTransparent(' ');
        for (int i = 0; i < maxLen; i++)
        {
            if (i < str.Length)
            {
                Sprite spr = GetCharacterTransparent(str[i]);
                if (spr == null)
                {
                    Tilemaps.Tile t = (Tilemaps.Tile)ScriptableObject.CreateInstance("Tile");
                    t.sprite = blank;
                    t.color = col;
                    tilemap.SetTile(new Vector3Int(x + i, y, 0), t);
                }
                else
                {
                    Tilemaps.Tile tile = (Tilemaps.Tile)ScriptableObject.CreateInstance("Tile");
                    tile.sprite = spr;
                    tile.color = col;
                    tilemap.SetTile(new Vector3Int(x + i, y, 0), tile);
                }
            }
            else
            {
                if (tilemap.GetTile(new Vector3Int(x + i, y, 0)) != null)
                {
                    Tilemaps.Tile tile = (Tilemaps.Tile)ScriptableObject.CreateInstance("Tile");
                    tile.sprite = blank;
                    tile.color = col;
                    tilemap.SetTile(new Vector3Int(x + i, y, 0), tile);
                }
            }
        }
    }

    /// <summary>
    /// Keeps p inside a rectangle given by its top-left and bottom-right corners. topLeft supplies
    /// the minimum x and maximum y, and bottomRight supplies the maximum x and minimum y. z is
    /// unchanged.
    /// </summary>
    public static Vector3 ClampPosition(Vector3 p, Vector3 topLeft, Vector3 bottomRight)
    {
        p.y = Mathf.Clamp(p.y, bottomRight.y, topLeft.y);
        p.x = Mathf.Clamp(p.x, topLeft.x, bottomRight.x);
        return p;
    }

    /// <summary>
    /// A reward whose weight depends on height: the weight moves from weightStart to weightEnd as
    /// the height goes from heightStart to heightEnd.
    /// </summary>
    [System.Serializable]
    public class SpawnChances
    {
        public GameObject rewardItem;
        //height when chance is 0%
        public float heightStart;
        //height when chance is 100%
        public float heightEnd;
        //base chance
        public float weightStart;
        public float weightEnd;
    }

    /// <summary>
    /// Picks one reward by weight at the given height. Each weight is Lerp(weightStart, weightEnd,
    /// InverseLerp(heightStart, heightEnd, yPos)), with height clamped to the range. Example:
    /// heights 0 to 100 and weights 1 to 5 at yPos 25 give a weight of 2. A draw in [0, total] is
    /// then matched against running ranges. With weights 2 and 3, a draw of 3.5 misses [0, 2] and
    /// lands in [2, 5], so the second reward wins.
    /// </summary>
    public static GameObject GetRewardFromChance(SpawnChances[] rewards,float yPos, Game game)
    {
        GameObject ret = null;
        //Get the total weight of each spawn source
        float totalWeight = 0f;
        for (int i = 0; i < rewards.Length; i++)
        {
            float h = Mathf.InverseLerp(rewards[i].heightStart, rewards[i].heightEnd, yPos);
            totalWeight += Mathf.Lerp(rewards[i].weightStart, rewards[i].weightEnd, h);
        }
        
        float weight = game.GetRandFloat(0f, totalWeight);
        //Select which item will be spawned
        float tw = 0f;
        for (int k = 0; k < rewards.Length; k++)
        {
            float h = Mathf.InverseLerp(rewards[k].heightStart, rewards[k].heightEnd, yPos);
            float wt = Mathf.Lerp(rewards[k].weightStart, rewards[k].weightEnd, h);
            // Entries with zero or negative weight get no range and do not move the running total.
            if (wt > 0f)
            {
                if (weight >= tw && weight <= tw + wt)
                {
                    return rewards[k].rewardItem;
                }
                tw += wt;
            }
        }
        // If no range matched, for example when every weight is zero, the first reward is
        // returned; null is returned only for an empty array.
        if (rewards.Length != 0)
            return rewards[0].rewardItem;
        return ret;
    }
    /// <summary>
    /// Destroys tracked objects that have moved past a line relative to the camera, and drops any
    /// entries that are already null or destroyed. The sign of each offset picks the side: the
    /// default xofs of -10 removes objects more than 10 units left of the camera. An offset of 0
    /// turns that axis's check off.
    /// </summary>
    public static void ClearObjects(List<GameObject> objects, Vector3 camPos, int xofs = -10, int yofs = 0)
    {
        // Iterating backwards keeps RemoveAt from shifting entries that are still to be visited.
        for (int i = objects.Count - 1; i >= 0; i--)
        {
            if (objects[i] == null)
            {
                objects.RemoveAt(i);
                continue;
            }
            bool rem = false;
            if (yofs > 0)
                if (objects[i].transform.position.y > camPos.y + yofs)
                    rem = true;
            if (yofs < 0)
                if (objects[i].transform.position.y < camPos.y + yofs)
                    rem = true;
            if (xofs > 0)
                if (objects[i].transform.position.x > camPos.x + xofs)
                    rem = true;
            if (xofs < 0)
                if (objects[i].transform.position.x < camPos.x + xofs)
                    rem = true;
            if (rem)
            {
                Object.Destroy(objects[i]);
                objects.RemoveAt(i);
            }
        }
    }
    /// <summary>
    /// Returns the time of the last key. AnimationCurve keeps its keys sorted by time, so this is
    /// the curve's end time. A curve with no keys has no last key to read.
    /// </summary>
    public static float GetCurveLength(AnimationCurve curve)
    {
        return curve.keys[curve.keys.Length - 1].time;
    }
}
