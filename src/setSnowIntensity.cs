/*
 * Scales a snow particle system by the weather intensity. Start speed grows linearly up to
 * snowSlope, emission follows the curve times the initial rate, and simulation speed blends from 1
 * to snowSpeedMultiplier.
 */
using UnityEngine;

public class setSnowIntensity : MonoBehaviour
{
    public ParticleSystem percipitation;
    private sWeatherSystem weather;

    private float snowStartEmission;
    private ParticleSystem.EmissionModule snowEmission;
    private ParticleSystem.MainModule snow;

    private void Start()
    {
        weather = FindObjectOfType<sWeatherSystem>();
        snowEmission = percipitation.emission;
        snow = percipitation.main;
        // The constant rate read here is the base that the emission curve scales.
        snowStartEmission = snowEmission.rateOverTime.constant;
    }

    private void Update()
    {
        snow.startSpeed = weather.intensity * weather.snowSlope;
        snowEmission.rateOverTime = weather.snowEmissionCurve.Evaluate(weather.intensity) * snowStartEmission;
        // For example, a multiplier of 3 at intensity 0.5 gives 1 + 2*0.5 = 2.
        snow.simulationSpeed = 1 + (weather.snowSpeedMultiplier - 1) * weather.intensity;
    }
}
