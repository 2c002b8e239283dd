/*
 * While the sky uses random weather, clamps the shared weather intensity each frame to between
 * weatherMin and weatherMax; otherwise it leaves intensity untouched.
 */
using UnityEngine;

public class LimitWeather : MonoBehaviour
{
    public float weatherMax = 1;
    public float weatherMin;
    private sDayNightCycle sky;

    private void Start()
    {
        sky = FindObjectOfType<sDayNightCycle>();
    }

    private void Update()
    {
        if(sky.randomWeather == false)
        {
            return;
        }

        sWeatherSystem.instance.intensity = Mathf.Min(sWeatherSystem.instance.intensity, weatherMax);
        sWeatherSystem.instance.intensity = Mathf.Max(sWeatherSystem.instance.intensity, weatherMin);
    }
}
