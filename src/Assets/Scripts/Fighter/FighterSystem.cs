/*
 * Runs a scrolling fighter stage. Each frame it collects pickups under the player, counts down
 * per-slot timers in defs to spawn enemies at camera-relative offsets, fires projectile volleys on
 * a separate timer, and flags one spawned enemy as leader. Start scales pacing by the gameplay
 * level index. SetupArcadeGame splits the stage into three sections with enemy quotas: once a
 * section is cleared, walking right scrolls the world left until that section's threshold, then
 * the next section begins. In boss battles only the basic enemy respawns. ResetSpawnTimers must
 * run after defs is assigned, because both setup paths and section changes rely on it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class FighterSystem : MonoBehaviour  {

    public Game game;
    public Camera cam;
    public FighterPlayer player;
    public GameObject enemy; //va boy
    public GameObject enemyB; //va boy
    public GameObject enemy2; //big guy
    public GameObject enemyRat; //big mouse
    public GameObject enemyRoboBoss; // robot boss
    public GameObject bossEnemy;//space jumper boss

    public GameObject[] projectiles;

    public GameObject arcadeGoHUD;
    public GameObject arcadeRobot;


    public List<GameObject> scrollables;

    public bool IsBossBattle;

    public AudioClip goNext;

    /// <summary>
    /// One spawn or projectile slot: start offsets are added to the camera position; spawnTimer and
    /// enemyInst are properties, so Unity does not serialize them and they only hold runtime state.
    /// </summary>
    [Serializable]
    public class EnemyDef {
        public float startXOfs;
        public float startYOfs;

        public float spawnTimer { get; set; }
        public GameObject enemyInst { get; set; }
    }

    /// <summary>
    /// Seconds before a big enemy may replace a normal spawn; Update decrements it every frame,
    /// even after it goes negative.
    /// </summary>
    private float timeBeforeStrong;
    /// <summary>
    /// Normal spawns still to go before a big one; a big spawn needs both this and timeBeforeStrong
    /// below zero.
    /// </summary>
    private int spawnBeforeStrong;

    private float projectileBeforeSpawn;

    /// <summary>
    /// Extra argument to GetRandInt when picking a normal enemy prefab, incremented after each use.
    /// </summary>
    private int normalEnemyRandIndex;

    private void Start() {
        game = GetComponentInParent<Game>();
        scrollables = new List<GameObject>();

        // Level above 20: big enemies are allowed at once, after a short random count of spawns,
        // and projectiles come every 3–5 s. Levels 16–20 use 7–10 s and 7–12 s. Lower levels use
        // 12–15 s and 15–18 s.
        int level = InputManager.Instance.GetGameplaylevelIndex();

        timeBeforeStrong = game.GetRandFloat(15, 18);
        spawnBeforeStrong = 0;

        projectileBeforeSpawn = game.GetRandFloat(12, 15);

        if (level > 20) {
            timeBeforeStrong = 0;
            spawnBeforeStrong = game.GetRandInt(0, 4);

            projectileBeforeSpawn = game.GetRandFloat(3, 5); 
        }
        else if (level > 15) {
            projectileBeforeSpawn = game.GetRandFloat(7, 10);

            timeBeforeStrong = game.GetRandFloat(7, 12); 
        }

        ResetSpawnTimers();
    }

    /// <summary>
    /// Gives each slot a distinct delay in steps of 0.5 s, in shuffled order (4 defs get {0, 0.5,
    /// 1, 1.5} in random order). The +0.001 keeps the zero seed positive; Update only counts down
    /// timers above zero and would otherwise treat that slot as empty.
    /// </summary>
    private void ResetSpawnTimers() {

        float[] seeds = new float[defs.Length];
        for (int i = 0; i < defs.Length; i++) {
            seeds[i] = i * 0.5f;
        }
        reshuffle(seeds);


        for (int i = 0; i < defs.Length; i++) {
            defs[i].spawnTimer = seeds[i] + 0.001f;
        }
    }

    /// <summary>
    /// Current arcade section, 0 to 2, used to index the per-section arrays.
    /// </summary>
    private int curSpawnIdx;
    /// <summary>
    /// Total distance scrolled this arcade game, compared against the cumulative thresholds in
    /// scrollPositions.
    /// </summary>
    private float curScrollPos;
    private int[] numArcadeSpawns;
    private int[] numArcadeBigSpawns;
    private float[] scrollPositions;

    /// <summary>
    /// Clears previous scrollables and sets each section's spawn quota from the package. Big spawns
    /// per section are counted inside those quotas, because a big enemy replaces a normal one and
    /// still decrements numArcadeSpawns.
    /// </summary>
    public void SetupArcadeGame(GeneralArcade.SetupGamePackage package) {
        for (int i = 0; i < scrollables.Count; i++) {
            Destroy(scrollables[i]);
        }
        scrollables = new List<GameObject>();

        numArcadeSpawns = new int[3];
        numArcadeBigSpawns = new int[3];
        numArcadeSpawns[0] = package.param1;
        numArcadeSpawns[1] = package.param2;
        numArcadeSpawns[2] = package.param3;

        scrollPositions = new float[3];

        float offset = 12;
        scrollPositions[0] = offset;
        scrollPositions[1] = offset * 2;
        // Thresholds are cumulative: section 1 starts after 12 units scrolled, section 2 after 24.
        // The 1200 keeps curSpawnIdx at 2 until that much more has scrolled.
        scrollPositions[2] = offset * 100;


        player = package.player.GetComponent<FighterPlayer>();

        game.SetSubgame(package.levelIdx);

        curSpawnIdx = 0;
        curScrollPos = 0;
        projectileBeforeSpawn = 5;

        //big guys
        switch (package.levelIdx) {
            case 0:
                numArcadeBigSpawns[2] = 2;
                break;
            case 1:
                numArcadeBigSpawns[1] = 1;
                numArcadeBigSpawns[2] = 2;
                break;
            case 2:
                numArcadeBigSpawns[0] = 1;
                numArcadeBigSpawns[1] = 4;
                numArcadeBigSpawns[2] = 0;
                arcadeRobot.SetActive(true);
                break;
        }

        ResetSpawnTimers();
    }

    #region int random

    /// <summary>
    /// Swaps each element with a random one at or after its own index, so the shuffle only moves
    /// values forward into unvisited positions.
    /// </summary>
    private void reshuffle(float[] floats) {
        for (int t = 0; t < floats.Length; t++) {
            float tmp = floats[t];
            int r = game.GetRandInt(t, floats.Length);
            floats[t] = floats[r];
            floats[r] = tmp;
        }
    }

    #endregion

    public int moveTypeRandIdx { get; set; }
    /// <summary>
    /// The enemy currently allowed to act as leader; when it is destroyed, Unity's null comparison
    /// lets Update pick a new one.
    /// </summary>
    private GameObject leadEnemy;

    public float gameTimer { get; set; }

    private void Update() {
        //Check collision with collectables
        Collider2D[] collide =
            Physics2D.OverlapBoxAll(player.transform.position, new Vector2(0.3f, 0.55f), 0, 1 << 7);
        foreach (Collider2D item in collide) {
            Collectable c = item.gameObject.GetComponent<Collectable>();
            if (c != null) {
                c.Collect(this.gameObject);
            }
        }

        gameTimer += Time.deltaTime;
        timeBeforeStrong -= Time.deltaTime;

        //Spawn regular enemies
        if (!IsBossBattle) {
            // Stays true only if no slot is counting down and no slot holds a live enemy.
            bool completed = true; //For arcade gameover purposes, to see if all enemies are destroyed

            for (int i = 0; i < defs.Length; i++) {
                // Arcade specifics: only count down while there are enemies left to spawn in this section
                if (defs[i].spawnTimer > 0f && (!MainGameSystem.isArcadeMode || (numArcadeSpawns != null && numArcadeSpawns[curSpawnIdx] > 0))) {
                    completed = false;

                    defs[i].spawnTimer -= Time.deltaTime;
                    if (defs[i].spawnTimer <= 0f) {
                        GameObject toSpawn = game.GetRandInt(0, 2, normalEnemyRandIndex++) == 0 ? enemy : enemyB;

                        //Spawn big guys
                        if (!MainGameSystem.isArcadeMode) {
                            spawnBeforeStrong--;
                            // Example: the stage starts with spawnBeforeStrong 0. The first spawn
                            // makes it -1, and the big enemy appears as soon as timeBeforeStrong
                            // has also gone negative.
                            if (timeBeforeStrong < 0 && spawnBeforeStrong < 0) {
                                // Subgame 1 uses the rat prefab; every other subgame uses enemy2.
                                toSpawn = game.subGameNo == 1 ? enemyRat : enemy2;
                                spawnBeforeStrong = game.GetRandInt(3, 6);
                            }
                        }
                        //Big Guys Arcade spawn numbers
                        else {
                            if (numArcadeBigSpawns[curSpawnIdx] > 0) {
                                toSpawn = game.subGameNo == 1 ? enemyRat : enemy2;
                                numArcadeBigSpawns[curSpawnIdx]--;
                            }
                        }

                        // Spawned under this object at camera position plus the slot offset, with
                        // z forced to 0 so it shares the 2D plane.
                        defs[i].enemyInst = Instantiate(toSpawn, transform);
                        defs[i].enemyInst.SetActive(true);
                        Vector3 pos = cam.transform.position + new Vector3(defs[i].startXOfs, defs[i].startYOfs, 0);
                        pos.z = 0;
                        defs[i].enemyInst.transform.position = pos;

                        //Update the number of enemies to spawn in Arcade version
                        if (MainGameSystem.isArcadeMode) {
                            numArcadeSpawns[curSpawnIdx]--;
                        }
                    }
                }
                else if (defs[i].enemyInst == null) {
                    // A destroyed instance compares equal to null, so the slot refills 2 seconds
                    // after its enemy dies.
                    defs[i].spawnTimer = 2; // Spawn mechs continuously
                }
                else {
                    completed = false;
                }
            }


            //Arcade Mode, for GO! and advancing backgrounds
            if (MainGameSystem.isArcadeMode) {

                bool prevActiveSelf = arcadeGoHUD.activeSelf;
                // GO! shows only after sections 0 and 1 are cleared, and the sound plays only on
                // the frame it switches from hidden to shown.
                arcadeGoHUD.SetActive(completed && curSpawnIdx < 2);
                if (prevActiveSelf == false && arcadeGoHUD.activeSelf == true) {
                    InputManager.PlaySFX(goNext, true);
                }

                if (completed) {
                    if (curSpawnIdx == 2) {
                        MainArcadeSystem.arcadeSuccessFinish = true;
                    }

                    if (player.transform.position.x > cam.transform.position.x) {
                        //advance the whole background
                        float realScrollSpeed = Mathf.Min(player.transform.position.x - cam.transform.position.x, Time.deltaTime * 4);

                        // The world moves left while the camera stays put, so camera-relative
                        // spawn offsets keep working after scrolling.
                        player.transform.position -= new Vector3(realScrollSpeed, 0, 0);
                        game.toEnableForSubGame[game.subGameNo].transform.position -= new Vector3(realScrollSpeed, 0, 0);
                        for (int i = 0; i < scrollables.Count; i++) {
                            if (scrollables[i] != null) {
                                scrollables[i].transform.position -= new Vector3(realScrollSpeed, 0, 0);
                            }
                        }
                        curScrollPos += realScrollSpeed;

                        //going to the next arcade level
                        if (curScrollPos > scrollPositions[curSpawnIdx]) {
                            curSpawnIdx++;
                            projectileBeforeSpawn = 5; //to not spawn so many projectiles right off the bat
                            ResetSpawnTimers();
                        }
                    }
                }
                //subgame 2 -> level 2 (three), the bum might shoot
                else if (curSpawnIdx == 2 && game.subGameNo == 2) {
                    // Marks this section as done while enemies remain. completed is only read
                    // below, so this stops projectile volleys here.
                    completed = true;
                }
            }

            //Spawn projectiles
            projectileBeforeSpawn -= Time.deltaTime;
            // After each volley the timer restarts at 4–7 s; the subgame cases below can add more.
            if (projectileBeforeSpawn < 0 && !completed) {
                var i = game.GetRandInt(0, projDefs.Length);
                EnemyDef def = projDefs[i];
                projectileBeforeSpawn = game.GetRandFloat(4, 7);

                switch (game.subGameNo) {
                    case 0:
                        var proj = Instantiate(projectiles[game.subGameNo], transform);
                        proj.SetActive(true);
                        // Case 0: one projectile, with its velocity reversed when its slot sits
                        // right of the camera.
                        if (def.startXOfs > 0) {
                            proj.GetComponent<FighterProjectile>().velocity = -proj.GetComponent<FighterProjectile>().velocity;
                        }

                        Vector3 pos = cam.transform.position;
                        pos.z = 0;
                        pos += new Vector3(projDefs[i].startXOfs, projDefs[i].startYOfs, 0);
                        proj.transform.position = pos;
                        break;
                    case 1:
                        // Case 1: three projectiles, from projDefs 0–2, scattered up to 8 units
                        // right and ±1 vertically. Each adds 1 s, so the next volley waits 7–10 s.
                        for (int j = 0; j < 3; j++) {
                            var proj2 = Instantiate(projectiles[game.subGameNo], transform);
                            proj2.SetActive(true);
                            proj2.GetComponent<FighterProjectile>().velocity = -proj2.GetComponent<FighterProjectile>().velocity;

                            Vector3 pos2 = cam.transform.position;
                            pos2 += new Vector3(projDefs[j].startXOfs + game.GetRandFloat(0, 8), projDefs[j].startYOfs + game.GetRandFloat(-1, 1), 0);
                            proj2.transform.position = pos2;

                            projectileBeforeSpawn++;
                        }
                        break;
                    // Case 2: one projectile from projDefs[0], raised 3–4.5 units, adding 1.5 s to
                    // the wait.
                    case 2:
                        var proj3 = Instantiate(projectiles[game.subGameNo], transform);
                        proj3.SetActive(true);
                        proj3.GetComponent<FighterProjectile>().velocity = -proj3.GetComponent<FighterProjectile>().velocity;

                        Vector3 pos3 = cam.transform.position;
                        pos3 += new Vector3(projDefs[0].startXOfs, projDefs[0].startYOfs + 3 + game.GetRandFloat(0, 1.5f), 0);
                        proj3.transform.position = pos3;
                        projectileBeforeSpawn += 1.5f;
                        break;
                }
            }

            //Update leaderness of enemies, so they don't all shoot
            if (leadEnemy == null) {
                leadEnemy = defs[game.GetRandInt(0, defs.Length)].enemyInst;
                if (leadEnemy != null) {
                    leadEnemy.GetComponent<FighterPlayer>().leadEnemy = true;
                }
            }
        }
        //Boss Battle
        else {
            // Boss mode: only the basic enemy, empty slots respawn after 8 s, and there are no
            // projectiles or arcade sections.
            for (int i = 0; i < defs.Length; i++) {
                if (defs[i].spawnTimer > 0f) {
                    defs[i].spawnTimer -= Time.deltaTime;
                    if (defs[i].spawnTimer <= 0f) {
                        GameObject toSpawn = enemy;
                        defs[i].enemyInst = Instantiate(toSpawn, transform);
                        defs[i].enemyInst.SetActive(true);
                        Vector3 pos = cam.transform.position + new Vector3(defs[i].startXOfs, defs[i].startYOfs, 0);
                        pos.z = 0;
                        defs[i].enemyInst.transform.position = pos;
                    }
                }
                else if (defs[i].enemyInst == null) {
                    defs[i].spawnTimer = 8;
                }
            }

            //Update leaderness of enemies, so they don't all shoot
            if (leadEnemy == null) {
                leadEnemy = defs[game.GetRandInt(0, defs.Length)].enemyInst;
                if (leadEnemy != null) {
                    leadEnemy.GetComponent<FighterPlayer>().leadEnemy = true;
                }
            }
        }
    }

    /// <summary>
    /// defs are enemy spawn slots; projDefs are projectile origins. Subgame 1 needs at least three
    /// projDefs.
    /// </summary>
    public EnemyDef[] defs;
    public EnemyDef[] projDefs;

    public int BossPlayerHurtHP = 10;
    public int BossHurtHP = 5;
}
