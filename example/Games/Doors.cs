// The Doors micro-game's prefab: a tower of floors, two cells apart, that the system lays out as the player climbs
// (doors leading two floors up, lifts one floor up, gems, blocks and enemies on the floors), with the player and its
// gun, the shots, and the pieces as templates wired to the system.
using UnityEngine;
using static Build;

public static class DoorsPack
{
    const float Cell = 2f / 3f;

    public static void Register() => Registry.Game("Doors", 4, Prefab(), Shows);

    static T Enemy<T>(GameObject parent, DoorsSystem sys, string name, int hp, int score) where T : DoorsEnemy, new()
    {
        var enemy = Piece(parent, name, 9, 0.5f, 1f).AddComponent<T>();
        enemy.sys = sys;
        enemy.numHP = hp;
        enemy.addScore = score;
        enemy.gotHit = Clip("hit");
        return enemy;
    }

    static DoorEnemyProjectile Shot(GameObject parent, DoorsSystem sys, string name, bool isPlayer)
    {
        var shot = Piece(parent, name, isPlayer ? 0 : 9, 0.2f, 0.2f).AddComponent<DoorEnemyProjectile>();
        shot.sys = sys;
        shot.isPlayer = isPlayer;
        shot.blockParticles = Piece(parent, "BlockParticles");
        shot.gotHit = Clip("blockHit");
        return shot;
    }

    static SpriteAnimation Anim(GameObject on, string name)
    {
        var anim = on.AddComponent<SpriteAnimation>();
        anim.spr = Blanks(name, 2);
        anim.enabled = false;
        return anim;
    }

    static GameObject Prefab()
    {
        var game = GamePrefab("Doors");
        var root = game.gameObject;
        var sys = root.AddComponent<DoorsSystem>();
        sys.cam = game.cam;
        sys.game = game;
        sys.target = Grid(root, "Target", Cell);
        sys.separator = Blank("Separator");

        // The walls of the tower: a first stretch and a stretch repeated above it, each ended by a separator row.
        var wall = Blank("Wall");
        sys.source = Grid(root, "Source", Cell);
        sys.sourceRepeat = Grid(root, "Repeat", Cell);
        foreach (var map in new[] { sys.source, sys.sourceRepeat })
        {
            Fill(map, wall, -9, 0, -9, 5);
            Fill(map, wall, 8, 0, 8, 5);
            map.SetTile(new Vector3Int(-9, 6, 0), Tile(sys.separator));
        }

        // Floor 0 starts at the cell (-8, -4); the player stands on it in the middle.
        sys.lowerLeftPos = Child(root, "LowerLeft", -8 * Cell + Cell / 2, -4 * Cell + Cell / 2);
        var body = Child(root, "Player", 0 * Cell + Cell / 2, -5 * Cell + Cell / 2 + 1f / 3f, 10);
        sys.player = body.transform;
        sys.playerRen = Sprite(body, "Sprite");
        sys.anims = new[] { Anim(sys.playerRen.gameObject, "Idle"), Anim(sys.playerRen.gameObject, "Walk"),
            Anim(sys.playerRen.gameObject, "InDoor"), Anim(sys.playerRen.gameObject, "OutDoor") };
        sys.playerGun = Child(body, "Gun");
        sys.gunRen = Sprite(sys.playerGun, "GunSprite");
        sys.playerAim = Child(body, "Aim", 0.3f, 0).transform;
        sys.playerDead = Piece(root, "PlayerDead");
        sys.playerShot = Shot(root, sys, "PlayerShot", true).gameObject;
        sys.playerDeath = Clip("death");
        sys.doorOpen = Clip("door");
        sys.elevatorAudio = Clip("elevator");

        sys.doors = new[] { Piece(root, "DoorRed"), Piece(root, "DoorBlue"), Piece(root, "DoorGreen") };
        sys.elevatorBG = Piece(root, "Shaft");
        sys.elevator = Piece(root, "Elevator");
        Sprite(sys.elevator, "A");
        Sprite(sys.elevator, "B");
        sys.elevatorSprites = Blanks("elevator", 4);
        sys.number = Piece(root, "Number").GetComponent<SpriteRenderer>();

        // Gems, enemies and blocks stand a cell tall, from the player's feet to the height of its shots.
        sys.blueGem = Pickup(root, "BlueGem", 50, 0.5f, 1f).gameObject;
        sys.redGem = Pickup(root, "RedGem", 500, 0.5f, 1f).gameObject;

        // A block takes three shots: its stages are the children "1", "2", "3".
        var block = Piece(root, "Block", 6, 0.6f, 1f);
        for (int i = 1; i <= 3; i++) Child(block, i.ToString()).SetActive(i == 1);

        var ball = Enemy<DoorsEnemyBall>(root, sys, "Ball", 1, 100);
        ball.ren = ball.GetComponent<SpriteRenderer>();
        var alien = Enemy<DoorsEnemyAlien>(root, sys, "Alien", 2, 200);
        alien.ren = alien.GetComponent<SpriteRenderer>();
        alien.anim = Anim(Child<SpriteRenderer>(alien.gameObject, "Attack").gameObject, "Attack");
        alien.projectile = Shot(root, sys, "AlienShot", false).gameObject;
        var slime = Enemy<DoorsEnemySlime>(root, sys, "Slime", 1, 100);
        slime.ren = slime.GetComponent<SpriteRenderer>();
        slime.anim = Anim(slime.gameObject, "Drip");
        sys.slime = slime.gameObject;
        sys.endSpawns = new[] { alien.gameObject, block };
        sys.midSpawns = new[] { ball.gameObject, block };
        return root;
    }

    // What the screen shows: the floor the player is on and where along it, and the player's death while it plays.
    static string Shows(Game game)
    {
        var sys = game.GetComponent<DoorsSystem>();
        Vector3Int at = sys.target.WorldToCell(sys.player.position) - sys.target.WorldToCell(sys.lowerLeftPos.transform.position);
        return $"floor={(at.y + 1) / 2} x={at.x}" + (sys.playerDead.activeSelf ? " dead" : "");
    }
}
