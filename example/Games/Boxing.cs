// The Boxing micro-game's prefab: the player with its block and hurt poses and its four timelines (dodges and
// punches), the enemy robot with its head, arms, antennae, shields and screen faces, and the missile it launches;
// the boss form's spider is there too.
using UnityEngine;
using UnityEngine.Playables;
using static Build;

public static class BoxingPack
{
    public static void Register()
    {
        Registry.Game("Boxing", 6, Create("Boxing"), Shows);
        Registry.Prefab("Bosspacks/Boxing", Boss());
    }

    // The boss form: the spider in the robot's place, its shield up or down by turns; the punches that land take its
    // HP, and its missiles, falling late in a round, the player's.
    static GameObject Boss()
    {
        var root = Create("Boxing_Boss");
        root.GetComponent<Game>().isBossBattle = true;
        return root;
    }

    static GameObject Create(string name)
    {
        var boxing = GamePack<Boxing>(name);
        var root = boxing.gameObject;
        boxing.game = root.GetComponent<Game>();

        boxing.player = Sprite(root, "Player", 0, -2).gameObject;
        boxing.playerBlock = Hidden(Sprite(root, "PlayerBlock", 0, -2).gameObject);
        boxing.playerHurt = Hidden(Sprite(root, "PlayerHurt", 0, -2).gameObject);
        boxing.dodgeLeft = Timeline(root, "DodgeLeft", 0.5f);
        boxing.dodgeRight = Timeline(root, "DodgeRight", 0.5f);
        boxing.punchLow = Timeline(root, "PunchLow", 0.25f);
        boxing.punchHigh = Timeline(root, "PunchHigh", 0.25f);

        boxing.enemy = Sprite(root, "Enemy", 0, 1).gameObject;
        boxing.enemyHead = Sprite(boxing.enemy, "Head", 0, 1).gameObject;
        boxing.enemyHeadFlip = Sprite(boxing.enemy, "HeadFlip", 0, 1).gameObject.AddComponent<SpriteAnimation>();
        boxing.enemyHeadFlip.spr = Blanks("headFlip", 3);
        boxing.enemyHeadFlip.gameObject.SetActive(false);
        boxing.enemyArms = Sprite(boxing.enemy, "Arms").gameObject;
        boxing.enemyAntennae = Hidden(Sprite(boxing.enemy, "Antennae", 0, 2).gameObject);
        boxing.shieldUpper = Sprite(boxing.enemy, "ShieldUpper", 0, 0.5f).gameObject;
        boxing.shieldLower = Sprite(boxing.enemy, "ShieldLower", 0, -0.5f).gameObject;
        boxing.shieldUpper.SetActive(false);
        boxing.shieldLower.SetActive(false);
        boxing.enemyScreenStates = Child(boxing.enemy, "Screen").transform;
        foreach (string face in new[] { "Normal", "ShieldUp", "ShieldDown", "Warning" })
            Sprite(boxing.enemyScreenStates.gameObject, face).gameObject.SetActive(face == "Normal");
        boxing.scoreSpawn = Child(root, "ScoreSpawn", 0, 2);

        boxing.missile = Hidden(Sprite(root, "Missile").gameObject);
        boxing.missileExplosion = Hidden(Sprite(root, "Explosion").gameObject);
        boxing.missileOrigin = Child(root, "MissileOrigin", 0, 1);
        boxing.missileTarget = Child(root, "MissileTarget", 0, -2);
        boxing.missileLaunch = Clip("missileLaunch");
        boxing.punch = Clip("punch");
        boxing.punchBlocked = Clip("punchBlocked");
        boxing.enemyWarningPunch = Clip("warning");
        boxing.enemyPunch = Clip("enemyPunch");
        boxing.shieldAudio = Clip("shield");

        boxing.bossSpiderRen = Sprite(root, "Spider", 0, 2);
        boxing.bossSpider = boxing.bossSpiderRen.gameObject;
        boxing.bossSpiderTarget = Child(root, "SpiderTarget", 0, 0);
        return root;
    }

    static PlayableDirector Timeline(GameObject root, string name, float seconds)
    {
        var director = Child<PlayableDirector>(root, name);
        director.extrapolationMode = DirectorWrapMode.None;
        EngineHost.Timeline(director, seconds);
        return director;
    }

    // The player's pose and the robot's face.
    static string Shows(Game game)
    {
        var boxing = game.GetComponent<Boxing>();
        string pose = boxing.playerHurt.activeSelf ? "hurt" : boxing.playerBlock.activeSelf ? "block" :
            boxing.dodgeLeft.state == PlayState.Playing ? "dodge-left" : boxing.dodgeRight.state == PlayState.Playing ? "dodge-right" :
            boxing.punchLow.state == PlayState.Playing || boxing.punchHigh.state == PlayState.Playing ? "punch" : "guard";
        string face = "";
        foreach (Transform t in boxing.enemyScreenStates) if (t.gameObject.activeSelf) face = t.name;
        return $"player={pose} robot={face}";
    }
}
