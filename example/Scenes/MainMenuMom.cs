// The hub's character who talks to the player (MOMSpeak): back from a session she speaks, and when the banked score
// reaches the next level she raises the player's level (the only caller of InputManager.LevelUp), names the unlock,
// and celebrates while the world map (MapSystem, one node per level) moves the player's marker on. Part of the hub
// scene (MainMenu), which holds her beside its HUD and GameProgression.
using UnityEngine;
using static Build;

public static class MainMenuMom
{
    public static MOMSpeak Create(GameObject root, GameProgression progression, PlatformerCharacter player)
    {
        var mom = Child<MOMSpeak>(root, "Mom");
        mom.gameProgression = progression;
        mom.player = player;
        mom.baseGameObject = mom.gameObject;
        mom.digit = Sprite(mom.gameObject, "Letter");
        mom.momFace = Sprite(mom.gameObject, "Face");
        mom.momAnim = mom.momFace.gameObject.AddComponent<SpriteAnimation>();
        mom.momAnim.spr = Blanks("mom", 2);
        mom.baseDialog = Child(mom.gameObject, "Dialog");
        mom.dialogsfx = Child<AudioSource>(mom.gameObject, "DialogSFX");
        mom.levelUpSFX = Child<AudioSource>(mom.gameObject, "LevelUpSFX");
        mom.mainMusic = Child<AudioSource>(root, "Music");
        mom.playreCelebrate = Child(root, "PlayerCelebrate");
        mom.levelUpObject = Child(mom.gameObject, "LevelUp");
        mom.levelUpDest = Child(mom.gameObject, "LevelUpDest", 0, 3);
        mom.momTalkLight = Child(mom.gameObject, "TalkLight");
        mom.momBodyNormal = Child(mom.gameObject, "Body");
        mom.momBodyArmUp = Child(mom.gameObject, "BodyArmUp");
        mom.levelUpBGA = Child(root, "LevelUpBGA");
        mom.levelUpBGB = Child(root, "LevelUpBGB");
        mom.confetti = Sprite(root, "Confetti").gameObject;
        mom.confettiStart = Child(root, "ConfettiStart", -5, 5).transform;
        mom.confettiEnd = Child(root, "ConfettiEnd", 5, 5).transform;
        mom.confettiColors = new[] { Color.white, Color.yellow };
        mom.celebrationDirectors = new UnityEngine.Playables.PlayableDirector[0];
        mom.disableWhenEvil = new GameObject[0];
        foreach (var go in new[] { mom.playreCelebrate, mom.levelUpObject, mom.levelUpBGA, mom.levelUpBGB, mom.confetti })
            go.SetActive(false);

        mom.mapSystem = Child<MapSystem>(root, "MapSystem");
        mom.mapSystem.mapObject = Child(root, "Map");
        mom.mapSystem.miniPlayer = Child(root, "MiniPlayer");
        mom.mapSystem.mapNode = Blank("node");
        mom.mapSystem.bossNode = Blank("bossNode");
        mom.mapSystem.mapTileMap = Tiles(mom.mapSystem.mapObject, "MapTiles", mom.mapSystem.mapNode, 0, 0, InputManager.Instance.GetMaxLevelIndex(), 0);
        mom.mapSystem.mapObject.SetActive(false);
        mom.mapSystem.miniPlayer.SetActive(false);

        // The event she offers: its sign over the session pipe (double score or play), the cancel sign over the pipe out.
        mom.eventSystem = Events(root);
        mom.eventSystem.playSign = Hidden(Sprite(root, "PlaySign", -MainMenuScene.Step, 4).gameObject);
        mom.eventSystem.score2xsign = Hidden(Sprite(root, "Score2xSign", -MainMenuScene.Step, 4).gameObject);
        mom.eventSystem.cancelSign = Hidden(Sprite(root, "CancelSign", MainMenuScene.Step, 4).gameObject);
        return mom;
    }

    // The events' effects on screen (EventSystem), in the hub and in the session: the falling gems of the hidden
    // objects (1), the speed lines (2), the object that hides the view (3), the viruses (4), under the collection base.
    public static EventSystem Events(GameObject root)
    {
        var events = Child<EventSystem>(root, "EventSystem");
        events.collectionBase = Child(events.gameObject, "Collection");
        events.hideObject = Hidden(Sprite(events.gameObject, "Hide").gameObject);
        events.hideObject2 = Hidden(Sprite(events.gameObject, "Hide2").gameObject);
        events.virusObject = Hidden(Sprite(events.gameObject, "Virus").gameObject);
        events.speedLineObject = Hidden(Sprite(events.gameObject, "SpeedLine").gameObject);
        events.gems = new[] { Hidden(Sprite(events.gameObject, "Gem").gameObject), Hidden(Sprite(events.gameObject, "Gem2").gameObject),
            Hidden(Sprite(events.gameObject, "RedGem").gameObject) };
        return events;
    }
}
