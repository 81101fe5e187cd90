/*
 * Moves a projectile in a straight line each frame, keeps its depth tied to its height relative to
 * the camera, and knocks out any vulnerable non-enemy FighterPlayer it overlaps. It stays in
 * sys.scrollables from Start until it is destroyed. With isHeli set, it also drops FighterBomb
 * objects at random heights while inside the player's horizontal range.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class FighterProjectile : MonoBehaviour
{
    public Vector3 velocity;
    public AudioClip startSound;
    public AudioClip punchSound;
    public FighterSystem sys;
    public GameObject spawnObj;
    public bool isHeli = false;
    float projTimer;

    // Start is called before the first frame update
    void Start()
    {
        InputManager.PlaySFX(startSound);
        sys.scrollables.Add(gameObject);
    }

    void OnDestroy()
    {
        sys.scrollables.Remove(gameObject);
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 camPos = sys.cam.transform.position;
        transform.position += velocity * Time.deltaTime;

        Vector3 thisPos = transform.position;
        // Depth follows screen height: 2 units above the camera gives z 0.4, and 1 unit below
        // gives -0.2.
        thisPos.z = (thisPos.y - camPos.y) / 5.0f;
        transform.position = thisPos;

        if(isHeli)
        {
            Vector3 toPlayer = transform.position - sys.cam.transform.position;
            projTimer += Time.deltaTime;
            if (toPlayer.x >= -sys.player.maxX && toPlayer.x <= sys.player.maxX)
            {
                // projTimer starts at zero, so the first bomb drops on the first in-range frame.
                // The reset below restarts it between -0.75 and -0.5, giving 0.5 to 0.75 seconds
                // between bombs.
                if (projTimer > 0.0f)
                {
                    GameObject missile = Utils.Spawn(spawnObj, transform.parent, transform.position);
                    toPlayer.y = sys.game.GetRandFloat(sys.player.minY - 0.5f, sys.player.maxY - 0.5f, -1);
                    missile.GetComponent<FighterBomb>().dest = toPlayer + sys.cam.transform.position;
                    projTimer = sys.game.GetRandFloat(-0.75f, -0.5f, -1);
                }
            }
        }

        int layer = 10;
        float waist = 0.25f;
        Collider2D[] coll = Utils.FindCollisions(transform.position, new Vector2(0.3f, 0.3f), layer);
        for (int i = 0; i < coll.Length; ++i)
        {
            // Only colliders within 0.25 of the projectile's height count, so overlaps in a
            // different lane are ignored.
            if (Mathf.Abs(coll[i].transform.position.y - transform.position.y) < waist)
            {
                FighterPlayer otherPlayer = coll[i].gameObject.GetComponent<FighterPlayer>();
                if (otherPlayer != null && otherPlayer.CanBeHurt() && !otherPlayer.enemy)
                {
                    coll[i].gameObject.SendMessage("KnockOut", transform.position, SendMessageOptions.DontRequireReceiver);
                    InputManager.PlaySFX(punchSound);
                }
            }
        }
    }
}
