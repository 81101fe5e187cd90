/*
 * Moves the player ship and the camera together: each frame the camera advances by scrollSpeed,
 * and the ship is placed at the camera position plus playPos, a clamped offset that input for
 * playerNo moves. It joins InputManager.Instance.listeners in Start and leaves it in OnDestroy.
 * Each frame it then checks foreground tiles whose sprite is in deathTiles, overlaps with enemies
 * or their bullets, and collectable pickups, and fires HShooterBullet shots. Death hides the ship
 * for 2 s, then respawns it invulnerable and without powerups; ArcadeFinish switches to a fly-off
 * sequence.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

public class HShooterPlayer : InputListener
{
    public Game game;
    public Camera cam;
    public Vector3 playPos;

    /// <summary>
    /// Camera speed in units per second; the boss enemies write it directly, 0 to halt the camera
    /// and 2 to resume.
    /// </summary>
    public float scrollSpeed = 1f;
    public float playerSpeed = 5f;
    public GameObject bullet;
    public GameObject bulletBase;
    public GameObject destroyEffect;

    public AudioClip shoot;
    public AudioClip destroy;
    public AudioClip boost;

    public bool HasMultishotPowerup { get; set; }

    public bool HasLongrangePowerup { get; set; }

    public Tilemap[] foregroundMaps;
    public List<Sprite> deathTiles;
    public Sprite[] shooterMoveSprites;

    private float cooldown;
    private SpriteRenderer ren;
    private float deathCooldown;
    /// <summary>
    /// Seconds of invulnerability left. It keeps falling below 0 between respawns, and the tile
    /// check runs only while it is negative.
    /// </summary>
    private float invulnerability;
    /// <summary>
    /// Keeps fire active for 0.1 s after the button is released, so a short tap during the cooldown
    /// still fires when the cooldown ends.
    /// </summary>
    private float buttonHeldTimer;
    private bool arcadeFinishMode;
    private float arcadeFinishTimer;

    private void Start()
    {
        if(game != null)
        {
            playerNo = game.mpPlayerNo;
        }
        playPos = new Vector3(-3.5f, 0f);
        InputManager.Instance.listeners.Add(this);
        ren = GetComponent<SpriteRenderer>();
        // Starting speed per sub-game: 0 and 1 use 2, 2 uses 5, and anything else, or no game,
        // keeps the inspector value.
        switch (game != null ? game.subGameNo : -1)
        {
            case 0:
                scrollSpeed = 2f;
                break;
            case 1:
                scrollSpeed = 2f;
                break;
            case 2:
                scrollSpeed = 5f;
                break;
            default:
                break;
        }
    }

    public void SetScrollSpeed(float speed)
    {
        scrollSpeed = speed;
    }

    private void OnDestroy()
    {
        InputManager.Instance.listeners.Remove(this);
    }

    public void ArcadeFinish()
    {
        arcadeFinishMode = true;
    }

    private void Update()
    {
        float timemult = Mathf.Min(0.1f, Time.deltaTime);

        if (arcadeFinishMode)
        {
            ren.enabled = true;
            Vector3 pos = cam.transform.position;
            pos.x += scrollSpeed * timemult;
            cam.transform.position = pos;
            // preTimer catches the single frame on which the timer crosses 2.5 s, so the boost
            // sound plays once; after that the ship adds 10 units per second on top of the scroll.
            float preTimer = arcadeFinishTimer;
            arcadeFinishTimer += Time.deltaTime;
            transform.position += new Vector3(timemult * scrollSpeed, 0f, 0f);
            if(arcadeFinishTimer > 2.5f)
            {
                if(preTimer < 2.5f)
                {
                    InputManager.PlayNoiseSFX(boost);
                }
                transform.position += new Vector3(timemult * 10f, 0f, 0f);
            }
        }
        else
        {
            // Paused: neither the camera nor the ship moves, and no timers advance.
            if (Time.timeScale <= 0f)
            {
                return;
            }

            Vector3 pos = cam.transform.position;
            pos.x += scrollSpeed * timemult;
            cam.transform.position = pos;

            // While dead, the ship is hidden and ignores input. When the 2 s run out it reappears
            // at offset (-3.5, 0) with 2 s of invulnerability and both powerups gone.
            if (deathCooldown > 0f)
            {
                ren.enabled = false;
                deathCooldown -= timemult;
                if (deathCooldown <= 0f)
                {
                    ren.enabled = true;
                    playPos = new Vector3(-3.5f, 0f);
                    invulnerability = 2.0f;
                    HasMultishotPowerup = false;
                    HasLongrangePowerup = false;
                }
            }
            else
            {
                // Strictly below 0, so on the first frame (invulnerability 0) the tile check is
                // skipped. Several maps may call Death in one frame, but Death counts only the
                // first call.
                if(invulnerability < 0f)
                {
                    for (int i = 0; i < foregroundMaps.Length; i++)
                    {
                        if (foregroundMaps[i].gameObject.activeInHierarchy)
                        {
                            var cell = foregroundMaps[i].GetTile<Tile>(
                                foregroundMaps[i].WorldToCell(transform.position));
                            if (cell != null)
                            {
                                //Check if this tile is on the "solid" tilemap
                                if (deathTiles.Contains(cell.sprite))
                                {
                                    Death();
                                }
                            }
                        }
                    }
                }

                // Multiplayer
                // Choose which player to control based on playerNo
                Vector2 movement = InputManager.Instance.GetMovement(playerNo);

                Vector2 vel = movement * playerSpeed;
                playPos += new Vector3(vel.x, vel.y, 0f) * timemult;
                // Keeps the ship inside the view, x from -6.5 to 6 and y from -4.5 to 4 relative
                // to the camera centre. Full right input at playerSpeed 5 with a 0.02 s step moves
                // 0.1 units.
                playPos.x = Mathf.Clamp(playPos.x, -6.5f, 6f);
                playPos.y = Mathf.Clamp(playPos.y, -4.5f, 4f);
                ren.sprite = movement.y > 0.5f ? shooterMoveSprites[1] : movement.y < -0.5f ? shooterMoveSprites[2] : shooterMoveSprites[0];

                // The camera's z is dropped so the ship stays on the z = 0 plane.
                pos.z = 0;
                transform.position = pos + playPos;

                cooldown -= timemult;
                invulnerability -= timemult;

                // Enemy contact is also tested at exactly 0, unlike the tile check. During
                // invulnerability the renderer's visibility follows Utils.AlternateWithinTimer
                // instead.
                if(invulnerability <= 0f)
                {
                    ren.enabled = true;

                    var cols = Utils.FindCollisions(transform.position, new Vector2(0.25f, 0.25f), 9);
                    for (int i = 0; i < cols.Length; i++)
                    {
                        var enemy = cols[i].gameObject.GetComponent<HShooterEnemy>();
                        var enemyBullet = cols[i].gameObject.GetComponent<HShooterEnemyBullet>();
                        if (enemy != null || enemyBullet != null)
                        {
                            Death();
                            // Returns at once, skipping pickups and shooting on the frame of
                            // death.
                            return;
                        }
                    }
                }
                else
                {
                    ren.enabled = Utils.AlternateWithinTimer(invulnerability, 0.05f);
                }

                // Pickups are checked even while invulnerable. The object's name picks the
                // powerup: a name containing Longshot sets long range and Multishoot sets
                // multishot, both before Collect is called.
                var cols2 = Utils.FindCollisions(transform.position, new Vector2(0.5f, 0.5f), 7);
                for (int i = 0; i < cols2.Length; i++)
                {
                    var col = cols2[i].gameObject.GetComponent<Collectable>();                    
                    if (col != null)
                    {
                        if (col.gameObject.name.Contains("Longshot"))
                        {
                            HasLongrangePowerup = true;
                        }

                        if (col.gameObject.name.Contains("Multishoot"))
                        {
                            HasMultishotPowerup = true;
                        }
                        col.Collect(gameObject);
                    }
                }

                buttonHeldTimer -= timemult;
                if (InputManager.Instance.GetButton(playerNo) || buttonHeldTimer > 0)
                {
                    if(InputManager.Instance.GetButton(playerNo))
                    {
                        buttonHeldTimer = 0.1f;
                    }
                    if (cooldown < 0f)
                    {
                        Vector3 pos2, pos3;
                        InputManager.PlaySFX(shoot, false);
                        // Multishot fires two bullets 0.25 above and below every 0.15 s; otherwise
                        // one bullet 0.5 ahead every 0.12 s. Long range raises bullet lifetime
                        // from 0.5 to 0.75 in both cases.
                        if (HasMultishotPowerup)
                        {
                            pos2 = transform.position + new Vector3(0.25f, 0.25f, 0f);
                            pos3 = transform.position + new Vector3(0.25f, -0.25f, 0f);
                            GameObject obj = Instantiate(bullet, pos2, transform.rotation, bulletBase.transform);
                            obj.GetComponent<HShooterBullet>().lifetime = HasLongrangePowerup ? 0.75f : 0.5f;
                            obj.GetComponent<HShooterBullet>().player = this;
                            GameObject obj2 = Instantiate(bullet, pos3, transform.rotation, bulletBase.transform);
                            obj2.GetComponent<HShooterBullet>().lifetime = HasLongrangePowerup ? 0.75f : 0.5f;
                            obj2.GetComponent<HShooterBullet>().player = this;
                            cooldown = 0.15f;
                        }
                        else
                        {
                            pos2 = transform.position + new Vector3(0.5f, 0f, 0f);
                            GameObject obj = Instantiate(bullet, pos2, transform.rotation, bulletBase.transform);
                            obj.GetComponent<HShooterBullet>().lifetime = HasLongrangePowerup ? 0.75f : 0.5f;
                            obj.GetComponent<HShooterBullet>().player = this;
                            cooldown = 0.12f;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Same test as the tile death check in Update: true only if an active foreground map has a
    /// tile at pos whose sprite is in deathTiles. A null or empty map array gives false.
    /// </summary>
    public bool IsSolidForeground(Vector3 pos)
    {
        if(foregroundMaps == null || foregroundMaps.Length == 0)
        {
            return false;
        }

        for (int i = 0; i < foregroundMaps.Length; i++)
        {
            if (foregroundMaps[i].gameObject.activeInHierarchy)
            {
                var cell = foregroundMaps[i].GetTile<Tile>(
                    foregroundMaps[i].WorldToCell(pos));
                if (cell != null)
                {
                    //Check if this tile is on the "solid" tilemap
                    if (deathTiles.Contains(cell.sprite))
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    public override void ButtonPressed()
    {
        base.ButtonPressed();
    }

    /// <summary>
    /// Guarded by deathCooldown, so several hits in one frame cost one life. Each death takes 100
    /// from BossGameSystem.playerHP and one from MainArcadeSystem.numLives.
    /// </summary>
    void Death()
    {
        if (deathCooldown <= 0f)
        {
            Instantiate(destroyEffect, transform.position, transform.rotation, transform.parent);
            ren.enabled = false;
            deathCooldown = 2f;
            InputManager.PlayNoiseSFX(destroy);

            BossGameSystem.playerHP -= 100;
            MainArcadeSystem.numLives--;
        }
    }
}
