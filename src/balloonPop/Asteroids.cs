/*
 * Runs the wrap-around level. It chooses enemy lists and unit caps from the sub-game or the arcade
 * phase, spawns enemies at the screen edge relative to the camera within a unit budget, wraps
 * items around the view, and tiles nine copies of the background tilemap around the camera.
 * AsteroidsPlayer and other components call back in for sound, wrapping, items, gems and unit
 * counts. In arcade mode, SetupArcadeGame loads a phase, and Update moves to the next phase once
 * its quota is spawned and every enemy on the list is gone. Awake must fetch the Game component
 * before Start reads it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class Asteroids : MonoBehaviour
{
    /// <summary>
    /// This is the spacing between the background tilemap copies, both for snapping to the grid and
    /// for laying out the 3x3 copies.
    /// </summary>
    public float tileMapDistH = 12;
    public float tileMapDistV = 9;

    public AsteroidsPlayer player;
    public Camera cam;
    public GameObject asteroid, ufo, spaceship, speedship, evilPortal, largeufo, bossufo, weaponDouble, weaponTriple, gemBlue, gemGreen;

    public AudioSource audioSource;
    public Transform baseTransform;

    public Tilemap tileMap;

    public AudioClip destroySFX, destroyPlayerSFX, bulletSFX;

    public GameObject boss1, boss2;
    public int BossHPDeduct = 10, BossPlayerHPDeduct = 25;

    /// <summary>
    /// 1 means single shot and 2 means double shot. The player sets this on pickup and on respawn,
    /// and SpawnItem offers the double weapon only while it is 1.
    /// </summary>
    public int bullets { get; set; } = 1;
    /// <summary>
    /// While this object exists, SpawnItem does nothing. Once it is destroyed, Unity's null
    /// comparison lets a new item spawn.
    /// </summary>
    GameObject curItem;

    public Game game { get; set; }
    public ArcadePhase[] arcadePhases;
    bool tileMapSwap;
    float tileMapTimer;
    /// <summary>
    /// maxEnemyUnits is the unit budget that Spawn and SpawnAt check. eneIdx is passed to each
    /// spawned enemy's Init and then increases. itemIdx advances with every random roll in
    /// SpawnGem.
    /// </summary>
    int maxEnemyUnits = 16, eneIdx, itemIdx;
    int numEnemyUnits;

    /// <summary>
    /// Chosen one step ahead by GetNextEnemy and read by Update to decide what to spawn next.
    /// </summary>
    AsteroidEnemy.EnemyType nextEnemyType;

    List<Tilemap> tileMaps;
    List<AsteroidEnemy> enemies = new List<AsteroidEnemy>();
    List<GameObject> items = new List<GameObject>();

    public List<AsteroidEnemy.EnemyType> eTypes;
    [System.Serializable]
    public class ArcadePhase
    {
        public int maxEnemiesPerScreen;
        public int totalEnemiesToDefeat;
        public List<AsteroidEnemy.EnemyType> eTypes;
        public bool hasBoss;
        public bool finishExtraLife;
    }
    public List<AsteroidEnemy.EnemyType> enemyTypes;
    public List<AsteroidEnemy.EnemyType> enemyTypes2;
    public List<AsteroidEnemy.EnemyType> enemyTypes3;

    bool prioritySound;
    /// <summary>
    /// One AudioSource is shared by all sounds. While a priority clip is still playing,
    /// non-priority clips are dropped. Any other call stops the current clip and plays the new one.
    /// For example, a bullet sound during the player's death sound is ignored until the death sound
    /// ends.
    /// </summary>
    public void PlaySFX(AudioClip clip, bool priority)
    {
        if(prioritySound && audioSource.isPlaying && !priority)
        {
            return;
        }
        audioSource.Stop();
        audioSource.clip = clip;
        audioSource.Play();
        prioritySound = priority;
    }

    private void Awake()
    {
        game = GetComponent<Game>();
    }
    void Start()
    {
        // Sub-games 0 to 2 pick the enemy list and cap. Any other value keeps the inspector list
        // and the field default of 16.
        switch (game.subGameNo)
        {
            case 0: eTypes = enemyTypes; maxEnemyUnits = 16; break;
            case 1: eTypes = enemyTypes2; maxEnemyUnits = 16; break;
            case 2: eTypes = enemyTypes3; maxEnemyUnits = 14;break;
        }

        player.Init(this);

        if (!game.isBossBattle)
        {
            GetNextEnemy();
        }
        else
        {
            // The boss takes 5 units of the budget, and the cap is then lowered to 11.
            if(!BossGameSystem.isFinalForm)
            {
                Spawn(boss1, false, 5);
                maxEnemyUnits = 11;
            }
            else
            {
                Spawn(boss2, false, 5);
                maxEnemyUnits = 11;
            }
        }

        // Builds a 3x3 grid of clones, indexed i + j*3 as in UpdateTilemapPos. The template itself
        // is hidden.
        tileMaps = new List<Tilemap>();
        for(int j = 0; j < 3; j++)
        {
            for(int i = 0; i < 3; i++)
            {
                tileMaps.Add(Instantiate(tileMap, tileMap.transform.parent));
            }
        }
        tileMap.gameObject.SetActive(false);
    }

    GeneralArcade.SetupGamePackage package;

    int levelNo;
    int enemiesRemaining;
    /// <summary>
    /// Clears the level before loading the phase at the current levelNo.
    /// </summary>
    public void SetupArcadeGame(GeneralArcade.SetupGamePackage package)
    {
        Reset();

        this.package = package;

        ProcessLevel();
    }

    /// <summary>
    /// With no package, the game was never set up for arcade play, so this does nothing.
    /// </summary>
    void NextLevel()
    {
        if(package == null)
        {
            return;
        }

        if (this.arcadePhases[levelNo].finishExtraLife)
        {
            package.generalArcade.LifeUp();
        }

        // levelNo stops at the last phase, so finishing it reloads the final phase. For example,
        // with 3 phases, levelNo 2 stays 2.
        levelNo = Mathf.Min(levelNo + 1, arcadePhases.Length - 1);
        ProcessLevel();
    }

    float startDelay;

    void ProcessLevel()
    {
        package.generalArcade.PlayStartMusic();
        if(levelNo + 1 == arcadePhases.Length)
        {
            package.generalArcade.SetAdditionalText2Text("FINAL PHASE", 2);
        }
        else
        {
            package.generalArcade.SetAdditionalText2Text("PHASE " + (levelNo + 1), 2);
        }

        // Update does not spawn anything until these 2.5 s have passed.
        startDelay = 2.5f;

        ArcadePhase arcadePhase = arcadePhases[levelNo];

        maxEnemyUnits = arcadePhase.maxEnemiesPerScreen;
        enemiesRemaining = arcadePhase.totalEnemiesToDefeat;
        // Queues one boss UFO for the next spawn pass in Update.
        spawnUFOBoss = arcadePhase.hasBoss;

        eTypes = arcadePhase.eTypes;
    }

    /// <summary>
    /// Destroys every child of baseTransform and empties the enemy list. This zeroes the unit count
    /// so the budget starts fresh.
    /// </summary>
    void Reset()
    {
        foreach (Transform tr in baseTransform)
        {
            Destroy(tr.gameObject);
        }

        numEnemyUnits = 0;
        enemies = new List<AsteroidEnemy>();
    }


    /// <summary>
    /// Snaps the camera position to the tile grid and surrounds it with the 3x3 copies. The (int)
    /// cast truncates toward zero: a camera x of 13 snaps to 12, and an x of -13 snaps to -12. It
    /// runs in LateUpdate, after the player has moved the camera in Update.
    /// </summary>
    void UpdateTilemapPos()
    {
        Vector3 pos = cam.transform.position;
        pos.x = (int)(pos.x / tileMapDistH) * tileMapDistH;
        pos.y = (int)(pos.y / tileMapDistV) * tileMapDistV;

        pos.z = 0;

        for (int j = 0; j < 3; j++)
        {
            for (int i = 0; i < 3; i++)
            {
                tileMaps[i + j * 3].transform.position = pos + new Vector3((i - 1) * tileMapDistH, (j - 1) * tileMapDistV);
            }
        }

    }

    public void SpawnItem(Vector3 pos)
    {
        if(curItem != null)
        {
            return;
        }
        if(bullets == 1)
        {
            GameObject item = Utils.Spawn(weaponDouble, baseTransform, pos);
            curItem = item;
            items.Add(item);
        }
    }

    /// <summary>
    /// The result is green when the first roll is 0. Otherwise it is blue when the second roll is
    /// 0; if neither roll is 0, nothing spawns. Each roll passes a new itemIdx.
    /// </summary>
    public void SpawnGem(Vector3 pos)
    {
        GameObject gem = null;
        if (game.GetRandInt(0, 12, itemIdx++) == 0)
        {
            gem = gemGreen;
        }
        else if (game.GetRandInt(0, 3, itemIdx++) == 0)
        {
            gem = gemBlue;
        }

        if (gem != null)
        {
            GameObject gem2 = Utils.Spawn(gem, baseTransform, pos);
            items.Add(gem2);
        }
    }

    
    private void LateUpdate()
    {
        UpdateTilemapPos();
    }
    /// <summary>
    /// Treats the view as a box around the camera. The half-height is about 5.67 (0.67 more in boss
    /// battles) and the half-width is 4/3 of that, about 7.56. An object 8 to the right gives 8 -
    /// 15.11 = -7.11, which moves it to the left edge. Vertically, the range is from -h to h minus
    /// one tile, and a wrap shifts by 2h minus one tile. Destroy only takes effect at the end of
    /// the frame, so the position is still assigned.
    /// </summary>
    public void Wrap(Transform tr, bool destroy = false)
    {
        float tileScreenWidthHalf = 5.666666f;
        if (game.isBossBattle)
        {
            tileScreenWidthHalf += 0.6666f;
        }
        float screenWidthHalf = tileScreenWidthHalf * 4 / 3;
        float tileSize = 0.6666f;
        Vector3 dir = tr.position - cam.transform.position;
        bool wrap = false;
        if (dir.x < -screenWidthHalf)
        {
            dir.x += screenWidthHalf * 2;
            wrap = true;
        }
        else if (dir.x > screenWidthHalf)
        {
            dir.x -= screenWidthHalf * 2;
            wrap = true;
        }
        if (dir.y < -tileScreenWidthHalf)
        {
            dir.y += tileScreenWidthHalf * 2 - tileSize;
            wrap = true;
        }
        else if (dir.y > tileScreenWidthHalf - tileSize)
        {
            dir.y -= tileScreenWidthHalf * 2 - tileSize;
            wrap = true;
        }

        if (wrap)
        {
            if (destroy)
            {
                Destroy(tr.gameObject);
            }
            tr.position = dir + cam.transform.position;

        }
    }
    public void AddEnemy(AsteroidEnemy enemy)
    {
        enemies.Add(enemy);
    }

    bool spawnUFOBoss;


    void GetNextEnemy()
    {
        bool isAsteroidLarge = false;
        for(int i = 0; i < enemies.Count; i++)
        {
            var enemy = enemies[i];
            if(enemy.gameObject.name.Contains("AsteroidLarge"))
            {
                isAsteroidLarge |= true;
            }
        }

        // Picks at random from eTypes, repeating until the pick differs from the previous type
        // when the list has more than one entry. eTypes must not be empty.
        AsteroidEnemy.EnemyType nextType = AsteroidEnemy.EnemyType.Spaceship;
        if (eTypes.Count > 1)
        {
            do
            {
                nextType = eTypes[game.GetRandInt(0, eTypes.Count)];
            } while (nextType == nextEnemyType);
        }
        else
        {
            nextType = eTypes[0];
        }

        // The final-form boss battle never spawns asteroids; spaceships are spawned instead.
        if (game.isBossBattle && BossGameSystem.isFinalForm && nextType == AsteroidEnemy.EnemyType.Asteroid)
        {
            nextType = AsteroidEnemy.EnemyType.Spaceship;
        }

        nextEnemyType = nextType;
    }



    public AsteroidEnemy Spawn(GameObject obj, bool horizontalOnly, int numUnits)
    {
        // In arcade mode, spawning stops once the phase quota is used up, except on the final
        // phase, where it continues.
        if(MainGameSystem.isArcadeMode && enemiesRemaining <= 0 && (levelNo + 1 < arcadePhases.Length))
        {
            return null;
        }

        // Spawn and SpawnAt only check the budget. numEnemyUnits itself changes only through
        // AddSpawnUnits and Reset.
        if(numEnemyUnits + numUnits > maxEnemyUnits)
        {
            return null;
        }
        float tileScreenWidthHalf = 5.666666f;
        float screenWidthHalf = tileScreenWidthHalf * 4 / 3;
        float tileSize = 0.6666f;

        Vector3 pos = Vector3.zero;
        bool nearPlayer;

        // Case 0 puts the enemy on the right edge at a random height, and case 1 puts it on the
        // bottom edge at a random x.
        switch (game.GetRandInt(0, 2))
        {
            case 0: pos = new Vector2(screenWidthHalf, game.GetRandFloat(-tileScreenWidthHalf + tileSize, tileScreenWidthHalf)); break;
            case 1: pos = new Vector2(game.GetRandFloat(-screenWidthHalf, screenWidthHalf), -tileScreenWidthHalf); break;
        }

        // Tests the position against the player across nine wrapped offsets, one for each
        // neighbouring screen. A hit within 2 units cancels this attempt, and Update tries again
        // on a later frame.
        nearPlayer = false;
        for (int i = -1; i <= 1; i++)
        {
            for (int j = -1; j <= 1; j++)
            {
                if ((pos + new Vector3(i * screenWidthHalf * 2, j * tileScreenWidthHalf * 2) - player.transform.position).magnitude < 2)
                {
                    nearPlayer = true;
                }
            }
        }

        if (!nearPlayer)
        {
            // The quota drops by the enemy's unit weight, not by one.
            enemiesRemaining -= numUnits;
            pos += cam.transform.position;
            pos.z = 0;
            GameObject obj2 = GameObject.Instantiate(obj, pos, Quaternion.identity, baseTransform);
            obj2.SetActive(true);

            AsteroidEnemy aEnemy = obj2.GetComponent<AsteroidEnemy>();
            aEnemy.Init(this, eneIdx++);
            enemies.Add(obj2.GetComponent<AsteroidEnemy>());
            GetNextEnemy();

            return obj2.GetComponent<AsteroidEnemy>();
        }

        return null;
    }

    /// <summary>
    /// Places an enemy at a given position. It skips the quota, the edge choice and the near-player
    /// test, and does not reduce enemiesRemaining.
    /// </summary>
    public AsteroidEnemy SpawnAt(GameObject obj, Vector3 pos, int numUnits)
    {
        if (numEnemyUnits + numUnits > maxEnemyUnits)
        {
            return null;
        }

        GameObject obj2 = GameObject.Instantiate(obj, pos, Quaternion.identity, baseTransform);

        obj2.SetActive(true);
        obj2.GetComponent<AsteroidEnemy>().Init(this, eneIdx++);
        enemies.Add(obj2.GetComponent<AsteroidEnemy>());
        GetNextEnemy();
        return obj2.GetComponent<AsteroidEnemy>();
    }

    /// <summary>
    /// Only the listed types are removed from the list; any other type stays on it.
    /// </summary>
    public void DestroyEnemy(AsteroidEnemy enemy)
    {
        switch (enemy.enemyType)
        {
            case AsteroidEnemy.EnemyType.Asteroid:
            case AsteroidEnemy.EnemyType.Spaceship:
            case AsteroidEnemy.EnemyType.UFO:
            case AsteroidEnemy.EnemyType.Speedship:
            case AsteroidEnemy.EnemyType.UFOLarge:
            case AsteroidEnemy.EnemyType.EvilPortal:
                enemies.Remove(enemy);
                break;
        }
    }

    public void AddSpawnUnits(int numSpawns)
    {
        numEnemyUnits += numSpawns;
    }

    float startSpawnDelay;
    private void Update()
    {

        // The phase advances when the quota is spent and every enemy on the list has been
        // destroyed; Unity reports destroyed objects as null.
        if(MainGameSystem.isArcadeMode && enemiesRemaining <= 0)
        {
            bool stillNotEmpty = false;
            foreach(var enemy in enemies)
            {
                if (enemy != null)
                {
                    stillNotEmpty = true;
                }
            }
            if (!stillNotEmpty)
            {
                NextLevel();
            }
        }


        startDelay -= Time.deltaTime;
        // In boss battles, regular enemies spawn only in the final form.
        if (!game.isBossBattle || BossGameSystem.isFinalForm)
        {
            if (startDelay <= 0)
            {
                if (spawnUFOBoss)
                {
                    Spawn(bossufo, false, 12);
                    spawnUFOBoss = false;
                }

                // Spawning is attempted every frame, with these unit weights: asteroid 8,
                // spaceship 2, UFO 2, large UFO 8, speedship 2, portal 6. The boss UFO weighs 12.
                // Spawn refuses any enemy that would take the count past maxEnemyUnits.
                switch (nextEnemyType)
                {
                    case AsteroidEnemy.EnemyType.Asteroid:
                        Spawn(asteroid, false, 8);
                        break;
                    case AsteroidEnemy.EnemyType.Spaceship:
                        Spawn(spaceship, false, 2);
                        break;
                    case AsteroidEnemy.EnemyType.UFO:
                        Spawn(ufo, false, 2);
                        break;


                    case AsteroidEnemy.EnemyType.UFOLarge:
                        Spawn(largeufo, false, 8);
                        break;


                    case AsteroidEnemy.EnemyType.Speedship:
                        Spawn(speedship, false, 2);
                        break;
                    case AsteroidEnemy.EnemyType.EvilPortal:
                        Spawn(evilPortal, false, 6);
                        break;
                }

            }
        }

        // Destroyed items stay on the list as null entries and are skipped here.
        for(int i = 0; i < items.Count; i++)
        {
            if(items[i] != null)
            {
                Wrap(items[i].transform);
            }
        }
    }
}
