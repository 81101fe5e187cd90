/*
 * Intro door collectable: the first collect hides area1, shows area2 and plays collectAudio if one
 * is set, while later collects leave both areas unchanged.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class IntroDoor : Collectable
{
    public GameList playList;
    public GameList.GameplayEntries gameplayListData;

    public GameObject area1;
    public GameObject area2;

    public enum IntroState { StartIntro, Area2FadeIn}
    IntroState state;

    float timer;

    void Awake()
    {
        // Awake resets the scene to area1 shown and area2 hidden before any collect can happen.
        state = IntroState.StartIntro;
        area1.SetActive(true);
        area2.SetActive(false);
    }

    public override void Collect(GameObject character)
    {
        // Only the StartIntro state reacts, so the area swap happens once.
        if (state == IntroState.StartIntro)
        {
            state = IntroState.Area2FadeIn;
            timer = 0.0f;
            area1.SetActive(false);
            area2.SetActive(true);
            if(collectAudio != null)
                InputManager.PlaySFX(collectAudio, true);
        }
   }

    void Update()
    {
        // Counts down only while a positive time is pending.
        if (timer > 0)
        {
            timer -= Time.deltaTime;
            if (timer <= 0)
            {
                Debug.Log("LOAD");
            }
        }
    }
}
