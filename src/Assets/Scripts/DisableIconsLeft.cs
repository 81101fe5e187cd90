/*
 * Keeps a counter icon following the player at a fixed offset and, unless a star has been granted,
 * shows how many room disables remain as a digit sprite. Restart and GotStar switch between the
 * disable display and the star display.
 */
using UnityEngine;

public class DisableIconsLeft : MonoBehaviour
{
    public SpriteRenderer spriteNo;
    public Transform player;
    public Vector3 offset;
    public GameObject disable;
    public GameObject star;
    public SpriteRenderer icon;
    public Sprite disableIcon;
    public Sprite starIcon;
    private bool starIconUsed;

    // Start is called before the first frame update
    void Start()
    {
        
    }
    public void Restart()
    {
        Debug.Log("RESTART");
        starIconUsed = false;
        disable.SetActive(true);
        star.SetActive(false);
    }
    public void GotStar()
    {
        Debug.Log("GOT STAR");
        starIconUsed = true;
        disable.SetActive(false);
        star.SetActive(true);
    }

    public bool HasStar()
    {
        return starIconUsed;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        transform.position = player.transform.position + offset;

        if (!starIconUsed)
        {
            SaveSystem.GameData data = SaveSystem.Instance.GetSaveData();
            // Example: 3 allowed and 1 blacklisted gives 2, which shows numbers[2]; results below
            // 0 or above 9 are clamped to those ends.
            int left = InputManager.Instance.GetNoDisables() - data.blackListed.Count;
            spriteNo.sprite = InputManager.Instance.numbers[Mathf.Clamp(left, 0, 9)];
        }
    }
}
