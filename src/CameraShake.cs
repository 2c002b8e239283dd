/*
 * Adds a springy rotation jolt to this camera from changes in the car's velocity, measured in the
 * car camera's local space. Each frame the velocity change drives a damped spring. The spring's
 * clamped displacement becomes pitch and yaw offsets on the starting angles, eased in through a
 * slerp. Nothing moves while the car reports GuyActive.
 */
using UnityEngine;

public class CameraShake : MonoBehaviour
{
    private sCarController car;

    public float amplitude;
    public float dampen;
    public float speed;
    [Space]
    public float clamp = 0.5f;  // in degrees
    public float scale = 1f;
    public bool effectAngles = true;

    private Vector3 previousVelocity;
    private Vector3 acceleration;
    private Vector3 velocity;
    private Vector3 shake;
    private Vector3 startingAngles;

    private void Start()
    {
        car = GameObject.FindObjectOfType<sCarController>();

        if (!car) Destroy(this);

        acceleration = Vector3.zero;
        velocity = Vector3.zero;
        previousVelocity = Vector3.zero;

        startingAngles = transform.localEulerAngles;
    }

    private void Update()
    {
        if (car.GuyActive) return;

        var localVel = toLocal(car.rb.linearVelocity);

        // This is the per-frame change in local velocity; it is not divided by Time.deltaTime.
        acceleration = localVel - previousVelocity;
        previousVelocity = localVel;

        velocity += amplitude * acceleration * Time.deltaTime;
        // The pull back toward zero grows with the current shake, which is what makes this a
        // spring.
        velocity -= shake * Time.deltaTime * speed;
        velocity = Vector3.Lerp(velocity, Vector3.zero, Time.deltaTime * dampen);  // damp

        velocity.x *= 0.5f;
        velocity.z *= 0.5f;

        shake += velocity * Time.deltaTime * scale;
        shake = Vector3.ClampMagnitude(shake, clamp);

        // effect global angles

        if (effectAngles)
        {
            var original = transform.rotation;

            // Vertical and forward shake both tilt pitch and sideways shake turns yaw; roll keeps
            // only its starting angle.
            var rot = new Vector3(-shake.y - shake.z, shake.x, 0) + startingAngles;

            transform.localEulerAngles = rot;
            transform.rotation = Quaternion.Slerp(original, transform.rotation, Time.deltaTime * 10f);  // damping
        }
    }

    private Vector3 toLocal(Vector3 a)
    {
        return car.carCamera.transform.InverseTransformDirection(a);
    }
}
