/*
 * Base class for enemies that counts hit points and flashes the sprite after a hit. On death it
 * gives score, an explosion and a possible item. It removes itself once 10 units below the camera
 * and fires on a timer. Subclasses such as the boat call BaseUpdate from their own Update.
 */
using UnityEngine;

public class DragonShooterEnemy : MonoBehaviour
{
    public DragonShooterSystem system;
    public int numHP = 1;
    public int score = 100;
    public SpriteRenderer ren;

    public GameObject shootSource;
    public float bulletSpeed = 3.0f;
    public float startShootTimer;
    public float shootIntervalTimer;
    float shootTimer;
    float flashTimer;
    public virtual void GotShot() {
        numHP--;
        // Flashes for half a second, with BaseUpdate toggling the renderer in 0.05 s steps.
        flashTimer = 0.5f;
        if (numHP <= 0) {
            InputManager.Instance.AddScore(gameObject, score, true);
            system.SpawnExplosion(transform.position);
            system.CheckSpawnItem(transform.position);
            Destroy(gameObject);
            InputManager.PlayNoiseSFX(system.destroyObject);
        }
    }

    public void BaseUpdate() {
        flashTimer -= Time.deltaTime;
        if (flashTimer > 0 && ren != null) {
            ren.enabled = Utils.AlternateWithinTimer(flashTimer, 0.05f);
        } else if (ren != null) {
            ren.enabled = true;
        }

        if (transform.position.y < system.cam.transform.position.y - 10) {
            Destroy(gameObject);
        }

        // shootTimer starts at 0, so an enemy fires only if startShootTimer is positive. That
        // value is a one-time first delay. Each later shot reloads shootIntervalTimer, and an
        // interval of 0 or less stops further fire.
        if (startShootTimer > 0) {
            shootTimer = startShootTimer;
            startShootTimer = 0;
        }
        if (shootTimer > 0) {
            shootTimer -= Time.deltaTime;
            if (shootTimer <= 0) {
                if (shootSource != null) {
                    system.SpawnEnemyFire(shootSource.transform.position, bulletSpeed);
                } else {
                    system.SpawnEnemyFire(transform.position, bulletSpeed);
                }
                shootTimer = shootIntervalTimer;
            }
        }
    }
}
