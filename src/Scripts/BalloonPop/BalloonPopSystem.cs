/*
 * Drives the balloon-popping mode each frame: it loops the parallax layers, spawns balloon animals
 * below the play area and waves of weather enemies above the player, then moves, clamps and faces
 * the player, collects pickups, fires bullets and applies hits. Everything runs off countdown
 * timers on this component, and weather enemies read its bounds, random source and sound clips
 * through their system reference.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class BalloonPopSystem : MonoBehaviour
{
    public Game game;
    public Transform player;
    public float speed = 4f;
    /// <summary>
    /// Corners of the play area; the player is clamped to this box and spawn positions are drawn
    /// from it.
    /// </summary>
    public Transform topLeft, bottomRight;

    public AudioClip hurtSFX;
    public GameObject objectBase;
    public GameObject playerBullet;
    public GameObject playerShootPoint;

    public GameObject[] balloonAnimals;
    public GameObject[] weatherEnemies;
    /// <summary>
    /// Parallel to weatherEnemies: entry i is how many copies of weatherEnemies[i] each wave
    /// spawns, so it needs at least as many entries.
    /// </summary>
    public int[] weatherEnemiesNumSpawn;

    public SpriteRenderer playerRen;

    public AudioClip playerShoot, playerGotHurt, balloonPop, balloonEnemyFall, weatherEnemyHurt, weatherEnemyDestroy;

    public Transform originParallax;
    public Transform[] parallax;
    public float[] parallaxSpeed;
    private float nextSpawnObjects;
    private int lastSpawnIndex;

    private float hurtTimer = 0f;
    private float hurtCooldown = 0f;
    private float bulletCooldown = 0f;
    private bool buttonHeld = false;

    private int ignoreEntries = 1;

    private float animalCooldown;
    private float weatherCooldown;
    private int weatherIdx;

    // Start is called before the first frame update
    void Start()
    {
        nextSpawnObjects = 1f;
        weatherCooldown = 2.5f;
    }

    // Update is called once per frame
    void Update()
    {
        for (int i = 0; i < parallax.Length; i++)
        {
            parallax[i].transform.position -= new Vector3(parallaxSpeed[i], 0, 0) * Time.deltaTime;
            // Once a layer drifts more than about 0.667 units left of the origin, it jumps back
            // right by that amount, so it keeps looping instead of scrolling away.
            if (parallax[i].transform.position.x < originParallax.transform.position.x - 0.66666f)
            {
                parallax[i].transform.position += new Vector3(0.666666f, 0, 0);
            }
        }

        hurtCooldown -= Time.deltaTime;
        if (hurtCooldown > 0f)
        {
            playerRen.enabled = Utils.AlternateWithinTimer(hurtCooldown, 0.05f);
        }
        else
        {
            playerRen.enabled = true;
        }

        animalCooldown -= Time.deltaTime;
        if (animalCooldown < 0f)
        {
            Vector3 pos = new Vector3(game.GetRandFloat(topLeft.position.x, bottomRight.position.x), bottomRight.position.y - 2f, player.position.z);
            Utils.Spawn(balloonAnimals[game.GetRandInt(0, balloonAnimals.Length)], objectBase.transform, pos);
            // Adding one second rather than resetting keeps any overshoot, so balloon animals
            // average one per second. Because the cooldown starts at zero, the first one spawns on
            // the first frame.
            animalCooldown++;
        }

        Vector3 intendedMove = (Vector3)InputManager.Instance.GetNormalizedMovement(game.mpPlayerNo);

        if (intendedMove.x < -0.5f)
        {
            player.transform.localScale = new Vector3(-1f, 1f, 1f);
        }
        else if (intendedMove.x > 0.5f)
        {
            player.transform.localScale = Vector3.one;
        }

        player.transform.position += intendedMove * Time.deltaTime * speed;
        player.transform.position = Utils.ClampPosition(player.transform.position, topLeft.position, bottomRight.position);

        foreach (Collider2D coll in Physics2D.OverlapBoxAll(player.transform.position, new Vector2(0.25f, 0.25f), 0f, 1 << 7))
        {
            Collectable col = coll.gameObject.GetComponent<Collectable>();
            if (col != null)
            {
                col.Collect(this.gameObject);
            }
        }

        bulletCooldown -= Time.deltaTime;
        // Shooting is blocked during the first second of the two-second hurt window (while
        // hurtCooldown is 1 or more) and for 0.15 seconds after each shot.
        if (Utils.ButtonPressedThisFrame(game.mpPlayerNo, ref buttonHeld) && hurtCooldown < 1f && bulletCooldown < 0f)
        {
            InputManager.PlayNoiseSFX(playerShoot);

            BalloonPopBullet bullet = Instantiate(playerBullet, objectBase.transform).GetComponent<BalloonPopBullet>();
            bullet.gameObject.SetActive(true);
            // Facing is the sign of localScale.x, so a player facing left fires at -15 units per
            // second.
            bullet.vel.x = 15f * player.transform.localScale.x;
            bullet.transform.position = playerShootPoint.transform.position;
            bullet.transform.localScale = player.transform.localScale;
            bulletCooldown = 0.15f;
        }

        if (Utils.FindCollisions(player.transform.position, new Vector2(0.333f, 0.333f), (1 << 0) | (1 << 3)).Length != 0)
        {
            // A hit only registers once the previous hurt window has run out, which gives two
            // seconds of invulnerability.
            if (hurtCooldown <= 0f)
            {
                InputManager.PlaySFX(playerGotHurt, true);
                hurtCooldown = 2f;
            }
        }

        weatherCooldown -= Time.deltaTime;
        if (weatherCooldown < 0f)
        {
            Vector3 pos = player.transform.position + new Vector3(0f, 10f, 0f);
            for (int i = 0; i < weatherEnemiesNumSpawn[weatherIdx]; i++)
            {
                Utils.Spawn(weatherEnemies[weatherIdx], objectBase.transform, pos);
            }
            // Waves cycle through the types in order, so with three types the index goes 0, 1, 2,
            // 0. The next wave comes 3 to 4 seconds later, and the first comes after the 2.5
            // seconds set in Start.
            weatherIdx = (weatherIdx + 1) % weatherEnemies.Length;
            weatherCooldown += game.GetRandFloat(3f, 4f);
        }
    }
}
