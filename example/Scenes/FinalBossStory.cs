// The final boss's cut scenes, built as the Logo is: "Boss4Intro", after the post-game boss, types the boss's words and
// goes on to its fight, FinalBossGame; "FinalBossFinal", after the fight's second form, types the end and goes back to
// the final boss's stage (Boss4), which marks the boss beaten and returns to the hub.
using UnityEngine;
using static Build;

public static class FinalBossStoryScene
{
    static TextBox text;

    public static void Register()
    {
        Registry.Scene("Boss4Intro", () => Create("Boss4Intro", "Enough games. Now you face me!", "FinalBossGame"), Shows);
        Registry.Scene("FinalBossFinal", () => Create("FinalBossFinal", "The arcade is free again. Thank you!", "Boss4"), Shows);
    }

    static void Create(string name, string words, string next)
    {
        var root = new GameObject(name);
        root.SetActive(false);
        Child<Camera>(root, "Camera");
        var say = Say(root, words);
        text = say.objToEnable.GetComponent<TextBox>();
        Cut(root, say, Entry(CutScene.CutSceneType.SwitchToScene, param: next));
        root.SetActive(true);
    }

    static string Shows() => text != null && text.gameObject.activeInHierarchy ? $"text=\"{text.text}\"" : "";
}
