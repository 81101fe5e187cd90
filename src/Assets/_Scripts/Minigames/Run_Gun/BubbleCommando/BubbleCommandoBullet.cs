/*
 * Moves a bubble shot in a straight line and removes it once it leaves the screen area or its
 * lifetime ends. It bubbles the first overlapping enemy on layer 9 that is not already bubbled,
 * plays a sound and destroys itself.
 */
using UnityEngine;

public class BubbleCommandoBullet : MonoBehaviour {
    public float lifetime = 3;
    public Vector3 vel;
    Game game;
    public float dir;
    public AudioClip gotBubbled;

    void Start() {
        game = GetComponentInParent<Game>();
    }

    void Update() {
        // Capping the step at 0.1 s stops a frame hitch from carrying the shot far past enemies in
        // one move.
        float dt = Mathf.Min(0.1f, Time.deltaTime);
        lifetime -= dt;

        transform.position += vel * dt;
        if (Utils.IsOutofScreen(game.cam, transform, 9, 6) || lifetime < 0f) {
            Destroy(gameObject);
            return;
        }

        Collider2D[] objs = Utils.FindCollisions(transform.position, new Vector2(0.25f, 0.25f), 9);
        for (int i = 0; i < objs.Length; i++) {
            BubbleCommandoEnemy enemy = objs[i].gameObject.GetComponent<BubbleCommandoEnemy>();
            if (enemy != null && !enemy.IsBubbled()) {
                enemy.GotShot();
                Destroy(gameObject);
                InputManager.PlaySFX(gotBubbled);
                break;
            }
        }
    }
}
