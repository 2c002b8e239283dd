/*
 * Each frame, turns the car's height into a 0–1 ratio between startHeight and endHeight, reshapes
 * it with darknessCurve and writes it as the sky's darkness.
 */
using UnityEngine;

public class AltitudeVisualControl : MonoBehaviour
{
    /// <summary>
    /// Only endHeight gets 100; startHeight starts at 0.
    /// </summary>
    public float startHeight, endHeight = 100f;
    public AnimationCurve darknessCurve;

    public sDayNightCycle sky;
    public sCarController car;

    private void Start()
    {
        sky = FindFirstObjectByType<sDayNightCycle>();
        car = FindFirstObjectByType<sCarController>();
    }

    void Update()
    {
        float height = car.transform.position.y;
        float r = Mathf.InverseLerp(startHeight, endHeight, height);

        r = darknessCurve.Evaluate(r);

        sky.darkness = r;
    }
}
