// The MonsterAttack Gamepack: the monster walks an island that the game makes from its height map (water, sand,
// grass, trees, mountains) with towns of buildings, crates, bombs and tanks; its fire burns trees and buildings, breaks
// crates into gems and power-ups and hurts tanks, whose shots and the bombs cost lives.
using UnityEngine;
using UnityEngine.Tilemaps;
using static Build;

public static class MonsterAttackPack
{
    public static void Register() => Registry.Game("MonsterAttack", 8, Create(), Shows);

    public static GameObject Create()
    {
        var game = GamePrefab("MonsterAttack");
        var root = game.gameObject;
        var sys = root.AddComponent<MonsterAttackSystem>();
        sys.cam = game.cam;
        // Deep water, water, sand, grass, trees, mountains, as the map's heights are laid out.
        sys.terrain = new[] { Blank("deepWater"), Blank("water"), Blank("sand"), Blank("grass"), Blank("trees"), Blank("mountain") };
        sys.buildings = Blanks("building", 2);
        sys.destroyedTree = Blank("burnedTree");
        sys.destroyedBuilding = Blank("burnedBuilding");
        sys.canMoveTerrain = List(sys.terrain[1], sys.terrain[2], sys.terrain[3], sys.destroyedTree, sys.destroyedBuilding);
        sys.borders = Blanks("border", 6);
        sys.heightMapValues = new[] { 10f, 8f, 6f, 4f, 3f, 2f, 1f, 0.5f };
        sys.source = Tiles(root, "Source");
        sys.target = Tiles(root, "Island");
        sys.hborders = Tiles(root, "HBorders");
        sys.vborders = Tiles(root, "VBorders");
        sys.enemy2 = Tiles(root, "Enemies");
        sys.hurtAudio = Clip("hurt");
        sys.explode = Clip("explode");
        sys.fireCollect = Clip("fireCollect");
        sys.monsterShot = Clip("monsterShot");

        sys.player = Child(root, "Monster").transform;
        sys.playerRen = sys.player.gameObject.AddComponent<SpriteRenderer>();
        sys.playerRenFlash = new[] { sys.playerRen };
        sys.playerSprites = Blanks("monster", 9);
        sys.playerWater = Child(sys.player.gameObject, "Water");
        sys.playerFiringH = Child(sys.player.gameObject, "FiringH");
        sys.playerFiringV = Child(sys.player.gameObject, "FiringV");
        sys.enemy = Sprite(root, "Enemy");

        var fire = Piece(root, "Fire").AddComponent<MonsterAttackFire>();
        fire.sys = sys;
        fire.destroyAudio = Clip("fireDestroy");
        fire.hitAudio = Clip("fireHit");
        sys.FireProjectile = fire;
        sys.explosion = Piece(root, "Explosion");
        sys.gemBlue = Gem(root, "GemBlue", 100);
        sys.gemGreen = Gem(root, "GemGreen", 500);
        sys.gemRed = Gem(root, "GemRed", 1000);
        sys.fireAddItem2 = Piece(root, "AddFire2", 7, 0.5f);
        sys.fireAddItem3 = Piece(root, "AddFire3", 7, 0.5f);
        sys.crate = Piece(root, "Crate", 9, 0.8f);
        sys.bomb = Piece(root, "Bomb", 7, 0.5f);
        var shell = Piece(root, "Shell").AddComponent<MonsterAttackProjectile>();
        shell.sys = sys;
        shell.hitPlayer = Clip("shellHit");
        var tank = Piece(root, "Tank", 9, 0.8f).AddComponent<MonsterAttackTank>();
        tank.sys = sys;
        tank.projectile = shell;
        tank.destroyAudio = Clip("tankDestroy");
        sys.tank = tank.gameObject;
        return root;
    }

    static GameObject Gem(GameObject root, string name, int score)
    {
        var gem = Piece(root, name, 7, 0.5f);
        gem.AddComponent<Collectable>().collectScore = score;
        return gem;
    }

    // The trees and buildings burned near the monster, the arcade's lives that hits lower, and the monster's cell.
    static string Shows(Game game)
    {
        var sys = game.GetComponent<MonsterAttackSystem>();
        Vector3Int at = sys.target.WorldToCell(sys.player.position);
        int burned = 0;
        for (int x = at.x - 12; x <= at.x + 12; x++)
            for (int y = at.y - 12; y <= at.y + 12; y++)
            {
                var tile = sys.target.GetTile<Tile>(new Vector3Int(x, y, 0));
                if (tile != null && (tile.sprite == sys.destroyedTree || tile.sprite == sys.destroyedBuilding)) burned++;
            }
        return $"burned={burned} lives={MainArcadeSystem.numLives} at={at.x},{at.y}" + (sys.isInWater ? " swimming" : "");
    }
}
