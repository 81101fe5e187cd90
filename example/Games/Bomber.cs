// The Bomber micro-game's prefab: the player's truck with the bomb it holds and the target marker, the town's tilemap
// that the system fills with roads, buildings and water, and the templates it spawns: the bomb, the enemy trucks and
// the collectables.
using UnityEngine;
using static Build;

public static class BomberPack
{
    public static void Register()
    {
        Registry.Game("Bomber", 4, Create("Bomber"), Shows);
        Registry.Prefab("Gamepacks/Bomber_Arcade", Arcade());
        Registry.Arcades.Add(new InputManager.ArcadeData
        {
            gameName = "Bomber", arcadePrefabName = "Bomber_Arcade", topScore = 2000, gameplayLevel = 20, pregameTransition = "", progression = "3Lives"
        });
        Registry.Prefab("Bosspacks/Bomber", Boss());
    }

    // The boss form: the boss drives after the truck and, as the fight goes on, shoots at it and scatters viruses;
    // a blast near the boss takes its HP, the boss or a shot on the truck the player's.
    static GameObject Boss()
    {
        var root = Create("Bomber_Boss");
        var system = root.GetComponent<BomberSystem>();
        system.IsBossBattle = system.game.isBossBattle = true;
        system.BossRen = Sprite(root, "Boss", 3, 0, 9);
        system.BossEnemy = system.BossRen.transform;
        system.BossHit = Clip("bossHit");
        system.BossBullet = Shot(root, "BossBullet");
        system.BossVirus = Shot(root, "BossVirus");
        return root;
    }

    // A shot of the boss (the Digger's boss shoots the same).
    public static GameObject Shot(GameObject root, string name)
    {
        var shot = Sprite(root, name, 0, 0, 9).gameObject;
        shot.AddComponent<HShooterEnemyBullet>();
        shot.SetActive(false);
        return shot;
    }

    // The arcade form: the Gamepack in the GeneralArcade frame; each level's enemies (arcadeDef) are what is left to
    // blast, and the last one blasted ends the level.
    static GameObject Arcade()
    {
        var root = Create("Bomber_Arcade");
        var system = root.GetComponent<BomberSystem>();
        system.arcadeDef = new[]
        {
            new BomberSystem.ArcadeLevelDef { enemyDef = new[] { new BomberSystem.ArcadeEnemyDef { enemyType = BomberSystem.EnemyType.Follower, numEnemies = 1 } } },
            new BomberSystem.ArcadeLevelDef { enemyDef = new[] { new BomberSystem.ArcadeEnemyDef { enemyType = BomberSystem.EnemyType.Shooter, numEnemies = 2 } } },
        };
        MainArcadeScene.Frame(root, system.game,
            new GeneralArcade.Level { levelName = "TOWN 1", gameLevelIdx = 0 },
            new GeneralArcade.Level { levelName = "TOWN 2", gameLevelIdx = 1, param1 = 4, param2 = 2 });
        return root;
    }

    static GameObject Create(string name)
    {
        var system = GamePack<BomberSystem>(name);
        var root = system.gameObject;
        system.game = root.GetComponent<Game>();
        system.cam = system.game.cam;
        system.source = Grid(root, "Town", 2f / 3);
        system.roads = new[] { Blank("road") };
        system.buildingsSmall = new[] { Blank("building") };
        system.water = Blanks("water", 3);
        system.bossBase = Blank("bossBase");

        system.playerRen = Sprite(root, "Player");
        system.player = system.playerRen.transform;
        system.playerTruck = Blanks("truck", 8);
        system.bomb = Sprite(system.player.gameObject, "Bomb").transform;
        system.target = Sprite(root, "Target").transform;
        system.baseCollectable = Child(root, "Spawned").transform;
        system.explodeAudio = Child<AudioSource>(root, "Explode");
        system.throwAudio = Child<AudioSource>(root, "Throw");
        system.deathAudio = Child<AudioSource>(root, "Death");

        var bomb = Sprite(root, "ThrownBomb");
        system.bombPrefab = bomb.gameObject.AddComponent<BomberBomb>();
        bomb.gameObject.SetActive(false);
        system.enemyTruck = Blanks("enemyTruck", 4);
        system.enemy = Enemy(system, "Enemy");
        system.enemyShooter = Enemy(system, "EnemyShooter");
        system.enemyAI = Enemy(system, "EnemyAI");
        system.enemyBoss = Enemy(system, "EnemyBoss");
        system.smallCollectable = Gem(root, "Small", 50);
        system.bigCollectable = Gem(root, "Big", 200);
        system.redCollectable = Gem(root, "Red", 1000);
        return root;
    }

    static GameObject Enemy(BomberSystem system, string name)
    {
        var enemy = Sprite(system.gameObject, name).gameObject.AddComponent<BomberEnemy>();
        enemy.system = system;
        enemy.gameObject.SetActive(false);
        return enemy.gameObject;
    }

    static GameObject Gem(GameObject root, string name, int score)
    {
        var gem = Box(root, name, 0, 0, 0.3f, 0.3f, 7).gameObject;
        gem.AddComponent<Collectable>().collectScore = score;
        gem.SetActive(false);
        return gem;
    }

    // The truck's cell, and whether it has been hit.
    static string Shows(Game game)
    {
        var system = game.GetComponent<BomberSystem>();
        if (system.source == null || system.game.cam == null) return "";
        Vector3Int cell = system.source.WorldToCell(system.player.position);
        return $"truck={cell.x},{cell.y}" + (system.IsPlayerDead() ? " hit" : "");
    }
}
