/*
 * Each frame, holds the current car still once it has sat upright, with no throttle and speed
 * under 0.1, for over two seconds. It does this by freezing rotation and position. Any other state
 * resets the timer and clears every constraint.
 */
using UnityEngine;

public class sParkingBrake : MonoBehaviour
{
    private void Start()
    {
        easyRally = FindFirstObjectByType<sEasyRally>();
    }

    private void Update()
    {
        car = easyRally.currentCar;

        if (!car || !car.car || PauseSystem.paused) return;

        // The upright check uses this object's own transform, and a tilt under 60 degrees passes.
        if (Mathf.Abs(car.throttleInputRaw) < 0.01f && Vector3.Dot(Vector3.up, transform.up) > 0.5f)
        {
            if (car.rb.linearVelocity.magnitude < 0.1)
            {
                car.car.freezeTimer += Time.deltaTime;
                if (car.car.freezeTimer > 2)
                {
                    car.rb.freezeRotation = true;
                    car.rb.constraints |= RigidbodyConstraints.FreezePosition;
                }
                return;
            }
        }

        car.car.freezeTimer = 0;
        car.rb.freezeRotation = false;
        car.rb.constraints = RigidbodyConstraints.None;
    }

    private sRallyDriving car;
    private sEasyRally easyRally;
}
