/*
 * Runs a shooting-gallery minigame in which a clamped cursor moves with input, picks up
 * collectables, and on each fresh button press hits one target under it. Outside boss battles,
 * three belt rows spawn runs of identical targets on per-row timers. UpdateObjects spawns timed
 * waves from targetTypes in both modes, and outside boss battles it sometimes spawns a UFO
 * instead. In boss battles a spider sweeps the screen and takes damage when shot, while other
 * targets cost the player HP on contact. SetupArcadeGame, when called, limits which waves can
 * spawn and sets a score quota that is checked after the arcade timer runs out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ShootingGallery : MonoBehaviour
{
    public Game game;

    public float cursorSpeed = 4;
    public Transform player;
    public Transform topLeft;
    public Transform bottomRight;

    public SpriteAnimation shoot;
    public ShootingGalleryTarget[] beltTargets;
    public GameObject[] beltPositions;
    /// <summary>
    /// The belt arrays are indexed by row, and beltRows always has three rows, so each belt array
    /// needs at least three entries.
    /// </summary>
    public Vector3[] beltSpeed;
    public float[] beltTimeBetweenObjects;
    public int[] beltTimeMinSpacings;
    /// <summary>
    /// Remembers that the button is held, so only the change from released to pressed fires a shot.
    /// </summary>
    bool pressed;

    [Serializable]
    public enum ShootOrderType { Random, InOrderEitherWay }

    [Serializable]
    public class TargetTypes {
        public ShootingGalleryTarget obj;
        public GameObject[] sourcePos;
        public Vector3[] velocities;
        public ShootOrderType orderType;
        public float timeBetween;
    }

    /// <summary>
    /// Holds one belt row's state: curobj is the prefab repeated in the current run, qtyLeft counts
    /// the remaining spawns, and timerLeft counts down to the row's next step.
    /// </summary>
    public class BeltRow {
        public ShootingGalleryTarget curobj;
        public int qtyLeft;
        public float timerLeft;
    }

    public TargetTypes[] targetTypes;
    public GameObject superUFO;
    public GameObject superUFOSource;
    public GameObject destroy;

    BeltRow[] beltRows;

    public float timeUntilUFO = 15;
    GameObject objectBase;

    int spawnRandIdx = 0;
    public float timeBetweenObjects;
    public AudioClip shotSFX;
    List<ShootingGalleryTarget> targets;

    public SpriteRenderer cursorRen;
    public AudioClip hurtSFX;
    public Transform spider;
    public Transform spiderTL;
    public Transform spiderBR;
    public AudioClip bossGotHit;

    void Start()
    {
        // The first wave comes about one second after start.
        nextSpawnObjects = 1;
        timeUntilUFO += game.GetRandFloat( 0f, 3f, -1 );
        targets = new List<ShootingGalleryTarget>();
        beltRows = new BeltRow[ 3 ];
        objectBase = new GameObject( "ObjectBase" );
        objectBase.transform.parent = transform;

        // Runs 100 steps of 0.1 seconds, ten simulated seconds, before play starts, moving each
        // spawned target as it goes, so the belts begin already filled.
        if ( game.isBossBattle == false ) {
            for ( int i = 0; i < 100; i++ ) {
                UpdateBeltRow( 0.1f );
                for ( int j = 0; j < targets.Count; j++ ) {
                    targets[ j ].UpdateSpeed( 0.1f );
                }
            }
        }
    }

    float nextSpawnObjects;
    int lastSpawnIndex;

    float hurtTimer;

    public int bossEnemyHPDeduct = 15;
    public int bossPlayerHPDeduct = 50;


    bool bossSpiderDir;
    float bossSpiderTimer;
    /// <summary>
    /// Number of trailing targetTypes entries left out of random wave picks; it starts at 1 and
    /// drops to 0 once the UFO has appeared.
    /// </summary>
    int ignoreEntries = 1;
    bool spawnDisable;

    int arcadeScoreLeft;
    GeneralArcade.SetupGamePackage package;
    float arcadeTimeLeft;
    /// <summary>
    /// Lower bound of the wave interval; UpdateObjects picks each interval between this and half a
    /// second more.
    /// </summary>
    float nextSpawnTime = 2f;
    List<int> usedIndex = new List<int>();

    public void SetupArcadeGame(GeneralArcade.SetupGamePackage package ) {
        spawnDisable = false;
        timeUntilUFO = 8;
        arcadeScoreLeft = package.param1;
        ( package.generalArcade.additionalText1 as TMP_Text ).text = "Get " + arcadeScoreLeft.ToString() + " Score!";
        ArcadeBase.Quantity = arcadeScoreLeft;
        // param3 is in tenths of a second, so 15 gives 1.5.
        nextSpawnTime = package.param3 / 10f;

        usedIndex = new List<int>();
        // Each decimal digit of param2 becomes a targetTypes index, read from the lowest digit:
        // 132 gives [2, 3, 1]. Only indices 0 to 9 can be expressed, and 0 gives [0].
        if ( package.param2 == 0 ) {
            usedIndex.Add( 0 );
        } else {
            while ( package.param2 > 0 ) {
                usedIndex.Add( package.param2 % 10 );
                package.param2 = package.param2 / 10;
            }
        }
        
        this.package = package;
        
        // Grace period after the arcade timer ends, during which the player can still shoot
        // targets already on screen before the result is decided.
        arcadeTimeLeft = 4f;
    }

    /// <summary>
    /// Cycle for each row: a new row has qtyLeft 0, and its first expiry drops that to -1, which
    /// starts a run with a random prefab. The run length comes from GetRandInt(4, 7); with 5, the
    /// first object plus four more expiries (4, 3, 2, 1) spawn five objects. At 0 the row spawns
    /// nothing and waits for a gap, and the next expiry starts a new run.
    /// </summary>
    void UpdateBeltRow( float dt ) {

        if ( spawnDisable == true ) {
            return;
        }

        for ( int i = 0; i < beltRows.Length; i++ ) {
            if ( beltRows[ i ] == null ) {
                beltRows[ i ] = new BeltRow();
            }

            beltRows[ i ].timerLeft -= dt;
            if ( beltRows[ i ].timerLeft < 0 ) {
                beltRows[i].qtyLeft--;
                if ( beltRows[ i ].qtyLeft < 0 ) {       
                    // First spawn
                    var selected = beltTargets[ game.GetRandInt( 0, beltTargets.Length ) ];
                    beltRows[ i ].curobj = selected;         
                    
                    var o = Instantiate( selected, objectBase.transform );
                    o.gameObject.SetActive( true );
                    o.transform.position = beltPositions[ i ].transform.position;
                    // Uses += so that any overshoot past zero is carried into the next interval,
                    // which keeps the spacing between objects even.
                    beltRows[ i ].timerLeft += beltTimeBetweenObjects[ i ];
                    beltRows[ i ].qtyLeft = game.GetRandInt( 4, 7 );
                    o.vel = beltSpeed[ i ];
                    targets.Add( o );                    
                } else if ( beltRows[ i ].qtyLeft == 0 ) {
                    // No spawn
                    beltRows[ i ].timerLeft = ( beltTimeMinSpacings[ i ] + game.GetRandInt( 0, 2 ) ) * beltTimeBetweenObjects[ i ];
                } else {
                    var o = Instantiate( beltRows[ i ].curobj, objectBase.transform );
                    o.gameObject.SetActive( true );
                    o.transform.position = beltPositions[ i ].transform.position;
                    o.vel = beltSpeed[ i ];
                    beltRows[ i ].timerLeft += beltTimeBetweenObjects[ i ];
                    targets.Add( o );
                }
            }
        }
    }

    void Update()
    {
        // A time scale below 0.1 counts as paused, so nothing moves or spawns.
        if ( Time.timeScale < 0.1f ) {
            return;
        }

        var movement = InputManager.Instance.GetNormalizedMovement( game.mpPlayerNo );

        float adjSpeed = cursorSpeed;
        // Slows the cursor when the game runs sped up, which keeps it controllable.
        if ( Time.timeScale > 1.2f ) {
            adjSpeed *= 0.75f;
        }

        player.transform.position += (Vector3)movement * Time.deltaTime * adjSpeed;
        player.transform.position = Utils.ClampPosition( player.transform.position, topLeft.position, bottomRight.position );

        // The pickup box is smaller than the 0.33 shot box used below.
        var cols = Physics2D.OverlapBoxAll( player.transform.position, new Vector2(0.25f, 0.25f), 0, 1 << (int)Game.Layer.Misc );
        foreach ( var c in cols ) {
            var col = c.gameObject.GetComponent<Collectable>();
            if ( col != null ) {
                col.Collect( gameObject );
            }
        }

        if ( InputManager.Instance.GetButton( game.mpPlayerNo ) == true ) {
            if ( pressed == false ) {
                shoot.enabled = true;
                shoot.Restart();
                pressed = true;

                var cols2 = Physics2D.OverlapBoxAll( player.transform.position, new Vector2( 0.33f, 0.33f ), 0, 1 << (int)Game.Layer.Misc );

                float nearest = 99999.9f;
                bool hurt = false;
                ShootingGalleryTarget t = null;
                for ( int i = 0; i < cols2.Length; i++ ) {
                    var col = cols2[ i ].gameObject.GetComponent<ShootingGalleryTarget>();
                    // In boss battles every overlapping spider takes damage but t stays null, so
                    // the shot sound still plays.
                    if ( game.isBossBattle == true ) {
                        if ( col != null ) { 
                            if ( col.name == "Spider" ) {
                                Debug.Log( "HIT" );
                                col.EnableFlashing(0.5f);

                                BossGameSystem.enemyHP -= bossEnemyHPDeduct;
                                InputManager.PlaySFX( bossGotHit, false );
                            }
                        }
                    } else {
                        if ( col != null ) {
                            // A priority target wins at once, even over a nearer one found earlier
                            // in the loop; otherwise the nearest target by distance is chosen.
                            if(col.priority == true ) {
                                t = col;
                                break;
                            }
                        }
                        if ( col != null ) {
                            var gap = ( col.transform.position - player.transform.position ).magnitude;
                            if ( gap < nearest ) {
                                nearest = gap;
                                t = col;
                            }
                        }
                    }
                }

                // Score is given only when DestroyTarget reports true. The destroy effect spawns
                // halfway between the cursor and a point slightly above the target.
                if ( t != null && t.DestroyTarget() == true ) {
                    InputManager.Instance.AddScore( game.mpPlayerNo, player.gameObject, t.score, true, false );
                    arcadeScoreLeft-= t.score;
                    Utils.Spawn( destroy, objectBase.transform, ( t.transform.position + new Vector3(0f, 0.333f, 0f) + player.transform.position ) / 2 );
                    hurt = true;
                }

                if ( hurt == false ) {
                    InputManager.PlayNoiseSFX( shotSFX );
                }                

            }
        } else {
            pressed = false;
        }

        if ( game.isBossBattle == false ) {
            UpdateBeltRow( Time.deltaTime );
        } else {
            UpdateBoss();
        }

        UpdateObjects();

        // Once the arcade timer reaches zero, spawning stops and the grace period runs down. After
        // that, any remaining quota means game over and a quota at zero or below means success.
        if ( MainGameSystem.isArcadeMode == true && package != null ) {
            ArcadeBase.Quantity = arcadeScoreLeft;

            if ( package.generalArcade.arcadeBase.timer <= 0f ) {
                spawnDisable = true;
                arcadeTimeLeft -= Time.deltaTime;
                
                if ( arcadeTimeLeft < 0f ) {
                    if ( ArcadeBase.Quantity > 0 ) {                        
                        package.generalArcade.SetGameOver();
                        return;
                    } else {
                        MainArcadeSystem.arcadeSuccessFinish = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// The spider sweeps horizontally at 4, or 6 while the boss panics, with a sine wobble. On
    /// passing either bound it reverses and jumps to a random height between the bounds.
    /// </summary>
    void UpdateBoss() {
        bossSpiderTimer += Time.deltaTime;

        float moveSpeed = ( BossGameSystem.Instance != null && BossGameSystem.Instance.IsBossMidPanic == true ) ? 6f : 4f;

        float waveOffset = 4f;

        if ( bossSpiderDir == false ) {
            spider.position += new Vector3( Time.deltaTime * moveSpeed, Mathf.Sin( bossSpiderTimer * 1f * moveSpeed ) * Time.deltaTime * waveOffset, 0f );
            if ( spider.position.x > spiderBR.position.x ) {
                bossSpiderDir = true;
                var v = spider.position;
                v.y = game.GetRandFloat( spiderBR.position.y, spiderTL.position.y );
                spider.position = v;
            }
        } else {
            spider.position += new Vector3( -Time.deltaTime * moveSpeed, Mathf.Sin( bossSpiderTimer * 1f * moveSpeed ) * Time.deltaTime * waveOffset, 0f );
            if ( spider.position.x < spiderTL.position.x ) {
                bossSpiderDir = false;
                var v = spider.position;
                v.y = game.GetRandFloat( spiderBR.position.y, spiderTL.position.y );
                spider.position = v;
            }
        }
        var cols = Physics2D.OverlapBoxAll( player.transform.position, new Vector2( 0.33f, 0.33f ), 0, 1 << (int)Game.Layer.Misc );
        foreach ( var col in cols ) {
            var target = col.gameObject.GetComponent<ShootingGalleryTarget>();            

            // Any non-spider target under the cursor costs player HP, then starts 1.5 seconds of
            // immunity shown by a blinking cursor.
            if ( target != null && target.name != "Spider" ) {
                if ( hurtTimer <= 0f ) {
                    hurtTimer = 1.5f;

                    BossGameSystem.playerHP -= bossPlayerHPDeduct;
                    InputManager.PlaySFX( hurtSFX, true );
                }
            }            
        }

        // The timer keeps falling below zero, which is why the checks use <= 0 and > 0.
        hurtTimer -= Time.deltaTime;
        if ( hurtTimer > 0f ) {
            cursorRen.enabled = Utils.AlternateWithinTimer( hurtTimer, 0.05f );
        } else {
            cursorRen.enabled = true;
        }


    }

    /// <summary>
    /// In arcade mode the pick comes only from the decoded digit list. Otherwise the pick excludes
    /// the last ignoreEntries entries and advances spawnRandIdx.
    /// </summary>
    int GetRandSpawn() {
        if ( MainGameSystem.isArcadeMode == true && package != null && usedIndex != null && usedIndex.Count > 0 ) {
            return usedIndex[ game.GetRandInt( 0, usedIndex.Count ) ];
        } else {
            return game.GetRandInt( 0, targetTypes.Length - ignoreEntries, spawnRandIdx++ );
        }
    }

    void UpdateObjects() {
        if ( spawnDisable == true ) {
            return;
        }

        nextSpawnObjects -= Time.deltaTime;
        timeUntilUFO -= Time.deltaTime;
        if ( nextSpawnObjects < 0f ) {
            // When the UFO timer has expired at wave time, a UFO copied from the scene template
            // moving left replaces that wave. It also unlocks the last targetTypes entry and
            // resets the timer to 30 seconds.
            if ( timeUntilUFO < 0f && game.isBossBattle == false ) {
                timeUntilUFO = 30f;
                var go = Instantiate( superUFO, superUFO.transform.position, superUFO.transform.rotation );
                go.transform.parent = objectBase.transform;
                go.SetActive( true );
                go.GetComponent<ShootingGalleryTarget>().vel = new Vector3( -4, 0, 0 );
                nextSpawnObjects = 2f;
                ignoreEntries = 0;
                return;
            }

            var randIndex = GetRandSpawn();

            int ctr = 0;
            // Retries up to 100 times to avoid repeating the previous wave. With only one usable
            // index it gives up and repeats. lastSpawnIndex starts at 0, so the first wave avoids
            // index 0 when it can.
            while  (randIndex == lastSpawnIndex && ctr < 100) {
                ctr++;
                randIndex = GetRandSpawn();
            }

            var l = targetTypes[ randIndex ];
            List<ShootingGalleryTarget> objs = new List<ShootingGalleryTarget>();
            for ( int i = 0; i < l.sourcePos.Length; i++ ) {
                var go = Utils.Spawn( l.obj.gameObject, objectBase.transform, l.sourcePos[ i ].transform.position ).GetComponent<ShootingGalleryTarget>();
                // Velocities cycle when there are fewer of them than source positions: three
                // positions with two velocities get v0, v1, v0.
                go.vel = l.velocities[ ( i ) % l.velocities.Length ];
                objs.Add( go );
            }

            switch ( l.orderType ) {
                // Swaps each slot with a randomly chosen slot to scramble the firing order.
                case ShootOrderType.Random:                
                    for ( int i = 0; i < objs.Count; i++ ) {
                        int pos = i;
                        int rand = game.GetRandInt( 0, objs.Count, spawnRandIdx++ );
                        var temp = objs[ pos ];
                        objs[ pos ] = objs[ rand ];
                        objs[ rand ] = temp;
                    }
                    break;
                case ShootOrderType.InOrderEitherWay:
                    // Keeps the spawn order or reverses it, so a wave runs in order from either
                    // end.
                    int r = game.GetRandInt( 0, 2, spawnRandIdx++ );
                    if ( r == 1 ) {
                        for ( int i = 0; i < objs.Count / 2; i++ ) {
                            var temp = objs[ i ];
                            objs[ i ] = objs[ objs.Count - i - 1 ];
                            objs[ objs.Count - i - 1 ] = temp;
                        }
                    }
                    break;
            }

            for ( int i = 0; i < objs.Count; i++ ) {
                // Staggers activation by list position: four objects with a timeBetween of 0.4 get
                // delays of 0, 0.4, 0.8 and 1.2.
                objs[ i ].delay = i * l.timeBetween;
            }
            lastSpawnIndex = randIndex;
            nextSpawnObjects = game.GetRandFloat( nextSpawnTime, nextSpawnTime + 0.5f, spawnRandIdx++ );
        }
    }
}
