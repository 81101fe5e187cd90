/*
 * Bobs the cursor sideways about its start in whole 1/48-unit steps, swinging every two-thirds
 * second.
 */
using UnityEngine;

public class RPGCursor : MonoBehaviour
{
    public Transform Cursor;
    float timer;
    Vector3 origin;

    void Start()
    {
        origin = Cursor.localPosition;        
    }

    void Update()
    {
        timer += Time.deltaTime * 3;
        // Truncating to int gives steps -3 to 3.
        Cursor.localPosition = origin + new Vector3(((int)Mathf.Lerp(-3.5f, 3.5f, Mathf.PingPong(timer, 1f))) * (1f / 48), 0);
    }
}
