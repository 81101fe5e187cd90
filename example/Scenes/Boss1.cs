// The boss stages: BossManager plays the intro on the first visit (a cut scene whose data calls BossManager's music
// and Boss3IntroNIS.StartMotion, as the scene's timeline would), which flies off into the stage's fight ("Boss1Game"
// for "Boss1"); a beaten boss skips it. Back from the fight, a win plays the outro and a loss the fail screen, each
// then going to the hub. Each stage is in the player's progression ("Boss_<Scene>"): the level that unlocks it makes
// the hub's session pipe load it. The last, "Boss4", is the final boss's: the character turns evil as it unlocks, and
// its intro flies off into the post-game boss, which leads on through Boss4Intro, FinalBossGame and FinalBossFinal
// back to the stage.
using UnityEngine;
using static Build;

public static class Boss1Scene
{
    public static BossManager Manager;

    public static void Register()
    {
        Stage("Boss1", "Boss1Game", 4);
        Stage("Boss2", "Boss2Game", 7);
        Stage("Boss3", "Boss3Game", 9);
        Stage("Boss4", "PostGameBoss", 11);
    }

    static void Stage(string name, string fight, int unlockLevel)
    {
        Registry.Scene(name, () => Create(name, fight), Shows);
        Registry.Boss(name, unlockLevel);
    }

    static BossManager Create(string name, string fight)
    {
        var root = new GameObject(name);
        root.SetActive(false);
        var manager = Manager = root.AddComponent<BossManager>();
        manager.bossScene = fight;
        manager.music = Child<AudioSource>(root, "Music");
        manager.winMusic = Clip("win");
        manager.gameProgression = Child<GameProgression>(root, "GameProgression");

        manager.intro = Child(root, "Intro");
        var nis = Child<Boss3IntroNIS>(manager.intro, "Mom");
        nis.mom = Sprite(nis.gameObject, "MomSprite").transform;
        nis.sceneToLoad = manager.bossScene;
        nis.blastOff = Clip("blastOff");
        nis.blasters = Hidden(Child(nis.gameObject, "Blasters"));
        Cut(manager.intro, Message(root, "StartMusic"), Say(manager.intro, "Boss"), Message(nis.gameObject, "StartMotion"));

        manager.outtroLong = Child(root, "OuttroLong");
        Cut(manager.outtroLong, Message(root, "PlayFinishMusic"), Say(manager.outtroLong, "BossBeaten"), Hub());
        manager.outtroShort = Child(root, "OuttroShort");
        Cut(manager.outtroShort, Message(root, "PlayFinishMusic"), Wait(2), Hub());
        manager.bossFail = Child(root, "BossFail");
        Cut(manager.bossFail, Message(root, "StopMusic"), Wait(2), Hub());
        root.SetActive(true);
        return manager;
    }

    static CutScene.CutSceneEntry Message(GameObject to, string message) => Entry(CutScene.CutSceneType.SendMessage, to, message);

    static CutScene.CutSceneEntry Wait(float time) => Entry(CutScene.CutSceneType.Delay, time: time);

    static CutScene.CutSceneEntry Hub() => Entry(CutScene.CutSceneType.SwitchToScene, param: "MainMenu");

    // The cut scene playing, with its text.
    static string Shows()
    {
        if (Manager == null) return "";
        foreach (var obj in new[] { Manager.intro, Manager.outtroLong, Manager.outtroShort, Manager.bossFail })
            if (obj.activeSelf)
            {
                var text = obj.transform.Find("Text");
                return obj.name.ToLowerInvariant() + (text != null && text.gameObject.activeSelf ? " text=\"" + text.GetComponent<TextBox>().text + "\"" : "");
            }
        return "";
    }
}
