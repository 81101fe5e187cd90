using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Tilemaps;
using Xunit;

public class RPGTests : GameTest
{
    /// <summary>
    /// Parsed from the "x,y" field anew on each use, so it follows the hero.
    /// </summary>
    static Vector3Int At => new Vector3Int(int.Parse(Field("at").Split(',')[0]), int.Parse(Field("at").Split(',')[1]), 0);

    // The first steps from the hero towards the nearest enemy on the map, over the grass and trees the map shows.
    static List<Vector3Int> PathToEnemy(RPGSystem sys)
    {
        // Breadth-first from the hero. Each cell maps to the cell it was reached from, and the
        // start maps to itself, so the first enemy found is the nearest in steps.
        var from = new Dictionary<Vector3Int, Vector3Int> { [At] = At };
        var queue = new Queue<Vector3Int>(new[] { At });
        var steps = new[] { new Vector3Int(1, 0, 0), new Vector3Int(-1, 0, 0), new Vector3Int(0, 1, 0), new Vector3Int(0, -1, 0) };
        while (queue.Count > 0)
        {
            var cell = queue.Dequeue();
            // An enemy is a tile on enemy1 whose sprite is a non-boss enemy's small icon.
            var icon = sys.enemy1.GetTile<Tile>(cell)?.sprite;
            if (icon != null && sys.enemyData.Any(e => !e.isBoss && e.smallIcon == icon))
            {
                var path = new List<Vector3Int>();
                // Walks back to the hero, giving the steps in order without the hero's own cell.
                for (; cell != At; cell = from[cell]) path.Insert(0, cell);
                return path;
            }
            foreach (var step in steps)
            {
                var next = cell + step;
                var ground = sys.target.GetTile<Tile>(next)?.sprite;
                // Only grass and trees are entered, so an enemy counts only if it stands on one of
                // them.
                if (!from.ContainsKey(next) && (ground == sys.grass || ground == sys.trees))
                {
                    from[next] = cell;
                    queue.Enqueue(next);
                }
            }
        }
        // null when no enemy can be reached.
        return null;
    }

    void Until(System.Func<bool> done, int frames = 600)
    {
        // Returns quietly when the frames run out; the caller's asserts catch it.
        for (int i = 0; i < frames && !done(); i++) Frames(1);
    }

    // The hero walks to the nearest enemy, and the menu's FIGHT is chosen until the battle is over.
    void WalkToAnEnemyAndFight()
    {
        var sys = EngineHost.Live<RPGSystem>().Single();
        foreach (var cell in PathToEnemy(sys))
        {
            // Touching an enemy leaves the Map state, so the walk stops there.
            if (Field("state") != "Map") break;
            var dir = cell - At;
            // Each step is held until the hero arrives or a battle starts, then released, with 10
            // frames before the next.
            host.handler.OnMove(EngineHost.Input(new Vector2(dir.x, dir.y)));
            Until(() => At == cell || Field("state") != "Map", 60);
            host.handler.OnMove(EngineHost.Input(Vector2.zero));
            Frames(10);
        }
        Until(() => Field("state") == "Attack" || Field("state") == "Attacking");
        // The hero enters the battle at level 5 with 30 of 30 HP.
        Assert.Equal("HERO_LV5__30_30HP", Field("hero"));

        // At most 20 turns. Each Attack turn gets two presses to choose FIGHT.
        for (int i = 0; i < 20 && Field("state") != "BattleDone" && Field("state") != "LevelUp"; i++)
        {
            Until(() => Field("state") == "Attack" || Field("state") == "BattleDone" || Field("state") == "LevelUp");
            if (Field("state") == "Attack") Type("button", "button");
        }
    }

    [Fact]
    public void WalkingIntoAnEnemyStartsABattleThatTheMenuFightsToItsEndForItsPoints()
    {
        PlaySession(60, "RPG");
        Frames(60);
        WalkToAnEnemyAndFight();
        Assert.Equal("ENEMY_DEFEATED", Field("message"));
        Assert.True(MainGameSystem.score > 100 && MainGameSystem.score % 2 == 0); // the enemy's points and twice each hit's damage

        // Up to three presses past the result screens, a level-up among them, back to the map.
        for (int i = 0; i < 3 && Field("state") != "Map"; i++)
        {
            Type("button");
            Until(() => Field("state") == "Map" || Field("state") == "BattleDone");
        }
        Assert.Equal("Map", Field("state"));
    }

    // The boss form in the final boss's fight, which switches between it and Asteroids' first form: the spells that
    // the boss fight scripts (ice, ice, the cat, ice) take the boss's HP, and the end of its first stage shows the
    // boss's text; a press then starts the second form, the final forms of Asteroids and Digger, the boss's HP whole.
    [Fact]
    public void TheBossFormsSpellsEndItsFirstStageWithTheBossText()
    {
        SceneManager.LoadScene("FinalBossGame");
        // Each PlayRPG call plays one turn's menu presses; the long waits let each spell play out.
        BossTests.PlayRPG(host, "wait 200", "down", "stop", "button", "wait 10", "down", "stop", "down", "stop", "down", "stop", "button", "wait 10", "button", "wait 240");
        Assert.Equal(450, BossGameSystem.enemyHP);
        BossTests.PlayRPG(host, "button", "wait 10", "button", "wait 10", "button", "wait 240");
        BossTests.PlayRPG(host, "button", "wait 10", "up", "stop", "button", "wait 10", "button", "wait 400");
        BossTests.PlayRPG(host, "button", "wait 10", "down", "stop", "button", "wait 10", "button", "wait 400");
        Assert.Equal(0, BossGameSystem.enemyHP);
        Assert.Contains("text=\"You think you have won? This is only my first form!\"", Host.State());

        // A press after the text starts the second form at 900 HP.
        Type("wait 100", "button", "wait 10");
        Assert.Equal(900, BossGameSystem.enemyHP);
        // Checks every 10 frames, up to 1000, until a form's game shows in the state.
        for (int i = 0; i < 100 && !Host.State().Contains("game="); i++) Frames(10);
        Assert.Matches("game=(Asteroids|Digger_Boss) ", Host.State());
    }

    // In arcade, a won battle gives the enemy's gems as well as its points.
    [Fact]
    public void InArcadeAWonBattleGivesItsGems()
    {
        PlayArcade("RPG");
        Type("wait 30", "button", "wait 300");
        Assert.Contains("arcade=play level=QUEST", Host.State());

        WalkToAnEnemyAndFight();
        Assert.Equal("ENEMY_DEFEATED", Field("message"));
        // Depending on the enemy reached, the battle gives 5 or 10 gems.
        Assert.True(ArcadeBase.Quantity == 5 || ArcadeBase.Quantity == 10, "gems " + ArcadeBase.Quantity);
        // The HUD's left shows the gems held.
        Assert.Equal(ArcadeBase.Quantity, int.Parse(Field("left")));
    }
}
