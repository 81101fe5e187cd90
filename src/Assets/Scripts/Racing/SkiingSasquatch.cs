/*
 * Chases the player while within aggroDist, accelerating by acc up to speed, for at most five
 * seconds of total chase time; otherwise it slows to a stop, and its animation runs twice as fast
 * while chasing.
 */
using UnityEngine;

public class SkiingSasquatch : MonoBehaviour
{
    public float speed = 3f;

    public float aggroDist = 2f;
    public float acc = 3f;
    public SkiRacing racing;
    public SpriteAnimation anim;

    float followSpeed;
    float followedTime;

    void Update()
    {
        if ((transform.position - racing.player.transform.position).magnitude < aggroDist && followedTime < 5f)
        {
            followSpeed = Mathf.Clamp(followSpeed + Time.deltaTime * acc, 0f, speed);
            anim.timeBetween = 0.1f;
            followedTime += Time.deltaTime;
        }
        else
        {
            followSpeed = Mathf.Clamp(followSpeed - Time.deltaTime * acc, 0f, speed);
            anim.timeBetween = 0.2f;
        }
        // Getting within 0.1 of the player stops it and sets followedTime to 5, so it never chases
        // again.
        if ((transform.position - racing.player.transform.position).magnitude < 0.1f)
        {
            followSpeed = 0f;
            followedTime = 5f;
        }

        Vector3 targetDir = (racing.player.transform.position - transform.position).normalized;
        transform.position += targetDir * followSpeed * Time.deltaTime;
    }
}
