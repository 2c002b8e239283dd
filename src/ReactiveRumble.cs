/*
 * Drives gamepad rumble from the car's change in velocity between frames, measured in the car
 * camera's local space. It stops the motors when the component is destroyed, and removes itself at
 * start if no car exists.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class ReactiveRumble : MonoBehaviour
{
    sCarController car;

    [Space]
    public float clamp = 0.5f;
    public float amplitude;
    public float scale = 1;
    public float dampen;
    public float speed;

    Vector3 previousVelocity;
    Vector3 acceleration;

    public bool doRumble;

	// Use this for initialization
	void Start () {
        car = FindObjectOfType<sCarController>();
        
        if (!car)
        {
            // Destroy waits for the end of the frame, so Update is stopped now.
            enabled = false;
            Destroy(this);
        }

        acceleration = Vector3.zero;
        previousVelocity = Vector3.zero;
	}
	
	// Update is called once per frame
	void Update () {
        Vector3 localVelocity = toLocal(car.rb.linearVelocity);

        // This is the change per frame, not per second. A change of 10 units in one frame gives
        // motor speed 1.
        acceleration = localVelocity - previousVelocity;
        previousVelocity = localVelocity;

        // previousVelocity is still updated while airborne, so the frame after landing compares
        // against the last airborne velocity.
        if (car.Airbourne())
        {
            acceleration = Vector3.zero;
        }

        if (doRumble && Gamepad.current != null)
        {
            Gamepad.current.SetMotorSpeeds(acceleration.magnitude / 10.0f, acceleration.magnitude / 10.0f);
        }
	}

    void OnDestroy()
    {
        if (doRumble && Gamepad.current != null)
        {
            // Sets both motors to zero so the last speed sent in Update is not left running.
            Gamepad.current.SetMotorSpeeds(0, 0);
        }
    }

    Vector3 toLocal(Vector3 a) {
        return car.carCamera.transform.InverseTransformDirection(a);
    }
}
