/*
 * Builds an endless vertical level for the jumping game by stacking sections cut from the current
 * level's source tilemaps. Init clears the previous run and splits both sources at separator
 * tiles. SetupRoom copies one section into the visual and two collision tilemaps, turns marked
 * sprites into objects and moves y up by the section's height. It also scatters sky objects into
 * empty background. Update builds the next section once row y is within the camera view, so the
 * level grows as the player climbs. In arcade mode, SetupArcadeGame sets a section count, and
 * after that many sections the finish area is used instead.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using Random = UnityEngine.Random;

public class JumperSystem : MonoBehaviour
{
    [Serializable]
    public class JumperLevel
    {
        public Color backgroundColor;
        public Tilemap source;
        public Tilemap source2;
        public Tilemap arcadeEnd;
        public Transform skyObjects;
    }

    public JumperLevel[] levels;

    public Tilemap target;
    public Tilemap targetCollision;
    public Tilemap targetCollision2;
    public Utils.ObjectReplace[] objectReplace;

    public Sprite separator;

    /// <summary>
    /// sections holds the section list for the first rooms; sections2 holds the list used once more
    /// than 8 rooms exist.
    /// </summary>
    List<Utils.SectionData> sections;
    List<Utils.SectionData> sections2;

    List<Utils.SectionData> finishArea;
    Tilemap finishAreaSource;

    int startY;
    /// <summary>
    /// y is the next free row in the target maps. x and x2 are the left columns of the two sources.
    /// </summary>
    int x, y, x2;

    public GameObject objectBase;

    public List<Sprite> collisionSprites;
    public List<Sprite> collision2Sprites;

    public Camera cam;

    public JumperPlayer player;

    int roomIdx;

    GameObject[] skyObjects;

    GameObject skyBase;

    int skyObjectY;

    List<GameObject> skyObjectInst;

    Game game;

    Tilemap source, source2, arcadeEnd;

    GeneralArcade.SetupGamePackage package;

    /// <summary>
    /// Counts sections for arcade mode; zero or less means there is no finish area.
    /// </summary>
    int numSectionsLeft;

    int prevIdx = -1;
    
    void Start()
    {
        game = GetComponent<Game>();
        Init();
    }

    public void Init()
    {
        if (skyObjectInst != null)
        {
            foreach (GameObject obj in skyObjectInst)
            {
                Destroy(obj);
            }
        }
        if (objectBase != null)
        {
            foreach (Transform t in objectBase.transform)
            {
                Destroy(t.gameObject);
            }
        }
        target.ClearAllTiles();
        targetCollision.ClearAllTiles();
        targetCollision2.ClearAllTiles();

        source = levels[game.subGameNo].source;
        source2 = levels[game.subGameNo].source2;
        arcadeEnd = levels[game.subGameNo].arcadeEnd;

        cam.backgroundColor = levels[game.subGameNo].backgroundColor;

        List<GameObject> objs = new List<GameObject>();
        foreach(Transform t in levels[game.subGameNo].skyObjects)
        {
            objs.Add(t.gameObject);
        }
        skyObjects = objs.ToArray();

        source.gameObject.SetActive(false);
        source2.gameObject.SetActive(false);

        target.gameObject.SetActive(true);
        targetCollision.gameObject.SetActive(true);
        targetCollision2.gameObject.SetActive(true);

        skyBase = new GameObject("SkyBase");
        skyBase.transform.parent = transform;
        skyBase.transform.localPosition = Vector3.zero;

        skyObjectInst = new List<GameObject>();

        // startY from the first source sets where stacking begins. The second source's start row
        // is not needed.
        sections = Utils.BreakupTilemapVUp(source, separator, out startY);
        sections2 = Utils.BreakupTilemapVUp(source2, separator, out _);
        y = startY;
        x = source.cellBounds.xMin;
        x2 = source2.cellBounds.xMin;
        // Sky objects start 5 rows above the first room.
        skyObjectY = y + 5;
        SetupRoom();
    }

    public void SetupArcadeGame(GeneralArcade.SetupGamePackage package)
    {
        this.package = package;
        game.SetSubgame(package.levelIdx);

        numSectionsLeft = package.param1;

        player = package.player.GetComponent<JumperPlayer>();

        roomIdx = 0;
        Init();

        // The finish area is split only when the level's end map changes. Init has already built
        // the first room, which is fine because roomIdx 0 can't exceed a positive numSectionsLeft.
        if (finishArea == null || finishAreaSource != arcadeEnd)
        {
            finishAreaSource = arcadeEnd;
            arcadeEnd.gameObject.SetActive(false);
            finishArea = Utils.BreakupTilemapVUp(arcadeEnd, separator, out _);
        }
    }

    void SetupRoom()
    {
        //try to pick a destination that is not the prev location
        List<Utils.SectionData> sectionDatas = sections;

        Tilemap source1 = source;
        int x1 = x;
        
        int idx = 0;
        // Rooms 0 to 8 come from the first source and later rooms from the second. For example,
        // the tenth room (roomIdx 9) is the first one taken from sections2.
        if(roomIdx > 8)
        {
            sectionDatas = sections2;
            source1 = source2;
            x1 = x2;
        }
        if(MainGameSystem.isArcadeMode && numSectionsLeft > 0 && roomIdx > numSectionsLeft)
        {
            sectionDatas = finishArea;
            source1 = arcadeEnd;
        }
        // Section 0 is used only for the first room; later rooms draw from index 1 upward. With
        // more than two sections, the same section is never picked twice in a row.
        if(roomIdx > 0 && sectionDatas.Count > 1)
        {
            do
            {
                idx = game.GetRandInt(1, sectionDatas.Count);
            }
            while (idx == prevIdx && sectionDatas.Count > 2);
        }
        prevIdx = idx;

        // Sprites that are replaced by objects or belong to a collision map are left out of the
        // visual map. Each collision map only receives its own sprites.
        List<Sprite> repl = Utils.GetSpriteList(objectReplace);
        List<Sprite> toDelete = new List<Sprite>();
        toDelete.AddRange(repl);
        toDelete.AddRange(collisionSprites);
        toDelete.AddRange(collision2Sprites);

        Utils.CopyTilemapV(source1, sectionDatas, idx, target, x1, y, null, toDelete, null, false);
        Utils.CopyTilemapV(source1, sectionDatas, idx, targetCollision, x1, y, collisionSprites, null, null, false);
        Utils.CopyTilemapV(source1, sectionDatas, idx, targetCollision2, x1, y, collision2Sprites, null, null, false);

        Utils.ReplaceObjectsV(source1, target, sectionDatas, idx, objectReplace, x1, y, objectBase.transform, repl, null, null);

        // Advances y by the section's height, so the next room stacks directly above.
        y += sectionDatas[idx].max - sectionDatas[idx].min;

        //set part of the background to be a sky object
        int minX = target.cellBounds.xMin;
        int maxX = target.cellBounds.xMax;
        if (skyObjects.Length > 0)
        {
            // Fills rows up to 2 above the new top. A placed object skips 4 rows; a blocked spot
            // at a random column skips 2.
            while (skyObjectY < y + 2)
            {
                Vector3Int v = new Vector3Int(game.GetRandInt(minX, maxX), skyObjectY, 0);
                if (IsClear(v))
                {
                    Vector3 pos = target.CellToWorld(v) + new Vector3(0, -5f / 3, 0);
                    GameObject newObj = Instantiate(skyObjects[game.GetRandInt(0, skyObjects.Length)],
                        pos, Quaternion.identity, skyBase.transform);
                    newObj.SetActive(true);
                    skyObjectY += 4;
                    skyObjectInst.Add(newObj);
                }
                else
                {
                    skyObjectY += 2;
                }
            }
        }
        

        roomIdx++;
    }

    /// <summary>
    /// A spot is clear when none of the three maps has a tile in the 8 by 6 cell box around it:
    /// columns -4 to 3 and rows -3 to 2.
    /// </summary>
    bool IsClear(Vector3Int v)
    {
        for(int x = -4; x < 4; x++)
        {
            for(int y = -3; y < 3; y++)
            {
                if (targetCollision.GetTile<Tile>(new Vector3Int(v.x + x, v.y + y, 0)) != null)
                {
                    return false;
                }
                if (targetCollision2.GetTile<Tile>(new Vector3Int(v.x + x, v.y + y, 0)) != null)
                {
                    return false;
                }
                if (target.GetTile<Tile>(new Vector3Int(v.x + x, v.y + y, 0)) != null)
                {
                    return false;
                }
            }
        }
        return true;
    }
    void Update()
    {
        // Builds another room whenever the top row, taken at the source's middle column, is within
        // the camera view.
        if(Utils.WithinScreen(cam, target, (source.cellBounds.xMin + source.cellBounds.xMax) / 2, y))
        {
            SetupRoom();
        }

        Utils.ClearObjects(skyObjectInst, cam.transform.position, 0, -10);
    }
}
