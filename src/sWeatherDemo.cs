/*
 * Steps through preset weather states: every weatherDuration seconds it applies the next entry's
 * time of day and storm intensity, wrapping to the first. Requires a sDayNightCycle on the same
 * object and a non-empty list.
 */
using System.Collections.Generic;
using UnityEngine;

public class sWeatherDemo : MonoBehaviour
{
    [System.Serializable]
    public class Weather
    {
        public float time;
        public float stormIntensity;
    }

    public float weatherDuration;
    public List<Weather> weather;

    private sDayNightCycle dayNightCycle;
    private int index;
    private float timer;

    private void Start()
    {
        dayNightCycle = GetComponent<sDayNightCycle>();
        timer = Time.time;
    }

    private void Update()
    {

        if (Time.time - timer > weatherDuration)
        {
            timer = Time.time;
            dayNightCycle.time = weather[index].time;
            sWeatherSystem.instance.intensity = weather[index].stormIntensity;
            index = (index + 1) % weather.Count;
        }
    }
}
