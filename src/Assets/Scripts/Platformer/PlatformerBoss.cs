/*
 * A boss that moves right together with the camera, bobbing slightly, dropping minions on a random
 * timer and firing missile bursts in the boss panic phase. A stomp opens a three-second hit window
 * in which it blinks, smokes, speeds up and neither spawns nor shoots.
 */
using UnityEngine;

public class PlatformerBoss : PlatformerEnemy
{
    public Camera cam;
    public PlatformerCharacter character;
    public GameObject smoke;
    public SpriteRenderer ren;

    public GameObject missile;
    public GameObject missileSource;
    public AudioClip shootSFX;
    public GameObject spawnA, spawnB;

    private Vector3 relPos;
    private float hitTimer;
    private float timer;

    private float missileTimer;
    private int missileIdx;

    public int BossHPPerStomp = 15;
    private int hitNo;

    private float spawnTimer;
    
    // Start is called before the first frame update
    void Start()
    {
        // The offset to the camera is captured once, and only its y part is reused, which keeps
        // the boss at a constant height on screen.
        relPos = transform.position - cam.transform.position;
        spawnTimer = 1.5f;
    }
    public override void EnemyUpdate()
    {
        float xVel = 2f;

        if (hitTimer > 0)
        {
            ren.enabled = Utils.AlternateWithinTimer(hitTimer, 0.05f);
            xVel = 6f;

            hitTimer -= Time.deltaTime;
            smoke.SetActive(true);

            if (hitTimer <= 0)
            {
                hitNo = 0;
            }
        }
        else
        {
            ren.enabled = true;
            smoke.SetActive(false);
            spawnTimer -= Time.deltaTime;

            if (spawnTimer < 0)
            {
                // Minions appear up and to the left of the boss, and one that is a PlatformerEnemy
                // gets an upward kick of 4.
                var spawn = Utils.Spawn(spawnB, transform.parent, transform.position + new Vector3(-1, 1.5f, 0)).
                    GetComponent<PlatformerEnemy>();
                if (spawn != null)
                {
                    spawn.SetYVel(4f);
                }

                spawnTimer = Random.Range(2f, 4f);
            }
        }

        // This is the bob phase, and at the base speed of 2 it advances 32 radians per second.
        timer += xVel * Time.deltaTime * 16f;


        // Camera and boss move by the same x step, so the boss never drifts horizontally on
        // screen.
        cam.transform.position += new Vector3(Time.deltaTime * xVel, 0, 0);
        Vector3 pos = transform.position + new Vector3(Time.deltaTime * xVel, 0, 0);
        pos.y = cam.transform.position.y + relPos.y + Mathf.Sin(timer) * 0.03f;
        transform.position = pos;

        if (BossGameSystem.Instance == null || BossGameSystem.Instance.IsBossPanic)
        {
            if (hitTimer <= 0)
            {
                missileTimer -= Time.deltaTime;
                if (missileTimer < 0)
                {
                    missileIdx++;
                    Utils.Spawn(missile, transform.parent, missileSource.transform.position);
                    InputManager.PlayNoiseSFX(shootSFX);

                    // Shots come three at a time, 0.75 s apart, followed by a 3 s pause before the
                    // next burst.
                    missileTimer = 0.75f;
                    if (missileIdx >= 3)
                    {
                        missileIdx = 0;
                        missileTimer = 3f;
                    }
                }
            }
        }
    }

    public override bool Squish(int comboNo)
    {
        if (hitTimer <= 0)
        {
            hitTimer = 3f;
            BossGameSystem.enemyHP -= BossHPPerStomp;

            hitNo++;
            
            character.SetHVelocity(-6f);
            // Missiles only count down while hitTimer is zero or less, so this makes a fresh burst
            // start about 0.1 s after the hit window ends.
            missileTimer = 0.1f;
            missileIdx = 0;
        }
        return true;
    }

    private void Update()
    {
        EnemyUpdate();
    }
}
