/*
 * Builds an endless downward dig level by stacking randomly chosen sections of a source tilemap
 * into target tilemaps, scatters rewards on diggable tiles, and runs an optional boss fight. Start
 * picks the source tilemap, trims or extends the reward table, and splits the source into
 * sections. In normal mode it lays the first room, and Update adds another room each time the
 * build row y comes on screen. In arcade mode nothing is built until SetupArcadeGame lays a fixed
 * number of rooms, then a final section from source2 and a treasure below it. The fields y,
 * roomIdx and prevIdx carry the build cursor between SetupRoom calls, so any reset must restore
 * them together.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using TMPro;

public class DiggerSystem : MonoBehaviour
{
    public Game game;
    public Tilemap source;
    public Tilemap source2;

    public Tilemap[] levels;
    
    [System.Serializable]
    public class SpawnByLevel
    {
        public int minGameplayLevel;
        public Utils.SpawnChances spawn;
    }
    public float spawnByLineChance = 1f;

    public Tilemap target;
    public Tilemap targetCollision;
    public Tilemap targetCollision2;
    /// <summary>
    /// Section index placed by the last SetupRoom call, so the next pick can avoid repeating it; -1
    /// means nothing has been placed yet.
    /// </summary>
    private int prevIdx = -1;

    public Utils.ObjectReplace[] objectReplace;
    public Sprite separator;
    List<Utils.SectionData> sections;
    List<Utils.SectionData> sections2;
    public GameObject objectBase;
    public List<Sprite> collisionSprites;
    public List<Sprite> collision2Sprites;
    private List<GameObject> objects = new List<GameObject>();
    public Camera cam;
    public GameObject explosion;
    public DiggerPlayer player;
    public GameObject boss1;
    public GameObject boss2;
    public GameObject bossShieldObject;
    public AnimationCurve bossAnimCurve;
    public GameObject treasure;
    public AudioClip boss1AudioClip;
    public AudioClip boss2AudioClip;

    public int BossHPDeduct = 25;
    public int BossPlayerHPDeduct = 25;

    [System.Serializable]
    public class ArcadeSpawn
    {
        public int tileMapNo;
        public Utils.SpawnChances[] rewards;
    }
    public ArcadeSpawn[] arcadeSpawns;

    /// <summary>
    /// Row where the first section starts, as reported by BreakupTilemapVUp; y starts here and
    /// decreases as each room is stacked below the previous one.
    /// </summary>
    int startY;
    int x;
    int y;
    int x2;

    /// <summary>
    /// Rooms built since the last reset; while it is 0, SetupRoom always uses section 0.
    /// </summary>
    int roomIdx = 0;

    public Utils.SpawnChances[] rewards;
    public SpawnByLevel[] rewardsByLevel;

    /// <summary>
    /// bossShield and bossHurt are countdowns in seconds; shootRate and virusRate count down to the
    /// next shot and are then reset to their cooldowns.
    /// </summary>
    float bossShield = 0f;
    float bossHurt = 0f;
    float shootRate = 0.75f;
    float shootCooldown = 1.5f;
    float virusRate = 1f;
    float virusCooldown = 1.5f;

    GameObject activeBoss;
    float bossTimer;

    public SpriteRenderer bossSprRen;

    /// <summary>
    /// Projectiles spawned by ShootAim; entries are set to null when destroyed and removed at the
    /// end of UpdateBoss.
    /// </summary>
    List<GameObject> bossStuff = new List<GameObject>();

    GameObject curTreasure;

    /// <summary>
    /// Ensures the gem reveal runs once per treasure, even though the success check repeats every
    /// frame.
    /// </summary>
    bool processedTreasure;

    public GameObject BossBullet;
    public GameObject BossVirus;

    void Start()
    {
        source.gameObject.SetActive(false);
        if (source2 != null)
            source2.gameObject.SetActive(false);
        target.gameObject.SetActive(true);
        targetCollision.gameObject.SetActive(true);
        targetCollision2.gameObject.SetActive(true);
        if (levels != null)
        {
            foreach (Tilemap level in levels) level.gameObject.SetActive(false);
            // The inspector source is kept unless subGameNo is a valid index into levels.
            if (game.subGameNo >= 0 && levels.Length > game.subGameNo)
                source = levels[game.subGameNo];
        }

        // Outside the final form, a boss battle keeps only the first reward entry.
        if (game.isBossBattle && !BossGameSystem.isFinalForm)
        {
            var bombOnly = rewards[0];
            rewards = new Utils.SpawnChances[1];
            rewards[0] = bombOnly;
        }

        // Appends each level-gated entry whose minimum is at most the 1-based gameplay level, e.g.
        // level index 2 adds entries with minimums 1 to 3. This runs after the boss trim, so gated
        // entries are still added in boss battles.
        if (rewardsByLevel.Length > 0)
        {
            List<Utils.SpawnChances> extracted = new List<Utils.SpawnChances>(rewards);
            for (int i = 0; i < rewardsByLevel.Length; ++i)
            {
                if (rewardsByLevel[i].minGameplayLevel <= InputManager.Instance.GetGameplaylevelIndex() + 1)
                    extracted.Add(rewardsByLevel[i].spawn);
            }
            rewards = extracted.ToArray();
        }

        sections = Utils.BreakupTilemapVUp(source, separator, out startY);
        y = startY;
        x = source.cellBounds.xMin;

        // Arcade mode only prepares the second section list here; rooms are built later by
        // SetupArcadeGame.
        if (MainGameSystem.isArcadeMode)
        {
            Debug.Log("INIT ARCADE");
            sections2 = Utils.BreakupTilemapVUp(source2, separator, out _);
            x2 = source2.cellBounds.xMin;
        }
        else
            SetupRoom(true, sections, source);

        if (game.isBossBattle)
        {
            if (!BossGameSystem.isFinalForm)
            {
                activeBoss = boss1;
                activeBoss.SetActive(true);
            } else
            {
                activeBoss = boss2;
                activeBoss.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Resets the level for a new arcade round and rebuilds it. The spawn settings index is clamped
    /// to the last entry, e.g. levelIdx 7 with 3 entries uses entry 2. It relies on Start having
    /// run in arcade mode, because sections2 and source2 come from there.
    /// </summary>
    public void SetupArcadeGame(GeneralArcade.SetupGamePackage package)
    {
        if (curTreasure != null)
        {
            Destroy(curTreasure);
        }
        processedTreasure = false;
        player = package.player.GetComponent<DiggerPlayer>();

        if (objects != null)
        {
            foreach (GameObject g in objects)
            {
                if (g != null) Destroy(g);
            }
            objects = new List<GameObject>();
        }

        // Also removes anything SetupRoom or Bomb parented to objectBase, such as replaced objects
        // and explosions.
        foreach (Transform s in objectBase.transform)
        {
            Destroy(s.gameObject);
        }

        y = startY;
        roomIdx = 0;

        int tileMapNo = Mathf.Min(package.levelIdx, arcadeSpawns.Length - 1);
        var spawn = arcadeSpawns[tileMapNo];
        rewards = spawn.rewards;

        // Rewards with an Enemy component get the new player before any of them can spawn.
        for (int i = 0; i < rewards.Length; ++i)
        {
            var e = rewards[i].rewardItem.GetComponent<Enemy>();
            if (e != null)
                e.player = player;
        }

        // A new source changes startY, so y is set again from the new value.
        source = levels[spawn.tileMapNo];
        sections = Utils.BreakupTilemapVUp(source, separator, out startY);
        y = startY;

        target.ClearAllTiles();
        targetCollision.ClearAllTiles();
        targetCollision2.ClearAllTiles();

        // Only the first iteration passes first=true, so that room sits at startY; each later room
        // moves y down by its own height.
        for (int i = 0; i < package.param1; ++i)
            SetupRoom(i == 0, sections, source);

        SetupRoom(false, sections2, source2, true);

        // The treasure goes at cell offset (23, 17) from the last room's origin, centred on the
        // camera horizontally. The depth text is (startY - y - 12) truncated to tens, e.g. startY
        // 0 and y -87 gives 75, shown as 70 Meters.
        var treasurePos = source.CellToWorld(new Vector3Int(x + 23, y + 17, 0));
        treasurePos.x = cam.transform.position.x;
        var spawnedTreasure = Utils.Spawn(treasure, transform, treasurePos);
        curTreasure = spawnedTreasure;
        
        package.generalArcade.additionalText1.text = (((startY - y - 12) / 10) * 10).ToString() + " Meters";
    }

    public void ArcadeTimeOver()
    {
        player.ArcadeTimeOver();
    }

    /// <summary>
    /// The first boss only flashes its shield for 0.5 s and loses no HP. The final form loses
    /// BossHPDeduct HP and flickers for 0.5 s.
    /// </summary>
    public void BossGotHit()
    {
        if (activeBoss == boss1)
        {
            InputManager.PlaySFX(boss1AudioClip, true);
            bossShield = 0.5f;
            bossShieldObject.SetActive(true);

        } else if (activeBoss == boss2)
        {
            InputManager.PlaySFX(boss2AudioClip, true);
            BossGameSystem.enemyHP -= BossHPDeduct;
            bossHurt = 0.5f;
        } 
    }

    /// <summary>
    /// Moves the boss and checks contact every frame. In final form it fires aimed bullets during
    /// panic and random viruses during mid panic, and a missing BossGameSystem instance counts as
    /// both. Mid panic also widens the sway.
    /// </summary>
    void UpdateBoss()
    {
        float vertAmp = 1.25f;
        if (BossGameSystem.isFinalForm)
        {
            if (BossGameSystem.Instance == null || BossGameSystem.Instance.IsBossPanic)
            {
                shootRate -= Time.deltaTime;
                if (shootRate < 0f)
                {
                    // Aims straight at the player at 5 units per second.
                    ShootAim(BossBullet, (player.transform.position - activeBoss.transform.position).normalized * 5f);
                    shootRate = shootCooldown;
                }
            }

            if (BossGameSystem.Instance == null || BossGameSystem.Instance.IsBossMidPanic)
            {
                virusRate -= Time.deltaTime;
                if (virusRate < 0f)
                {
                    // Angles from 200 to 340 degrees give a negative vertical part, so viruses
                    // always head downward at speed 3.
                    ShootAim(BossVirus, Quaternion.Euler(0f, 0f, game.GetRandFloat(200f, 340f)) * new Vector3(3f, 0f, 0f));
                    virusRate = virusCooldown;
                }
                vertAmp = 1.5f;
            }
        }

        bossTimer += Time.deltaTime;
        Vector3 pos = activeBoss.transform.position;
        // The boss sways around the camera centre with amplitude 4.5 * vertAmp, which is 5.625
        // normally and 6.75 in mid panic. It descends only while it is above the player, at a
        // speed read from the curve at the vertical gap.
        pos.x = cam.transform.position.x + Mathf.Sin(bossTimer) * 4.5f * vertAmp;
        if (pos.y - player.transform.position.y > 0f)
            pos.y -= bossAnimCurve.Evaluate(pos.y - player.transform.position.y) * Time.deltaTime * vertAmp;
        activeBoss.transform.position = pos;

        if (bossShield > 0f)
        {
            bossShield -= Time.deltaTime;
            if (bossShield <= 0f)
                bossShieldObject.SetActive(false);
        }

        if (bossHurt > 0f)
        {
            bossHurt -= Time.deltaTime;
            if (Utils.AlternateWithinTimer(bossHurt, 0.05f))
                bossSprRen.enabled = true;
            else
                bossSprRen.enabled = false;
        } else
        {
            bossSprRen.enabled = true;
        }

        // Touching the boss within 0.75 units hurts the player on every frame the contact lasts. A
        // projectile within 0.33 units hurts once and is destroyed.
        if ((activeBoss.transform.position - player.transform.position).magnitude < 0.75f)
            player.Hurt();
        for (int i = 0; i < bossStuff.Count; ++i)
        {
            if (bossStuff[i] != null)
            {
                if ((player.transform.position - bossStuff[i].transform.position).magnitude < 0.33f)
                {
                    player.Hurt();
                    Destroy(bossStuff[i].gameObject);
                    bossStuff[i] = null;
                }
            }
        }
        // Reverse order keeps the remaining indices valid while null entries are removed.
        for (int i = bossStuff.Count - 1; i >= 0; --i)
        {
            if (bossStuff[i] == null)
                bossStuff.RemoveAt(i);
        }
    }

    /// <summary>
    /// Near-zero velocities are skipped, e.g. when the player overlaps the boss. The prefab must
    /// carry HShooterEnemyBullet.
    /// </summary>
    void ShootAim(GameObject shootObject, Vector3 vel)
    {
        if (vel.magnitude < 0.1f)
            return;
        var obj = Instantiate(shootObject, activeBoss.transform.position, transform.rotation, transform);
        obj.SetActive(true);
        obj.GetComponent<HShooterEnemyBullet>().vel = vel;
        bossStuff.Add(obj);
    }

    /// <summary>
    /// Distances are measured from the player, not from pos. A boss within 2.75 units counts as
    /// hit, and projectiles within 2.5 units are destroyed.
    /// </summary>
    public void Explode(Vector3 pos)
    {
        if (game.isBossBattle)
        {
            if ((activeBoss.transform.position - player.transform.position).magnitude < 2.75f)
            {
                BossGotHit();
            }
            for (int i = 0; i < bossStuff.Count; ++i)
            {
                if (bossStuff[i] != null)
                {
                    if ((player.transform.position - bossStuff[i].transform.position).magnitude < 2.5f)
                    {
                        Destroy(bossStuff[i].gameObject);
                        bossStuff[i] = null;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Copies one section of tm below the current rows and optionally places collectables in it.
    /// After the first room, the pick is random from index 1 upward and is re-rolled when it
    /// repeats prevIdx, but only if more than two sections exist.
    /// </summary>
    private void SetupRoom(bool first, List<Utils.SectionData> s, Tilemap tm, bool noCollectables=false)
    {
        int idx = 0;
        if (roomIdx > 0 && s.Count > 1)
        {
            do
            {
                idx = game.GetRandInt(1, s.Count);
            }
            while (idx == prevIdx && s.Count > 2);
        }
        prevIdx = idx;
        // For example, y -20 with a section spanning min 5 to max 25 moves y to -40.
        if (!first)
            y -= s[idx].max - s[idx].min;
        Debug.Log("SETUP " + x + " " + y + " " + s[idx].min + " " + s[idx].max);

        var spriteList = Utils.GetSpriteList(objectReplace);

        // Gathers replaced-object sprites and both collision sets, which are passed to the visual
        // copy as one list.
        List<Sprite> collisionSpr = new List<Sprite>();
        collisionSpr.AddRange(spriteList);
        collisionSpr.AddRange(collisionSprites);
        collisionSpr.AddRange(collision2Sprites);

        Utils.CopyTilemapV(tm, s, idx, target, x, y, null, collisionSpr);
        Utils.CopyTilemapV(tm, s, idx, targetCollision, x, y, collisionSprites);
        Utils.CopyTilemapV(tm, s, idx, targetCollision2, x, y, collision2Sprites);

        Utils.ReplaceObjectsV(tm, target, s, idx, objectReplace, x, y, objectBase.transform, spriteList);

        roomIdx += 1;

        // Only rows below -5 qualify. For each one, with chance spawnByLineChance, one random
        // column is tested, and the reward replaces a tile only if targetCollision2 has one there.
        if (!noCollectables)
        {
            ////PLACE COLLECTABLES
            for (int i = y; i < y + (s[idx].max - s[idx].min); ++i)
            {
                if (i < -5 && game.GetRandFloat(0f, 1f) <= spawnByLineChance)
                {
                    int xL = game.GetRandInt(targetCollision2.cellBounds.xMin, targetCollision2.cellBounds.xMax);
                    if (targetCollision2.GetTile<Tile>(new Vector3Int(xL, i, 0)) != null)
                    {
                        var rewardItem = Utils.GetRewardFromChance(rewards, i, game);
                        if (rewardItem != null)
                        {
                            targetCollision2.SetTile(new Vector3Int(xL, i, 0), null);
                            var collectable = Utils.Spawn(rewardItem, objectBase.transform, targetCollision2.CellToWorld(new Vector3Int(xL, i, 0)) + new Vector3(1f / 3f, 1f / 3f, 0f));
                            objects.Add(collectable);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Clears every targetCollision2 tile whose offset is within radius 3 of the cell. The 3.01
    /// limit keeps exact distance-3 offsets, for 29 cells in total. Each cleared tile spawns an
    /// explosion and adds 20 score.
    /// </summary>
    public void Bomb(Vector2Int pos)
    {
        for (int i = -3; i <= 3; ++i)
        {
            for (int j = -3; j <= 3; ++j)
            {
                if (new Vector3(i, j, 0f).magnitude <= 3.01f)
                {
                    //check collision
                    if (targetCollision2.GetTile<Tile>(new Vector3Int(pos.x + i, pos.y + j, 0)) != null)
                    {
                        targetCollision2.SetTile(new Vector3Int(pos.x + i, pos.y + j, 0), null);
                        var thePos = targetCollision2.CellToWorld(new Vector3Int(pos.x + i, pos.y + j, 0));
                        Utils.Spawn(explosion, objectBase.transform, thePos + new Vector3(1f / 3f, 1f / 3f, 0f));
                        InputManager.Instance.AddScore(this.gameObject, 20);
                    }
                }
            }
        }
    }

    void Update()
    {
        // Normal mode adds at most one room per frame, whenever row y is visible at the map's
        // centre column.
        if (Utils.WithinScreen(cam, target, (target.cellBounds.xMin + target.cellBounds.xMax) / 2, y) && !MainGameSystem.isArcadeMode)
        {
            SetupRoom(false, sections, source);
        }
        Utils.ClearObjects(objects, cam.transform.position, 0, 20);

        if (activeBoss != null)
            UpdateBoss();

        if (curTreasure != null)
        {
            // Once the player is below the treasure, success is set on every frame. The one-time
            // reveal activates its children and sends each GemFly to a random point within 5 units
            // horizontally, slightly below the treasure.
            if (player.transform.position.y < curTreasure.transform.position.y)
            {
                MainArcadeSystem.arcadeSuccessFinish = true;
                if (!processedTreasure)
                {
                    foreach (Transform tr in curTreasure.transform)
                    {
                        tr.gameObject.SetActive(true);
                        foreach (Transform tr2 in tr)
                        {
                            var gem = tr2.GetComponent<GemFly>();
                            if (gem != null)
                            {
                                gem.target = curTreasure.transform.position + new Vector3(Random.Range(-5f, 5f), -1f / 3f, 0f);
                                gem.timeToFly = Random.Range(0.75f, 1f);
                                gem.heightPeakAdd = Random.Range(1.5f, 3f);
                            }
                        }
                    }
                    processedTreasure = true;
                }
            }
        }
    }
}
