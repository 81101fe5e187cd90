// The RPG micro-game's prefab: RPGSystem, which generates its map of grass, trees, water and mountains with enemies
// and treasures on it, and fights by menu: the battle overlays hold the cursor cells that its menus find. Its boss form
// (Bosspacks/RPG) is the fight with M.O.M. alone, by the scripted spells, whose end hands on to the boss fight's text;
// its arcade form (RPG_Arcade, in the GeneralArcade frame) is a timed quest for gems with three bosses on the map.
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Tilemaps;
using static Build;

public static class RPGPack
{
    public static void Register()
    {
        Registry.Game("RPG", 7, Create("RPG"), Shows, "Puzzle");
        Registry.Prefab("Bosspacks/RPG", Create("RPG_Boss", true));
        Registry.Prefab("Gamepacks/RPG_Arcade", Arcade());
        Registry.Arcades.Add(new InputManager.ArcadeData
        {
            gameName = "RPG", arcadePrefabName = "RPG_Arcade", topScore = 2000, gameplayLevel = 20, pregameTransition = "", progression = ""
        });
    }

    // The arcade form: one timed level; a won battle gives its gems (the frame's quantity) and a boss 60 seconds more,
    // and the third boss defeated ends it.
    static GameObject Arcade()
    {
        var root = Create("RPG_Arcade", bosses: 3);
        var frame = MainArcadeScene.Frame(root, root.GetComponent<Game>(),
            new GeneralArcade.Level { levelName = "QUEST", timer = 120 });
        frame.startingLives = 0;
        frame.gameOverOnNoLives = false;
        return root;
    }

    static GameObject Create(string name, bool boss = false, int bosses = 1)
    {
        var game = GamePrefab(name);
        game.isBossBattle = boss;
        var root = game.gameObject;
        var sys = root.AddComponent<RPGSystem>();
        sys.cam = game.cam;
        sys.source = Tiles(root, "Source");
        sys.target = Tiles(root, "Target");
        sys.enemy1 = Tiles(root, "Enemy1");
        sys.enemy2 = Tiles(root, "Enemy2");
        sys.grass = Blank("grass");
        sys.water = Blank("water");
        sys.trees = Blank("trees");
        sys.treasureClosed = Blank("treasureClosed");
        sys.treasureOpened = Blank("treasureOpened");
        sys.gems1 = Blanks("gem", 4);
        sys.gems2 = Blanks("gemB", 4);
        sys.mountainCenter = Blanks("mountain", 1);
        sys.mountainCorners = Blanks("mountainCorner", 12);
        sys.waterCorners = Blanks("waterCorner", 14);
        sys.heightMapValues = new[] { 10f, 8, 6, 4, 3, 2, 1, 0.5f };

        sys.player = Child(root, "Player").transform;
        sys.playerRen = sys.player.gameObject.AddComponent<SpriteRenderer>();
        sys.playerV = Blank("playerV");
        sys.playerH = Blank("playerH");
        sys.playerVAnim = Anim(sys.player.gameObject, "walkV");
        sys.playerHAnim = Anim(sys.player.gameObject, "walkH");
        sys.transitions = new GameObject[4];
        for (int i = 0; i < 4; i++) sys.transitions[i] = Hidden(Sprite(root, "Transition" + i).gameObject);

        sys.enemy = Sprite(root, "Enemy", 2, 1);
        sys.playerBattle = Sprite(root, "PlayerBattle", -2, 1);
        sys.enemy.gameObject.AddComponent<RPGAttack>();
        sys.playerBattle.gameObject.AddComponent<RPGAttack>();
        sys.enemy.gameObject.SetActive(false);
        sys.playerBattle.gameObject.SetActive(false);
        sys.playerDead = Sprite(root, "PlayerDead");
        sys.playerDead.gameObject.SetActive(false);
        sys.slash = Hidden(Anim(Child(root, "Slash"), "slash").gameObject);
        sys.enemyCursor = Hidden(Sprite(root, "EnemyCursor", 2, 2).gameObject);
        sys.playerCursor = Hidden(Sprite(root, "PlayerCursor", -2, 2).gameObject);
        sys.hurtBG = Hidden(Child(root, "HurtBG"));
        sys.playerHeal = Hidden(Anim(Child(root, "Heal"), "heal").gameObject);
        sys.enemyFire = Hidden(Anim(Child(root, "Fire"), "fire").gameObject);
        sys.enemyIce = Hidden(Anim(Child(root, "Ice"), "ice").gameObject);
        sys.bossShield = Hidden(Child(root, "BossShield"));
        sys.umbrellaBoss = Hidden(Child(root, "UmbrellaBoss"));
        // the boss's scenes: the cat (0) that runs between its marks (4 to 1 to 2, the umbrella to 3), and what rises (5)
        sys.bossStuff = new[]
        {
            Hidden(Sprite(root, "Cat").gameObject), Child(root, "CatMark1", 1, 1), Child(root, "CatMark2", 4, 1),
            Child(root, "UmbrellaMark", 4, 3), Child(root, "CatMark0", -4, 1), Hidden(Sprite(root, "Rising", 2, 1).gameObject),
        };
        sys.dog = Hidden(Child(root, "Dog"));
        sys.warning = Hidden(Sprite(root, "Warning").gameObject);
        foreach (var f in typeof(RPGSystem).GetFields())
            if (f.FieldType == typeof(AudioClip)) f.SetValue(sys, Clip(f.Name));

        // the battle's overlays: the cursor cells mark where each line of a menu is written
        sys.cursor = Blank("cursor");
        sys.blank = Blank("blank");
        sys.battleVisualOverlay = Off(Tiles(root, "BattleVisual"));
        sys.battleVisualOverlayFade = Off(Tiles(root, "BattleVisualFade"));
        sys.battleOverlay = Menu(root, "Battle", sys.cursor, 2);
        sys.commandOverlay = Menu(root, "Command", sys.cursor, 3);
        sys.magicOrItemOverlay = Menu(root, "Magic", sys.cursor, 4);
        sys.battleFinishedOverlay = Menu(root, "Finished", sys.cursor, 3);
        sys.battleCursor = Sprite(root, "BattleCursor").transform;
        var damage = Child<Score>(root, "Damage");
        damage.digit = Sprite(damage.gameObject, "Digit");
        sys.damageScore = Hidden(damage.gameObject);
        sys.bossNormal = Blank("bossNormal");

        sys.shopOverlay = Hidden(Child(root, "Shop"));
        sys.innOverlay = Hidden(Child(root, "Inn"));
        sys.shopEntries = new[] { Entry(sys.shopOverlay, "Weapon"), Entry(sys.shopOverlay, "Armor"), Entry(sys.shopOverlay, "Time") };
        sys.innEntries = new[] { Entry(sys.innOverlay, "Rest"), Entry(sys.innOverlay, "Leave") };
        sys.weaponCosts = new[] { 5, 10 };
        sys.armorCosts = new[] { 5, 10 };
        sys.timeCosts = new[] { 5 };
        sys.innCosts = new[] { 5 };
        sys.weaponIncrease = new[] { 1.5f, 2f };
        sys.armorIncrease = new[] { 0.75f, 0.5f };
        sys.innStats = Child<TextMeshProUGUI>(sys.innOverlay, "Stats");
        sys.shopSprite = Blank("shop");
        sys.innSprite = Blank("inn");

        // the boss form fights its first enemy; the map has as many bosses as the form asks for
        var bossData = Enumerable.Range(0, bosses).Select(i => new RPGSystem.EnemyData
        {
            enemyName = boss ? "M.O.M." : "Boss" + i, smallIcon = Blank("BossIcon" + i), smallIcon2 = Blank("BossIcon2" + i),
            largeSprite = Blank("Boss" + i), largeSprite2 = Blank("Boss2" + i), attack = 8 + 4 * i, numHP = 200 + 100 * i, score = 2000, loot = 50, isBoss = true
        });
        sys.enemyData = boss ? bossData.ToArray() : new[] { Enemy("Slime", 2, 12, 100, 5), Enemy("Bat", 4, 20, 200, 10) }.Concat(bossData).ToArray();
        sys.HPByLevel = new[] { 30, 40, 50, 60 };
        sys.MPByLevel = new[] { 10, 12, 14, 16 };
        sys.AttackByLevel = new[] { 6, 8, 10, 12 };
        sys.NextExpToLevel = new[] { 100, 200, 400 };
        return root;
    }

    static RPGSystem.EnemyData Enemy(string name, int attack, int hp, int score, int loot) => new RPGSystem.EnemyData
    {
        enemyName = name, smallIcon = Blank(name + "Icon"), smallIcon2 = Blank(name + "Icon2"), largeSprite = Blank(name),
        largeSprite2 = Blank(name + "2"), attack = attack, numHP = hp, score = score, loot = loot, chanceWeight = 1,
    };

    static SpriteAnimation Anim(GameObject go, string name)
    {
        if (go.GetComponent<SpriteRenderer>() == null) go.AddComponent<SpriteRenderer>();
        var anim = go.AddComponent<SpriteAnimation>();
        anim.spr = Blanks(name, 2);
        return anim;
    }

    // A menu overlay: a cursor cell at the start of each of its lines, two rows apart.
    static Tilemap Menu(GameObject root, string name, Sprite cursor, int rows)
    {
        var map = Off(Tiles(root, name));
        for (int r = 0; r < rows; r++)
            map.SetTile(new Vector3Int(2, 20 - r * 2, 0), Tile(cursor));
        return map;
    }

    static RPGOverlayEntry Entry(GameObject overlay, string name)
    {
        var entry = Child<RPGOverlayEntry>(overlay, name);
        entry.cursor = Hidden(Child(entry.gameObject, "Cursor"));
        entry.gem = Child(entry.gameObject, "Gem");
        entry.itemName = Child<TextMeshProUGUI>(entry.gameObject, "Name");
        entry.itemCost = Child<TextMeshProUGUI>(entry.gameObject, "Cost");
        return entry;
    }

    static T Off<T>(T c) where T : Component
    {
        c.gameObject.SetActive(false);
        return c;
    }

    // The state (the map, a battle's menus and fight, its end), the hero's cell on the map, and in a battle the hero's
    // line and the message that ends it.
    static string Shows(Game game)
    {
        var sys = game.GetComponent<RPGSystem>();
        Vector3Int at = sys.target.WorldToCell(sys.player.position);
        string shown = $"state={sys.state} at={at.x},{at.y}";
        if (sys.battleOverlay.gameObject.activeSelf) shown += " hero=" + Text(sys.battleOverlay, 1, 20, 20).Replace(' ', '_');
        if (sys.battleFinishedOverlay.gameObject.activeSelf) shown += " message=" + Text(sys.battleFinishedOverlay, 0, 18, 23).Replace(' ', '_');
        return shown;
    }
}
