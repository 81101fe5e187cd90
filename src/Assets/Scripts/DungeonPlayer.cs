/*
 * Controls the dungeon player: it reads movement from InputManager, walks with wall push-out and
 * bound clamping, and walks through doors into neighbouring rooms. It also swings a punch or fires
 * a projectile on button press, and picks up items or takes damage through overlap checks. Update
 * runs as a priority chain: a room change, a door walk-in and an active swing each return early
 * and block movement. ButtonPressed only arms swordTimer and calls PerformSwordCollisions; Update
 * then plays the swing frames and runs any queued swing. With no DungeonSystem assigned, the
 * player roams freely inside camera-relative worldBounds and cannot attack.
 */
using System.Collections.Generic;
using UnityEngine;

public class DungeonPlayer : InputListener
{
    public SpriteRenderer sprRen;
    public Sprite idleV;
    public Sprite idleVD;
    public Sprite idleH;
    public SpriteAnimation walkH;
    public SpriteAnimation walkV;
    public SpriteAnimation walkVD;
    public Sprite[] punchH;
    public Sprite[] punchVU;
    public Sprite[] punchVD;
    public DungeonSystem system;
    public BoxCollider2D boxColl;
    private bool transitioning;
    private bool roomTransitioning;
    private float timer;
    public GameObject projectile;
    /// <summary>
    /// Last full-deflection input direction, starting as facing up. It picks the idle and punch
    /// sprites, the door walk-in direction and the attack direction.
    /// </summary>
    private Vector2 lastDir = new Vector2(0, 1);
    public AudioClip punch;
    public AudioClip punchHit;
    public AudioClip hurt;
    /// <summary>
    /// Set when the button is pressed mid-swing; because it is a bool, at most one extra swing is
    /// queued.
    /// </summary>
    private bool swordPending;

    /// <summary>
    /// Toggles after each swing, so consecutive punches alternate between frame 0 and frame 1 of
    /// the punch arrays.
    /// </summary>
    private bool swordSide;
    void Start()
    {
        // Without a DungeonSystem, the inherited playerNo is left as it is.
        if (system != null) playerNo = system.game.mpPlayerNo;
        // Registering as a listener lets InputManager call ButtonPressed; OnDestroy removes the
        // registration again.
        InputManager.Instance.listeners.Add(this);
    }

    private void OnDestroy() {
        InputManager.Instance.listeners.Remove(this);
    }

    void Update()
    {
        // After MoveRoom, the sprite stays hidden and all input is ignored until DungeonSystem
        // clears roomTransition.
        if (roomTransitioning) {
            if (!system.roomTransition) {
                sprRen.enabled = true;
                roomTransitioning = false;
            }
            return;
        }

        if (transitioning) {
            // timer starts at 1 and drops at 10 per second, so the walk-in lasts about 0.1 s and
            // moves the player about 0.4 units along lastDir. The extra 3-unit shift then carries
            // the player into the next room, and any queued swing is cancelled.
            timer -= Time.deltaTime * 10f;
            Vector3 t = lastDir;
            transform.position += t * Time.deltaTime * 4f;
            if (timer < 0) {
                sprRen.enabled = false;
                system.MoveRoom(t);
                roomTransitioning = true;
                transitioning = false;
                transform.position += t * 3f;

                swordPending = false;
                swordTimer = 0;
            }
            return;
        }

        if (hurtTimer > 0f) {
            hurtTimer -= Time.deltaTime;
            // Visibility flips every frame, giving a per-frame blink for the 1.5 s hurt window.
            sprRen.enabled = !sprRen.enabled;
        } else {
            sprRen.enabled = true;
        }

        if (swordTimer > 0) {
            walkH.enabled = false;
            walkV.enabled = false;
            walkVD.enabled = false;
            // Dropping at 8 per second, a swing lasts 0.125 s. The punch frame shows while the
            // timer is above 0.2, and the idle pose shows for the remainder.
            swordTimer -= Time.deltaTime * 8;

            if (swordTimer <= 0.2f) {
                SetIdlePose();
            } else {
                int i = swordSide ? 0 : 1;
                if (lastDir.y > 0.5f) {
                    sprRen.sprite = punchVU[i];
                } else if (lastDir.y < -0.5f) {
                    sprRen.sprite = punchVD[i];
                } else {
                    sprRen.sprite = punchH[i];
                }
            }
            // When a swing ends, a queued press starts the next swing and hits immediately. The
            // return below holds the player still for the whole swing.
            if (swordTimer <= 0) {
                if (swordPending) {
                    swordTimer = 1;
                    swordPending = false;
                    PerformSwordCollisions();
                }
                swordSide = !swordSide;
            }
            return;
        }

        Vector2 m = InputManager.Instance.GetMovement(playerNo);
        if (m.magnitude <= 0.2f) {
            walkH.enabled = false;
            walkV.enabled = false;
            walkVD.enabled = false;
            SetIdlePose();
        } else {
            // lastDir only takes inputs of length close to 1, so a partly tilted stick changes
            // walking but not facing. A diagonal input of (0.7, 0.7) has a length of about 0.99
            // and is kept.
            if (Mathf.Abs(m.magnitude - 1) < 0.05f) {
                lastDir = m;
            }
            if (m.x > 0.5f) {
                transform.localScale = new Vector3(1, 1, 1);
            }
            if (m.x < -0.5f) {
                transform.localScale = new Vector3(-1, 1, 1);
            }
            if (m.y > 0.5f) {
                transform.localScale = new Vector3(transform.localScale.x, 1, 1);
            }
            if (m.y < -0.5f) {
                transform.localScale = new Vector3(transform.localScale.x, 1, 1);
            }
            // Horizontal facing uses the walkH cycle; otherwise walkVD plays while moving up and
            // walkV in all other cases. Each animation is restarted only when it was not already
            // running.
            if (lastDir.x < -0.5f || lastDir.x > 0.5f) {
                if (!walkH.enabled) {
                    walkH.enabled = true;
                    walkV.enabled = false;
                    walkVD.enabled = false;
                    walkH.Restart();
                }
            } else {
                walkH.enabled = false;
                if (m.y > 0.5f) {
                    if (!walkVD.enabled) {
                        walkVD.enabled = true;
                        walkVD.Restart();
                    }
                } else {
                    if (!walkV.enabled) {
                        walkV.enabled = true;
                        walkV.Restart();
                    }
                }
            }
        }

        // Free mode moves at 5 units per second, clamped to worldBounds shifted by the camera
        // position.
        if (system == null) {
            Vector3 actualPosition = Camera.main.transform.position;
            Vector4 bounds = new Vector4(worldBounds.x + actualPosition.x, 
                worldBounds.y + actualPosition.y, 
                worldBounds.z + actualPosition.x,
                worldBounds.w + actualPosition.y);
            Vector3 target = transform.position;
            Vector3 dir = m.normalized;
            float spd = 5;
            target += dir * Time.deltaTime * spd;
            target.x = Mathf.Clamp(target.x, bounds.x, bounds.z);
            target.y = Mathf.Clamp(target.y, bounds.y, bounds.w);
            transform.position = target;
        } else {
            Vector4 rBounds = system.GetBounds();
            if (m.magnitude > 0.1f) {
                // Four quarter-frame sub-steps, each followed by a push-out, keep every move small
                // enough for PushDistance's 0.1 correction window. The total speed is still 5
                // units per second.
                float mult = Time.deltaTime / 4;
                
                for (int k = 0; k < 4; k++) {
                    Vector3 target = transform.position;
                    Vector3 dir = m.normalized;
                    float spd = 5;
                    target += dir * mult * spd;
                    target.x = Mathf.Clamp(target.x, rBounds.x, rBounds.z);
                    target.y = Mathf.Clamp(target.y, rBounds.y, rBounds.w);

                    if (system.NotLocked()) {
                        // A door needs the stick pushed toward it, the clamped position exactly on
                        // that room edge, and the player within 0.5 of the edge centre (top and
                        // bottom) or 0.6 (left and right). Clamp returns the bound itself, which
                        // is why the Epsilon test works. hasDoor is indexed up, down, left, right,
                        // and the top door is skipped in the pre-boss room. A match snaps the
                        // player to the door centre and starts the walk-in with timer 1.
                        if (m.y > 0.5f && system.hasDoor[0] && Mathf.Abs(rBounds.w - target.y) < Mathf.Epsilon && Mathf.Abs((rBounds.z + rBounds.x) / 2 - target.x) < 0.5f && !system.IsPrebossRoom()) {
                            transitioning = true;
                            lastDir = new Vector2(0, 1);
                            walkH.enabled = false;
                            walkV.enabled = false;
                            walkVD.enabled = true;
                            walkVD.Restart();
                            target.x = (rBounds.x + rBounds.z) / 2;
                            timer = 1;
                        }
                        if (m.y < -0.5f && system.hasDoor[1] && Mathf.Abs(rBounds.y - target.y) < Mathf.Epsilon && Mathf.Abs((rBounds.z + rBounds.x) / 2 - target.x) < 0.5f) {
                            transitioning = true;
                            lastDir = new Vector2(0, -1);
                            walkH.enabled = false;
                            walkVD.enabled = false;
                            walkV.enabled = true;
                            walkV.Restart();
                            target.x = (rBounds.x + rBounds.z) / 2;
                            timer = 1;
                        }
                        if (m.x < -0.5f && system.hasDoor[2] && Mathf.Abs(rBounds.x - target.x) < Mathf.Epsilon && Mathf.Abs((rBounds.w + rBounds.y) / 2 - target.y) < 0.6f) {
                            transitioning = true;
                            lastDir = new Vector2(-1, 0);
                            walkH.enabled = true;
                            walkV.enabled = false;
                            walkVD.enabled = false;
                            walkH.Restart();
                            target.y = (rBounds.y + rBounds.w) / 2;
                            timer = 1;
                        }
                        if (m.x > 0.5f && system.hasDoor[3] && Mathf.Abs(rBounds.z - target.x) < Mathf.Epsilon && Mathf.Abs((rBounds.w + rBounds.y) / 2 - target.y) < 0.6f) {
                            transitioning = true;
                            lastDir = new Vector2(1, 0);
                            walkH.enabled = true;
                            walkV.enabled = false;
                            walkVD.enabled = false;
                            walkH.Restart();
                            target.y = (rBounds.y + rBounds.w) / 2;
                            timer = 1;
                        }
                    }

                    transform.position = target;

                    // Probes each axis and backs out of any shallow overlap left by the sub-step.
                    PushDistance(new Vector3(-1, 0, 0));
                    PushDistance(new Vector3(1, 0, 0));
                    PushDistance(new Vector3(0, 1, 0));
                    PushDistance(new Vector3(0, -1, 0));
                }
            }
        }

        // Layer 7 pickups are found within a 0.5 box. Gems are told apart by name, with blue
        // adding 1 and green adding 3 to numGems; any object named heart restores life and is
        // destroyed here.
        Collider2D[] coll = Utils.FindCollisions(transform.position, new Vector2(0.5f, 0.5f), 7);
        for (int i = 0; i < coll.Length; i++) {
            Collectable c = coll[i].gameObject.GetComponent<Collectable>();
            if (c != null) {
                c.Collect(gameObject);
                if (coll[i].gameObject.name.ToLower().Contains("blue")) {
                    if (system != null) system.numGems += 1;
                }
                if (coll[i].gameObject.name.ToLower().Contains("green")) {
                    if (system != null) system.numGems += 3;
                }
            }
            if (coll[i].gameObject.name.ToLower().Contains("heart")) {
                if (system != null) system.LifeUp();
                Destroy(coll[i].gameObject);
            }
        }

        // Any layer 9 overlap costs a life and, in a boss battle, 50 boss-game player HP. Setting
        // hurtTimer on the first hit makes further overlaps this frame, and for the next 1.5 s,
        // have no effect.
        Collider2D[] coll2 = Utils.FindCollisions(transform.position, new Vector2(0.4f, 0.4f), 9);
        foreach (Collider2D col2 in coll2) {
            if (col2.gameObject != null && hurtTimer <= 0) {
                hurtTimer = 1.5f;
                MainArcadeSystem.numLives--;
                InputManager.PlaySFX(hurt);
                if (system != null && system.game.isBossBattle) {
                    BossGameSystem.playerHP -= 50;
                }
            }
        }
    }

    public bool IsHurt() {
        return hurtTimer > 0;
    }
    private float hurtTimer = 0;

    float CheckDistance(Vector3 v) {
        return Utils.GetDist(v, transform, boxColl, 64, 2);
    }

    void PushDistance(Vector3 v) {
        float dist = Utils.GetDist(v, transform, boxColl, 64, 2);
        // A negative distance means the collider already overlaps in direction v; only overlaps up
        // to 0.1 deep are corrected, by moving back along v. For v = (1,0,0) and dist −0.05, the
        // player moves 0.05 to the left.
        if (dist < 0 && dist >= -0.1f) {
            transform.position += v * dist;
        }
    }

    /// <summary>
    /// Chooses the idle sprite from lastDir. The horizontal checks come last, so a diagonal facing
    /// shows idleH.
    /// </summary>
    private void SetIdlePose() {
        if (lastDir.y > 0.5f) {
            sprRen.sprite = idleVD;
        }
        if (lastDir.y < -0.5f) {
            sprRen.sprite = idleV;
        }
        if (lastDir.x < -0.5f) {
            sprRen.sprite = idleH;
        }
        if (lastDir.x > 0.5f) {
            sprRen.sprite = idleH;
        }
    }

    /// <summary>
    /// Presses are ignored while hurt, without a DungeonSystem, and during door or room
    /// transitions. A press made mid-swing only queues one more swing.
    /// </summary>
    public override void ButtonPressed() {
        if (hurtTimer > 0) {
            return;
        }
        base.ButtonPressed();
        if (system == null) {
            return;
        }
        if (!roomTransitioning && !transitioning) {
            if (swordTimer > 0) {
                swordPending = true;
            } else {
                swordTimer = 1;
                PerformSwordCollisions();
            }
        }
    }

    private float swordTimer;
    GameObject projectileInst;

    /// <summary>
    /// Hits layer 9 objects in a 0.65 box centred half a unit ahead, sending Hurt with 2 damage to
    /// each. If nothing is there and no earlier projectile is still alive, it fires one at 10 units
    /// per second along lastDir, mirrored for left and rotated 270 or 90 degrees for down or up.
    /// </summary>
    void PerformSwordCollisions() {
        Vector3 l = lastDir;
        Collider2D[] coll = Utils.FindCollisions(transform.position + l * 0.5f, new Vector2(0.65f, 0.65f), 9);

        // projectileInst compares equal to null once Unity has destroyed the projectile, which
        // allows the next shot.
        if (coll.Length == 0 && projectileInst == null) {
            GameObject io = Utils.Spawn(projectile, system.objectBase.transform, transform.position + l * 0.5f);
            projectileInst = io;
            DungeonProjectile dungeonProjectile = io.GetComponent<DungeonProjectile>();
            dungeonProjectile.velocity = l * 10;
            dungeonProjectile.system = system;
            if (l.x < -0.2f) {
                dungeonProjectile.transform.localScale = new Vector3(-1, 1, 1);
            } else if (l.y < -0.2f) {
                dungeonProjectile.transform.localRotation *= Quaternion.AngleAxis(270, new Vector3(0, 0, 1));
            } else if (l.y > 0.2f) {
                dungeonProjectile.transform.localRotation *= Quaternion.AngleAxis(90, new Vector3(0, 0, 1));
            }
            InputManager.PlaySFX(punch);
        } else {
            for (int i = 0; i < coll.Length; i++) {
                coll[i].gameObject.SendMessage("Hurt", 2, SendMessageOptions.DontRequireReceiver);
            }
            if (coll.Length != 0) {
                InputManager.PlaySFX(punchHit);
            } else {
                InputManager.PlaySFX(punch);
            }
        }
    }

    /// <summary>
    /// Offsets from the camera position that give the minimum x, minimum y, maximum x and maximum y
    /// for free mode.
    /// </summary>
    public Vector4 worldBounds;
}
