/*
 * Keeps this object at its starting offset from the camera transform, reapplied in LateUpdate
 * after all Update calls.
 */
using UnityEngine;

public class FollowCamera : MonoBehaviour {

    public Transform cam;

    private Vector3 camOrigin;
    private Vector3 transOrigin;

    private void Start() {
        camOrigin = cam.transform.position;
        transOrigin = transform.position;
    }

    private void LateUpdate() {
        transform.position = transOrigin - camOrigin + cam.transform.position;
    }
}
