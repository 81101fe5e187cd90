// The boss's stage: BossManager plays the intro on the first visit (a cut scene whose data calls BossManager's music
// and Boss3IntroNIS.StartMotion, as the scene's timeline would), which flies off into the fight "Boss1Game"; a beaten
// boss skips it. Back from the fight, a win plays the outro and a loss the fail screen, each then going to the hub.
using UnityEngine;
using static Build;

public static class Boss1Scene
{
    public static BossManager Manager;

    public static void Register() => Registry.Scene("Boss1", () => Create(), Shows);

    public static BossManager Create()
    {
        var root = new GameObject("Boss1");
        root.SetActive(false);
        var manager = Manager = root.AddComponent<BossManager>();
        manager.bossScene = "Boss1Game";
        manager.music = Child<AudioSource>(root, "Music");
        manager.winMusic = Clip("win");
        manager.gameProgression = Child<GameProgression>(root, "GameProgression");

        manager.intro = Child(root, "Intro");
        var nis = Child<Boss3IntroNIS>(manager.intro, "Mom");
        nis.mom = Sprite(nis.gameObject, "MomSprite").transform;
        nis.sceneToLoad = manager.bossScene;
        nis.blastOff = Clip("blastOff");
        nis.blasters = Child(nis.gameObject, "Blasters");
        nis.blasters.SetActive(false);
        var text = Text(manager.intro, "Text");
        Scene(manager.intro, Message(root, "StartMusic"), Say(text, "Boss"), Message(nis.gameObject, "StartMotion"));

        manager.outtroLong = Child(root, "OuttroLong");
        Scene(manager.outtroLong, Message(root, "PlayFinishMusic"), Say(Text(manager.outtroLong, "Text"), "BossBeaten"), Hub());
        manager.outtroShort = Child(root, "OuttroShort");
        Scene(manager.outtroShort, Message(root, "PlayFinishMusic"), Wait(2), Hub());
        manager.bossFail = Child(root, "BossFail");
        Scene(manager.bossFail, Message(root, "StopMusic"), Wait(2), Hub());
        root.SetActive(true);
        return manager;
    }

    // A cut scene on an inactive object: it plays when the object is enabled.
    static void Scene(GameObject obj, params CutScene.CutSceneEntry[] entries)
    {
        obj.AddComponent<CutScene>().entries = entries;
        obj.SetActive(false);
    }

    static CutScene.CutSceneEntry Message(GameObject to, string message) =>
        new CutScene.CutSceneEntry { cutsceneType = CutScene.CutSceneType.SendMessage, objToEnable = to, paramStr = message };

    static CutScene.CutSceneEntry Say(TextBox box, string text)
    {
        box.gameObject.SetActive(false);
        return new CutScene.CutSceneEntry { cutsceneType = CutScene.CutSceneType.TextBox, objToEnable = box.gameObject, paramStr = text };
    }

    static CutScene.CutSceneEntry Wait(float time) =>
        new CutScene.CutSceneEntry { cutsceneType = CutScene.CutSceneType.Delay, time = time };

    static CutScene.CutSceneEntry Hub() =>
        new CutScene.CutSceneEntry { cutsceneType = CutScene.CutSceneType.SwitchToScene, paramStr = "MainMenu" };

    // The cut scene playing, with its text.
    static string Shows()
    {
        if (Manager == null) return "";
        foreach (var obj in new[] { Manager.intro, Manager.outtroLong, Manager.outtroShort, Manager.bossFail })
            if (obj.activeSelf)
            {
                var text = obj.transform.Find("Text");
                return obj.name.ToLowerInvariant() + (text != null && text.gameObject.activeSelf ? " text=\"" + text.GetComponent<TMPro.TMP_Text>().text + "\"" : "");
            }
        return "";
    }
}
