// The boss fights: BossGameSystem switches between the boss micro-games (Bosspacks/) while the boss and the player
// lose HP, and returns to the scene that started it (MainGameSystem.returnGameScene) when one of them is out of HP.
// One fight for each boss stage, each with its list of boss forms.
using UnityEngine;
using static Build;

public static class Boss1GameScene
{
    public static void Register()
    {
        Registry.Scene("Boss1Game", () => Create("Boss1Game", 30, "DungeonBoss1", "Boss2Platformer"), Shows);
        Registry.Scene("Boss2Game", () => Create("Boss2Game", 300, "Breakout", "Bomber", "Boxing", "Fighter", "Wrecking"), Shows);
        Registry.Scene("Boss3Game", () => Create("Boss3Game", 300, "HShooter", "ShootingGallery", "Digger", "TruckMaze"), Shows);
    }

    public static BossGameSystem Create(string name, int enemyHP, params string[] games)
    {
        var root = new GameObject(name);
        root.SetActive(false);
        var fight = root.AddComponent<BossGameSystem>();
        fight.gameList = games;
        fight.secondGameList = fight.gameList;
        fight.totalPlayerHP = 300;
        fight.totalEnemyHP = enemyHP;
        fight.staticScreen = Child(root, "Static");
        fight.mainCamera = Child(root, "MainCamera");
        fight.staticAudio = Child<AudioSource>(root, "StaticAudio");
        fight.music = Child<AudioSource>(root, "Music");
        fight.musicBoss1Loop = Clip("boss1Loop");
        fight.canvas = Child(root, "Canvas");
        fight.heartImages = Images(fight.canvas, "Heart", 3);
        fight.heartSprites = Blanks("heart", 4);
        fight.bossProgress = Child(fight.canvas, "BossProgress").transform;
        fight.flashProgress = Child(fight.canvas, "Flash");
        fight.flashProgress2 = Child(fight.canvas, "Flash2");
        fight.pauseMenu = PauseMenu(root);
        root.SetActive(true);
        return fight;
    }

    // The HP of both sides, the static between games, and pause.
    static string Shows()
    {
        var fight = BossGameSystem.Instance;
        if (fight == null) return "";
        return $"bossHP={BossGameSystem.enemyHP} playerHP={BossGameSystem.playerHP}" + (fight.staticScreen.activeSelf ? " static" : "") +
               Paused(fight.pauseMenu);
    }
}
