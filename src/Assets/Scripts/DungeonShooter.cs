/*
 * A turret enemy that fires a projectile toward the player every timeBetweenShots seconds and
 * plays a pre-shot animation 0.3 seconds before each shot. Start and OnDisable both set timer so
 * that the first shot comes initialTime seconds after starting or re-enabling. Hurt drops a gem,
 * adds score and swaps in the onDestroy effect.
 */
using UnityEngine;

public class DungeonShooter : MonoBehaviour
{
    private DungeonSystem system;
    private float timer;
    public float timeBetweenShots = 3;
    public float initialTime = 1;
    public DungeonEnemyProjectile projectile;
    public SpriteAnimation preShoot;
    public AudioClip shootAudio;
    public GameObject onDestroy;
    public int score;

    // Start is called before the first frame update
    protected void Start()
    {
        system = GetComponentInParent<DungeonSystem>();
        // For example, 3 and 1 give a timer of 2, so the first shot fires after 1 second.
        timer = timeBetweenShots - initialTime;
    }

    public void Hurt() {
        system.SpawnGem(transform);
        InputManager.Instance.AddScore(gameObject, score, true, false);
        Destroy(gameObject);
        Instantiate(onDestroy, transform.position, transform.rotation, transform.parent);
    }

    private void OnDisable() {
        timer = timeBetweenShots - initialTime;
    }

    // Update is called once per frame
    protected void Update()
    {
        float prev = timer;
        timer += Time.deltaTime; 
        // Comparing prev with timer starts the animation only on the frame that crosses the mark.
        if (prev < timeBetweenShots - 0.3f && timer >= timeBetweenShots - 0.3f && preShoot != null) {
            preShoot.enabled = true;
            preShoot.Restart();
        }
        if (timer >= timeBetweenShots) {
            DungeonEnemyProjectile proj = Instantiate(projectile, transform.parent);
            proj.gameObject.SetActive(true);
            proj.transform.position = transform.position;
            // The direction is fixed when fired, so the bullet flies toward where the player was
            // rather than following them.
            proj.dir = (system.player.transform.position - transform.position).normalized;
            system.AddProjectile(proj.gameObject);
            timer = 0;
            InputManager.PlaySFX(shootAudio);
        }
    }
}
