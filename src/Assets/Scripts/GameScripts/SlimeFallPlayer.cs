/*
 * Drives a falling player: each frame it reads movement input, steers sideways with acceleration
 * and braking, and picks a fall-speed target. It chooses a sprite from a smoothed vertical-input
 * value, then moves and tests the new position against the shared SlimeFallSystem for spikes,
 * lava, ground and enemies. Landing on ground from above plays a bounce animation that freezes
 * control until it finishes, then launches the player upward. GotHurt starts a two-second death
 * state, after which the player respawns at the system's last spawn position with two seconds of
 * flashing invulnerability.
 */
using System.Collections.Generic;
using UnityEngine;

public class SlimeFallPlayer : Player
{
    public SlimeFallSystem sys;
    public SpriteAnimation slimeBounce;

    public SpriteRenderer ren;
    public Sprite defaultSpr;
    public Sprite slant;

    public Sprite speedFall;
    public Sprite speedFallMid;
    public Sprite floatA;
    public Sprite floatB;
    public Sprite floatSlant;

    public GameObject hurtParticleSprite;
    public AudioClip fall;
    public AudioClip parachute;

    void Start()
    {
        playerNo = sys.game.mpPlayerNo;
        // Registration here is undone in OnDestroy, so the two must stay paired.
        InputManager.Instance.listeners.Add( this );
    }

    private void OnDestroy() {
        InputManager.Instance.listeners.Remove( this );
    }

    /// <summary>
    /// Clones the hurt particle at the player's position under the same parent and sets its Floater
    /// velocity; GotHurt calls this four times to make a burst.
    /// </summary>
    void SpawnParticle(Vector3 vel) {
        var go = Instantiate( hurtParticleSprite, transform.position, Quaternion.identity, transform.parent );
        go.SetActive( true );

        go.GetComponent<Floater>().velocity = vel;
    }

    bool bounce;
    bool death;
    float deathTimer;

    int prevAnim;

    float invulnerable;

    /// <summary>
    /// Velocities in units per second: xVel is held to ±7.5 by the input handling, and yVel eases
    /// toward twice the chosen fall target.
    /// </summary>
    float xVel, yVel;

    /// <summary>
    /// Smoothed vertical input in [-1, 1]. It moves 10 per second toward ±1 while up or down is
    /// held and back toward 0 otherwise, so a full swing from 0 takes 0.1 s. It drives the sprite
    /// choice.
    /// </summary>
    float yanim;

    void Update()
    {
        // While dead, nothing else in Update runs. Once deathTimer passes 2 s, the player moves to
        // the spawn point, motion and bounce state reset, and 2 s of invulnerability begin.
        if ( death == true ) {
            deathTimer += Time.deltaTime;
            if ( deathTimer > 2f ) {
                transform.position = sys.GetLastSpawnPos( transform.position );
                death = false;
                yVel = 0f;
                xVel = 0f;
                bounce = false;
                slimeBounce.enabled = false;
                ren.enabled = true;
                invulnerable = 2f;
            }
            return;
        } else {
            // Invulnerability counts down while the renderer blinks, with the remaining time and
            // 0.05 passed to AlternateWithinTimer.
            if ( invulnerable > 0f ) {
                invulnerable -= Time.deltaTime;
                ren.enabled = Utils.AlternateWithinTimer( invulnerable, 0.05f );
            } else {
                ren.enabled = true;
            }
        }

        // During a bounce the player is frozen until the animation is completely finished, then
        // launched upward with yVel 10 and no sideways speed.
        if ( bounce == true ) {
            if ( slimeBounce.IsCompletelyFinished() == true ) {
                slimeBounce.enabled = false;
                yVel = 10f;
                xVel = 0f;
                bounce = false;
            } else {
                return;
            }
        }

        var mov = InputManager.Instance.GetMovement( playerNo );

        // Example: holding right from rest adds 10*dt each frame and reaches the 7.5 cap after
        // 0.75 s. Releasing brakes at the same rate.
        float accX = 10f;
        float maxSpeedX = 7.5f;

        int anim = 0;
        float scaleX = 1f;
        bool parachuteUp = false;
        if ( mov.x > 0.5f ) {
            xVel = Mathf.Clamp( xVel + accX * Time.deltaTime, -maxSpeedX, maxSpeedX );            
            anim = 1;
            parachuteUp = true;
        } else {
            // Without right input, rightward speed brakes toward zero; the clamp's upper bound of
            // 0 keeps braking from flipping it into leftward motion.
            if ( xVel > 0 ) {
                xVel = Mathf.Clamp( xVel - accX * Time.deltaTime, -maxSpeedX, 0 );
            }
        }

        if ( mov.x < -0.5f ) {
            xVel = Mathf.Clamp( xVel - accX * Time.deltaTime, -maxSpeedX, maxSpeedX );            
            anim = 1;
            scaleX = -1;
            parachuteUp = true;
        } else {
            if ( xVel < 0 ) {
                xVel = Mathf.Clamp( xVel + accX * Time.deltaTime, 0, maxSpeedX );
            }
        }

        // The fall target defaults to -3; up or the button slows it to -1, and down speeds it to
        // -6.
        float yVelTarget = -3f;
        if ( mov.y > 0.5f || InputManager.Instance.GetButton( playerNo ) ) {
            yVelTarget = -1f;
            yanim = Mathf.Clamp( yanim + Time.deltaTime * 10f, -1, 1 );
        } else if ( mov.y < -0.5f ) {
            yVelTarget = -6f;
            yanim = Mathf.Clamp( yanim - Time.deltaTime * 10f, -1, 1 );
        } else {
            yanim = Mathf.MoveTowards( yanim, 0f, Time.deltaTime * 10f );
        }

        // yanim thresholds pick the sprite: below -0.75 full speed-fall, below -0.25 mid-fall,
        // above 0.75 float B or its slanted form, above 0.25 float A. The parachute and fall
        // sounds play only when entering from animation 0 or 1.
        if ( yanim < -0.75f ) {
            anim = 2;
        } else if ( yanim < -0.25f ) {
            anim = 3;
        } else if ( yanim > 0.75f ) {
            anim = 5;
        } else if ( yanim > 0.25f ) {
            if ( prevAnim == 0 || prevAnim == 1 ) {
                sys.PlaySFX( parachute, true );
            }
            anim = 4;
        }

        if ( prevAnim == 0 || prevAnim == 1 ) {
            if ( anim == 3 ) {
                sys.PlaySFX( fall, true );
            }
        }

        switch ( anim ) {
            case 0: ren.sprite = defaultSpr; break;
            case 1:
                ren.sprite = slant;
                // Only the slant and slanted-float cases set facing; other sprites keep the last
                // scale.
                transform.localScale = new Vector3( scaleX, 1f, 1f );
                break;
            case 2: ren.sprite = speedFall; break;
            case 3: ren.sprite = speedFallMid; break;
            case 4: ren.sprite = floatA; break;
            case 5:
                if ( parachuteUp == true ) {
                    transform.localScale = new Vector3( scaleX, 1f, 1f );
                    ren.sprite = floatSlant;
                } else { 
                    ren.sprite = floatB;
                }
                break;
        }

        prevAnim = anim;
        

        // Eases toward twice the target at rate 3*dt. Example: from 0 toward -6 with dt 0.0167,
        // yVel becomes about -0.3 after one frame.
        yVel = Mathf.Lerp( yVel, yVelTarget * 2, Time.deltaTime * 3f );

        // Side probes 0.25 units out stop sideways motion into walls before the move is applied.
        if ( xVel < 0f && sys.HasCollision( transform.position + new Vector3( -0.25f, 0f, 0f ) ) ) {
            xVel = 0;
        }
        if ( xVel > 0f && sys.HasCollision( transform.position + new Vector3( 0.25f, 0f, 0f ) ) ) {
            xVel = 0;
        }

        transform.position += new Vector3( xVel * Time.deltaTime, yVel * Time.deltaTime, 0f );

        // Hazards are tested after moving. Spikes hurt only when not invulnerable, while lava
        // hurts regardless. Otherwise, ground 0.333 below while falling starts a bounce.
        if ( sys.HasSpike( transform.position ) == true && invulnerable <= 0f ) {
            GotHurt();
        } else if ( sys.HasLava( transform.position ) == true ) {
            GotHurt();
        } else if ( sys.HasCollision( transform.position + new Vector3( 0, -0.333f, 0f ) ) == true && yVel < 0 ) {
            bounce = true;
            slimeBounce.enabled = true;
            slimeBounce.Restart();
            if ( sys.bounce != null ) {
                sys.PlaySFX( sys.bounce, true );
            }
        }

        // The camera follows only vertically, kept 3 units below the player.
        var cv = sys.cam.transform.position;
        cv.y = transform.position.y - 3f;
        sys.cam.transform.position = cv;

        UpdateCollectables( Vector3.zero, new Vector3( 0.3333f, 0.3333f ) );

        // Any Enemy-layer collider within 0.16 units hurts the player unless dead or invulnerable.
        if ( death == false && invulnerable <= 0f && Physics2D.OverlapCircleAll( transform.position, 0.16f, 1 << (int)Game.Layer.Enemy ).Length != 0 ) {
            if ( gotHurtSFX != null ) {
                InputManager.PlaySFX( gotHurtSFX, false );
            }

            GotHurt();
        }
    }    

    public override void ButtonPressed()
    {
        base.ButtonPressed();
    }

    public override void GotCollectable( GameObject obj ) { }

    /// <summary>
    /// Plays the death sound if set, enters the death state that Update counts down, and decrements
    /// the shared life count. It then hides the sprite behind a four-particle burst.
    /// </summary>
    public override void GotHurt() {
        if ( sys.death != null ) {
            sys.PlaySFX( sys.death, true );
        }

        death = true;
        deathTimer = 0;
        MainArcadeSystem.numLives--;

        SpawnParticle( new Vector3( -3f, 6f, 0f ) );
        SpawnParticle( new Vector3( 3f, 6f, 0f ) );
        SpawnParticle( new Vector3( -6f, 2f, 0f ) );
        SpawnParticle( new Vector3( 6f, 2f, 0f ) );

        ren.enabled = false;
        return;

    }
}
