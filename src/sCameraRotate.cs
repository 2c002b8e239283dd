/*
 * Orbits the camera by mouse or stick. Input builds a target offset whose pitch turns the parent
 * and whose yaw turns the grandparent. The offset is clamped to limits that tighten while the
 * car's GuyActive flag is set, eased back to center, then smoothed. While paused, the cursor is
 * freed and nothing moves.
 */
using UnityEngine;

public class sCameraRotate : MonoBehaviour
{
    Vector3 rotation;
    Vector3 targetRotation;

    public Transform target;
    public Transform pivot;

    sCarController car;

    // Start is called before the first frame update
    void Start()
    {
        target = transform.parent;
        pivot = target.parent;
        // Uses the first sCarController found in the scene.
        car = FindFirstObjectByType<sCarController>();
    }

    // Update is called once per frame
    void Update()
    {
        if (PauseSystem.paused)
        {
            Cursor.lockState = CursorLockMode.None;
            return;
        }
        Cursor.lockState = CursorLockMode.Locked;
        
        float speed = 2;
        if (PauseSystem.paused) speed = 0;
        float dx = Input.GetAxis("Mouse X") * speed;
        float dy = Input.GetAxis("Mouse Y") * speed;

        if (MirrorMode.mirrored) dx = -dx;

        Vector2 look = sInputManager.players[0].cameraLook;
        // Any stick input replaces the mouse delta for the frame, and the mirror flip above
        // applies only to the mouse.
        if (look.magnitude > 0)
        {
            dx = look.x;
            dy = look.y;
        }

        float limit = 50;
        if (car.GuyActive) limit = 10;

        // Recentering speeds up with the car: at speed 10 the offset decays at rate 1.
        float alpha = car.rb.linearVelocity.magnitude / 10;
        if (car.GuyActive) alpha = 0.5f;

        targetRotation += new Vector3(dx, -dy);

        // Pitch is normally limited to -20..25 and, with GuyActive, to -5..5. Yaw is limited to
        // ±50 or ±10.
        targetRotation.y = Mathf.Clamp(targetRotation.y, -Mathf.Min(limit/2,20), Mathf.Min(limit/2,30));

        targetRotation.x = Mathf.Clamp(targetRotation.x, -limit, limit);

        targetRotation = Vector3.Lerp(targetRotation, Vector3.zero, Time.deltaTime * alpha);

        rotation = Vector3.Lerp(rotation, targetRotation, Time.deltaTime * 4);
        target.localEulerAngles = Vector3.right * rotation.y;
        pivot.localEulerAngles = Vector3.up * rotation.x;
    }

    public void ResetRotation()
    {
        targetRotation = Vector3.zero;
        rotation = Vector3.zero;
        target.transform.rotation = Quaternion.identity;
        pivot.transform.rotation = Quaternion.identity;
    }
}
