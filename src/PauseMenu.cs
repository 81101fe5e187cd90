using UnityEngine;
using UnityEngine.SceneManagement;

// The pause menu: two choices, resume and quit, the cursor moved with up and down and the choice taken with the button;
// pause resumes. Quit ends a standalone level as its own end does (back to the map), elsewhere it loads the scene that
// the session or the map returns to.
public class PauseMenu : InputListener
{
    public Transform cam;
    public Game standaloneGame;
    public GameObject[] cursors;

    GameObject source;
    float prevTimeScale = 1f;
    bool resume;
    bool take;
    bool moved = true;
    int choice;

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
        take = false;
        moved = true;
        Select(0);
        gameObject.SetActive(true);
    }

    // the press takes the choice on the menu's next frame, once every listener has seen it
    public override void ButtonPressed()
    {
        take = true;
    }

    public override void PauseButtonPressed()
    {
        resume = true;
    }

    void Select(int choice)
    {
        this.choice = choice;
        for (int i = 0; i < cursors.Length; i++)
            cursors[i].SetActive(i == choice);
    }

    void Update()
    {
        float y = InputManager.Instance.GetMovement().y;
        if (Mathf.Abs(y) < 0.5f)
            moved = false;
        else if (!moved)
        {
            moved = true;
            Select(y < 0 ? 1 : 0);
        }

        if (!resume && !take)
            return;
        bool quit = take && choice == 1;
        resume = false;
        take = false;
        Time.timeScale = prevTimeScale;
        gameObject.SetActive(false);
        source.SendMessage("Unpause", SendMessageOptions.DontRequireReceiver);
        if (!quit)
            return;
        if (standaloneGame != null)
            standaloneGame.GameFinished = true;
        else
            SceneManager.LoadScene(MainGameSystem.returnGameScene);
    }

    private void OnDestroy()
    {
        if (InputManager.Instance != null)
            InputManager.Instance.listeners.Remove(this);
    }
}
