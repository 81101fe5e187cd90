/*
 * Drives one enemy of an asteroid-style game, with behaviour chosen by enemyType. Init takes the
 * owning Asteroids and an index that places the enemy's random draws, sets a random heading and
 * adds its spawn units. Update moves it by vel, passes the transform to asteroids.Wrap and runs
 * the per-type step, which may fire through ShootAim or steer through UpdateSpaceShip. GotHit
 * handles damage: the two bosses react without dying here, while others lose HP. On the last hit
 * it spawns loot, effects and children, awards score and removes itself and its spawn units.
 */
using UnityEngine;

public class AsteroidEnemy : MonoBehaviour
{
    public float speed = 5, mass = 1;
    /// <summary>
    /// numSpawn of 2 splits into two enemySpawn children on death; any other value gives one.
    /// </summary>
    public int numSpawn = 1, numHP = 1, numPoints = 100;
    public float shootCooldown = 0.5f;
    Vector2 vel;
    Asteroids asteroids;
    bool passCenterX;
    Vector2 movement;
    Vector2Int prevDir = new Vector2Int(0,1);
    float heldDir;
    public GameObject forSpawn;
    public EnemyType enemyType;
    public GameObject destroySpawn;
    public GameObject enemySpawn;
    bool fireFlash;
    public GameObject shootObject;
    /// <summary>
    /// Added to the owner's spawn-unit total in Init and subtracted on destruction.
    /// </summary>
    public int numSpawnUnits = 2;
    /// <summary>
    /// Countdown to the next shot, shared by every ShootAim call on this enemy.
    /// </summary>
    float shootRate;
    Vector3 shootDir;
    public float accel;
    public Sprite lookingUp;
    public Sprite lookingDiag;
    public SpriteRenderer sprRen;
    public GameObject fireUp;
    public GameObject fireDiag;
    public AudioClip audioClip;
    /// <summary>
    /// Boss1 uses it as the shield display timer, Boss2 as its spawn interval.
    /// </summary>
    float bossShield;
    float bossHurt;
    public enum EnemyType {
        None = -1, Asteroid, UFO, Spaceship, Speedship, Boss1, Boss2, Boss2Spawn, UFOLarge, EvilPortal, UFOBoss
    }
    public bool spawnItem;
    public bool spawnGem;
    int randIdx;
    public GameObject flashObject;
    /// <summary>
    /// Set to 1 on each hit and counted down in Update; while positive flashObject blinks.
    /// </summary>
    float flashing;
    float timer;
    public void Init(Asteroids asteroids, int idx) {
        // Indexes are spaced 10 apart per enemy, so Init's own draws for different idx do not
        // overlap; idx 3 uses 30 to 33.
        randIdx = idx * 10;
        this.asteroids = asteroids;
        // Each axis gets 0.5 to 1 with a random sign; normalizing then keeps only the direction,
        // e.g. (0.8,-0.6) at speed 5 becomes (4,-3).
        vel.x = asteroids.game.GetRandFloat(0.5f, 1, randIdx++) * (asteroids.game.GetRandFloat(0, 1, randIdx++) > 0.5f ? -1: 1);
        vel.y = asteroids.game.GetRandFloat(0.5f, 1, randIdx++) * (asteroids.game.GetRandFloat(0, 1, randIdx++) > 0.5f ? -1: 1);
        // UFOs keep only the horizontal part and so fly sideways at full speed; large UFOs get a
        // flatter angle.
        if(enemyType == EnemyType.UFO) {
            vel.y = 0;
        }
        if(enemyType == EnemyType.UFOLarge) {
            vel.y /= 2;
        }
        vel = vel.normalized * speed;
        asteroids.AddSpawnUnits(numSpawnUnits);
        if(enemyType == EnemyType.EvilPortal) {
            // A random phase of up to about one turn, so portals do not circle in step.
            timer = asteroids.game.GetRandFloat(0, 6.28f, randIdx++);
        }
    }

    public void GotHit() {
        flashing = 1;
        // Boss1 takes no damage here: a hit only shows fireUp for 0.5 s, which Update hides again.
        if(enemyType == EnemyType.Boss1) {
            InputManager.PlaySFX(audioClip, true);
            bossShield = 0.5f;
            fireUp.SetActive(true);
            return;
        }
        if(enemyType == EnemyType.Boss2) {
            InputManager.PlaySFX(audioClip, true);
            // Boss2 damage goes to the shared BossGameSystem.enemyHP; the boss itself is not
            // destroyed here.
            BossGameSystem.enemyHP -= asteroids.BossHPDeduct;
            bossHurt = 0.5f;
            return;
        }
        
        if(numHP > 1) {
            asteroids.PlaySFX(asteroids.destroySFX, true);
            numHP--;
            return;
        }
        if(spawnItem) {
            asteroids.SpawnItem(transform.position);
        }
        if(spawnGem) {
            asteroids.SpawnGem(transform.position);
        }
        asteroids.PlaySFX(asteroids.destroySFX, true);
        asteroids.DestroyEnemy(this);
        asteroids.AddSpawnUnits(-numSpawnUnits);
        InputManager.Instance.AddScore(gameObject, numPoints, true);
        if(destroySpawn != null) {
            GameObject obj = Instantiate(destroySpawn, transform.position, transform.rotation, asteroids.baseTransform);
            obj.SetActive(true);
        }
        if(enemySpawn != null) {
            // The two children start 0.15 above and below the parent so they do not overlap.
            if(numSpawn == 2) {
                GameObject obj = Instantiate(enemySpawn, transform.position + new Vector3(0, -0.15f), transform.rotation, asteroids.baseTransform);
                InitNewSpawn(obj);
                obj = Instantiate(enemySpawn, transform.position + new Vector3(0, 0.15f), transform.rotation, asteroids.baseTransform);
                InitNewSpawn(obj);
            } else {
                GameObject obj = Instantiate(enemySpawn, transform.position, transform.rotation, asteroids.baseTransform);
                InitNewSpawn(obj);
            }
        }
        if(enemyType == EnemyType.UFOBoss) {
            MainArcadeSystem.arcadeSuccessFinish = true;
        }
        Destroy(gameObject);
    }

    void InitNewSpawn(GameObject go) {
        go.SetActive(true);
        AsteroidEnemy ae = go.GetComponent<AsteroidEnemy>();
        asteroids.AddEnemy(ae);
        if(ae != null) {
            // Siblings get different indexes: a parent at randIdx 4 gives children 19 and 20,
            // which their Init turns into 190 and 200.
            ae.Init(asteroids, randIdx + 15);
            randIdx++;
        }
    }

    void ShootAim(Vector3 vel) {
        shootRate -= Time.deltaTime;
        // Fires once the countdown drops below zero and restarts it from shootCooldown; Boss2's
        // two calls per frame drain it twice, and whichever call crosses zero fires.
        if(shootRate < 0) {
            GameObject go = Instantiate(shootObject, transform.position, transform.rotation, asteroids.baseTransform);
            go.SetActive(true);
            go.GetComponent<HShooterEnemyBullet>().vel = vel;
            shootRate = shootCooldown;
        }
    }
    
    // Update is called once per frame
    void Update()
    {
        transform.position += new Vector3(vel.x, vel.y, 0) * Time.deltaTime;
        asteroids.Wrap(transform);
        flashing -= Time.deltaTime;
        switch(enemyType) {
            case EnemyType.Asteroid: break;
            case EnemyType.Spaceship: UpdateSpaceShip(); break;
            case EnemyType.Speedship: UpdateSpaceShip(true); break;
            case EnemyType.EvilPortal: {
                flashObject.SetActive(flashing <= 0 || Utils.AlternateWithinTimer(flashing,0.05f));
                // The offset is a velocity of length 4.5 turning at 3 rad/s, tracing a circle of
                // radius 4.5 / 3 = 1.5 on top of the drift.
                timer += Time.deltaTime * 3f;
                transform.position += new Vector3(Mathf.Sin(timer), Mathf.Cos(timer), 0)
                    * Time.deltaTime * 4.5f;
                break;
            }
            //random shooter
            case EnemyType.UFO: {
                // A new random angle is drawn every frame; when the countdown allows, a shot
                // leaves along it at speed 2.
                ShootAim(Quaternion.Euler(0,0,asteroids.game.GetRandFloat(0,360,randIdx++)) * new Vector3(2,0,0));
                break;

            }
            case EnemyType.UFOLarge: {
                Vector3 aim = asteroids.player.transform.position - transform.position;
                float maxDist = 4;
                // Large UFOs fire only while the player is within 4 units, still in random
                // directions.
                if(aim.magnitude < maxDist) {
                    ShootAim(Quaternion.Euler(0,0,asteroids.game.GetRandFloat(0,360,randIdx++)) * new Vector3(2,0,0));
                }
                flashObject.SetActive(flashing <= 0 || Utils.AlternateWithinTimer(flashing,0.05f));
                break;

            }
            case EnemyType.UFOBoss: {
                Vector3 aim = asteroids.player.transform.position - transform.position;
                // Aimed shots at speed 4; this circle has radius 2 / 1.5, about 1.33.
                ShootAim(aim.normalized * 4f);
                flashObject.SetActive(flashing <= 0 || Utils.AlternateWithinTimer(flashing,0.05f));
                timer += Time.deltaTime * 1.5f;
                transform.position += new Vector3(Mathf.Sin(timer), Mathf.Cos(timer), 0)
                    * Time.deltaTime * 2f;
                break;
            }
            case EnemyType.Boss1: {
                if(bossShield > 0) {
                    bossShield -= Time.deltaTime;
                    if(bossShield <= 0) {
                        fireUp.SetActive(false);
                    }
                }
                break;
            }
            case EnemyType.Boss2: {
                // Shoots only when there is no BossGameSystem or it reports panic, one aimed and
                // one random shot through the shared countdown.
                if(BossGameSystem.Instance == null || BossGameSystem.Instance.IsBossPanic) {
                    ShootAim((asteroids.player.transform.position - transform.position).normalized * 5);
                    ShootAim(Quaternion.Euler(0,0,asteroids.game.GetRandFloat(0,360,randIdx++)) * new Vector3(5,0,0));
                }
                bossShield -= Time.deltaTime;
                if(bossShield <= 0) {
                    // A new enemySpawn appears at the boss every 0.5 s.
                    asteroids.SpawnAt(enemySpawn, transform.position, 1);
                    bossShield = 0.5f;
                }
                if(bossHurt > 0) {
                    bossHurt -= Time.deltaTime;
                    sprRen.enabled = Utils.AlternateWithinTimer(bossHurt, 0.05f);
                } else {
                    sprRen.enabled = true;
                }
                break;
            }
        }
    }

    void UpdateSpaceShip(bool speedShip = false) {
        if(speedShip) {
            // Speedships keep thrusting along their heading; normal ships turn toward the player
            // only within 3 units.
            movement = vel.normalized;
        } else {
            if((asteroids.player.transform.position - transform.position).magnitude < 3) {
                movement = (asteroids.player.transform.position - transform.position).normalized;
            } else {
                movement = vel.normalized;
            }
        }
        
		// Thrust of 2.5 per second squared, clamped per axis to 1.5 (4.5 for speedships), so a
		// diagonal can reach about 1.5 * sqrt2 = 2.1.
		vel += movement * Time.deltaTime * 2.5f;
        float maxSpeed = 1.5f;
        if(speedShip) maxSpeed *= 3;
        vel.x = Mathf.Clamp(vel.x, -maxSpeed, maxSpeed);
        vel.y = Mathf.Clamp(vel.y, -maxSpeed, maxSpeed);
        // Rounding maps the heading to one of eight directions, e.g. (0.71,0.71) to (1,1) and
        // (0.9,0.44) to (1,0).
        Vector2Int dir = new Vector2Int(Mathf.RoundToInt(movement.x), Mathf.RoundToInt(movement.y));

        bool flaming = false;

        if(dir != new Vector2Int(0, 0)) {
            // Packs x+1 into the ones and y+1 into the tens: (1,1) gives 22, (-1,0) gives 10,
            // (0,-1) gives 1; (0,0) would be 11 but never gets here.
            int val = dir.x+1 + (dir.y*10 + 10);
            heldDir += Time.deltaTime;
            // Any change of rounded direction resets the hold time, so the sprite only turns after
            // 0.1 s in one direction and does not jitter.
            if(dir != prevDir) {
                heldDir = 0;
            }

            if(heldDir > 0.1f) {
                flaming = true;

                // lookingUp rotated in 90 degree steps covers the four straight headings, and
                // lookingDiag rotated the same way covers the diagonals.
                switch(val) {
                
                    case 21: {
                        transform.rotation = Quaternion.AngleAxis(0, new Vector3(0, 0, 1));
                        sprRen.sprite = lookingUp;
                        shootDir = new Vector3(0,1,0);
                        break;
                    }
                    case 22: {
                        transform.rotation = Quaternion.AngleAxis(0, new Vector3(0, 0, 1));
                        sprRen.sprite = lookingDiag;
                        shootDir = new Vector3(1,1,0);
                        break;
                    }
                    case 10: {
                        transform.rotation = Quaternion.AngleAxis(90, new Vector3(0, 0, 1));
                        sprRen.sprite = lookingUp;
                        shootDir = new Vector3(-1,0,0);
                        break;
                    }
                    case 20: {
                        transform.rotation = Quaternion.AngleAxis(90, new Vector3(0, 0, 1));
                        sprRen.sprite = lookingDiag;
                        shootDir = new Vector3(-1,1,0);
                        break;
                    }
                    case 12: {
                        transform.rotation = Quaternion.AngleAxis(-90, new Vector3(0, 0, 1));
                        sprRen.sprite = lookingUp;
                        shootDir = new Vector3(1,0,0);
                        break;
                    }
                    case 2: {
                        transform.rotation = Quaternion.AngleAxis(-90, new Vector3(0, 0, 1));
                        sprRen.sprite = lookingDiag;
                        shootDir = new Vector3(1,-1,0);
                        break;
                    }
                    case 1: {
                        transform.rotation = Quaternion.AngleAxis(180, new Vector3(0, 0, 1));
                        sprRen.sprite = lookingUp;
                        shootDir = new Vector3(0,-1,0);
                        break;
                    }
                    case 0: {
                        transform.rotation = Quaternion.AngleAxis(180, new Vector3(0, 0, 1));
                        sprRen.sprite = lookingDiag;
                        shootDir = new Vector3(-1,-1,0);
                        break;
                    }
                }
            }
            prevDir = dir;
        } else {
            heldDir = 0;
        }
        
        // The thrust flame toggles every frame to flicker, using fireDiag while the diagonal
        // sprite is shown.
        if(flaming) {
            fireFlash = !fireFlash;
            if(sprRen.sprite == lookingDiag) {
                fireUp.SetActive(false);
                fireDiag.SetActive(fireFlash);
            } else {
                fireUp.SetActive(fireFlash);
                fireDiag.SetActive(false);
            }
        } else {
            fireUp.SetActive(false);
            fireDiag.SetActive(false);
        }
    }
}
