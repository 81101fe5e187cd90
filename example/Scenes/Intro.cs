// The story's cut scenes. "Intro": the opening (StartingArea walks the player to the arcade, blinks the eyes and
// hands on to the cut scene), then the cut scene: a text, the friend walking up (MoveObject), the arcade's screen lit
// (SpriteSet), a pause (Delay), the screen's caption typed out by message (SendMessage TextBox.SetText), and PlayGame: a session of
// the first unlocked game, which returns to "IntroEnd". "IntroEnd": the story goes on with a text, marks the intro
// watched (SetCutsceneSaveData), saves (SaveGame) and goes to the hub. The state line shows the text on screen.
using System.Linq;
using UnityEngine;
using static Build;

public static class IntroScene
{
    static TMPro.TextMeshProUGUI[] texts = new TMPro.TextMeshProUGUI[0];
    static GameObject friend, screen, eyes;
    static TextBox caption;

    public static void Register()
    {
        Registry.Scene("Intro", CreateIntro, Shows);
        Registry.Scene("IntroEnd", CreateEnd, Shows);
    }

    static void CreateIntro()
    {
        var root = new GameObject("Intro");
        root.SetActive(false);
        Child<Camera>(root, "Camera");
        var player = Child(root, "Player", -6, 0);
        var area = root.AddComponent<StartingArea>();
        area.player = player;
        area.target = Child(root, "ArcadeFront", 0, 0);
        area.playerMove = Sprite(player, "Walking").gameObject;
        area.playerIdle = Sprite(player, "Idle").gameObject;
        eyes = area.eyes = Hidden(Sprite(root, "Eyes", 2, 1).gameObject);
        area.thisScene = root;

        var story = new GameObject("Story");
        friend = Sprite(story, "Friend", 6, 0).gameObject;
        screen = Sprite(story, "ArcadeScreen", 1, 1).gameObject;
        caption = Text(story, "Caption");
        caption.text = "INSERT COIN";
        var cut = Cut(story,
            Say(story, "story_arcade"),
            Entry(CutScene.CutSceneType.MoveObject, friend, time: 1),
            new CutScene.CutSceneEntry { cutsceneType = CutScene.CutSceneType.SpriteSet, objToEnable = screen, objSprite = Blank("screenLit"), time = 0.5f },
            Entry(CutScene.CutSceneType.Delay, time: 0.5f),
            Entry(CutScene.CutSceneType.SendMessage, caption.gameObject, "SetText"),
            Entry(CutScene.CutSceneType.PlayGame, param: "IntroEnd"));
        cut.entries[1].objTarget = Child(story, "FriendStop", 2, 0);
        string first = InputManager.Instance.progression.Where(p => p.unlockLevel <= 1 && p.genre != "Racing" && !p.gameName.Contains("_"))
            .Select(p => p.gameName).FirstOrDefault();
        cut.gameplayListData = new GameList.GameplayEntries
        {
            maingameList = new[] { first }, racingList = new string[0], numGames = 1, numIterations = 1, timeBetweenMin = 10, timeBetweenMax = 10,
        };
        area.nextScene = story;
        texts = Texts(cut).Append(caption.GetComponent<TMPro.TextMeshProUGUI>()).ToArray();
        root.SetActive(true);
    }

    static void CreateEnd()
    {
        var root = new GameObject("IntroEnd");
        root.SetActive(false);
        Child<Camera>(root, "Camera");
        texts = Texts(Cut(root,
            Say(root, "story_after"),
            Entry(CutScene.CutSceneType.SetCutsceneSaveData),
            Entry(CutScene.CutSceneType.SaveGame),
            Entry(CutScene.CutSceneType.SwitchToScene, param: "MainMenu")));
        friend = screen = eyes = null;
        root.SetActive(true);
    }

    static TMPro.TextMeshProUGUI[] Texts(CutScene cut) => cut.entries.Where(e => e.cutsceneType == CutScene.CutSceneType.TextBox)
        .Select(e => e.objToEnable.GetComponent<TMPro.TextMeshProUGUI>()).ToArray();

    static string Shows()
    {
        string s = string.Join(" ", texts.Where(t => t != null && t.gameObject.activeInHierarchy && !string.IsNullOrEmpty(t.text)).Select(t => "text=\"" + t.text + "\""));
        if (friend != null && friend.activeInHierarchy)
            s += $" friend@{friend.transform.position.x:0} screen={screen.GetComponent<SpriteRenderer>().sprite.name}";
        if (eyes != null && eyes.activeInHierarchy) s += " eyes";
        return s.Trim();
    }
}
