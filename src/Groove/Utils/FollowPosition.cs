using UnityEngine;

public class FollowPosition : MonoBehaviour
{
    public Transform cam;
    public Transform target;
    Vector3 origin;
    Vector3 originTarget;
    // Start is called before the first frame update
    void Awake()
    {
        origin = cam.transform.position;
        originTarget = target.transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        target.transform.position = originTarget + (cam.transform.position - origin);
    }
}
