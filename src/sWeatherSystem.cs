/*
 * Holds the shared weather intensity, which other components read and write through the static
 * instance. Each frame it converts intensity into fog density, blending from the scene's starting
 * density to maxFogDensity.
 */
using UnityEngine;

public class sWeatherSystem : MonoBehaviour
{
    public static sWeatherSystem instance;

    [Header("Weather")]
    [Range(0f, 1)]
    [Min(0)]
    public float intensity;
    public float density;

    [Header("Settings")]
    public float maxFogDensity;
    private float fogStartDensity;
    public Color stormyFogColor;
    private Color fogStartColor;

    [Space]
    public float snowSpeedMultiplier;
    public AnimationCurve snowEmissionCurve;
    public float snowSlope = 30;
    private float snowStartEmission;
    private ParticleSystem.EmissionModule snowEmission;
    private ParticleSystem.MainModule snow;

    [Header("References")]
    public Light lightSource;

    private float currentIntensity;

    private void Awake()
    {
        // A newly woken instance destroys the previous instance's object, so the last one to wake
        // becomes the shared instance.
        if (instance != null)
        {
            Destroy(instance.gameObject);
        }

        instance = this;
    }

    private void Start()
    {
        // The scene's fog density at start becomes the zero-intensity baseline.
        fogStartDensity = RenderSettings.fogDensity;
        fogStartColor = RenderSettings.fogColor;

        UpdateWeather();
    }

    private void Update()
    {
        UpdateWeather();
    }

    private void UpdateWeather()
    {
        // For example, start 0.01, max 0.05 and intensity 0.5 give 0.03.
        density = Mathf.Lerp(fogStartDensity, maxFogDensity, intensity);
        RenderSettings.fogDensity = density;
    }
}
