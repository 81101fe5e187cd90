/*
 * Moves one pinball under constant gravity and resolves its overlaps with the table's colliders.
 * PinballSystem calls UpdateBall several times per frame with a fraction of the frame time; each
 * call integrates velocity and position and then tests a small circle against collider objects.
 * Colliders are told apart by GameObject name: blocks, bumpers and paddles change velocity
 * directly, scoring objects are reported back to the system, and anything else gets a
 * reflect-and-damp bounce. Paddle kicks use the hit flags and strengths that the system computed.
 */
using UnityEngine;

/// <summary>
/// Represents the ball hit by flippers in the pinball game. Handles the physics of bouncing.
/// </summary>
public class PinballBall : MonoBehaviour
{
    public float grav = -9.8f; // this is the gravity doesn't have mass so no newton physics

    public PinballSystem sys;
    public Vector3 vel { get; set; }

    private float lastPaddleLeft;
    private float lastPaddleRight;
    private float paddleIgnore; // ignore how it bounces off the paddle

    void Start()
    {
    }

    /// <summary>
    /// Performs movement and checks for collisions. dtScale can be used to split the simulation up into the number of physics steps.
    /// </summary>
    public void UpdateBall(int idx, float dtScale)
    {
        // With dt = deltaTime * dtScale the step is v += g*dt, then position += g*dt²/2 + v*dt,
        // where v already includes this step's gravity.
        vel += new Vector3(0, grav * Time.deltaTime * dtScale, 0.0f); // gravity
        transform.position += new Vector3(0, 0.5f * grav * (Time.deltaTime * dtScale) * (Time.deltaTime * dtScale)) + vel * Time.deltaTime * dtScale;

        CheckCollisions(idx);
    }

    private bool PaddleLeftHit()
    {
        // Kicks only when the ball is not already rising fast; a downward speed is zeroed first so
        // the whole kick goes into moving up.
        if (vel.y < 2)
        {
            // Angle from the ball's horizontal offset from the paddle: 2 units to the right gives
            // 2 * 0.75 - 0.5 = 1.0 rad, so tgt = (sin 1, cos 1) * 20 + (0, 5) ≈ (16.8, 15.8), then
            // scaled by the paddle strength of 0.5 to 1.
            float rad = (transform.position.x - sys.paddleLeft[0].transform.position.x) * 0.75f - 0.5f;
            Vector3 tgt = new Vector3(Mathf.Sin(rad), Mathf.Cos(rad)) * (15.0f + rad * 5.0f) + new Vector3(0, 1, 0) * 5;

            if (vel.y < 0.0f)
                vel = new Vector3(vel.x, 0, vel.z);
            vel += tgt * sys.leftPaddlePower;
            paddleIgnore = 0.15f;

            Debug.Log(rad + " " + tgt);
        }
        return false;
    }
    private bool PaddleRightHit()
    {
        if (vel.y < 2)
        {
            // Mirror of the left paddle: the offset is measured leftwards and the x part of the
            // kick is negated.
            float rad = (sys.paddleRight[0].transform.position.x - transform.position.x) * 0.75f - 0.5f;
            Vector3 tgt = new Vector3(-Mathf.Sin(rad), Mathf.Cos(rad)) * (15.0f + rad * 5.0f) + new Vector3(0, 1, 0) * 5;

            if (vel.y < 0.0f)
                vel = new Vector3(vel.x, 0, vel.z);
            vel += tgt * sys.rightPaddlePower;
            paddleIgnore = 0.15f;

            Debug.Log(rad + " " + tgt);
        }
        return false;
    }

    /// <summary>
    /// Checks for collisions and handles them
    /// </summary>
    private void CheckCollisions(int idx)
    {
        // Paddle bookkeeping runs only for the first ball. Each call subtracts a whole deltaTime
        // and the system makes 16 calls per frame, so these timers drain 16 times faster than game
        // time.
        if (idx == 0)
        {
            // lastPaddle is set when the ball touched a paddle that was not firing, so a paddle
            // that fires shortly afterwards still kicks the ball even without a fresh overlap.
            if (lastPaddleLeft > 0 && sys.paddleLeftHit)
            {
                PaddleLeftHit();
            }
            if (lastPaddleRight > 0 && sys.paddleRightHit)
            {
                PaddleRightHit();
            }


            lastPaddleLeft -= Time.deltaTime;
            lastPaddleRight -= Time.deltaTime;
            paddleIgnore -= Time.deltaTime;
        }

        float rad = 0.16666f; // (scale.x / 2) * (1 / 3) // 1/3 because the scale includes the transparent parts of the sprite
        Collider2D[] result = Physics2D.OverlapCircleAll(transform.position, rad, 1 << 6); // 1<<6 is Physics2D "Colliders"
        for (int i = 0; i < result.Length; i++)
        {
            if (result[i].gameObject.layer == 6)
            {
                string name = result[i].gameObject.name;

                // Names must match exactly; an object with a different name, including a "
                // (Clone)" suffix, gets the default bounce.
                bool flagDefaultPhys = true;
                // Hard-coded bumpers go brrrr
                if (name == "RightBlock")
                {
                    // only if faster than block (the left velocity)
                    if (vel.x > 0.0f)
                    {
                        // Forces a leftward speed of at least 1: vel.x 3 becomes -3, and 0.5
                        // becomes -1.
                        vel = new Vector3(Mathf.Min(-1, -vel.x), vel.y, vel.z);
                    }
                    flagDefaultPhys = false;
                }
                if (name == "PaddleLeft")
                {
                    // Right after a kick the paddle's surface is ignored, so the default bounce
                    // does not cancel the launch.
                    if (paddleIgnore > 0)
                    {
                        flagDefaultPhys = false;
                    }
                    else if (sys.paddleLeftHit)
                    {
                        if (PaddleLeftHit())
                            flagDefaultPhys = false;
                    }
                    else
                    {
                        // Records a resting contact so that a paddle press within the window can
                        // kick the ball.
                        lastPaddleLeft = 0.1f;
                    }
                }
                if (name == "PaddleRight")
                {
                    if (paddleIgnore > 0)
                    {
                        flagDefaultPhys = false;
                    }
                    else if (sys.paddleRightHit)
                    {
                        if (PaddleRightHit())
                            flagDefaultPhys = false;
                    }
                    else
                    {
                        lastPaddleRight = 0.1f;
                    }
                }
                if(name == "Bumper")
                {
                    flagDefaultPhys=false;
                    Vector2 clsPoint = result[i].ClosestPoint(transform.position);
                    // Bumpers replace the velocity with speed 15 pointing away from the nearest
                    // point, whatever the incoming speed was.
                    vel = (transform.position - new Vector3(clsPoint.x, clsPoint.y, 0)).normalized * 15;
                    // Bumper objects need a SpriteAnimation component; it is restarted on every
                    // overlapping substep.
                    SpriteAnimation anim = result[i].gameObject.GetComponent<SpriteAnimation>();
                    anim.enabled = true;
                    anim.Restart();
                    InputManager.Instance.AddScore(gameObject, 100, false);
                    InputManager.PlaySFX(sys.bumper);
                }
                if (name == "Dot")
                {
                    sys.GotOrbDot(result[i].gameObject);
                    flagDefaultPhys = false;
                }
                if (name == "Button")
                {
                    sys.GotSwitch(result[i].gameObject);
                    flagDefaultPhys = false;
                }
                if (name == "Slot")
                {
                    sys.GotSlot(result[i].gameObject);
                    flagDefaultPhys = false;
                }
                if (name == "Score100")
                {
                    sys.GotScore(result[i].gameObject, 100);
                    flagDefaultPhys = false;
                }
                if (name == "Score200")
                {
                    sys.GotScore(result[i].gameObject, 200);
                    flagDefaultPhys = false;
                }
                // Default Impl
                if (flagDefaultPhys)
                {
                    // find closest point
                    Vector2 clsPoint = result[i].ClosestPoint(transform.position);
                    Vector3 normal = transform.position - new Vector3(clsPoint.x, clsPoint.y);
                    normal = normal.normalized;

                    Vector3 velNorm = vel.normalized;

                    // Bounces only when moving into the surface, so a ball already leaving is not
                    // reflected again.
                    if (Vector3.Dot(normal, velNorm) < 0)
                    {
                        // move back
                        transform.position = new Vector3(clsPoint.x, clsPoint.y, 0) + new Vector3(normal.x, normal.y, 0) * rad;

                        // Reflects the direction and keeps the speed.
                        Vector2 reflect = Vector2.Reflect(velNorm, normal);
                        vel = (Vector3)reflect.normalized * vel.magnitude;

                        // Tangential component (normal cross axis)
                        Vector3 tangent = Vector3.Cross(normal, new Vector3(0, 0, 1));

                        float compNorm = Vector3.Dot(vel, normal);
                        float compTan = Vector3.Dot(vel, tangent);

                        // apply elasticy correction

                        float elasticity = 0.5f;
                        // The normal part is halved and the tangent part kept; e.g. hitting a flat
                        // floor at (3, -4) reflects to (3, 4), with normal (0, 1) and tangent (1,
                        // 0), giving (3, 2).
                        vel = normal * compNorm * elasticity + tangent * compTan;
                    }
                }
            }
        }
    }
}
