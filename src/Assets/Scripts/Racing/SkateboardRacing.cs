/*
 * Runs a side-scrolling race in which the player rolls right at a speed set by horizontal input,
 * jumps under gravity, lands on tilemap ground and is knocked out by obstacles, pits or walls.
 * InitializeRace resets per-run state and picks the map: iteration 0 generates a fresh map,
 * iteration 1 swaps the first section's source to midStartTilemap before generating, and a final
 * later iteration moves the player to playerP1 and enables endTM. Each frame, Update runs the
 * shared start and state logic, then either plays the knockout sequence or steps live physics,
 * collisions, sprite choice and flashing, keeping the camera four units right of the player.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.Tilemaps;

public class SkateboardRacing : GeneralRacing
{

    /// <summary>
    /// Horizontal speed in units per second. InitializeRace leaves it untouched on iteration 0, so
    /// a first run starts from its previous value and accelerates by accel.
    /// </summary>
    float speed;
    public HShooterBullet bullet;
    public GameObject explodeObj;
    public GameObject endTM;
    public Transform endPosition;

    public Transform playerP0;
    public Transform playerP1;
    public GenerateTilemaps genMap;
    public BoxCollider2D playerColl;

    public float accel = 2f;
    public float hvel = 4f;
    public float maxSpeed = 4f;
    public float maxSpeedMid = 4f;
    public float maxSpeedLow = 4f;

    public float grav = -9.8f;
    public float jumpVel = 5f;
    public float sprintVel = 12f;

    public Sprite boostSprite;
    public Sprite floorSprite;

    public Tilemap tilemap;
    public Tilemap midStartTilemap;

    public Sprite[] playerSprites;

    public AudioClip lose;
    public GameObject dogLose, boardLose;

    public AudioClip jumpAudio, landAudio, boostAudio, bigJumpAudio;
    public AudioSource moveAudio;

    /// <summary>
    /// Last frame's button state, passed by ref so a held button triggers only one jump.
    /// </summary>
    bool held;

    float velY;
    /// <summary>
    /// Grace time for jumping: set to 0.1 on ground and counted down in the air, so a jump still
    /// works just after leaving an edge; below zero it marks real airtime for the landing sound.
    /// </summary>
    float jumpTimer;
    /// <summary>
    /// Speed cap that input eases between maxSpeedLow, maxSpeedMid and maxSpeed.
    /// </summary>
    float curMaxSpeed;
    /// <summary>
    /// Extra speed fraction from 0 to 1; speed is multiplied by 1 + boostTimer.
    /// </summary>
    float boostTimer;
    float deadTimer;
    float deadVelY;
    /// <summary>
    /// Post-respawn invulnerability time: obstacles are ignored while it is above zero, and walls
    /// while it is 1 or more.
    /// </summary>
    float flashing;
    bool dead;

    public override void InitializeRace(int iterationNo, bool final)
    {
        curMaxSpeed = maxSpeedMid;
        if (iterationNo > 0)
        {
            speed = curMaxSpeed;
        }
        player.gameObject.SetActive(true);
        deathCooldown = 0;

        genMap.ClearAll();
        player.transform.position = playerP0.position;

        endTM.SetActive(false);

        if (iterationNo == 0)
        {
            genMap.GenerateMap();
        }
        else if (iterationNo == 1)
        {
            // The section list is copied, its first entry given midStartTilemap as source, and the
            // array reassigned before generating the second run's map.
            List<GenerateTilemaps.SectionData> temp = genMap.sectionList.ToList<GenerateTilemaps.SectionData>();
            temp[0].sourceMap = midStartTilemap;
            genMap.sectionList = temp.ToArray();
            genMap.GenerateMap();
            player.transform.position = playerP1.position;
        }
        else if (final)
        {
            player.transform.position = playerP1.position;
            endTM.SetActive(true);
        }

        deadTimer = 0f;

        player.gameObject.SetActive(true);
        boardLose.SetActive(false);
        dogLose.SetActive(false);
        velY = 0;
        boostTimer = 0f;
        // Starting at 0.1 lets the player jump at once without first touching ground.
        jumpTimer = 0.1f;

        dead = false;
    }

    /// <summary>
    /// Hides the player, puts the two lose objects at its spot and starts a 1.5 second knockout;
    /// the player object keeps moving while hidden.
    /// </summary>
    void PlayerHurt()
    {
        player.gameObject.SetActive(false);
        boardLose.SetActive(true);
        dogLose.SetActive(true);
        boardLose.GetComponent<SpriteAnimation>().Restart();
        boardLose.transform.position = player.transform.position;
        dogLose.transform.position = player.transform.position;
        InputManager.PlaySFX(lose, true);

        deadVelY = 0f;
        deadTimer = 1.5f;
        dead = true;
    }

    private void Update()
    {
        UpdateGenericRacingStart();
        GenericStateUpdate();

        bool button = InputManager.Instance.GetButton(game.mpPlayerNo);
        Vector2 movement = InputManager.Instance.GetMovement(game.mpPlayerNo);
        float dt = Time.deltaTime;

        if (state == State.Racing && !finished)
        {

            // Knockout: the two pieces fly right with a shared falling velocity that drops by 2
            // per second, the second piece rising faster at first.
            if (dead)
            {
                if (moveAudio.isPlaying)
                {
                    moveAudio.Stop();
                }
                deadTimer -= Time.deltaTime;
                deadVelY -= dt * 2f;
                boardLose.transform.position += new Vector3(4f, deadVelY, 0f) * dt;
                dogLose.transform.position += new Vector3(2f, deadVelY * 4f + 2.5f, 0f) * dt;

                // The hidden player keeps scrolling at the average of the mid and low speeds, and
                // at maxSpeed once the timer runs out, until a respawn spot is found.
                speed = (maxSpeedMid + maxSpeedLow) / 2f;
                if (deadTimer <= 0)
                {
                    speed = maxSpeed;
                }
                player.transform.position += new Vector3(speed * dt, 0f, 0f);

                Vector3 camPos = bikeCamera.transform.position;
                camPos.x = player.transform.position.x + 4f;
                bikeCamera.transform.position = camPos;

                // Respawn check at the player's x but playerP1's height: five cells in a row below
                // are scored +1 for a floor tile and -1 for any tile above, so only five clear
                // floor tiles reach 5; with one blocked cell the score is 4 and the check repeats
                // next frame further right.
                if (deadTimer <= 0f)
                {
                    Vector3 pos = player.transform.position;
                    pos.y = playerP1.transform.position.y;

                    Vector3Int posOnGrid = tilemap.WorldToCell(pos + new Vector3(0, -0.6666f));
                    int goodTilesUnder = 0;
                    for (int i = 0; i < 5; i++)
                    {
                        TileBase tile = tilemap.GetTile<Tile>(posOnGrid);

                        if (tile != null && ((Tile)tile).sprite == floorSprite)
                        {
                            goodTilesUnder++;
                        }

                        tile = tilemap.GetTile<Tile>(posOnGrid + new Vector3Int(0, 1, 0));
                        if (tile != null)
                        {
                            goodTilesUnder -= 1;
                        }

                        posOnGrid.x += 1;
                    }

                    if (goodTilesUnder >= 5)
                    {
                        speed = maxSpeedLow;
                        player.transform.position = pos;
                        player.gameObject.SetActive(true);
                        boardLose.SetActive(false);
                        dogLose.SetActive(false);
                        flashing = 1.5f;
                        dead = false;
                        velY = 0f;
                        jumpTimer = 0.1f;
                    }
                }

                // Returning skips live physics; the camera has already been moved above.
                return;
            }

            // Overlap on layer 9 knocks the player out unless still flashing.
            Collider2D[] hits = Physics2D.OverlapBoxAll(player.transform.position, new Vector2(0.15f, 0.15f), 0f, 1 << 9);
            if (hits.Length != 0 && flashing <= 0)
            {
                PlayerHurt();
            }
            // Layer 7 holds springs, which launch at sprintVel and start their animation, and
            // collectables, which are collected by this object.
            hits = Physics2D.OverlapBoxAll(player.transform.position, new Vector2(0.25f, 0.25f), 0f, 1 << 7);
            foreach (Collider2D hit in hits)
            {
                if (hit.gameObject.name.Contains("Spring"))
                {
                    velY = sprintVel;
                    hit.gameObject.GetComponent<SpriteAnimation>().enabled = true;
                    InputManager.PlaySFX(bigJumpAudio);
                }
                else
                {
                    Collectable collectable = hit.gameObject.GetComponent<Collectable>();
                    if (collectable != null)
                    {
                        collectable.Collect(this.gameObject);
                    }
                }
            }


            // Falling more than 2 units below playerP1 counts as a pit.
            if (player.transform.position.y < playerP1.transform.position.y - 2f)
            {
                PlayerHurt();
            }

            // A jump needs a press this frame, ground contact in the last 0.1 s, and upward speed
            // below 1.5, so it cannot stack on a spring or a jump already under way.
            if (Utils.ButtonPressedThisFrame(game.mpPlayerNo, ref held) && jumpTimer > 0f && velY < 1.5f)
            {
                velY = jumpVel;
                InputManager.PlaySFX(jumpAudio);
            }


            // The cap moves 10 units per second toward its target; going from 4 to 6 takes 0.2 s.
            if (movement.x < -0.5f)
            {
                curMaxSpeed = Mathf.MoveTowards(curMaxSpeed, maxSpeedLow, Time.deltaTime * 10f);
            }
            else if (movement.x > 0.5f)
            {
                curMaxSpeed = Mathf.MoveTowards(curMaxSpeed, maxSpeed, Time.deltaTime * 10f);
            }
            else
            {
                curMaxSpeed = Mathf.MoveTowards(curMaxSpeed, maxSpeedMid, Time.deltaTime * 10f);
            }
            // Min clamps the stored boosted speed back to the cap each frame before scaling, so
            // boost never compounds: cap 4 and boost 1 give 8, then at 60 fps boost 0.917 gives
            // about 7.67.
            speed = Mathf.Min(speed + dt * accel, curMaxSpeed) * (1f + boostTimer);
            boostTimer = Mathf.Clamp01(boostTimer - Time.deltaTime * 5f);

            player.transform.position += new Vector3(speed * dt, 0f, 0f);

            // A negative ray result ahead counts as hitting a wall, ignored only in the first half
            // second of flashing.
            float ray = Utils.GetRaycast(new Vector3[] { player.transform.position }, new Vector3(1f, 0f, 0f), 64);
            if (ray < 0 && flashing < 1f)
            {
                PlayerHurt();
            }

            // Negative distance means the probe below the player is inside ground; landing also
            // needs upward speed under 0.5 so a jump is not cancelled on its first frame.
            float dist = Utils.GetDist(new Vector3(0f, -0.66666f, 0f), player.transform, playerColl, 64, 2);

            if (dist < 0 && velY < 0.5f)
            {
                if (jumpTimer < 0)
                {
                    InputManager.PlayNoiseSFX(landAudio);
                }

                if (!moveAudio.isPlaying)
                {
                    moveAudio.Play();
                }
                // Pushing up is limited to 5 units per second, about 0.083 per frame at 60 fps, to
                // smooth rises in the ground.
                dist = Mathf.Clamp(dist, -Time.deltaTime * 5, 0f);
                player.transform.position += new Vector3(0, -dist);
                velY = 0;
                jumpTimer = 0.1f;

                // A boost tile underfoot refills boostTimer each grounded frame; the sound plays
                // only once the last boost has fully worn off.
                TileBase tile = tilemap.GetTile<Tile>(tilemap.WorldToCell(player.transform.position + new Vector3(0f, -0.6666f)));
                if (tile != null)
                {
                    if (((Tile)tile).sprite == boostSprite)
                    {
                        if (boostTimer <= 0)
                        {
                            InputManager.PlayNoiseSFX(boostAudio);
                        }
                        boostTimer = 1f;
                    }
                }
            }
            else
            {
                if (moveAudio.isPlaying)
                {
                    moveAudio.Stop();
                }
                // Airborne: velocity gains gravity and position uses the constant-acceleration
                // term.
                velY += grav * Time.deltaTime;
                player.transform.position += new Vector3(0, velY * Time.deltaTime + 0.5f * grav * Time.deltaTime * Time.deltaTime);
                jumpTimer -= Time.deltaTime;
            }

            // The finish line only counts on the final lap.
            if (isFinalLap && player.transform.position.x > endPosition.position.x)
            {
                ProcessCrossFinishLine();
            }


            // Grounded sprites follow input; airborne ones follow vertical speed, so with
            // sprintVel 12 above 6 uses index 3, above 2.4 index 4, below -2 index 0, otherwise 5,
            // needing at least six sprites.
            if (jumpTimer > 0)
            {
                if (movement.x < -0.5f)
                {
                    playerRen.sprite = playerSprites[1];
                }
                else if (movement.x > 0.5f)
                {
                    playerRen.sprite = playerSprites[2];
                }
                else
                {
                    playerRen.sprite = playerSprites[0];
                }
            }
            else if (velY > sprintVel / 2)
            {
                playerRen.sprite = playerSprites[3];
            }
            else if (velY > sprintVel / 5)
            {
                playerRen.sprite = playerSprites[4];
            }
            else if (velY < -2)
            {
                playerRen.sprite = playerSprites[0];
            }
            else
            {
                playerRen.sprite = playerSprites[5];
            }

            Utils.ProcessFlashTimer(ref flashing, playerRen, 0.05f);
        }
        else if (finished)
        {
            // After finishing, the player slows by accel per second down to zero.
            speed = Mathf.Max(speed - dt * accel, 0);
            player.transform.position += new Vector3(speed * dt, 0);
        }

        Vector3 bikeCamPos = bikeCamera.transform.position;
        bikeCamPos.x = player.transform.position.x + 4f;
        bikeCamera.transform.position = bikeCamPos;
    }
}
