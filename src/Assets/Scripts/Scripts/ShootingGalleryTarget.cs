/*
 * Shooting-gallery target that waits out an optional delay and plays a launch sound once. It then
 * moves under constant acceleration, with birds also bobbing on a sine wave, and removes itself
 * once far off screen unless cannotDestroy is set. DestroyTarget spends one hit point per call and
 * flashes on survivable hits. The final hit swaps to a destroyed sprite or deletes the object,
 * scatters three debris pieces, and is the only call that returns true.
 */
using UnityEngine;

public class ShootingGalleryTarget : MonoBehaviour
{
    [System.Serializable]
    public enum TargetType {
        Normal, Bird
    }
    public ShootingGalleryTarget.TargetType target;
    public int score = 50;
    public ShootingGallery gallery;

    public int numHP = 1;
    public SpriteRenderer ren;
    public Sprite destroyedSprite;
    public GameObject debris;
    public Sprite[] debrisSprites;
    public Vector3 acc;
    public bool priority;
    public AudioClip ufoAudio;
    public AudioClip gotHit;
    public AudioClip gotDestroyed;
    public AudioClip launch;
    public bool cannotDestroy;

    float timer;
    public Vector3 vel { get; set; } = Vector3.zero;
    public float delay { get; set; } = 0;

    void Start()
    {
        // The phase offset comes from the starting height, so birds at different heights bob out
        // of step.
        timer += transform.position.y * 31.43f;

        if ( ufoAudio != null ) {
            InputManager.PlaySFX( ufoAudio, true );
        }
    }

    bool destroyed;

    float flashing;
    bool launched;

    public void UpdateSpeed( float dt ) {
        timer += dt;

        vel += acc * dt;
        // Velocity is advanced before the position step, so each step moves by 1.5·acc·dt² plus
        // the old vel·dt.
        transform.position += 0.5f * acc * dt * dt + vel * dt;
        if ( Utils.IsOutofScreen( gallery.game.cam, transform, 18f, 12f ) == true && cannotDestroy == false ) {
            Destroy( gameObject );
        }

        if ( target == TargetType.Bird ) {
            transform.position += new Vector3( 0, Mathf.Sin( timer ) * 1f , 0f ) * Time.deltaTime;
        }
    }

    void Update()
    {
        if ( delay > 0f ) {
            delay -= Time.deltaTime;
            return;
        }

        if ( launched == false ) {
            if ( launch != null ) {
                InputManager.PlayNoiseSFX( launch );
            }
            launched = true;
        }
        
        UpdateSpeed(Time.deltaTime);

        flashing -= Time.deltaTime;

        if (flashing > 0f) {
            ren.enabled = Utils.AlternateWithinTimer(flashing, 0.05f);
        } else {
            ren.enabled = true;
        }
    }

    public void EnableFlashing(float time) {
        flashing = time;
    }

    public bool DestroyTarget() {
        if ( destroyed == true ) {
            return false;
        }

        numHP--;
        // Targets with hit points left flash for 0.5 s and return false. Calls after destruction
        // return false through the destroyed flag.
        if ( numHP > 0 ) {
            flashing = 0.5f;            

            if ( gotHit != null ) {
                InputManager.PlayNoiseSFX( gotHit );
            }

            return false;
        }

        InputManager.PlaySFX( gotDestroyed, false );

        // A destroyed bird stops animating and gets acc.y of -10, so it keeps moving and falls
        // rather than vanishing.
        if ( target == TargetType.Bird ) {
            GetComponent<SpriteAnimation>().enabled = false;
            acc.y = -10;
            ren.sprite = destroyedSprite;
        } else {
            if ( destroyedSprite != null ) {
                ren.sprite = destroyedSprite;
            } else {
                Destroy( gameObject );
            }
        }

        for ( int i = 0; i < 3; i++ ) {
            var go = Utils.Spawn( debris, transform.parent, transform.position );
            // Debris inherits the target's velocity plus a random offset of up to 3 on each axis.
            go.GetComponent<Floater>().velocity = new Vector3( Random.Range( -3f, 3f ), Random.Range( -3f, 3f ), 0f ) + vel;
            go.GetComponent<SpriteRenderer>().sprite = debrisSprites[ Random.Range( 0, debrisSprites.Length ) ];
        }
        destroyed = true;

        return true;
    }
}
