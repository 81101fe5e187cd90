/*
 * Level-end pickup that sways side to side around its start position. When collected, it may award
 * score or an extra life, destroys its linked objects and tells the arcade to finish the level.
 */
using UnityEngine;

public class PlatformerEndLevelCollect : Collectable
{
    public PlatformerArcade arcade;

    public float moveSpeed = 1;

    public int score;
    public bool extraHeart;
    public GameObject[] objects;

    Vector3 origin;
    float timer;

    public AudioClip lifeUpAudio;

    // Start is called before the first frame update
    void Start()
    {
        origin = transform.position;
        // An extra-heart pickup removes itself at start when lives already number five or more.
        if (extraHeart && MainArcadeSystem.numLives >= 5)
        {
            Destroy(gameObject);
        }
    }

    // Update is called once per frame
    void Update()
    {
        timer += moveSpeed * Time.deltaTime;
        // The sine offset keeps x within one unit of the origin; moveSpeed only changes how fast
        // the phase advances.
        transform.position = origin + new Vector3(Mathf.Sin(timer), 0, 0);
    }

    public override void Collect(GameObject character)
    {
        if (score > 0)
        {
            InputManager.Instance.AddScore(gameObject, score, true, false);
            InputManager.PlaySFX(lifeUpAudio, true);
        }
        if (extraHeart)
        {
            MainArcadeSystem.numLives++;
        }
        foreach (GameObject obj in objects)
        {
            // Skips this pickup itself, so only the other linked objects are destroyed.
            if (obj != gameObject)
            {
                Destroy(obj.gameObject);
            }
            // Disabling the component stops Update, so the sway halts at its current position.
            enabled = false;
        }
        arcade.FinishLevel();
    }
}
