using UnityEngine;

public class PauseMenu : InputListener
{
    public Transform cam;
    public Game standaloneGame;

    GameObject source;
    float prevTimeScale = 1f;
    bool resume;

    public void Init()
    {
        gameObject.SetActive(false);
        if (!InputManager.Instance.listeners.Contains(this))
            InputManager.Instance.listeners.Add(this);
    }

    public void Pause(GameObject source, GameObject camera)
    {
        this.source = source;
        cam = camera.transform;
        transform.position = new Vector3(cam.position.x, cam.position.y, transform.position.z);
        prevTimeScale = Time.timeScale;
        Time.timeScale = 0f;
        resume = false;
        gameObject.SetActive(true);
    }

    // the press resumes on the menu's next frame, once every listener has seen it
    public override void ButtonPressed()
    {
        resume = true;
    }

    public override void PauseButtonPressed()
    {
        resume = true;
    }

    void Update()
    {
        if (!resume)
            return;
        resume = false;
        Time.timeScale = prevTimeScale;
        gameObject.SetActive(false);
        source.SendMessage("Unpause", SendMessageOptions.DontRequireReceiver);
    }

    private void OnDestroy()
    {
        if (InputManager.Instance != null)
            InputManager.Instance.listeners.Remove(this);
    }
}
