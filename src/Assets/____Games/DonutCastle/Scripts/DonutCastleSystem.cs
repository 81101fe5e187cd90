/*
 * Builds the level at start from a hidden source tilemap, copying it into a visible map and a
 * collision map that the enemies and hammer read. It also spawns enemies at door tiles and runs
 * timed trap doors. Each frame advances the elapsed game timer, closes expired trap doors and
 * refills empty door slots.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class DonutCastleSystem : MonoBehaviour
{
    [Serializable]
    public class EnemySpawn
    {
        public GameObject obj;
        /// <summary>
        /// Elapsed game time, in seconds, before this enemy may be chosen.
        /// </summary>
        public float minTime;
    }

    public Game game;

    public Tilemap source;
    public Tilemap target;
    public Tilemap targetCollision;
    public Transform player;
    public List<Sprite> solid;
    public List<Sprite> ladder;
    public Sprite trap;
    public Sprite trapOpen;
    public Sprite door;

    public EnemySpawn[] enemies;
    public AudioClip openTrapDoorAudio;
    public AudioClip enemyDestroy;

    public GameObject specialGem;

    /// <summary>
    /// Cell bounds of the play area, used by enemies to wrap around the edges.
    /// </summary>
    public int yBottom = -7;
    public int yTop = 7;
    public int xLeft = -15;
    public int xRight = 6;
    public float respawnTimerInterval = 5;

    public DonutJar[] jars;

    private List<Utils.SpriteLocations> trapLoc;
    private List<Utils.SpriteLocations> doorLoc;
    public class TrapDoor
    {
        public Tile originalTile;
        public Vector3Int pos;
        public float timer;
    }
    private List<TrapDoor> traps;
    /// <summary>
    /// One slot per door location, holding that door's live enemy, or null once it is destroyed.
    /// </summary>
    private GameObject[] enemySpawns;
    private float[] respawnTimer;
    private float timer;

    private void Start()
    {
        source.gameObject.SetActive(false);
        target.gameObject.SetActive(true);
        targetCollision.gameObject.SetActive(true);

        trapLoc = Utils.FindSprites(source, trap);
        doorLoc = Utils.FindSprites(source, door);

        traps = new List<TrapDoor>();
        Utils.CopyTilemap(source, target, null, solid);
        Utils.CopyTilemap(source, targetCollision, solid);

        enemySpawns = new GameObject[doorLoc.Count];

        respawnTimer = new float[doorLoc.Count];
        // Passing true spawns at every door straight away, without waiting for the interval.
        UpdateRespawns(true);

        // One randomly chosen jar is given the special gem.
        jars[game.GetRandInt(0, jars.Length)].objToSpawn = specialGem;
    }

    private void UpdateRespawns(bool init)
    {
        for (int i = 0; i < doorLoc.Count; i++)
        {
            var spawnPos = target.GetCellCenterWorld(new Vector3Int(doorLoc[i].x, doorLoc[i].y, 0));
            if (enemySpawns[i] == null)
            {
                // A door only refills while the player is more than 3 units away, and its timer
                // pauses while the player is near.
                if ((player.position - spawnPos).magnitude > 3f)
                {
                    respawnTimer[i] += Time.deltaTime;
                    if (init || respawnTimer[i] > respawnTimerInterval)
                    {
                        respawnTimer[i] = 0;                        
                        bool succ = false;
                        // Random picks repeat until an enemy whose minTime has passed comes up, so
                        // at least one entry must qualify at the current timer.
                        while (!succ)
                        {
                            int rand = game.GetRandInt(0, enemies.Length);
                            if (timer >= enemies[rand].minTime)
                            {
                                enemySpawns[i] = Utils.Spawn(enemies[rand].obj, transform, spawnPos);
                                var enemy = enemySpawns[i].GetComponent<DonutEnemy>();
                                if (enemy!=null)
                                {
                                    // Randomly flips the spawned enemy's direction signs and its
                                    // horizontal facing.
                                    enemy.dir.x *= (game.GetRandInt(0, 2) == 0 ? 1 : -1);
                                    enemy.dir.y *= (game.GetRandInt(0, 2) == 0 ? 1 : -1);
                                    var scale = enemy.transform.localScale;
                                    scale.x *= (game.GetRandInt(0, 2) == 0 ? 1 : -1);
                                    enemy.transform.localScale = scale;
                                }
                                succ = true;
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Opens a trap door in the cell below the hit cell. Its collision tile is removed so enemies
    /// fall through, and the open sprite is shown. The door closes after 1 second.
    /// </summary>
    public void HitHammer(Vector3Int pos)
    {
        var tile = targetCollision.GetTile<Tile>(pos + new Vector3Int(0, -1, 0));
        if (tile != null && tile.sprite == trap)
        {
            targetCollision.SetTile(pos + new Vector3Int(0, -1, 0), null);
            var newtile = (Tile)ScriptableObject.CreateInstance("Tile");
            newtile.sprite = trapOpen;
            target.SetTile(pos + new Vector3Int(0, -1, 0), newtile);
            var newtrap = new TrapDoor();
            newtrap.originalTile = tile;
            newtrap.pos = pos + new Vector3Int(0, -1, 0);
            newtrap.timer = 1f;
            traps.Add(newtrap);
            InputManager.PlaySFX(openTrapDoorAudio);
        }
    }

    private void Update()
    {
        timer += Time.deltaTime;
        for (int i = 0; i < traps.Count; i++)
        {
            if (traps[i] != null)
            {
                traps[i].timer -= Time.deltaTime;
                if (traps[i].timer < 0)
                {
                    // The open sprite is cleared and the original collision tile is put back. The
                    // entry is set to null rather than removed, so the loop indices stay valid.
                    target.SetTile(traps[i].pos, null);
                    targetCollision.SetTile(traps[i].pos, traps[i].originalTile);
                    traps[i] = null;
                }
            }
        }
        UpdateRespawns(false);
    }
}
