/*
 * Builds an endless downward descent by copying randomly chosen slices of hidden source tilemaps
 * into a visible target tilemap and two collision tilemaps, each new room placed below the last.
 * Start splits the sources with BreakupTilemapVUp at the separator sprite and places the first
 * room. Update then adds a room whenever the newest room's bottom row comes on screen, and clears
 * spawned objects by their distance from the camera. The field y and the list roomStarts hold room
 * bottom rows; the respawn lookup reads them. With arcade set, rooms come from the per-level
 * tilemaps in levels, each level closing with a section from arcadeTilemap, and falling past that
 * section awards score, time and a message.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using static Utils;

public class SlimeFallSystem : MonoBehaviour
{
    public Game game;
    /// <summary>
    /// Index of the last section placed; a random pick may repeat it only when two or fewer
    /// sections exist.
    /// </summary>
    int prevIdx = -1;
    public Tilemap source;
    public Tilemap source2;
    public Tilemap target;
    public Tilemap targetCollision;
    public Tilemap targetCollision2;
    public ObjectReplace[] objectReplace;
    public Sprite separator;
    List<SectionData> sections;
    List<SectionData> sections2;

    public GameObject objectBase;


    public List<Sprite> collisionSprites;
    public List<Sprite> collision2Sprites;


    public Camera cam;

    public GameObject explosion;


    public Sprite spike;
    public Sprite lava;


    public AudioClip bounce;
    public AudioClip flame;
    public AudioClip death;
    public AudioClip checkPointSFX;


    public AudioSource audioSource;


    public GeneralArcade arcade;
    [System.Serializable]
    public class ArcadeLevel
    {
        public Tilemap section;
        public int numSections;
        public int seconds;
    }
    public ArcadeLevel[] levels;
    public Tilemap arcadeTilemap;
    List<SectionData> arcadeSections;

    public GameObject player;

    /// <summary>
    /// Bottom row of every room placed so far, in placement order; GetLastSpawnPos searches it.
    /// </summary>
    List<int> roomStarts = new List<int>();

    List<GameObject> objects = new List<GameObject>();

    int startY = 0;
    /// <summary>
    /// x and x2 are the leftmost columns of source and source2, where room copies start reading.
    /// </summary>
    int x = 0;
    int y = 0;
    int x2 = 0;
    int roomIdx = 0;
    public SpawnChances[] rewards;
    bool prioritySound = false;


    int arcadeLevelNo = 0;
    /// <summary>
    /// Set when a level's last room is placed; Update clears it once the player falls below
    /// nextArcadeLevelPos.
    /// </summary>
    bool nextArcadeLevel = false;
    float nextArcadeLevelPos = 0;


    void Start()
    {
        source.gameObject.SetActive(false);
        source2.gameObject.SetActive(false);

        target.gameObject.SetActive(true);
        targetCollision.gameObject.SetActive(true);
        targetCollision2.gameObject.SetActive(true);


        // startY from the main source becomes the row of the first room; the value from source2 is
        // discarded.
        sections = BreakupTilemapVUp(source, separator, out startY);
        sections2 = BreakupTilemapVUp(source2, separator, out _);

        y = startY;
        x = source.cellBounds.xMin;
        x2 = source2.cellBounds.xMin;


        if (arcade != null)
        {
            arcadeTilemap.gameObject.SetActive(false);
            // This overwrites startY after y was already taken from it, so it does not move the
            // first room.
            arcadeSections = BreakupTilemapVUp(arcadeTilemap, separator, out startY);
        }

        SetupRoom(true);
    }

    public void PlaySFX(AudioClip clip, bool priority)
    {
        // A non-priority clip is dropped while a priority clip is still playing; a priority clip
        // always cuts in, and any clip plays once the current one has stopped.
        if (prioritySound && audioSource.isPlaying && !priority)
            return;

        audioSource.Stop();
        audioSource.clip = clip;
        audioSource.Play();

        prioritySound = priority;
    }


    void SetupRoom(bool first = false)
    {
        // Defaults read from the main source; the branches below may swap in another tilemap and
        // its sections.
        List<SectionData> _sections = sections;
        Tilemap _source = source;
        int _x = x;
        int idx = 0;
        if (arcade != null)
        {
            bool isFinale = false;
            if (arcadeLevelNo < levels.Length)
            {
                // Counts down the rooms left in the current level, consuming the counts stored in
                // the levels array.
                levels[arcadeLevelNo].numSections--;
                if (levels[arcadeLevelNo].numSections <= 0)
                {
                    arcadeLevelNo++;
                    // y still holds the previous room's bottom row here, so the level boundary
                    // sits 12 units below it.
                    nextArcadeLevelPos = source.GetCellCenterWorld(new Vector3Int(0, y)).y - 12;
                    nextArcadeLevel = true;

                    if (arcadeLevelNo < levels.Length)
                    {
                        source = levels[arcadeLevelNo].section;
                        x = source.cellBounds.xMin;
                        sections = BreakupTilemapVUp(source, separator, out _);
                    }
                    else
                    {
                        // After the last level the boundary is raised by 7, leaving it 5 units
                        // below the previous room's bottom.
                        nextArcadeLevelPos += 7;
                    }
                    _sections = arcadeSections;
                    _source = arcadeTilemap;
                    _x = _source.cellBounds.xMin;
                    // The closing room uses arcade section 0 between levels and section 1 after
                    // the last level.
                    idx = arcadeLevelNo >= levels.Length ? 1 : 0;
                    isFinale = true;

                }
            }
            else
            {
                // Every level is used up, so no further rooms are placed.
                return;
            }
            // Index 0 is left to the first room; later rooms draw from 1 upward, retrying a repeat
            // of prevIdx when at least three sections exist.
            if (!isFinale && roomIdx > 0 && _sections.Count > 1)
            {
                do
                {
                    idx = game.GetRandInt(1, _sections.Count);
                }
                while (idx == prevIdx && _sections.Count > 2)
                    ;
            }
        }
        else
        {
            // From the fifth room on (roomIdx 4 and up) rooms come from source2.
            if (roomIdx > 3 && arcade == null)
            {
                _sections = sections2;
                _source = source2;
                _x = x2;
            }
            if (roomIdx > 0 && _sections.Count > 1)
            {
                do
                {
                    idx = game.GetRandInt(1, _sections.Count);
                }
                while (idx == prevIdx && _sections.Count > 2)
                    ;
            }
        }
        prevIdx = idx;
        if (!first)
        {
            // Rooms stack downward: with y = -20 and a section spanning min 0 to max 15, the new
            // bottom row is -35.
            y -= _sections[idx].max - _sections[idx].min;
        }
        
        roomStarts.Add(y);

        Debug.Log("SETUP " + x + " " + y + " " + _sections[idx].min + " " + _sections[idx].max);

        // The visual copy receives every replaceable and collision sprite in one list, while each
        // collision tilemap receives only its own list.
        List<Sprite> replaceObjects = GetSpriteList(objectReplace);
        List<Sprite> checkObjects = new List<Sprite>();
        checkObjects.AddRange(replaceObjects);
        checkObjects.AddRange(collisionSprites);
        checkObjects.AddRange(collision2Sprites);

        CopyTilemapV(_source, _sections, idx, target, _x, y, null, checkObjects);
        CopyTilemapV(_source, _sections, idx, targetCollision, _x, y, collisionSprites, null);
        CopyTilemapV(_source, _sections, idx, targetCollision2, _x, y, collision2Sprites, null);

        ReplaceObjectsV(_source, target, _sections, idx, objectReplace, _x, y, objectBase.transform, replaceObjects);

        roomIdx++;

        // For each row of the new room below row -5, one random column of targetCollision2 is
        // tried; if it holds a tile, the reward table for that row may swap it for a spawned
        // object, kept in objects so Update can clear it.
        for(int _y = y; _y < y + (_sections[idx].max - _sections[idx].min); _y++)
        {
            if(_y < -5)
            {
                int x = game.GetRandInt(targetCollision2.cellBounds.xMin, targetCollision2.cellBounds.xMax);
                if (targetCollision2.GetTile<Tile>(new Vector3Int(x, _y)) != null)
                {
                    GameObject obj = Utils.GetRewardFromChance(rewards, _y, game);
                    if (obj != null)
                    {
                        targetCollision2.SetTile(new Vector3Int(x, _y), null);
                        GameObject _obj = Utils.Spawn(obj, objectBase.transform, targetCollision2.CellToWorld(new Vector3Int(x, _y)) + new Vector3(0.333333f, 0.33333f, 0));
                        objects.Add(_obj);
                    }
                }
            }
        }




    }

    public bool HasCollision(Vector3 pos)
    {
        // Any tile in targetCollision counts, whatever its sprite.
        if (targetCollision.GetTile(targetCollision.WorldToCell(pos)) != null)
            return true;
        return false;
    }

    public bool HasSpike(Vector3 pos)
    {
        // Spikes and lava live in the visual target tilemap and are told apart by sprite identity.
        TileBase t = target.GetTile(target.WorldToCell(pos));
        if (t != null && ((Tile)t).sprite == spike)
            return true;
        return false;
    }
    public bool HasLava(Vector3 pos)
    {
        TileBase t = target.GetTile(target.WorldToCell(pos));
        if (t != null && ((Tile)t).sprite == lava)
            return true;
        return false;
    }


    public Vector3 GetLastSpawnPos(Vector3 pos)
    {
        // x comes from the camera, so only y results from the room search.
        Vector3 ret = new Vector3(cam.transform.position.x, 0, 0);
        int _y = target.WorldToCell(pos).y;
        // Picks the lowest room bottom still above the player's row, the top edge of the player's
        // room; starts 0, -10, -25 with player row -14 give -10. In the first room roomStarts[0]
        // is kept.
        int _ly = roomStarts[0];
        for (int i = 0; i < roomStarts.Count; i++)
        {
            if(roomStarts[i] < _ly && roomStarts[i] > _y)
            {
                _ly = roomStarts[i];
            }
        }
        ret.y = target.CellToWorld(new Vector3Int(0, _ly)).y;

        return ret;
    }

    void Update()
    {
        // y is the newest room's bottom row, so a room is added each time that row's middle column
        // comes on screen.
        if (Utils.WithinScreen(cam, target, (target.cellBounds.xMin + target.cellBounds.xMax) / 2, y))
        {
            Debug.Log("ROOM"+y);
            SetupRoom();
        }

        Utils.ClearObjects(objects, cam.transform.position, 0, 20);

        if(arcade != null && nextArcadeLevel)
        {
            // Crossing fires once: the remaining timer becomes score at 50 points per unit, then
            // the next level's timer starts.
            if(player.transform.position.y < nextArcadeLevelPos)
            {
                InputManager.Instance.AddScore(player.gameObject, (int)arcade.arcadeBase.timer * 50, true);

                if (arcadeLevelNo < levels.Length) { 
                    ArcadeLevel _level = levels[arcadeLevelNo];
                    arcade.arcadeBase.SetTimer(_level.seconds);
                    InputManager.PlayNoiseSFX(checkPointSFX);
                }

                // arcadeLevelNo was already advanced in SetupRoom, so it names the level now
                // starting.
                if(arcadeLevelNo == 0 || arcadeLevelNo == 2)
                {
                    arcade.LifeUp();
                }

                // Past the last level the run is flagged finished; the last level shows FINAL DROP
                // and others their 1-based drop number.
                if(arcadeLevelNo >= levels.Length)
                {
                    MainArcadeSystem.arcadeSuccessFinish = true;
                }
                else if(arcadeLevelNo >= levels.Length - 1)
                {
                    arcade.SetAdditionalText2Text("FINAL DROP", 1.25f);
                }
                else
                {
                    arcade.SetAdditionalText2Text("DROP #"+(arcadeLevelNo+1), 1.25f);
                }



                nextArcadeLevel = false;

            }
        }
    }

}
