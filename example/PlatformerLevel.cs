// The standalone Platformer level (Gamepacks/Standalone/PlatformerLevel, which WorldMapManager loads from the world
// map's home), built in code with blank placeholders for the art, as its prefab would hold it.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using static Build;

public static class PlatformerLevel
{
    /// <summary>
    /// Create runs once, here, so a single prefab instance is registered; Registry.ShowGame strips
    /// "(Clone)" from a live game's name and matches it to the "PlatformerLevel" key to pick State.
    /// </summary>
    public static void Register()
    {
        Registry.Prefab("Gamepacks/Standalone/PlatformerLevel", Create());
        Registry.Shows("PlatformerLevel", game => State(game.GetComponent<PlatformerSystem>()));
    }

    // The standalone Platformer level: ground with a pit, a coin, and the finish button at the far end.
    public static GameObject Create()
    {
        var game = GamePrefab("PlatformerLevel", 0, 3);
        var root = game.gameObject;
        var system = root.AddComponent<PlatformerSystem>();
        system.cam = game.cam;

        system.HUDBase = Child(root, "HUDBase", 0, 0);
        system.HUD = Child(system.HUDBase, "HUD", 0, 0).AddComponent<Tilemap>();
        system.lifeLocation = Blank("lifeLocation");
        system.scoreLocation = Blank("scoreLocation");
        // The same sprite objects stored in lifeLocation and scoreLocation are placed on the HUD's
        // row 8, at columns 1 and 10.
        system.HUD.SetTile(new Vector3Int(1, 8, 0), new Tile { sprite = system.lifeLocation });
        system.HUD.SetTile(new Vector3Int(10, 8, 0), new Tile { sprite = system.scoreLocation });
        system.titleScreen = Child(root, "Title", 0, 0);
        system.readyScreen = Child(root, "Ready", 0, 0);
        system.gameOverScreen = Child(root, "GameOver", 0, 0);
        // All three screens start hidden, so Screen reports "play" until something turns one of
        // them on.
        system.titleScreen.SetActive(false);
        system.readyScreen.SetActive(false);
        system.gameOverScreen.SetActive(false);
        system.buttonPushed = Blank("buttonPushed");
        system.finishButton = Child(root, "FinishButton", 25, -0.1f).transform;
        system.finishButton.gameObject.AddComponent<SpriteRenderer>().sprite = Blank("button");

        Box(root, "Ground", -1, -0.5f, 18, 1, 6);
        Box(root, "Ground2", 19.75f, -0.5f, 20.5f, 1, 6);
        // The coin is a Collectable worth 100 points.
        Box(root, "Coin", 3, 0.5f, 0.5f, 0.5f, 7).gameObject.AddComponent<Collectable>().collectScore = 100;

        var character = PlatformerPack.Character(root, game);
        system.character = character;
        return root;
    }

    // What the player sees: the screen shown, the HUD's score and lives, and where the character is.
    public static string Screen(PlatformerSystem system)
    {
        // The checks run in order, so an active title, ready or game-over screen outranks a pushed
        // button; "level complete" is a reference comparison with the buttonPushed sprite.
        if (system.titleScreen.activeSelf) return "title";
        if (system.readyScreen.activeSelf) return "ready";
        if (system.gameOverScreen.activeSelf) return "game over";
        if (system.finishButton.GetComponent<SpriteRenderer>().sprite == system.buttonPushed) return "level complete";
        return "play";
    }

    public static string HudDigits(PlatformerSystem system, List<Utils.SpriteLocations> pos, int length)
    {
        string s = "";
        // A null list gives "". Otherwise the loop reads length tiles rightward from pos[0]; a
        // missing tile adds nothing, and a sprite absent from numbers adds "-1".
        for (int i = 0; pos != null && i < length; i++)
        {
            var tile = system.HUD.GetTile<Tile>(new Vector3Int(pos[0].x + i, pos[0].y, 0));
            // The digit is the sprite's index in InputManager's numbers, so tiles holding
            // numbers[0] and numbers[5] read "05".
            s += tile == null ? "" : Array.IndexOf(InputManager.Instance.numbers, tile.sprite).ToString();
        }
        return s;
    }

    public static string State(PlatformerSystem system)
    {
        // The position is taken relative to the level's root; Math.Round rounds halves to even, so
        // 2.5 gives 2 and 3.5 gives 4.
        Vector3 p = system.character.transform.position - system.transform.position;
        return $"screen={Screen(system)} score={HudDigits(system, system.scorePos, 7)} lives={HudDigits(system, system.lifePos, 1)} " +
               $"x={(int)Math.Round(p.x)} y={(int)Math.Round(p.y)}";
    }
}
