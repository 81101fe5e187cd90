/*
 * Scrolls the object sideways at vel.x and wraps it to within ±wrapDist of the camera's x.
 */
using UnityEngine;

public class FutureShooterHMove : MonoBehaviour
{
    public Vector3 vel;
    public Camera cam;
    public float wrapDist;
    // Update is called once per frame
    void Update()
    {
        Vector3 pos = transform.position;
        pos.x -= cam.transform.position.x;
        pos.x += vel.x * Time.deltaTime;
        // With wrapDist 10, an offset of 11 becomes Repeat(21, 20) - 10 = -9.
        pos.x = Mathf.Repeat(pos.x + wrapDist, wrapDist * 2) - wrapDist;
        pos.x += cam.transform.position.x;
        transform.position = pos;
    }
}
