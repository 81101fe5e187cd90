using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Tilemaps;
using Xunit;

public class TruckMazeTests : GameTest
{
    TruckMazeSystem sys;

    Vector3Int Cell(Transform t) => sys.source.WorldToCell(t.position);

    /// <summary>
    /// Sprites from index 6 of playerTruck on count as crashed; a sprite not in the array gives -1.
    /// </summary>
    bool Crashed => System.Array.IndexOf(sys.playerTruck, sys.playerRen.sprite) >= 6;

    // The first step of the shortest way along the roads from the truck to the nearest piece of that name.
    Vector2 Toward(string piece)
    {
        var targets = new HashSet<Vector3Int>(sys.baseCollectable.Cast<Transform>().Where(t => t.name == piece).Select(Cell));
        var start = Cell(sys.player);
        // Maps each reached cell to the first step taken from the start; the start's own entry is
        // zero.
        var first = new Dictionary<Vector3Int, Vector3Int> { [start] = Vector3Int.zero };
        var queue = new Queue<Vector3Int>(new[] { start });
        var steps = new[] { new Vector3Int(1, 0, 0), new Vector3Int(-1, 0, 0), new Vector3Int(0, 1, 0), new Vector3Int(0, -1, 0) };
        while (queue.Count > 0)
        {
            var at = queue.Dequeue();
            // Breadth-first, so the first target dequeued is a nearest one; the start as a target
            // gives zero.
            if (targets.Contains(at)) return new Vector2(first[at].x, first[at].y);
            foreach (var step in steps)
            {
                var next = at + step;
                // Only road tiles are entered; an empty cell has no tile, so its sprite is null.
                if (first.ContainsKey(next) || !sys.roads.Contains(sys.source.GetTile<Tile>(next)?.sprite)) continue;
                // Neighbours of the start record their own step, and every later cell inherits it.
                first[next] = at == start ? step : first[at];
                queue.Enqueue(next);
            }
        }
        // No reachable target gives a zero move.
        return Vector2.zero;
    }

    // Seeded: the road runs right from the start, and an enemy truck is near enough to be met.
    [Fact]
    public void TheTruckPicksUpTheBagsOnTheRoadsAndCrashesIntoAnEnemyTruck()
    {
        PlaySeeded(1, 30, "TruckMaze");
        Frames(59);
        sys = EngineHost.Live<TruckMazeSystem>().Single();
        Type("right");
        Assert.True(Cell(sys.player).x > 1);
        // Ten per cell driven along the road from column 0.
        Assert.Equal(10 * Cell(sys.player).x, MainGameSystem.score);

        int lives = MainArcadeSystem.numLives;
        for (int i = 0; i < 300 && !Crashed; i++)
        {
            // Replanned every four frames as the truck moves.
            host.handler.OnMove(EngineHost.Input(Toward("EnemyTruck")));
            Frames(4);
        }
        Assert.True(Crashed);
        Assert.Equal(lives - 1, MainArcadeSystem.numLives);
    }

    // The arcade town's quota is five bags: picking them up ends the level.
    [Fact]
    public void InArcadeTheQuotaOfBagsEndsTheLevel()
    {
        PlayArcade("TruckMaze");
        Type("wait 30", "button", "wait 400");
        sys = EngineHost.Live<TruckMazeSystem>().Single();
        var frame = EngineHost.Live<GeneralArcade>().Single();
        Assert.Equal(5, ArcadeBase.Quantity);

        for (int i = 0; i < 100 && ArcadeBase.Quantity > 0; i++)
        {
            host.handler.OnMove(EngineHost.Input(Toward("Truck-Collectable")));
            Frames(4);
        }
        Assert.Equal(0, ArcadeBase.Quantity);
        Type("stop", "wait 30");
        Assert.True(frame.levelCompleteScreen.activeSelf || frame.endScreen.activeSelf);
    }

    // The boss form as a boss battle loads it (Bosspacks/TruckMaze), seeded: a star makes the truck invincible, and
    // its crash into the boss's truck then lowers the boss's HP by 25.
    [Fact]
    public void TheInvincibleTrucksCrashIntoTheBossLowersItsHP()
    {
        BossGameSystem.enemyHP = 100;
        UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Bosspacks/TruckMaze")).GetComponent<Game>().SetSeed(1);
        Frames(1);
        sys = EngineHost.Live<TruckMazeSystem>().Single();
        for (int i = 0; i < 600 && BossGameSystem.enemyHP == 100; i++)
        {
            // Heads for a star until invisMusic is set, then for an enemy truck.
            host.handler.OnMove(EngineHost.Input(Toward(BossGameSystem.invisMusic ? "EnemyTruck" : "Star")));
            Frames(4);
        }
        // One crash takes 25 of the boss's 100 HP.
        Assert.Equal(75, BossGameSystem.enemyHP);
    }
}
