/*
 * Enemy that every timeBetween seconds fires a bullet with fixed velocity dir from its position
 * plus ofs. Off-screen shots are skipped, but the timer still rewinds.
 */
using UnityEngine;

public class FutureJumperLaserShooter : FutureJumperEnemy {
    public Vector3 dir;
    public Vector3 ofs;
    public GameObject obj;
    public float timeBetween;
    public AudioClip shootSFX;
    private float timer;

    private void Start() {
        // Phase comes from height: y = 3.5 with timeBetween 2 gives a first shot after 1.5 s.
        timer = Mathf.Repeat(transform.position.y, timeBetween);
    }

    private void Update() {
        timer -= Time.deltaTime;
        if (timer < 0) {
            timer += timeBetween;

            if (Utils.IsOutofScreen(sys.cam, transform, 9, 6)) {
                return;
            }

            GameObject proj = Utils.Spawn(obj, transform.parent, transform.position + ofs);
            proj.GetComponent<FutureShooterEnemyBullet>().vel = dir;
            InputManager.PlayNoiseSFX(shootSFX);
        }
    }
}
