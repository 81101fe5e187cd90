/*
 * Builds an endless vertical level from sections cut out of template tilemaps, stacking one room
 * above the last whenever the top of the built area comes into view. Each room copies a chosen
 * section into a visual tilemap and a collision tilemap, spawns objects from marker sprites, and
 * gives each spawned enemy a starting random index. Enemies and the player query HasCollision
 * against the collision tilemap and share one AudioSource through PlaySFX. In arcade mode,
 * SetupArcadeGame rebuilds the level from the chosen layout and tracks the monsters left,
 * reporting success when none remain.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Tilemaps;

public class BubbleCommandoSystem : MonoBehaviour
{
    public Game game;

    public Tilemap source;
    public Tilemap source2;

    public Tilemap target;
    public Tilemap targetCollision;
    public Tilemap targetCollision2;

    public Utils.ObjectReplace[] objectReplace;
    public Sprite separator;

    List<Utils.SectionData> sections;
    List<Utils.SectionData> sections2;

    public GameObject objectBase;

    public List<Sprite> collisionSprites;
    public List<Sprite> collision2Sprites;

    public Camera cam;
    public Sprite blankSprite;

    public BubbleCommandoPlayer player;

    public AudioSource audioSource;

    /// <summary>
    /// y is the tile row where the next room starts; x and x2 are the left columns of the two
    /// templates.
    /// </summary>
    int startY;
    int x;
    int y;

    int x2;
    int roomIdx;
    GameObject skyBase;
    int skyObjectY;
    List<GameObject> skyObjectInst;
    bool prioritySound;
    /// <summary>
    /// roomRandIdx indexes the Game random stream for section choice and keeps counting across
    /// rooms.
    /// </summary>
    int roomRandIdx;
    int numEnemiesLeft;

    public void PlaySFX(AudioClip clip, bool priority)
    {
        // A priority clip that is still playing can't be cut off by a normal one; any other call
        // stops the current clip and starts the new one.
        if (prioritySound && audioSource.isPlaying && !priority)
            return;

        audioSource.Stop();
        audioSource.clip = clip;
        audioSource.Play();
        prioritySound = priority;
    }

    void Start()
    {
        playerOrigin = player.transform.position;
        source.gameObject.SetActive(false);
        source2.gameObject.SetActive(false);
        target.gameObject.SetActive(true);
        targetCollision.gameObject.SetActive(true);
        targetCollision2.gameObject.SetActive(true);

        skyBase = new GameObject("SkyBase");
        skyBase.transform.parent = transform;
        skyBase.transform.localPosition = Vector3.zero;
        skyObjectInst = new List<GameObject>();

        // The template tilemaps are hidden and only read from. Their sections come from splitting
        // at the separator sprite, and startY becomes the first room's row.
        sections = Utils.BreakupTilemapVUp(source, separator, out startY);

        sections2 = Utils.BreakupTilemapVUp(source2, separator, out _);

        y = startY;
        x = source.cellBounds.xMin;
        x2 = source2.cellBounds.xMin;
        skyObjectY = y + 5;
        // Kept so SetupArcadeGame can restart building from the first row.
        startYOrigin = startY;

        SetupRoom();
    }

    public int numMonstersLeft {  get; set; }

    /// <summary>
    /// Last section index used, shared by both templates, so the next random pick avoids repeating
    /// it.
    /// </summary>
    int prevIdx = -1;

    public Tilemap[] arcadeSources;

    Vector3 playerOrigin;

    int startYOrigin;

    GeneralArcade.SetupGamePackage package;
    public void SetupArcadeGame(GeneralArcade.SetupGamePackage package)
    {
        foreach (Transform child in objectBase.transform)
        {
            if (child != null)
            {
                Destroy(child.gameObject);
            }
        }

        // All arcade templates are hidden, and the one for package.levelIdx replaces source.
        for (int i = 0; i < arcadeSources.Length; i++) {

            arcadeSources[i].gameObject.SetActive(false);
        }

        source = arcadeSources[package.levelIdx];
        sections = Utils.BreakupTilemapVUp(source, separator, out _);

        x = source.cellBounds.xMin;
        x2 = source2.cellBounds.xMin;

        player.transform.position = playerOrigin;
        player.Reset();
        // Old tiles are cleared before rebuilding from the first row; otherwise the new layout
        // would overlay the previous one.
        target.ClearAllTiles();
        targetCollision.ClearAllTiles();
        targetCollision2.ClearAllTiles();
        y = startYOrigin;
        roomIdx = 0;

        // Two rooms are built up front: roomIdx 0 always uses section 0, and the second is random.
        SetupRoom();
        SetupRoom();

        // param1 sets how many monsters must be popped; the player decrements this count.
        numMonstersLeft = package.param1;
        package.generalArcade.additionalText1.text = "Defeat " + numMonstersLeft.ToString() + " Viruses!";

        this.package = package;
    }

    void SetupRoom()
    {
        List<Utils.SectionData> sectionsToUse = sections;
        Tilemap tilemapToUse = source;
        int xToUse = x;

        // From the tenth room on, outside arcade mode, rooms come from the second template.
        if (roomIdx > 8  && !MainGameSystem.isArcadeMode)
        {
            sectionsToUse = sections2;
            tilemapToUse = source2;
            xToUse = x2;
        }

        int idx = 0;

        if (roomIdx > 0)
        {
            // Rerolls until the pick differs from the previous index; a repeat is accepted when
            // there are two or fewer sections.
            do
            {
                idx = game.GetRandInt(1, sectionsToUse.Count, roomRandIdx++);

            }
            while (idx == prevIdx && sectionsToUse.Count > 2);
        }
        prevIdx = idx;
        List<Sprite> sourceSprites = Utils.GetSpriteList(objectReplace);
        Dictionary<Sprite, Sprite> toRemove = new Dictionary<Sprite, Sprite>();
        foreach (var spr in sourceSprites)
        {
            toRemove.Add(spr, blankSprite);
        }

        List<Sprite> actualRemoveSprites = new List<Sprite>();
        actualRemoveSprites.AddRange(sourceSprites);
        actualRemoveSprites.AddRange(collisionSprites);
        actualRemoveSprites.AddRange(collision2Sprites);
        // The visual layer gets the section minus marker and collision sprites, with markers
        // mapped to blankSprite; the collision layer is passed only collisionSprites.
        Utils.CopyTilemapV(tilemapToUse, sectionsToUse, idx, target, xToUse, y, null, actualRemoveSprites, toRemove, false);
        Utils.CopyTilemapV(tilemapToUse, sectionsToUse, idx, targetCollision, xToUse, y, collisionSprites, null, null, false);

        List<GameObject> objectInst = Utils.ReplaceObjectsV(tilemapToUse, target, sectionsToUse, idx, objectReplace, xToUse, y, objectBase.transform, sourceSprites, null, null);


        int enemyRndIdx = 0;
        // Enemies get rndIdx values 10 apart (0, 10, 20), so their draws in Start use different
        // indices; the numbering restarts at 0 in every room.
        for (int i = 0; i < objectInst.Count; i++)
        {
            BubbleCommandoEnemy enemy = objectInst[i].GetComponent<BubbleCommandoEnemy>();
            if (enemy != null)
            {
                enemy.rndIdx = enemyRndIdx;
                enemyRndIdx += 10;
            }
        }

        // The next room starts on top of this one; its height is the section's max minus min.
        y += sectionsToUse[idx].max - sectionsToUse[idx].min;
        roomIdx++;
    }

    public bool HasCollision(Vector3 pos)
    {
        // Any tile in the collision tilemap at the cell containing pos counts as solid.
        return targetCollision.GetTile(targetCollision.WorldToCell(pos)) != null;
    }

    bool IsClear(Vector3Int v)
    {
        // True only when an 8 by 6 block of cells around v (-4 to 3 across, -3 to 2 up) is empty
        // in all three target tilemaps.
        for (int x = -4; x < 4; x++)
        {
            for (int y = -3; y < 3; y++)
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
        // Spawn additional rooms
        if (Utils.WithinScreen(cam, target, target.WorldToCell(cam.transform.position).x, y))
        {
            // SetupRoom raises y, so at most one room is added per frame until the build row
            // leaves the screen.
            SetupRoom();
        }


        Utils.ClearObjects(skyObjectInst, cam.transform.position, 0, -10);

        if(MainGameSystem.isArcadeMode && package != null)
        {
            // The arcade count mirrors numMonstersLeft, and the round is won once it reaches zero
            // or below.
            ArcadeBase.Quantity = numMonstersLeft;

            if(numMonstersLeft <= 0)
            {
                MainArcadeSystem.arcadeSuccessFinish = true;
            }
        }
    }

}
