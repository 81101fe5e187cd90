/*
 * Caches the parent JumperSystem and its own SpriteRenderer at start and sets a half-second timer;
 * Update does nothing each frame.
 */
using UnityEngine;

public class JumperPinball : MonoBehaviour
{
    JumperSystem system;

    public AudioClip pinballHitSound;
    public Sprite pinballNormal, pinballHit;

    float timer;
    int idx;

    SpriteRenderer ren;

    void Start()
    {
        system = GetComponentInParent<JumperSystem>();
        ren = GetComponent<SpriteRenderer>();
        timer = 0.5f;
    }

    void Update()
    {
    }
}
