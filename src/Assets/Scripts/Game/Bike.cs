/*
 * Runs a side-scrolling lane race in which the player's bike and AI bikes ride right across four
 * horizontal lanes while the camera follows. SetupNextIteration is called once per lap. It runs
 * Init on first use, places the bikes and camera at the lap's start point, and lays out pickups
 * and hazards. On the first lap Update then steps through a Delay, a traffic-light countdown and
 * Racing; later laps go straight to Racing. During Racing, collisions set shared countdown values
 * (speedBoostVal, jumpPos, slipping, explodeVal), UpdateBike moves every bike, and crossing the
 * final lap's finish line loads the end scene.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

#pragma warning disable CS0162

public class Bike : InputListener
{
    public GameObject player;

    public GameObject[] enemies;
    public SpriteRenderer signal;
    public Sprite[] signalSprites;
    public BikeGame bikeGame;

    public Camera bikeCamera;

    public Transform[] points;

    public GameObject cheerStands;

    public AudioSource bikeEngine;

    public AudioClip signal1;
    public AudioClip signal2;
    public AudioClip cheer;
    public AudioClip speedBoostSFX;

    public GameObject collectable1;
    public GameObject collectable2;

    public GameObject collectable3;
    public GameObject speedBoost;
    public GameObject bouncePad;
    public GameObject iceBlock;
    public GameObject trophyHUD;
    public GameObject bomb;

    public AudioSource music;

    /// <summary>
    /// Per-AI-bike state. startDelay holds the bike at rest until it goes negative. enemyAcc is its
    /// fixed acceleration, enemySpeed its current 0..1 speed, and enemyShake and smokeTimer are
    /// phase accumulators for the body bob and exhaust puffs.
    /// </summary>
    public class Enemies
    {
        public GameObject enemy;
        public float startDelay;
        public float enemyAcc;
        public float enemySpeed;
        public float enemyShake;

        public float smokeTimer;
    }

    public SpriteRenderer playerRen;
    public Sprite[] bikeTurnSprites;
    public GameObject smoke;

    public int StartDebugIndex;

    List<Enemies> enemyList;

    float vel;
    /// <summary>
    /// Lane y coordinates, one per lane index 0..3. Index 1 is the player's lane; the first AI bike
    /// fills index 0 and AI bike i (i &gt;= 1) fills index i + 1.
    /// </summary>
    float[] yPositions;

    /// <summary>
    /// curPos is the lane the bike sits in and targetPos the lane it is moving toward. They differ
    /// only while a lane change is animating.
    /// </summary>
    int curPos = 1;
    int targetPos = 1;
    List<GameObject> objects = new List<GameObject>();

    State state;
    float timer;
    float timer2;
    float timerHUD;
    float endTimer;
    /// <summary>
    /// Countdown step: the number of signal sprites shown so far during GetReady.
    /// </summary>
    int idx;

    /// <summary>
    /// Set by ButtonPressed once racing begins, so that a press inside the first 0.25 s counts as
    /// input.
    /// </summary>
    bool started;
    /// <summary>
    /// 0 is the first lap, 1 the middle lap and 2 the final lap. Only lap 2 checks the finish line.
    /// </summary>
    int iterationNo;

    bool isFinalLap;
    /// <summary>
    /// endPos and endPos2 are the two ends of the final lap's finish segment used in UpdateBike.
    /// </summary>
    Vector2 endPos;
    Vector2 endPos2;

    bool scoreAwarded;
    bool scoreAwarded2;
    bool cheerPlayed;

    /// <summary>
    /// Seconds of speed boost left. Update turns it into a speed multiplier of up to 1.5.
    /// </summary>
    float speedBoostVal;

    float bikeShakeTimer;
    float bikeSmokeTimer;

    /// <summary>
    /// Seconds of bomb stun left. While it is positive the player flickers and speed is capped at
    /// 0.25.
    /// </summary>
    float explodeVal;

    void Start()
    {
    }

    bool initialized = false;
    /// <summary>
    /// Called lazily from SetupNextIteration. It records lane heights from the bikes' starting
    /// positions, gives each AI bike randomised acceleration (0.3-0.6), start delay (0-0.2 s) and
    /// animation phases, and registers this bike for input callbacks.
    /// </summary>
    void Init()
    {
        playerNo = bikeGame.mpPlayerNo;
        yPositions = new float[4];
        yPositions[1] = player.transform.position.y;
        state = State.Delay;
        idx = 0;
        timer = 0;
        endPos = points[0].position;

        enemyList = new List<Enemies>();
        for (int i = 0; i < enemies.Length; i++)
        {
            if (i == 0)
                yPositions[0] = enemies[i].transform.position.y;
            else
                yPositions[i + 1] = enemies[i].transform.position.y;

            Enemies enemy = new Enemies();
            enemy.enemy = enemies[i];
            enemy.enemyAcc = bikeGame.GetRandFloat(0.3f, 0.6f);
            enemy.enemySpeed = 0;
            enemy.startDelay = bikeGame.GetRandFloat(0, 0.2f);
            enemy.enemyShake = bikeGame.GetRandFloat(0, 10);
            enemy.smokeTimer = bikeGame.GetRandFloat(0, 1.0f);
            enemyList.Add(enemy);
        }

        bikeSmokeTimer = bikeGame.GetRandFloat(0, 1f);

        InputManager.Instance.listeners.Add(this);
        initialized = true;
    }

    private void OnDestroy()
    {
        // Unregisters the listener that Init added, so that InputManager stops calling into a
        // destroyed object.
        InputManager.Instance.listeners.Remove(this);
    }

    void AwardScore(int score)
    {
        InputManager.Instance.AddScore(bikeGame.mpPlayerNo, player, score, true);
    }

    void Update()
    {
        // Frame time is capped at 0.1 s, so a stalled frame cannot teleport the bikes or skip
        // countdown steps.
        float dt = Mathf.Min(0.1f, Time.deltaTime);
        switch (state)
        {
            case State.Done:
                break;

            case State.Delay:

                // In multiplayer the trophy HUD is hidden at once and never shown.
                if (MainGameSystem.Instance != null && MainGameSystem.Instance.isMultiplayer)
                {
                    trophyHUD.SetActive(false);
                }

                timer += dt;
                if (timer >= 0.25f)
                {
                    timer = 0;
                    state = State.GetReady;
                }

                break;

            case State.GetReady:
                UpdateShake(player, ref bikeShakeTimer);
                for (int i = 0; i < enemyList.Count; i++)
                {
                    UpdateShake(enemyList[i].enemy, ref enemyList[i].enemyShake);
                }

                timer += dt;
                // On the last countdown step the trophy HUD slides right by 1/3 unit (0.125 * 8/3)
                // every 0.025 s.
                if (idx == 3)
                {
                    timerHUD -= Time.deltaTime;
                    if (timerHUD < 0)
                    {
                        trophyHUD.transform.position += new Vector3(0.125f * (8f / 3f), 0, 0);
                        timerHUD += 0.025f;
                    }
                }

                // Each 0.75 s shows the next signal sprite. After the fourth sprite (idx reaches
                // 4, about 3 s) racing starts with the second sound, so signalSprites needs at
                // least four entries.
                if (timer >= 0.75f)
                {
                    timer = 0;
                    signal.sprite = signalSprites[idx];
                    idx++;

                    if (idx >= 4)
                    {
                        trophyHUD.SetActive(false);

                        state = State.Racing;
                        InputManager.PlaySFX(signal2);
                    }
                    else
                    {
                        InputManager.PlaySFX(signal1);
                    }

                }
                break;

            case State.Racing:
                timer += dt;
                speedBoostVal -= dt;

                if (explodeVal > 0)
                {
                    explodeVal -= dt;
                    playerRen.enabled = Utils.AlternateWithinTimer(explodeVal, 0.05f);
                    vel = Mathf.Min(vel, 0.25f);
                }
                else
                {
                    playerRen.enabled = true;
                }

                // A held button counts only after a fresh press during Racing (started) or once
                // 0.25 s have passed. From lap 2 onward the bike accelerates without input.
                bool button = (started || timer >= 0.25f) && InputManager.Instance.GetButton(bikeGame.mpPlayerNo);
                if (iterationNo > 1)
                    button = true;

                // Start bonus on the first lap, judged by the time of the first accepted press.
                // Under 0.25 s (only possible through ButtonPressed) gives 500 points, a 1 s boost
                // and speed 0.65. Under 0.40 s gives 250 points and speed 0.5. Anything later
                // gives 100 points and speed 0.25.
                if (!scoreAwarded && button && iterationNo == 0)
                {
                    if (timer < 0.25f)
                    {
                        AwardScore(500);
                        InputManager.PlaySFX(speedBoostSFX);
                        speedBoostVal = 1;
                        vel = 0.65f;
                    }
                    else if (timer < 0.40f)
                    {
                        AwardScore(250);
                        vel = 0.5f;
                    }
                    else
                    {
                        AwardScore(100);
                        vel = 0.25f;
                    }
                    scoreAwarded = true;
                }

                if (!scoreAwarded2 && button && iterationNo > 0 && !isFinalLap)
                {
                    scoreAwarded2 = true;
                }

                // Boost multiplier is 1 + clamp(speedBoostVal / 2, 0, 0.5). A pad sets 2.5, giving
                // 1.5 until the value drops below 1, then it falls linearly to 1 at 0. Example:
                // speedBoostVal 0.4 gives 1.2.
                float boost = 1.0f + Mathf.Clamp(speedBoostVal / 2.0f, 0, 0.5f);

                // Engine pitch rises with speed and boost. Example: vel 1 with boost 1.5 gives 0.5
                // + 1.5 * 1.5 = 2.75.
                bikeEngine.pitch = 0.5f + (vel * 1.5f)*boost;

                UpdatePlayerMovement();

                Collider2D[] col = Utils.FindCollisions(player.transform.position, new Vector2(0.35f, 0.35f), 7);
                for (int i = 0; i < col.Length; i++)
                {
                    Collectable collect = col[i].gameObject.GetComponent<Collectable>();
                    if (collect != null)
                    {
                        collect.Collect(this.gameObject);
                    }

                    // Speed pads keep their colliders, so re-arming only at 1.5 s or less stops
                    // the sound restarting every frame while still overlapping the pad.
                    if (col[i].gameObject.name.Contains("SpeedBoost") && speedBoostVal <= 1.5f)
                    {
                        col[i].gameObject.GetComponent<AudioSource>().Play();
                        speedBoostVal = 2.5f;
                    }
                    // Bounce pads and ice disable their own collider, so each one triggers a
                    // single time.
                    if (col[i].gameObject.name.Contains("Bounce"))
                    {
                        col[i].gameObject.GetComponent<AudioSource>().Play();
                        col[i].gameObject.GetComponent<SpriteAnimation>().Restart();
                        col[i].gameObject.GetComponent<BoxCollider2D>().enabled = false;
                        jumpPos = 1;
                    }
                    if (col[i].gameObject.name.Contains("Ice"))
                    {
                        col[i].gameObject.GetComponent<AudioSource>().Play();
                        col[i].gameObject.GetComponent<BoxCollider2D>().enabled = false;
                        slipping = 1;
                    }
                    if (col[i].gameObject.name.Contains("Bomb") && explodeVal <= 0)
                    {
                        // A bomb must be within 0.15 units, tighter than the 0.35 query box. It
                        // cannot re-trigger while a stun is running.
                        if ((player.transform.position - col[i].transform.position).magnitude < 0.15f)
                        {
                            col[i].gameObject.GetComponent<AudioSource>().Play();
                            col[i].gameObject.GetComponent<SpriteAnimation>().enabled = true;
                            explodeVal = 0.75f;
                        }
                    }

                }

                // The player accelerates at 0.5 per second. finished becomes true only on lap 2,
                // after passing the finish segment.
                vel = UpdateBike(player, vel, 0.5f, boost, button, out var finished, ref bikeSmokeTimer);
                UpdateShake(player, ref bikeShakeTimer);

                if(jumpPos > 0)
                    jumpPos -= Time.deltaTime;

                if (slipping > 0)
                    slipping -= Time.deltaTime;

                
                // After finishing, the cheer stands blink on a 0.5 s cycle (shown for the first
                // 0.25 s). After 4 s scores are reported and the multiplayer or single-player end
                // scene loads. With no MainGameSystem instance, the single-player scene loads.
                if (finished)
                {
                    if (music.isPlaying)
                        music.Stop();

                    MainGameSystem.finished = true;
                    endTimer += dt;
                    timer2 += dt;
                    if (timer2 >= 0.5f)
                    {
                        timer2 -= 0.5f;
                    }

                    cheerStands.SetActive(timer2 < 0.25f);

                    if (endTimer >= 4.0f)
                    {
                        if (MainGameSystem.Instance != null)
                        {
                            MainGameSystem.Instance.ReportScores();

                            if (MainGameSystem.Instance.isMultiplayer)
                            {
                                SceneManager.LoadScene("EndGameMP");
                                return;
                            }
                        }
                        SceneManager.LoadScene("EndGame");
                    }
                }
                else
                {
                    // Music follows pause state: it stops while timeScale is 0 and resumes
                    // otherwise.
                    if (Time.timeScale == 0)
                    {
                        if (music.isPlaying)
                            music.Stop();
                    }
                    else
                    {
                        if (!music.isPlaying)
                            music.Play();
                    }
                }

                for (int i = 0; i < enemyList.Count; i++)
                {
                    enemyList[i].startDelay -= dt;

                    // AI bikes use boost 1 and hold throttle once their start delay runs out.
                    // Their finished result overwrites the player's value after it has been used.
                    enemyList[i].enemySpeed = UpdateBike(enemyList[i].enemy, enemyList[i].enemySpeed, enemyList[i].enemyAcc, 1.0f, enemyList[i].startDelay < 0, out finished, ref enemyList[i].smokeTimer);
                    UpdateShake(enemyList[i].enemy, ref enemyList[i].enemyShake);
                }

                Vector3 pos = bikeCamera.transform.position;
                // The camera only moves forward and stays at least 2.6666 units ahead of the
                // player.
                pos.x = Mathf.Max(pos.x, player.transform.position.x + 2.6666f);
                bikeCamera.transform.position = pos;

                break;
        }
    }

    float moveLerp = 0;

    public AnimationCurve jumpCurve;
    float jumpPos = 0;
    float slipping = 0;
    /// <summary>
    /// Bikes within 1 unit of the player are pushed apart horizontally at 4 units/s each. Lane
    /// changes start only when settled, faster than 0.1 and not slipping. Up input lowers the lane
    /// index and down raises it, within 0..3.
    /// </summary>
    void UpdatePlayerMovement()
    {
        for (int i = 0; i < enemies.Length; i++)
        {
            if ((enemies[i].transform.position - player.transform.position).magnitude < 1.0f)
            {
                if (enemies[i].transform.position.x < player.transform.position.x)
                {
                    enemies[i].transform.position -= new Vector3(Time.deltaTime, 0, 0) * 4;
                    player.transform.position += new Vector3(Time.deltaTime, 0, 0) * 4;
                }
                else
                {
                    enemies[i].transform.position += new Vector3(Time.deltaTime, 0, 0) * 4;
                    player.transform.position -= new Vector3(Time.deltaTime, 0, 0) * 4;
                }
            }
        }


        if (curPos == targetPos)
        {
            playerRen.sprite = bikeTurnSprites[0];

            Vector2 movement = InputManager.Instance.GetMovement(playerNo);
            if (vel > 0.1f && slipping<=0)
            {
                if (curPos > 0 && movement.y > 0.5f)
                {
                    targetPos = curPos - 1;
                    moveLerp = 0;
                }

                if (curPos < 3 && movement.y < -0.5f)
                {
                    targetPos = curPos + 1;
                    moveLerp = 0;
                }
            }

            Vector3 tempPos = player.transform.position;
            tempPos.y = yPositions[curPos];

            // jumpPos counts down from 1, so the jump curve is sampled from 1 back to 0 and scaled
            // by 2 units of height.
            if (jumpPos > 0)
                tempPos.y += jumpCurve.Evaluate(jumpPos) * 2f;

            player.transform.position = tempPos;


            if (slipping > 0)
            {
                if (Utils.AlternateWithinTimer(slipping, 0.1f))
                {
                    playerRen.sprite = bikeTurnSprites[2];
                }
                else
                {
                    playerRen.sprite = bikeTurnSprites[1];
                }
            }
        }
        else
        {
            if (curPos > targetPos)
            {
                playerRen.sprite = bikeTurnSprites[2];
            }
            else
            {
                playerRen.sprite = bikeTurnSprites[1];
            }

            // Slipping flickers between the two turn sprites and freezes moveLerp, so the lane
            // change stalls until the ice wears off.
            if(slipping > 0)
            {
                if (Utils.AlternateWithinTimer(slipping, 0.1f))
                {
                    playerRen.sprite = bikeTurnSprites[2];
                }
                else
                {
                    playerRen.sprite = bikeTurnSprites[1];
                }
            }
            else
            {
                // A lane change takes 0.5 s in sub-game 2 and 0.25 s otherwise.
                if (bikeGame.subGameNo == 2)
                {
                    moveLerp = Mathf.Clamp01(moveLerp + Time.deltaTime * 2);
                }
                else
                {
                    moveLerp = Mathf.Clamp01(moveLerp + Time.deltaTime * 4);
                }
            }


            Vector3 tempPos = player.transform.position;
            float oldY = tempPos.y;
            tempPos.y = Mathf.Lerp(yPositions[curPos], yPositions[targetPos], moveLerp);
            if (jumpPos > 0)
                tempPos.y += jumpCurve.Evaluate(jumpPos) * 2f;
            // Half of each vertical step becomes horizontal movement, so moving toward higher y
            // nudges the bike forward and toward lower y nudges it back.
            tempPos.x += (tempPos.y-oldY)*0.5f;

            player.transform.position = tempPos;


            if (moveLerp >= 1)
            {
                curPos = targetPos;
            }
        }
    }

    /// <summary>
    /// Bobs child 0 of the object between 0 and 2/48 units. The phase advances by (vel + 2) per
    /// second using the player's speed, even for AI bikes.
    /// </summary>
    void UpdateShake(GameObject obj, ref float shakeTimer)
    {
        shakeTimer += (vel + 2) * Time.deltaTime;

        obj.transform.GetChild(0).localPosition = new Vector3(0, Utils.AlternateWithinTimer(shakeTimer, 0.1f) ? (2f / (24f * 2f)) : 0, 0);
    }

    /// <summary>
    /// Shared by the player and AI bikes. It returns the new speed, clamped to 0..1 and ramped by
    /// acc per second. It moves obj by vel * 8 * boost units per second: speed 1 at boost 1.5 gives
    /// 12 units/s.
    /// </summary>
    float UpdateBike(GameObject obj, float vel, float acc, float boost, bool button, out bool finished, ref float smokeTimer)
    {
        finished = false;

        if (iterationNo == 2)
        {
            // The finish is judged on x against the nearest point of the endPos-endPos2 segment,
            // so a slanted finish line works in any lane. Past it, the throttle is forced off so
            // the bike coasts to a stop.
            Vector2 finishPoint = FindNearestPointOnLine(endPos, endPos2, (Vector2)obj.transform.position);
            if (obj.transform.position.x > finishPoint.x)
            {
                button = false;
                finished = true;

                if (!cheerPlayed && obj == player)
                {
                    InputManager.Instance.AddScore(player.gameObject, 1000, true);
                    cheerPlayed = true;

                    bool playSFX = true;

                    // In multiplayer the cheer sound plays only if the other game has not already
                    // played it, so two finishing players do not play it twice.
                    if (bikeGame.otherGameMP != null)
                    {
                        if (bikeGame.otherGameMP.CheerPlayed)
                        {
                            playSFX = false;
                        }
                        bikeGame.CheerPlayed = true;
                    }

                    if (playSFX)
                        InputManager.PlaySFX(cheer, true);
                }
            }
        }

        float dt = Mathf.Min(0.1f, Time.deltaTime);

        if (button)
        {
            vel = Mathf.Min(1.0f, vel + acc*dt);
        }
        else
        {
            vel = Mathf.Max(0.0f, vel - acc*dt);
        }

        obj.transform.position += new Vector3(vel * 8f * dt * boost, 0, 0);

        // Emits one smoke puff per unit of unboosted travel, 0.3 units behind. At speed 1 that is
        // 8 puffs per second.
        smokeTimer += vel * 8f * Time.deltaTime;
        if (smokeTimer > 1)
        {
            smokeTimer -= 1;
            Utils.Spawn(smoke, gameObject.transform, obj.transform.position + new Vector3(-0.3f, 0)).SetActive(true);
        }
        
        return vel;
    }

    public override void ButtonPressed()
    {
        if (state == State.Racing)
        {
            started = true;
        }
    }

    public bool CanProceedToNextGame()
    {
        return true;
    }

    public bool ForcedProceedToNextGame()
    {
        return (state == State.Done);
    }

    /// <summary>
    /// Entry point for each lap. The final flag is recomputed as iterationNo == 2. Laps after the
    /// first start directly in Racing at points[1] (finish points[2]) or, on the final lap,
    /// points[3] (finish segment points[4]-points[5]).
    /// </summary>
    public void SetupNextIteration(int iterationNo, bool final)
    {
       if(!initialized)
       {
           Init();
       }

       final = (iterationNo == 2);

       Vector3 playerPos = player.transform.position;
       if (yPositions != null && yPositions.Length > 0)
       {
           playerPos.y = yPositions[1];
       }

       player.transform.position = playerPos;

       curPos = 1;
       targetPos = 1;
        
        moveLerp = 0;

        Debug.Log("START ITERATION: " + iterationNo);
        timer = 0;
        jumpPos = 0;

        isFinalLap = final;

        this.iterationNo = iterationNo;
        if (iterationNo > 0)
        {
            Vector2 pos;

            if (final)
            {
                pos = points[3].position;
                endPos = points[4].position;
                endPos2 = points[5].position;
            }
            else
            {
                pos = points[1].position;
                endPos = points[2].position;
            }

            Vector3 cameraPos = bikeCamera.transform.position;
            cameraPos.x = pos.x;
            bikeCamera.transform.position = cameraPos;

            playerPos = player.transform.position;
            playerPos.x = pos.x;
            player.transform.position = playerPos;

            for (int i = 0; i < enemyList.Count; i++)
            {
                playerPos = enemyList[i].enemy.transform.position;

                // AI bikes with an index below trophyValue start 2-8 units behind the player; the
                // rest start 2-8 units ahead.
                if(MainGameSystem.trophyValue > i)
                {
                    playerPos.x = pos.x + bikeGame.GetRandInt(-8, -2);
                }
                else
                {
                    playerPos.x = pos.x + bikeGame.GetRandInt(2, 8);
                }

                enemyList[i].enemy.transform.position = playerPos;
            }

            state = State.Racing;
        }

        if (!final)
        {
            SetupCourseObstacles(iterationNo == 0 ? points[0].position.x : points[1].position.x);
        }
        else
        {
            // The final lap has no pickups or hazards: the previous layout is destroyed and the
            // list emptied.
            if (objects != null)
            {
                foreach (var obj in objects)
                {
                    UnityEngine.Object.Destroy(obj);
                }
            }

            objects = new List<GameObject>();
        }
    }
    /// <summary>
    /// Replaces the previous layout with items from startX + 5 to about startX + 125. Each step
    /// skips a further random 1-3 units and picks a random lane. Later rules override earlier ones:
    /// collectable2 (20%), bombs from stage 3 and stage 6, a boost or ice item every boostStart
    /// units, then one collectable3 at finalStart.
    /// </summary>
    void SetupCourseObstacles(float startX)
    {
        Debug.Log("SETUP OBSTACLES");

        if (objects != null)
        {
            foreach(var obj in objects)
            {
                Destroy(obj);
            }
        }
        int stage = InputManager.Instance.GetGameplaylevelIndex() + 1;

        objects = new List<GameObject>();
        int boostStart = 20;
        if (bikeGame.subGameNo == 1)
        {
            boostStart = 10;
        }

        bool arrow = false;
        int arrowRowIdx = -1;

        for (int i = 5; i < 125; i++)
        {
            GameObject obj = collectable1;

            int row = bikeGame.GetRandInt(0, yPositions.Length);

            if (bikeGame.GetRandFloat(0, 1) > 0.8f)
                obj = collectable2;
            // Stage-3 bombs avoid the lane of the most recent boost or ice item. The loop ends
            // because four lanes leave others free.
            if (bikeGame.GetRandFloat(0,1) > 0.95f && stage >= 3)
            {
                while (row == arrowRowIdx)
                {
                    row = bikeGame.GetRandInt(0, yPositions.Length);
                }

                obj = bomb;
            }

            if (bikeGame.GetRandFloat(0, 1) > 0.95f && stage >= 6)
            {
                obj = bomb;
            }
            if (i> boostStart)
            {
                switch (bikeGame.subGameNo)
                {
                    case 0: obj = speedBoost; break;
                    // In sub-game 1 the -10 here and the +20 below give a net step of 10, so
                    // boosts appear twice as often as in sub-game 0.
                    case 1: obj = speedBoost; boostStart -= 10; break;
                    case 2: obj = iceBlock; break;
                }

                boostStart += 20;
                arrowRowIdx = row;
            }

            int finalStart = 97;
            if (bikeGame.subGameNo == 2)
                finalStart = 60;

            if (i >= finalStart && !arrow)
            {
                obj = collectable3;
                arrow = true;
            }

            i += bikeGame.GetRandInt(1, 3);
            Vector3 pos = new Vector3(startX + i, yPositions[row], 0);

            objects.Add(Utils.Spawn(obj, this.transform, pos));
        }
    }

    // Find nearest point on a line
    public Vector2 FindNearestPointOnLine(Vector2 origin, Vector2 end, Vector2 point)
    {
        //Get heading
        Vector2 heading = (end - origin);
        float magnitudeMax = heading.magnitude;
        heading.Normalize();

        //Do projection from the point but clamp it
        Vector2 lhs = point - origin;
        float dotP = Vector2.Dot(lhs, heading);
        // The projection is clamped to the segment, so points beyond either end map to that end.
        // Example: origin (0,0), end (0,4), point (3,5) gives dot 5, clamped to 4, returning
        // (0,4). If origin equals end, Unity's Normalize yields zero and origin is returned.
        dotP = Mathf.Clamp(dotP, 0f, magnitudeMax);
        return origin + heading * dotP;
    }

    /// <summary>
    /// Phases run in declaration order. Only Delay, GetReady and Racing have work in Update, and
    /// Done makes ForcedProceedToNextGame return true.
    /// </summary>
    public enum State
    {
        Delay,
        GetReady,
        Racing,
        Finish,
        Done
    }
}
