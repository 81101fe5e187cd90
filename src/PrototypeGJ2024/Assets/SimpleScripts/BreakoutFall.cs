/*
 * Moves the object straight down at 5 units/s and destroys it once it is more than 6 units below
 * the camera.
 */
using UnityEngine;

public class BreakoutFall : MonoBehaviour
{
    public BreakoutSystem sys;
    // Update is called once per frame
    void Update()
    {
        transform.position += new Vector3(0, -5 * Time.deltaTime, 0);
        if (transform.position.y - sys.cam.transform.position.y < -6)
        {
            Destroy(gameObject);
        }
    }
}
