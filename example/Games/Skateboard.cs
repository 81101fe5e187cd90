// The Skateboard race's prefab: the player skates right along the street, jumping with the button and pushing faster
// or slower with right/left. The course is laid, section by section, from the sections of a source tilemap (cut by
// separator tiles): the street's floor tiles (some boost tiles) and, as objects, coins, springs and tires that roll at
// the player. The street's floor is solid (layer 6) along the whole course. The last run ends at the finish.
using UnityEngine;
using UnityEngine.Tilemaps;
using static Build;

public static class SkateboardPack
{
    public static void Register() => Registry.Game("Race_Skateboard", 3, Create(), GeneralRacingPack.Shows, "Racing");

    const float Cell = 2f / 3f;

    static GameObject Create()
    {
        var racer = GeneralRacingPack.Create<SkateboardRacing>("Race_Skateboard");
        var root = racer.gameObject;
        racer.player.transform.localPosition = new Vector3(0, 0.25f, 0);
        racer.playerRen = racer.player.GetComponent<SpriteRenderer>();
        racer.playerSprites = Blanks("skater", 6);
        racer.playerColl = racer.player.AddComponent<BoxCollider2D>();
        racer.playerColl.size = new Vector2(Cell, 0.75f);
        racer.playerP0 = Child(root, "Start", 0, 0.25f).transform;
        racer.playerP1 = Child(root, "MidStart", 0, 0.25f).transform;
        racer.endPosition = Child(root, "Finish", 12, 0).transform;
        racer.endTM = Child(root, "FinishStreet");
        Box(root, "Street", 500, -0.5f, 1040, 1, 6);

        racer.floorSprite = Blank("floor");
        racer.boostSprite = Blank("boost");
        var separator = Blank("separator");
        var coin = Blank("coin");
        var spring = Blank("spring");
        var tire = Blank("tire");
        var map = Child<GenerateTilemaps>(root, "Map");
        racer.genMap = map;
        map.game = racer.game;
        map.camera = racer.cam;
        map.GenMapOnStart = false;
        map.separator = separator;
        racer.tilemap = Grid(map.gameObject, "Street", Cell);
        map.targetData = new[] { new GenerateTilemaps.TargetData { destMap = racer.tilemap, targetSprites = new[] { racer.floorSprite, racer.boostSprite } } };
        map.sectionList = new[] { new GenerateTilemaps.SectionData { sourceMap = Sections(root, "Sections", racer, separator, coin, spring, tire), numSections = 100 } };
        racer.midStartTilemap = Sections(root, "MidSections", racer, separator, coin, spring, tire);
        map.objectReplace = new[]
        {
            new Utils.ObjectReplace { sprite = coin, obj = Pickup(root, "Coin", 100).gameObject },
            new Utils.ObjectReplace { sprite = spring, obj = Spring(root) },
            new Utils.ObjectReplace { sprite = tire, obj = Tire(root, racer.cam) },
        };

        racer.explodeObj = Hidden(Sprite(root, "Explosion").gameObject);
        racer.boardLose = Sprite(root, "BoardLose").gameObject;
        racer.boardLose.AddComponent<SpriteAnimation>().spr = Blanks("boardLose", 2);
        racer.dogLose = Sprite(root, "DogLose").gameObject;
        racer.moveAudio = Child<AudioSource>(root, "Rolling");
        racer.lose = Clip("lose");
        racer.jumpAudio = Clip("jump");
        racer.landAudio = Clip("land");
        racer.boostAudio = Clip("boost");
        racer.bigJumpAudio = Clip("bigJump");
        return root;
    }

    // Three sections of 24 cells, each ended by a separator: the floor row (cell y -1) with a boost tile in the first,
    // and on the row above, near the end (off screen when the race starts), a coin, a spring and a tire, one in each.
    static Tilemap Sections(GameObject root, string name, SkateboardRacing racer, Sprite separator, params Sprite[] objects)
    {
        var map = Grid(root, name, Cell);
        for (int s = 0; s < 3; s++)
        {
            Fill(map, racer.floorSprite, s * 25, -1, s * 25 + 23, -1);
            Fill(map, separator, s * 25 + 24, -1, s * 25 + 24, -1);
            Fill(map, objects[s], s * 25 + 20, 0, s * 25 + 20, 0);
        }
        Fill(map, racer.boostSprite, 3, -1, 3, -1);
        return map;
    }

    static GameObject Spring(GameObject root)
    {
        var spring = Piece(root, "Spring", 7);
        var anim = spring.AddComponent<SpriteAnimation>();
        anim.spr = Blanks("spring", 2);
        anim.enabled = false;
        return spring;
    }

    static GameObject Tire(GameObject root, Camera cam)
    {
        var tire = Piece(root, "Tire", 9);
        var rolling = tire.AddComponent<SkateboardTire>();
        rolling.coll = tire.GetComponent<BoxCollider2D>();
        rolling.cam = cam;
        return tire;
    }
}
