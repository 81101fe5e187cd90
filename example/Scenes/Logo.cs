// The Logo scene: a CutScene whose entries show the logo with its jingle for a while, then switch to the hub.
using UnityEngine;
using static Build;

public static class LogoScene
{
    static GameObject logo;

    public static void Register() => Registry.Scene("Logo", Create, () => logo != null && logo.activeSelf ? "logo" : "");

    static void Create()
    {
        var root = new GameObject("Logo");
        root.SetActive(false);
        Child<Camera>(root, "Camera");
        logo = Hidden(Sprite(root, "Logo").gameObject);
        var cutScene = root.AddComponent<CutScene>();
        cutScene.entries = new[]
        {
            new CutScene.CutSceneEntry { cutsceneType = CutScene.CutSceneType.SwitchGameObject, objToEnable = logo, time = 2, audioClip = Clip("logo") },
            new CutScene.CutSceneEntry { cutsceneType = CutScene.CutSceneType.SwitchToScene, paramStr = "MainMenu" },
        };
        root.SetActive(true);
    }
}
