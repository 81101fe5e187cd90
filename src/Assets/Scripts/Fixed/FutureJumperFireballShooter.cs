/*
 * Enemy that every timeBetween seconds fires a bullet from its position plus ofs, aimed at the
 * player at speed 2. When Utils.IsOutofScreen reports it off screen, the shot is skipped but the
 * timer has already been rewound.
 */
using UnityEngine;

public class FutureJumperFireballShooter : FutureJumperEnemy {
    public Vector3 ofs;
    public GameObject obj;
    public float timeBetween;
    public AudioClip shootSFX;

    private float timer;

    private void Start() {
        // Phase comes from height: y = 1.5 with timeBetween 2 gives a first shot after 0.5 s.
        timer = Mathf.Repeat(-transform.position.y, timeBetween);
    }

    private void Update() {
        timer -= Time.deltaTime;
        
        if (timer < 0) {
            timer += timeBetween;

            if (Utils.IsOutofScreen(sys.cam, transform, 9, 6)) {
                return;
            }

            GameObject proj = Utils.Spawn(obj, transform.parent, transform.position + ofs);
            Vector3 vec = ((sys.player.transform.position - transform.position).normalized * 2);

            proj.GetComponent<FutureShooterEnemyBullet>().vel = vec;
            InputManager.PlayNoiseSFX(shootSFX);
        }
    }
}
