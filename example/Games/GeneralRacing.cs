// What every race of the GeneralRacing family holds on its prefab (RacingGame with the racer, which both know): the
// camera that follows the race, the player, the start light, the trophy HUD that slides away at the start, the cheering
// stands, the course's tilemaps (the first run's, the middle runs', the last run's with the finish) and the sounds.
using UnityEngine;
using static Build;

public static class GeneralRacingPack
{
    public static T Create<T>(string name) where T : GeneralRacing, new()
    {
        var root = EngineHost.Prefab(name);
        var game = root.AddComponent<RacingGame>();
        var racer = root.AddComponent<T>();
        game.racing = racer;
        racer.game = game;
        racer.racingGame = game;
        game.bgm = Child<AudioSource>(root, "Music");
        game.cam = Child<Camera>(root, "Camera");
        racer.cam = game.cam;
        racer.bikeCamera = game.cam;
        game.toEnableForSubGame = new GameObject[0];
        game.spriteReplaceForSubGame = new Utils.SpriteReplacePairList[0];

        racer.player = Sprite(root, "Player").gameObject;
        game.player = racer.player;
        racer.signal = Sprite(root, "Signal", 0, 2);
        racer.signal.sprite = Blank("off");
        racer.signalSprites = new[] { Blank("red1"), Blank("red2"), Blank("red3"), Blank("go") };
        racer.trophyHUD = Child(root, "TrophyHUD", -4, 3);
        racer.cheerStands = Child(root, "CheerStands");
        racer.music = Child<AudioSource>(root, "RaceMusic");
        racer.audioSource = Child<AudioSource>(root, "Sound");
        racer.signal1 = Clip("signal1");
        racer.signal2 = Clip("signal2");
        racer.cheer = Clip("cheer");
        racer.mainTilemap = Tiles(root, "Course", Blank("course"), -5, -5, 5, 5);
        racer.MidTilemaps = new[] { Tiles(root, "MidCourse0", Blank("mid0"), -5, -5, 5, 5), Tiles(root, "MidCourse1", Blank("mid1"), -5, -5, 5, 5) };
        racer.endTilemap = Tiles(root, "EndCourse", Blank("end"), -5, -5, 5, 5);
        return racer;
    }

    // The start light and where the player is on the course.
    public static string Shows(Game game)
    {
        var racer = ((RacingGame)game).racing;
        Vector3 p = racer.player.transform.position - game.transform.position;
        return $"light={(racer.signal == null ? "gone" : racer.signal.sprite.name)} x={Mathf.RoundToInt(p.x)} y={Mathf.RoundToInt(p.y)}" +
               (racer.player.activeSelf ? "" : " crashed");
    }
}
