/*
 * Acts as a mirror plane whose normal is transform.forward. In a physics step where CarInside
 * finds a point one unit ahead of the car inside the hitbox, the car's velocity and heading and
 * the camera's facing are reflected across the plane. MirrorMode.mirrored is then flipped, and
 * further reflections wait one second.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ReflectCar : MonoBehaviour
{
    sCameraController cam;
    Collider hitbox;
    sCarController car;

    void Start()
    {
        cam = FindFirstObjectByType<sCameraController>();
        hitbox = GetComponent<Collider>();
    }

    void FixedUpdate()
    {
        if (!car)
            car = FindFirstObjectByType<sCarController>();
        else
        {
            if (canReflect && CarInside(out float dist))
                Reflect();
        }
    }

    void Reflect()
    {
        Vector3 n = transform.forward;

        // Reflecting physics
        Vector3 velocity = car.rb.linearVelocity;
        car.rb.isKinematic = true;

        // Uses the reflection formula v − 2·proj(v, n); with n = (0,0,1), a velocity of (3,0,5)
        // becomes (3,0,−5).
        Vector3 reflectedVelocity = velocity - Vector3.Project(velocity, n) * 2f;
        
        Vector3 carV1 = car.transform.forward;
        Vector3 carV2 = carV1 - Vector3.Project(carV1, n) * 2f;
        // Only the yaw angle between the old and the reflected forward vector is applied, so pitch
        // and roll stay as they were.
        float dAngle = Vector3.SignedAngle(carV1, carV2, Vector3.up);
        car.transform.Rotate(Vector3.up, dAngle);
        car.rb.rotation = car.transform.rotation;

        // Reflect camera facing
        Vector3 camV1 = cam.transform.forward;
        Vector3 camV2 = camV1 - Vector3.Project(camV1, n) * 2f;
        float camAngle = Vector3.SignedAngle(camV1, camV2, Vector3.up);
        cam.transform.Rotate(Vector3.up, camAngle);
        cam.facing = Quaternion.AngleAxis(camAngle, Vector3.up) * cam.facing;

        car.rb.isKinematic = false;
        car.rb.linearVelocity = reflectedVelocity;

        MirrorMode.mirrored = !MirrorMode.mirrored;
        canReflect = false;
        Invoke("RestCanReflect", 1f);
        Debug.Log("Reflected Car");
    }

    bool CarInside(out float dist)
    {
        Vector3 p = car.transform.position + car.transform.forward;;
        Vector3 closest = hitbox.ClosestPoint(p);
        
        float d1 = Vector3.Distance(closest, transform.position);
        float d2 = Vector3.Distance(p, transform.position);
        
        dist = Vector3.Distance(closest, p);

        // A point inside the collider is its own closest point, so both distances match and the
        // check returns true.
        return d2 <= d1;
    }

    void RestCanReflect()
    {
        canReflect = true;
    }

    bool canReflect = true;
}
