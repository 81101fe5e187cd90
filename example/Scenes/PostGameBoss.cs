// The post-game boss: a game of bat and ball against the robot, whose ball is steered into the virus; the boss's
// cut scenes and dialogues come between its stages, and the beaten virus leads to "Boss4Intro". The field is narrow
// (its top and bottom marks close), so that the ball passes the virus and the bombs on its way between the bats.
using System.Linq;
using UnityEngine;
using static Build;

public static class PostGameBossScene
{
    /// <summary>
    /// Create sets this and Shows reads it; until Create has run, Shows returns an empty string.
    /// </summary>
    public static PostGameBoss Boss;

    public static void Register() => Registry.Scene("PostGameBoss", () => Create(), Shows);

    public static PostGameBoss Create()
    {
        var root = new GameObject("PostGameBoss");
        root.SetActive(false);
        var boss = Boss = root.AddComponent<PostGameBoss>();
        boss.BossMusic = Child<AudioSource>(root, "BossMusic");
        boss.BossMusic2 = Child<AudioSource>(root, "BossMusic2");
        boss.ping = Clip("ping");
        boss.bombSpawn = Clip("bombSpawn");
        boss.pingat = Clip("pingat");
        boss.virusat = Clip("virusat");
        boss.enemyHit = Clip("enemyHit");

        // TopPos and BottomPos take the same x values, -5 and 6, that the player's and robot's
        // bats are given below.
        boss.topPos = Child(root, "TopPos", -5, 0.2f);
        boss.bottomPos = Child(root, "BottomPos", 6, -0.2f);
        boss.playerPaddle = Sprite(root, "PlayerPaddle", -5, 0).gameObject;
        boss.robotPaddle = Sprite(root, "RobotPaddle", 6, 0).gameObject;
        boss.virus = Sprite(root, "Virus", 0, 0).gameObject;
        // The ball is given 4.67, between the virus at 0 and the robot bat at 6.
        boss.ballBomb = Hidden(Sprite(root, "Ball", 4.67f, 0).gameObject);
        boss.oldBall = Sprite(root, "OldBall").transform;
        boss.explosion = Explosion(root, "Explosion");
        boss.grid = Child(root, "Grid").transform;
        boss.enableOld = new[] { Sprite(root, "OldScreen").gameObject };
        boss.oldDialog = Hidden(Sprite(root, "OldDialog").gameObject);
        boss.camImage = Child<MeshRenderer>(root, "CamImage");
        // Bomb i and BombExplosion i share an index, so each bomb has its own explosion; the fifth
        // bomb sits at 0, the virus's own value.
        float[] bombX = { -3, -1.5f, 1.5f, 3, 0 };
        boss.bombs = bombX.Select((x, i) => Sprite(root, "Bomb" + i, x, 0).gameObject).ToArray();
        boss.explosions = bombX.Select((x, i) => Explosion(root, "BombExplosion" + i)).ToArray();
        // All bombs start inactive, so Shows reports no bomb count until some are switched on.
        foreach (var bomb in boss.bombs) bomb.SetActive(false);

        boss.speak = Child<Speak>(root, "Speak");
        boss.speak.digit = Child<SpriteRenderer>(boss.speak.gameObject, "Digit");
        boss.speak.baseDialog = Child(boss.speak.gameObject, "Dialog");
        boss.speak.dialogsfx = Child<AudioSource>(boss.speak.gameObject, "DialogSfx");
        // The speak object is switched off after its children are assigned, and Shows lists it
        // only while it is active.
        boss.speak.gameObject.SetActive(false);

        // Each dialogue is a child of the root holding a cut scene with one Say entry for the
        // given text.
        CutScene Dialog(string name, string text)
        {
            var obj = Child(root, name);
            return Cut(obj, Say(obj, text));
        }
        // A pause is a cut scene whose only entry is a delay with time 1.
        CutScene Pause(string name) => Cut(Child(root, name), Entry(CutScene.CutSceneType.Delay, time: 1));
        boss.BossIntro = Dialog("BossIntro", "You went too far! Beat me at my own game!");
        boss.DebugIntro = Pause("DebugIntro");
        boss.CPUDamage = Pause("CPUDamage");
        boss.DialogInterruptMom = Pause("DialogInterruptMom");
        boss.DialogInterruptBoss = Pause("DialogInterruptBoss");
        boss.DialogInterruptBossLaugh = Pause("DialogInterruptBossLaugh");
        boss.DialogWentTooFarMom = Pause("DialogWentTooFarMom");
        boss.DialogWentOkayMom = Pause("DialogWentOkayMom");
        boss.BossOuttro = Dialog("BossOuttro", "BossBeaten");
        root.SetActive(true);
        return boss;
    }

    static GameObject Explosion(GameObject root, string name)
    {
        var explosion = Sprite(root, name);
        // Each explosion animates three frames and starts inactive.
        explosion.gameObject.AddComponent<SpriteAnimation>().spr = Blanks(name, 3);
        explosion.gameObject.SetActive(false);
        return explosion.gameObject;
    }

    // The dialogues and cut scenes on screen, the bombs waiting for the virus, and the bats' and ball's places.
    static string Shows()
    {
        if (Boss == null) return "";
        var parts = new System.Collections.Generic.List<string>();
        // Only the root's direct children are checked, so a cut scene nested deeper is never
        // listed.
        foreach (Transform child in Boss.transform)
        {
            var cut = child.GetComponent<CutScene>();
            var text = child.Find("Text");
            // A cut scene is listed while its object is active and it is not done; its text is
            // added only when a child named Text exists and is active.
            if (cut != null && child.gameObject.activeSelf && !cut.IsDone())
                parts.Add(child.name + (text != null && text.gameObject.activeSelf ? $" text=\"{text.GetComponent<TextBox>().text}\"" : ""));
        }
        if (Boss.oldDialog.activeSelf) parts.Add("old dialog");
        if (Boss.speak.gameObject.activeSelf) parts.Add("speak");
        // The count is left out when no bomb is active, so an idle field reads as an empty string,
        // or for example "BossIntro bombs=2" mid-fight.
        int bombs = Boss.bombs.Count(b => b.activeSelf);
        if (bombs > 0) parts.Add("bombs=" + bombs);
        return string.Join(" ", parts);
    }
}
