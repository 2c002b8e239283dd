/*
 * Sets weather intensity from the distance to target over maxDistance, clamped to 0..1 (100 of 200
 * gives 0.5), optionally inverted. With overwriteWeather it replaces intensity; otherwise it only
 * raises it.
 */
using UnityEngine;

public class WeatherIntensityDistance : MonoBehaviour
{
    public float maxDistance = 200;
    public Transform target;
    public bool invert;
    public float distance;
    public bool overwriteWeather = true;

    private void Start()
    {
    }

    private void Update()
    {
        float dist = Vector3.Distance(transform.position, target.position);
        distance = dist;
        float val = Mathf.Clamp01(dist / maxDistance);

        if (invert)
        {
            val = 1 - val;
        }

        if (overwriteWeather)
        {
            sWeatherSystem.instance.intensity = val;
            return;
        }
        sWeatherSystem.instance.intensity = Mathf.Max(val, sWeatherSystem.instance.intensity);
    }
}
