/*
 * Draws a pseudo-3D road from 128 horizontal sprite strips, shifting each strip sideways to show
 * curves, and moves trees, signs, rival racers, gems and finish flags toward the player by
 * shrinking their remaining track distance. InitializeRace resets the race state and builds the
 * strip pool once. Update reads input, sets speed and lateral offset, and calls UpdateGame, which
 * advances all distances, moves on to the next track section through GetNextSection and resolves
 * crashes and gem pickups. Every 0.05 seconds Update also calls UpdateLineRenderers to redraw the
 * strips and place obstacles on them, and extends the tiled background. SpawnObstacles keeps rows
 * of objects queued up to 60 units ahead.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

public class Racing3D : GeneralRacing
{
    /// <summary>
    /// Indexed as i plus 0 or 128 by stripe phase, so it needs at least 256 entries: one set of 128
    /// strips per phase.
    /// </summary>
    public Sprite[] spriteLines;
    public SpriteRenderer line;
    List<GameObject> objects; 
    List<SpriteRenderer> lines;

    /// <summary>
    /// Track distance per light/dark stripe toggle; zero or less makes UpdateLineRenderers return
    /// without drawing.
    /// </summary>
    public float distBetweenSwitch = 1;

    /// <summary>
    /// Sampled once per strip from bottom to top; the running sum gives how far ahead each strip
    /// row lies.
    /// </summary>
    public AnimationCurve distanceCurve;
    /// <summary>
    /// Lateral road profile; each difference between neighbouring samples, times the section
    /// direction, adds to the road's bend.
    /// </summary>
    public AnimationCurve turnCurve;

    public AudioClip crash;
    public AudioClip gemAudio;

    public Sprite[] playerSpr;

    public Sprite[] enemies;
    public Sprite[] trees;
    public Sprite[] turnSign;
    public Sprite[] finishFlag;
    public Sprite[] gemBlue;
    public Sprite[] gemGreen;

    /// <summary>
    /// Spacing between background tiles, and how far past the camera on each side tiles are kept.
    /// </summary>
    public float bgDist = 16f/3;
    public float bgMaxDist = 192;

    /// <summary>
    /// Lateral scale at the top strip; the bottom strip uses 1, and strips in between are
    /// interpolated linearly.
    /// </summary>
    public float xScaleTop = 0.1f;

    float totalDist = 0;
    /// <summary>
    /// curDist builds up toward distBetweenSwitch to flip stripe phase; nextObsDist is how far
    /// ahead the next obstacle row goes, and it shrinks as the player moves.
    /// </summary>
    float curDist = 0;
    float nextObsDist = 0;

    bool lineMode = false;

    /// <summary>
    /// Counts turns in a row so GetNextSection can force a straight after two.
    /// </summary>
    int sectionBeforeStraight = 0;
    /// <summary>
    /// Track distance left in the current section; reset to 75 at each section change.
    /// </summary>
    float distToNext = 75;
    
    SectionType thisSectionType = SectionType.Straight;
    SectionType nextSectionType = SectionType.Straight;

    /// <summary>
    /// Lane 0 to 2 used by the last racer or gem, so the next one picks another lane.
    /// </summary>
    int lastObsPos = -1;
    public float accel = 5;

    /// <summary>
    /// Player's lateral offset from the road centre, clamped in UpdateGame.
    /// </summary>
    float xDist = 0;
    Vector3 bgPosition;

    public float bgSpeedScale = 0.1f;

    float distanceTraveled = 0;

    public SpriteRenderer obstacle;
    public GameObject background;
    public GameObject backgroundBase;

    public float maxXDist = 3;
    public float maxXVel = 5;
    public float xSpeed = 2;
    /// <summary>
    /// Scales how hard a curve pushes the player sideways; the sign decides the direction.
    /// </summary>
    public float playTurnMult = -0.5f;

    public float xDistToBG = 0.1f;

    List<Obstacle> obstacles;

    public GameObject crash1;
    public GameObject crash2;
    public AudioSource bikeEngine;

    GameObject leftBG;
    GameObject rightBG;

    GameObject curCar;
    /// <summary>
    /// Rows in a row without a green gem; at 2 the next eligible row always gets one.
    /// </summary>
    int noGreenGemStreak = 0;

    /// <summary>
    /// Seconds of post-crash flicker; collisions with obstacles and racers are ignored while it is
    /// above 0.
    /// </summary>
    float playerFlashing = 0;

    float crashCooldown;
    bool crashed;
    float speed;
    float xvel;

    public override void InitializeRace(int iterationNo, bool final) 
    {
        playerNo = racingGame.mpPlayerNo;

        bgPosition = backgroundBase.transform.position;

        crashed = false;
        crashCooldown = 0;

        playerFlashing = 0;

        distanceTraveled = 0;

        distToNext = 75;
        // The first iteration leaves the first 40 units empty; later iterations start placing rows
        // 5 units ahead.
        nextObsDist = iterationNo == 0 ? 40 : 5;

        thisSectionType = SectionType.Straight;
        nextSectionType = GetNextSection();

        foreach(Transform w in spawnParent.transform)
        {
            Destroy(w.gameObject);
        }

        if(obstacles != null)
        {
            foreach(Obstacle o in obstacles)
            {
                Destroy(o.obj);
            }
        }

        obstacles = new List<Obstacle>();
        // The signal is added as an obstacle 8 units ahead at xPos -11; it has no renderer, so
        // UpdateLineRenderers only moves it.
        if(signal != null)
        {
            Obstacle o = new Obstacle();
            o.obj = signal.gameObject;
            o.xPos = -11;
            o.distRemain = 8;
            obstacles.Add(o);
        }

        // The strips are built once and reused by later iterations; each copy sits 1/24 unit below
        // the last, so index 0 is the top (farthest) strip and 127 the bottom.
        if(lines == null)
        {
            GameObject lineBase = new GameObject("LineBase");
            lineBase.transform.parent = transform;

            lines = new List<SpriteRenderer>();
            for(int i = 0; i < 128; i++)
            {
                SpriteRenderer newLine = Instantiate(line, lineBase.transform);
                newLine.transform.position = line.transform.position + new Vector3(0, i * -1f/24);
                lines.Add(newLine);
            }

            // Only the copies should render, so the template is hidden.
            line.gameObject.SetActive(false);
        }

        if(objects != null)
        {
            foreach(GameObject o in objects)
            {
                Destroy(o);
            }
        }
        objects = new List<GameObject>();

        // Both ends start at the template tile; UpdateBackground then spawns tiles outward from
        // it.
        leftBG = background;
        rightBG = background;
        UpdateBackground();

        SpawnObstacles();
        UpdateLineRenderers();
    }

    void UpdateBackground()
    {
        //hacky thing to prevent pop in
        while(leftBG.transform.position.x > cam.transform.position.x - bgMaxDist)
        {
            // Adds tiles bgDist apart until the edge tile is bgMaxDist past the camera; with 16/3
            // and 192 that is 36 tiles per side at first.
            GameObject newObj = Utils.Spawn(background, backgroundBase.transform, leftBG.transform.position - new Vector3(bgDist, 0, 0));
            leftBG = newObj;
        }
        while(rightBG.transform.position.x < cam.transform.position.x + bgMaxDist)
        {
            GameObject newObj = Utils.Spawn(background, backgroundBase.transform, rightBG.transform.position + new Vector3(bgDist, 0, 0));
            rightBG = newObj;
        }
    }

    SectionType GetNextSection()
    {
        // The final lap only produces straights.
        if(isFinalLap)
        {
            return SectionType.Straight;
        }

        SectionType newType = SectionType.Straight;

        // A straight always becomes a turn, and a turn becomes a straight or the opposite turn, so
        // no type repeats. A Finish current section matches no case and yields Straight.
        switch(thisSectionType)
        {
            case SectionType.Straight: {
                newType = racingGame.GetRandInt(0, 2, -1)==0?SectionType.TurnLeft:SectionType.TurnRight;
                break;}
            case SectionType.TurnLeft: {
                newType = racingGame.GetRandInt(0, 2, -1)==0?SectionType.Straight:SectionType.TurnRight;
                break;}
            case SectionType.TurnRight: {
                newType = racingGame.GetRandInt(0, 2, -1)==0?SectionType.TurnLeft:SectionType.Straight;
                break;}
        }

        // For example Left, Right, Left: the third turn raises the counter to 3, so Straight is
        // returned and the counter resets.
        if(newType != SectionType.Straight)
        {
            sectionBeforeStraight ++;
            if(sectionBeforeStraight > 2)
            {
                sectionBeforeStraight = 0;
                return SectionType.Straight;
            }
        }else{
            sectionBeforeStraight = 0;
        }

        return newType;
    }

    void UpdateLineRenderers()
    {
        if(distBetweenSwitch <= 0)
        {
            return;
        }

        // Copies are used so drawing does not change the real stripe phase that UpdateGame
        // advances.
        float tempCurDist = curDist;
        bool tempLineMode = lineMode;
        float dist = 0;
        float turn = 0;

        float thisTurn = GetTurnMult(thisSectionType);
        float nextTurn = GetTurnMult(nextSectionType);
        float prevVal = turnCurve.Evaluate(0);

        //sort obstacles
        bool sorted = false;
        // Bubble sort by distRemain, nearest first, so the strip loop below, which walks from near
        // to far, can place obstacles in one pass.
        while(!sorted)
        {
            sorted = true;
            for(int i = 0; i < obstacles.Count -1; i++)
            {
                if(obstacles[i].distRemain > obstacles[i+1].distRemain)
                {
                    Obstacle tmp = obstacles[i+1];
                    obstacles[i+1] = obstacles[i];
                    obstacles[i] = tmp;
                    sorted = false;
                }
            }
        }

        int obstacleToCheck = 0;

        for(int i= lines.Count-1; i >= 0; i--)
        {
            // Walks bottom to top, adding each strip's share of track distance to the stripe
            // counter and to dist.
            tempCurDist += distanceCurve.Evaluate(1f-(i/128f));
            dist += distanceCurve.Evaluate(1f-(i/128f));

            while(tempCurDist >= distBetweenSwitch)
            {
                //switch
                tempLineMode = !tempLineMode;
                tempCurDist -= distBetweenSwitch;
            }

            // For example, the bottom strip in the second phase uses spriteLines[255].
            lines[i].sprite = spriteLines[i + (tempLineMode?128:0)];

            //calculate pos
            Vector3 position = lines[i].transform.position;

            float mult = turnCurve.Evaluate(1f-(i/128f));
            // Blends to the next section's direction over the last 20 units before its start, seen
            // at this strip's depth; distToNext 30 and dist 15 give (15-30+20)/20 = 0.25. Lerp
            // clamps the factor to 0..1.
            float section = Mathf.Lerp(thisTurn, nextTurn, (dist - distToNext + 20)/20);
            turn += (mult - prevVal)*section;
            // Perspective scale: strip 64 with xScaleTop 0.1 gives 0.5 + 0.5 * 0.1 = 0.55, so the
            // player's offset moves near strips more than far ones.
            float thisScale = (i/128f) + (1-(i/128f)) * xScaleTop;
            float thisPos = turn + (xDist * thisScale);

            position.x = line.transform.position.x + thisPos;

            prevVal = mult;

            lines[i].transform.position = position;


            //check if object
            if(obstacleToCheck >= obstacles.Count)
            {
                continue;
            }

            // One obstacle is placed per strip, on the first strip whose distance reaches it; a
            // second one at the same distance lands one strip farther up. Obstacles past the top
            // strip are not moved.
            if(dist >= obstacles[obstacleToCheck].distRemain)
            {
                if(obstacles[obstacleToCheck].obj != null)
                {
                    // xPos is scaled by depth like the road, and z depends on the strip so objects
                    // at different depths sit on different layers.
                    obstacles[obstacleToCheck].obj.transform.position = position + new Vector3(obstacles[obstacleToCheck].xPos * thisScale, 0, -(i/128f));

                    if(obstacles[obstacleToCheck].ren != null)
                    {
                        // Anything more than 45 units away stays hidden.
                        obstacles[obstacleToCheck].ren.enabled = obstacles[obstacleToCheck].distRemain < 45; 

                        float thisHeight = i/128f;
                        // The top 15% of strips use sprites[2] and the next 15% use sprites[1], so
                        // each sprite array needs three size variants.
                        if(thisHeight < 0.15f)
                        {
                            obstacles[obstacleToCheck].ren.sprite = obstacles[obstacleToCheck].sprites[2];
                        }
                        else if(thisHeight < 0.3f)
                        {
                            obstacles[obstacleToCheck].ren.sprite = obstacles[obstacleToCheck].sprites[1];
                        }
                        else
                        {
                            obstacles[obstacleToCheck].ren.sprite = obstacles[obstacleToCheck].sprites[0];
                        }
                    }
                }

                obstacleToCheck++;
            }
        }
    }

    float GetTurnMult(SectionType sectionType)
    {
        // Right gives +1, left gives -1, and straight or finish gives 0.
        switch(sectionType)
        {
            case SectionType.TurnRight: {
                return 1;}
            case SectionType.TurnLeft: {
                return -1;}
            default: {
                return 0;}
        }
    }

    void SpawnObstacles()
    {
        // Rows go 15 units apart until 60 ahead; from 5 that means rows at 5, 20, 35 and 50.
        while(nextObsDist < 60)
        {
            if(nextSectionType == SectionType.Finish)
            {
                AddObstacle(ObstacleType.Finish, -7f, 1, finishFlag);
                AddObstacle(ObstacleType.Finish, 7f, -1, finishFlag);
            } else if (nextSectionType == SectionType.TurnRight)
            {
                AddObstacle(ObstacleType.Obstacle, -7f, 1, turnSign);
            } else if (nextSectionType == SectionType.TurnLeft)
            {
                AddObstacle(ObstacleType.Obstacle, 7f, -1, turnSign);
            }
            else
            {
                AddObstacle(ObstacleType.Obstacle, -7f, 1, trees);
                AddObstacle(ObstacleType.Obstacle, 7f, 1, trees);
            }

            // Racers and gems only go into rows at least 40 ahead and not on the final lap, with
            // one racer alive at a time through curCar.
            if(nextObsDist >= 40 && !isFinalLap)
            {
                if(curCar == null && !isFinalLap && state == State.Racing)
                {
                    int pos = game.GetRandInt(0, 3);
                    while(lastObsPos == pos)
                    {
                        pos = game.GetRandInt(0, 3);
                    }
                    lastObsPos = pos;
                    // The three lanes sit at -3.33, 0 and 3.33.
                    Obstacle newObs = AddObstacle(ObstacleType.Racer, -3.33f + pos * 3.33f, 1, enemies);
                    curCar = newObs.obj;
                }

                // A gem comes from a random roll, or always after two rows without one.
                if((game.GetRandInt(0, 4) == 0) || noGreenGemStreak >= 2)
                {
                    int pos = game.GetRandInt(0, 3);
                    while(lastObsPos == pos)
                    {
                        pos = game.GetRandInt(0, 3);
                    }                    
                    lastObsPos = pos;
                    AddObstacle(ObstacleType.GemGreen, -3.33f + pos * 3.33f, 1, gemGreen);
                    noGreenGemStreak = 0;
                }
                else{
                    noGreenGemStreak ++;
                }
            }

            nextObsDist += 15;
        }
    }

    Obstacle AddObstacle(ObstacleType oType, float xPos, float xScale, Sprite[] sprites)
    {
        SpriteRenderer newObs = Instantiate(obstacle);
        newObs.transform.parent = spawnParent.transform;

        Vector3 xScaleNew = newObs.transform.localScale;
        // A negative xScale mirrors the sprite, as for the right-hand finish flag.
        xScaleNew.x *= xScale;
        newObs.transform.localScale = xScaleNew;

        newObs.gameObject.SetActive(true);

        Obstacle o = new Obstacle();
        o.type = oType;
        o.obj = newObs.gameObject;
        o.xPos = xPos;
        // Takes the current nextObsDist, so it must be called before SpawnObstacles adds 15.
        o.distRemain = nextObsDist;
        o.ren = newObs;
        o.sprites = sprites;

        newObs.sprite = sprites[0];
        // Stays hidden until UpdateLineRenderers places it within 45 units.
        newObs.enabled = false;

        obstacles.Add(o);
        return o;
    }

    void Update()
    {
        UpdateGenericRacingStart();
        GenericStateUpdate();

        SpawnObstacles();
        
        // While crashed, speed falls by 50 per second and steering is locked; crash1 shows for the
        // first 0.75 s of the 1.5 s cooldown, and then 1.5 s of flicker follows.
        if(crashed)
        {
            crashCooldown -= Time.deltaTime;

            crash1.SetActive(crashCooldown > 0.75f);

            speed = Mathf.Max(speed - Time.deltaTime * 50, 0);
            xvel = 0;

            if(crashCooldown < 0)
            {
                crashed = false;
                playerFlashing = 2 - 0.5f;

                crash1.SetActive(false);
                crash2.SetActive(false);
            }

            UpdateGame();
        }
        else if(state == State.Racing && !finished)
        {
            crash1.SetActive(false);
            crash2.SetActive(false);

            if(playerFlashing > 0)
            {
                playerRen.enabled = Utils.AlternateWithinTimer(playerFlashing, 0.05f);
                playerFlashing -= Time.deltaTime;
            }else{
                playerRen.enabled = true;
            }
            
            bool accelerating = InputManager.Instance.GetButton(playerNo);
            Vector2 move = InputManager.Instance.GetMovement(playerNo);
            // Steering strength grows with speed up to maxXVel; speed 2 gives 4, and with maxXVel
            // 5 any speed of 2.5 or more gives 5.
            float turnMult = Mathf.Clamp(speed * 2, -maxXVel, maxXVel);

            if(move.x < -0.5f)
            {
                xvel -= xSpeed * Time.deltaTime * turnMult;
                player.transform.localScale = new Vector3(1, 1, 1);
                playerRen.sprite = playerSpr[1];
            }
            else if(move.x > 0.5f)
            {
                xvel += xSpeed * Time.deltaTime * turnMult;
                player.transform.localScale = new Vector3(-1, 1, 1);
                playerRen.sprite = playerSpr[1];
            }else{
                // With no sideways input, lateral velocity eases back to zero.
                xvel = Mathf.MoveTowards(xvel, 0, Time.deltaTime * turnMult);
                player.transform.localScale = new Vector3(1, 1, 1);
                playerRen.sprite = playerSpr[0];
            }

            xvel = Mathf.Clamp(xvel, -maxXVel, maxXVel);

            xDist += xvel * Time.deltaTime;

            // On the final lap the player accelerates without input.
            if(accelerating || isFinalLap)
            {
                speed = Mathf.Min(speed + Time.deltaTime * accel, maxSpeed);
            }else{
                speed = Mathf.Max(speed - Time.deltaTime * accel, 0);
            }

            UpdateGame();

            // After 40 units of the final lap the next section becomes Finish, so SpawnObstacles
            // places finish flags.
            if(isFinalLap && distanceTraveled > 40)
            {
                nextSectionType = SectionType.Finish;
            }

            if(isFinalLap && distanceTraveled > 120)
            {
                InputManager.Instance.AddScore(player.gameObject, 1000, true);
                finished = true;
                InputManager.PlaySFX(cheer, true);
            }
        }
        else if(finished)
        {
            speed = Mathf.Max(speed - Time.deltaTime * 20, 0);
            UpdateGame();
        }

        // Drawing runs at a fixed 20 Hz; subtracting 0.05 keeps the leftover time for the next
        // frame.
        frameUpdate += Time.deltaTime;
        if(frameUpdate >= 0.05f)
        {
            UpdateLineRenderers();
            backgroundBase.transform.position = bgPosition + new Vector3(xDist * xDistToBG, 0, 0);
            UpdateBackground();

            frameUpdate -= 0.05f;
        }
    }

    public float maxSpeed;

    float frameUpdate;

    void UpdateGame()
    {
        // Engine pitch rises linearly from 0.25 with speed.
        bikeEngine.pitch = 0.25f + speed * 0.05f;

        curDist += speed * Time.deltaTime;
        distToNext -= speed * Time.deltaTime;
        nextObsDist -= speed * Time.deltaTime;
        distanceTraveled += speed * Time.deltaTime;

        // Flips the stripe phase at most once per frame.
        if(curDist >= distBetweenSwitch)
        {
            curDist -= distBetweenSwitch;
            lineMode = !lineMode;
        }

        if(distToNext < 0)
        {
            thisSectionType = nextSectionType;
            nextSectionType = GetNextSection();
            distToNext = 75;
        }

        // Only one obstacle, the last one flagged in this loop, is removed per frame.
        Obstacle deletedObstacle = null;

        for(int i = 0; i < obstacles.Count; i++)
        {
            if(obstacles[i].type == ObstacleType.Racer)
            {
                // Racers gain 1 unit per second, so they pull away when the player is slow and are
                // removed beyond 80.
                obstacles[i].distRemain += Time.deltaTime; 
            }

            obstacles[i].distRemain -= speed * Time.deltaTime;
            if(obstacles[i].distRemain < 0 || obstacles[i].distRemain > 80)
            {
                deletedObstacle = obstacles[i];
            }
            
            // Hit window: 1 to 2 units ahead and within 0.66 units sideways; ignored during the
            // final lap and while flashing.
            if(obstacles[i].distRemain < 2 && obstacles[i].distRemain > 1 && !isFinalLap && !crashed)
            {
                if(Mathf.Abs(player.transform.position.x - obstacles[i].obj.transform.position.x) < 0.66f)
                {
                    switch(obstacles[i].type)
                    {
                        case ObstacleType.Obstacle:
                        case ObstacleType.Racer: {
                            if(playerFlashing <= 0)
                            {
                                InputManager.PlayNoiseSFX(crash);
                                
                                deletedObstacle = obstacles[i];

                                crashed = true;
                                crashCooldown = 1.5f;

                                playerRen.sprite = playerSpr[2];

                                crash1.SetActive(true);
                                crash2.SetActive(true);
                            }
                            break;
                        }
                    }
                }
            }

            // Gems use a wider window of 0 to 4 units and 1 unit sideways. The Collected type
            // stops a second pickup if this frame removes a different object.
            if(obstacles[i].distRemain < 4 && obstacles[i].distRemain > 0 && !isFinalLap && !crashed)
            {
                if(obstacles[i].obj != null && Mathf.Abs(player.transform.position.x - obstacles[i].obj.transform.position.x) < 1)
                {
                    switch(obstacles[i].type)
                    {
                        case ObstacleType.GemGreen: {
                            InputManager.PlaySFX(gemAudio, false);

                            InputManager.Instance.AddScore(player.gameObject, 250, true);

                            deletedObstacle = obstacles[i];
                            
                            obstacles[i].type = ObstacleType.Collected;

                            break;
                        }
                    }
                }
            }
        }

        if(deletedObstacle != null)
        {
            // Clearing curCar lets SpawnObstacles add another racer.
            if(curCar == deletedObstacle.obj)
            {
                curCar = null;
            }

            Destroy(deletedObstacle.obj);
            obstacles.Remove(deletedObstacle);
        }

        float thisTurn = GetTurnMult(thisSectionType);
        float nextTurn = GetTurnMult(nextSectionType);
        // Same blend as in UpdateLineRenderers, judged at the player; with totalDist at 0,
        // distToNext 10 gives 0.5.
        float mult = Mathf.Lerp(thisTurn, nextTurn, (totalDist - distToNext + 20)/20);

        bgPosition += new Vector3(speed * mult * Time.deltaTime, 0, 0) * bgSpeedScale;

        float maxXDist2 = maxXDist;

        // The final lap narrows the allowed lateral range by 1.5.
        if(isFinalLap)
        {
            maxXDist2 = maxXDist - 1.5f;
        }

        // The curve pushes the player sideways; with -0.5, a right turn raises xDist by half the
        // speed per second.
        xDist -= mult * Time.deltaTime * speed * playTurnMult;

        // At the road edges xDist is clamped and velocity toward that edge is zeroed.
        if(xDist <= -maxXDist2)
        {
            xDist = -maxXDist2;
            xvel = Mathf.Max(0, xvel);
        }
        if(xDist >= maxXDist2)
        {
            xDist = maxXDist2;
            xvel = Mathf.Min(0, xvel);
        }
    }

    /// <summary>
    /// distRemain is track distance ahead of the player; xPos is the lateral offset at full scale;
    /// sprites holds three size variants.
    /// </summary>
    public class Obstacle
    {
        public ObstacleType type;
        public float distRemain;
        public float xPos;

        public GameObject obj;

        public SpriteRenderer ren;

        public Sprite[] sprites;
    }

    public enum ObstacleType
    {
        Obstacle,
        GemBlue,
        GemGreen,
        Racer,
        Finish,
        Collected
    }

    public enum SectionType
    {
        Straight,
        TurnLeft,
        TurnRight,
        Finish
    }
}
