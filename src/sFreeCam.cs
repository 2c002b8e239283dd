using UnityEngine;

/// <summary>
/// The free camera. While enabled it renders through cam and hides the HUD display. With freeMove
/// it flies target by player 0's free-cam input (move, up/down, look); either way the rig keeps to
/// target.
/// </summary>
public class sFreeCam : MonoBehaviour
{
    public Camera cam;
    public Transform target;
    public GameObject hudDisplay;
    public bool freeCamEnabled;
    public bool freeMove;
    public float moveSpeed = 10f;
    /// <summary>
    /// Degrees per second at full look input.
    /// </summary>
    public float lookSpeed = 90f;

    public void ToggleFreeCam()
    {
        freeCamEnabled = !freeCamEnabled;
        cam.enabled = freeCamEnabled;
        hudDisplay.GetComponent<MeshRenderer>().enabled = !freeCamEnabled;
    }

    void Update()
    {
        if (!freeCamEnabled)
            return;

        if (freeMove)
        {
            sInputManager input = sInputManager.players[0];
            // Unscaled time, so it flies the same in slow motion. Yaw turns about the world up and
            // pitch about the camera's right, so the horizon stays level; altitude is world up.
            float dt = Time.unscaledDeltaTime;
            target.Rotate(Vector3.up, input.cameraLook.x * lookSpeed * dt, Space.World);
            target.Rotate(Vector3.right, -input.cameraLook.y * lookSpeed * dt, Space.Self);
            Vector3 move = input.freeMovement;
            target.position += (target.rotation * new Vector3(move.x, 0f, move.z) + Vector3.up * move.y) * moveSpeed * dt;
        }

        transform.SetPositionAndRotation(target.position, target.rotation);
    }
}
