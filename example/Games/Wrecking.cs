// The Wrecking micro-game's prefab: the player with its walk, punch, climb and drop animations, the 6x6 wall that
// the system fills from its block templates (four plain colours, the star, the two bombs and the pow block), and the
// enemy templates (spike balls, icicles, the fireball and the ghost) that drop or fly in on layer 9. Its boss form
// (Bosspacks/Wrecking) has no wall: the spider boss roams over the player.
using System.Linq;
using UnityEngine;
using static Build;

public static class WreckingPack
{
    public static void Register()
    {
        Registry.Game("Wrecking", 5, Create("Wrecking"), Shows);
        Registry.Prefab("Gamepacks/Wrecking_Arcade", Arcade());
        Registry.Arcades.Add(new InputManager.ArcadeData
        {
            gameName = "Wrecking", arcadePrefabName = "Wrecking_Arcade", topScore = 2000, gameplayLevel = 20, pregameTransition = "", progression = "3Lives"
        });
        Registry.Prefab("Bosspacks/Wrecking", Boss());
    }

    // The boss form: no wall; the spider bounces between its two corners, and a punch that meets it takes its HP.
    static GameObject Boss()
    {
        var root = Create("Wrecking_Boss");
        var system = root.GetComponent<WreckingSystem>();
        root.GetComponent<Game>().isBossBattle = true;
        system.bossSpiderRen = Sprite(root, "Spider", 0, 0, 9);
        system.bossPos = system.bossSpiderRen.transform;
        system.bossBL = Child(root, "SpiderBL", -5f / 3, -4f / 3).transform;
        system.bossTR = Child(root, "SpiderTR", 5f / 3, 2).transform;
        return root;
    }

    // The arcade form: the Gamepack in the GeneralArcade frame. A level's param1 is the wall's colours (4 or 5),
    // param2 its quota (0 walls to wreck, 1 points to get, 2 a chain to make) and param3 how many.
    static GameObject Arcade()
    {
        var root = Create("Wrecking_Arcade");
        var game = root.GetComponent<Game>();
        game.toEnableForSubGame = new GameObject[0];
        game.spriteReplaceForSubGame = new Utils.SpriteReplacePairList[0];
        MainArcadeScene.Frame(root, game,
            new GeneralArcade.Level { levelName = "WALL 1", gameLevelIdx = 0, param1 = 4, param2 = 1, param3 = 100 },
            new GeneralArcade.Level { levelName = "WALL 2", gameLevelIdx = 1, param1 = 4, param2 = 2, param3 = 3 },
            new GeneralArcade.Level { levelName = "WALL 3", gameLevelIdx = 2, param1 = 5, param2 = 0, param3 = 2 });
        return root;
    }

    static GameObject Create(string name)
    {
        var system = GamePack<WreckingSystem>(name);
        var root = system.gameObject;
        system.cam = root.GetComponent<Game>().cam;
        system.bottomLeft = new Vector3(-5f / 3, -2, 0);
        system.spacing = new Vector3(2f / 3, 2f / 3, 0);
        system.blockObject = Child(root, "Blocks");
        system.baseCollectable = Child(root, "Spawned").transform;
        system.audioSource = Child<AudioSource>(root, "Sound");
        system.hitAudio = Clip("hit");
        system.destroyAudio = Clip("destroy");
        system.explodeAudio = Clip("explode");
        system.deathAudio = Clip("death");

        system.playerRen = Sprite(root, "Player");
        system.player = system.playerRen.transform;
        system.playerIdle = system.playerRen.sprite;
        system.playerWalkAnimation = Animation(system.player.gameObject, "walk", 0.1f);
        system.playerPunchAnimation = Animation(system.player.gameObject, "punch", 0.05f);
        system.playerUpAnimation = Frames(root, "Climb");
        system.playerDownAnimation = Frames(root, "Drop");
        system.playerDead = Hidden(Sprite(root, "PlayerDead").gameObject);
        system.bom = Sprite(root, "Bom").gameObject;
        system.target = Child(root, "Target").transform;
        system.cornerPositions = new[] { Child(root, "CornerBL", -5f / 3, -2), Child(root, "CornerTR", 5f / 3, 4f / 3) };

        system.bombLeftRightBlock = Blank("bombH");
        system.bombUpDownBlock = Blank("bombV");
        system.powBlock = Blank("pow");
        system.explodeAnim = Blanks("explode", 3);
        system.blocks = Enumerable.Range(0, 5).Select(i => Block(root, "Block" + i, Blank("block" + i), WreckingBlock.SpecialBlockType.None)).ToArray();
        system.starBlock = Block(root, "Star", Blank("star"), WreckingBlock.SpecialBlockType.StarBlock);
        system.bombHBlock = Block(root, "BombH", system.bombLeftRightBlock, WreckingBlock.SpecialBlockType.HBomb);
        system.bombVBlock = Block(root, "BombV", system.bombUpDownBlock, WreckingBlock.SpecialBlockType.VBomb);
        system.blastBlock = Block(root, "Pow", system.powBlock, WreckingBlock.SpecialBlockType.Pow);

        system.enemySpikeBall = Piece(root, "SpikeBall", 9).AddComponent<WreckingEnemySpike>().gameObject;
        system.enemySpikeBall.GetComponent<WreckingEnemySpike>().sfx = system.audioSource;
        system.enemyIcicle = Piece(root, "Icicle", 9).AddComponent<WreckingEnemyIcicle>().gameObject;
        system.enemyIcicle.GetComponent<WreckingEnemyIcicle>().sfx = system.audioSource;
        system.fireball = Piece(root, "Fireball", 9).AddComponent<WreckingFireball>().gameObject;
        system.ghost = Piece(root, "Ghost", 9);

        system.uiImages = Images(root, "UI", 2);
        system.mainQty = Child(root, "MainQty");
        system.ratioQty = Child(root, "RatioQty");
        system.ratioLeft = Images(root, "RatioL", 2);
        system.ratioRight = Images(root, "RatioR", 2);
        return root;
    }

    static SpriteAnimation Animation(GameObject go, string name, float timeBetween)
    {
        var anim = go.AddComponent<SpriteAnimation>();
        anim.spr = Blanks(name, 3);
        anim.timeBetween = timeBetween;
        anim.enabled = false;
        return anim;
    }

    // A climb or drop: two frames shown one after the other, once.
    static GameObjectAnimation Frames(GameObject root, string name)
    {
        var anim = Child<GameObjectAnimation>(root, name);
        anim.obj = new[] { Sprite(anim.gameObject, name + "0").gameObject, Sprite(anim.gameObject, name + "1").gameObject };
        anim.timeBetween = 0.1f;
        anim.loop = false;
        anim.enabled = false;
        return anim;
    }

    static GameObject Block(GameObject root, string name, Sprite sprite, WreckingBlock.SpecialBlockType type)
    {
        var ren = Sprite(root, name);
        ren.sprite = sprite;
        Animation(ren.gameObject, name + "Break", 0.05f);
        var block = ren.gameObject.AddComponent<WreckingBlock>();
        block.blockType = type;
        block.bonus = Clip("bonus");
        block.explode = Clip("explode");
        ren.gameObject.SetActive(false);
        return ren.gameObject;
    }

    // The player's place on the wall, or that it is falling after a hit.
    static string Shows(Game game)
    {
        var system = game.GetComponent<WreckingSystem>();
        if (system.playerDead.activeSelf) return "player=down";
        Vector3 p = (system.player.position - system.cam.transform.position - system.bottomLeft) * 1.5f;
        return $"player={Mathf.RoundToInt(p.x)},{Mathf.RoundToInt(p.y)}";
    }
}
