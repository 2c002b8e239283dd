using UnityEngine;

public class MatchCameraSettings : MonoBehaviour
{
    public Camera otherCam;
    Camera cam;

    // Start is called before the first frame update
    void Start()
    {
        cam = GetComponent<Camera>();
    }

    // Update is called once per frame
    void Update()
    {
        // Only the field of view is copied, once every frame.
        cam.fieldOfView = otherCam.fieldOfView;
    }
}
