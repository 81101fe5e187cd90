/*
 * Moves this object down at two units per second while the parent Game's camera is within three
 * units horizontally.
 */
using UnityEngine;

public class PlatDog : MonoBehaviour
{
    Game game;
    void Start()
    {
        game = GetComponentInParent<Game>();
    }

    // Update is called once per frame
    void Update()
    {
        if (Mathf.Abs(transform.position.x - game.cam.transform.position.x) < 3.0f)
        {
            transform.position += new Vector3(0.0f, -Time.deltaTime * 2.0f, 0.0f);
        }
    }
}
