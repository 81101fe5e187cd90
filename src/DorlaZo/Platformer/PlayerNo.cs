/*
 * Keeps a number sprite following a player at a fixed offset, showing numbers capped at 9.
 */
using UnityEngine;

public class PlayerNo : MonoBehaviour
{
    public SpriteRenderer spriteNo;
    public Transform player;
    public Vector3 offset;


    public void SetPlayerNo(int no)
    {
        spriteNo.sprite = InputManager.Instance.numbers[Mathf.Min(no, 9)];
    }

    void LateUpdate()
    {
        transform.position = player.transform.position + offset;
    }
}
