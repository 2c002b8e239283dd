/*
 * Resets the car through its navigation when a probe one unit ahead of the car enters this
 * object's collider, then blocks further resets for one second.
 */
using UnityEngine;

public class ResetVolume : MonoBehaviour
{
    public sPathFinder navigation;

    sCameraController cam;
    bool canReset = true;
    Collider hitbox;

    sCarController car;

    // Start is called before the first frame update
    void Start()
    {
        cam = FindObjectOfType<sCameraController>();
        hitbox = GetComponent<Collider>();
    }

    // Update is called once per frame
    void Update()
    {
        // The car is looked up each frame until one exists, and that frame skips the test.
        if (!car)
        {
            car = FindObjectOfType<sCarController>();
            return;
        }
        if (canReset)
        {
            float dist;
            if (CarInside(out dist))
            {
                car.navigation.ResetCar();
                canReset = false;
                // The cooldown keeps a single entry from triggering resets on consecutive frames.
                Invoke("RestCanReset", 1f);
            }
        }
    }

    bool CarInside(out float dist)
    {
        Vector3 carpos = car.transform.position + car.transform.forward;
        Vector3 point = hitbox.ClosestPoint(carpos);
        float distTo = Vector3.Distance(point, transform.position);
        float distToCar = Vector3.Distance(carpos, transform.position);
        dist = Vector3.Distance(point, carpos);
        // ClosestPoint returns the probe itself when the probe is inside the collider, so the two
        // distances match and the test passes.
        return distToCar <= distTo;
    }

    void RestCanReset()
    {
        canReset = true;
    }

    sCarController GetCarController(Transform t)
    {
        if (t == null)
        {
            return null;
        }
        sCarController c = t.GetComponent<sCarController>();
        if (c == null)
        {
            return GetCarController(t.parent);
        }
        return c;
    }
}
