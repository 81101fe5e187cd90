// The Marbles micro-game's prefab: the marble, and the sections of course that the system lays one below the other
// from its templates: a plain start, and a stretch with a hole in the middle and a gem beside it. Each section marks
// its top and bottom with the separation tile; floors (layer 6), the hole (layer 4) and the respawn points (layer 11)
// are its MarbleFloors and boxes.
using UnityEngine;
using UnityEngine.Tilemaps;
using static Build;

public static class MarblesPack
{
    public static void Register() => Registry.Game("Marbles", 3, Create(), Shows);

    static GameObject Create()
    {
        var system = GamePack<MarblesSystem>("Marbles");
        var root = system.gameObject;
        system.game = root.GetComponent<Game>();
        system.game.cam.transform.localPosition = new Vector3(0.5f, 0, 0);
        system.grav = -30;
        system.separation = Blank("separation");

        system.playerRen = Sprite(root, "Marble", 0.5f, -1);
        system.player = system.playerRen.transform;
        system.playerPoint = Child(system.player.gameObject, "Point").transform;
        system.playerRespawn = Sprite(root, "Respawn").transform;
        system.sfxRespawn = Clip("respawn");
        system.sfxFall = Clip("fall");
        system.sfxLand = Clip("land");
        system.sfxBump = Clip("bump");

        system.subGameSources = Child(root, "Sections").transform;
        system.destSource = Child(root, "Course").transform;
        var start = Section(system, "Start", 4);
        var holes = Section(system, "Hole", 8);
        Box(holes.gameObject, "Void", 0.5f, -2, 2, 2, 4);
        var rim = Sprite(holes.gameObject, "Rim", 0.5f, -1);
        var priority = holes.gameObject.AddComponent<MarbleSpritePriority>();
        priority.player = system.player;
        priority.sprites = new[] { rim };
        var gem = Box(holes.gameObject, "Gem", -1.2f, -2, 0.5f, 0.5f, 7).gameObject.AddComponent<Collectable>();
        gem.collectScore = 100;
        system.subGames = new[]
        {
            new MarblesSystem.SubgameData
            {
                startSections = new[] { start }, midSectionsNormal = new[] { holes }, midSectionsObstacles = new MarbleSection[0]
            }
        };
        return root;
    }

    // A section of course, cells high: its separation tiles, its floor and a respawn point at its top.
    static MarbleSection Section(MarblesSystem system, string name, int cells)
    {
        var section = Child<MarbleSection>(system.subGameSources.gameObject, name);
        section.sys = system;
        section.mainTilemap = Child<Tilemap>(section.gameObject, "Tiles");
        section.mainTilemap.SetTile(new Vector3Int(0, 0, 0), Tile(system.separation));
        section.mainTilemap.SetTile(new Vector3Int(0, -cells, 0), Tile(system.separation));
        Floor(system, section, "Floor", 0.5f - cells / 2f, 6, cells, 6);
        Floor(system, section, "RespawnPoint", -0.5f, 1, 1, 11);
        return section;
    }

    static void Floor(MarblesSystem system, MarbleSection section, string name, float y, float w, float h, int layer)
    {
        var floor = Box(section.gameObject, name, 0.5f, y, w, h, layer).gameObject.AddComponent<MarbleFloor>();
        floor.sys = system;
        floor.heightValues = new[] { 0f };
        floor.slopePoints = new Transform[0];
        floor.cachedPoints = new Vector3[0];
    }

    // Where the marble is, or that it has fallen and waits to come back.
    static string Shows(Game game)
    {
        var system = game.GetComponent<MarblesSystem>();
        Vector3 p = system.player.localPosition;
        return system.playerRen.enabled ? $"marble={p.x:0.0},{p.y:0.0}" : "marble=fallen";
    }
}
