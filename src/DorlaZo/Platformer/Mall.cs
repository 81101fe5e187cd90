/*
 * Plays a looping scene in which the camera copies camTarget each frame and a bystander walks at
 * constant speed. Meanwhile the player walks between four arcades in the order 0, 2, 3, 1, pausing
 * timeOnArcade seconds at each. State 0 waits with anim2 playing; state 1 walks with the player's
 * own animation, facing the direction of travel. On arrival the destination arcade's animation is
 * switched on, and the animations of the first four arcades are switched off whenever the player
 * leaves.
 */
using UnityEngine;

public class Mall : MonoBehaviour
{
    public GameObject bystander;
    public GameObject player;
    public GameObject cam;
    public GameObject camTarget;

    public float bystanderSpeed = -2;
    public float timeOnArcade = 1;
    public float speedToArcade = 2;

    public SpriteAnimation anim2;

    public GameObject[] arcades;

    public Sprite lookingSprite;
    public Sprite jumpingSprite;

    Vector3 bsOrigin;
    /// <summary>
    /// 0 waits at an arcade, 1 walks to the next one.
    /// </summary>
    int playerState = 0; // 0 is in arcade
    /// <summary>
    /// Step in the four-stop loop, not an index into arcades.
    /// </summary>
    int arcadeNo = 0;
    float timer = 0;
    void Start()
    {
        bsOrigin = bystander.transform.position;
    }

    void Update()
    {
        cam.transform.position = camTarget.transform.position;
        bystander.transform.position += new Vector3(bystanderSpeed*Time.deltaTime, 0, 0);

        switch (playerState)
        {
            case 0: // Stopped at an arcade
                player.GetComponent <SpriteAnimation>().enabled = false;
                anim2.enabled = true;
                timer += Time.deltaTime;
                if (timer > timeOnArcade)
                {
                    timer = 0;
                    playerState = 1;
                    // Requires arcades to hold at least four entries.
                    for (int i = 0; i < 4; i++)
                    {
                        arcades[i].GetComponent<SpriteAnimation>().enabled = false;
                    }
                }
            break;
            case 1:
                player.GetComponent<SpriteAnimation>().enabled = true;
                anim2.enabled = false;

                timer += Time.deltaTime;

                int fromArcade = 0;
                int toArcade = 0;
                // Maps the step to a pair of arcades: step 0 goes from 0 to 2, step 1 from 2 to 3,
                // step 2 from 3 to 1, and step 3 from 1 back to 0.
                switch (arcadeNo)
                {
                    case 0:
                        fromArcade = 0;
                        toArcade = 2;
                    break;
                    case 1:
                        fromArcade = 2;
                        toArcade = 3;
                    break;
                    case 2:
                        fromArcade = 3;
                        toArcade = 1;
                    break;
                    case 3:
                        fromArcade = 1;
                        toArcade = 0;
                    break;
                }
                // Mirrors the player on x when the destination is not to the left of the start.
                if (arcades[toArcade].transform.position.x >= arcades[fromArcade].transform.position.x)
                {
                    player.transform.localScale = new Vector3(-1, 1, 1);
                }
                else
                {
                    player.transform.localScale = new Vector3(1, 1, 1);
                }

                Vector3 pos = player.transform.position;
                pos.x = Mathf.MoveTowards(pos.x, arcades[toArcade].transform.position.x, Time.deltaTime*speedToArcade);
                
                player.transform.position = pos;

                // MoveTowards lands exactly on the target once within range, so the difference
                // becomes zero.
                if (Mathf.Abs(pos.x-arcades[toArcade].transform.position.x) < float.Epsilon)
                {
                    playerState = 0;
                    timer = 0;
                    arcadeNo++;
                    arcadeNo = arcadeNo % 4;
                    // After a full loop, the bystander jumps back to where it started.
                    if (arcadeNo == 0)
                    {
                        bystander.transform.position = bsOrigin;
                    }

                    arcades[toArcade].GetComponent <SpriteAnimation>().enabled = true;
                }
            break;
        }
    }
}
