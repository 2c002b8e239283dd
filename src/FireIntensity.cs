/*
 * Scales a campfire's flames, smoke, sparks, point light and audio every frame from a 0–1
 * intensity, with smoke and spark rates and a sideways lean driven by the shared weather system's
 * intensity. Start caches the authored flame height, smoke speed and light settings, so Update
 * always scales from those baselines instead of compounding its own writes. Start also hides the
 * smoke and shrinks the flames to zero until the first Update. The light values are written into
 * LightFlicker, which turns them into the final light level.
 */
using UnityEngine;

public class FireIntensity : MonoBehaviour
{
    [Space, Range(0, 1)]
    public float intensity = 1;

    public ParticleSystem flames;
    public ParticleSystem smoke;
    public ParticleSystem sparks;
    public LightFlicker pointLight;

    public bool clampFireSize;

    float flameStartY;
    float lightIntensity;
    float lightIntensityVariation;

    float smokeSpeed;
    sWeatherSystem weather;

    AudioSource source;

    ParticleSystem.MainModule smokeModule;
    ParticleSystem.EmissionModule smokeEmission;
    ParticleSystem.EmissionModule sparksEmission;

    void Start()
    {
        flameStartY = flames.transform.localPosition.y;
        smokeSpeed = smoke.main.startSpeed.constant;
        lightIntensity = pointLight.baseIntensity;
        lightIntensityVariation = pointLight.intensityVariation;
        weather = sWeatherSystem.instance;
        source = GetComponent<AudioSource>();

        // MainModule and EmissionModule are handles onto the live particle system, so setting
        // properties through these cached copies changes the running effect.
        smokeModule = smoke.main;
        smokeModule.startColor = Color.clear;
        smokeEmission = smoke.emission;
        sparksEmission = sparks.emission;

        flames.transform.localScale = Vector3.zero;
    }

    void Update()
    {
        float f = intensity;
        // The Range attribute only limits inspector editing, so a value set from code can fall
        // outside 0–1. Without this clamp, such a value scales the flames past their authored
        // size.
        if (clampFireSize)
            f = Mathf.Clamp01(intensity);

        flames.transform.localScale = Vector3.one * f;
        // The flame height moves linearly from 0.1 at f = 0 to its authored height at f = 1. For
        // example, flameStartY 0.5 with f 0.5 gives 0.1 + 0.4 × 0.5 = 0.3.
        flames.transform.localPosition = Vector3.up * (0.1f + (flameStartY - 0.1f) * f);
        smokeModule.startColor = Color.Lerp(Color.clear, Color.black, intensity);
        // The smoke rate ignores fire intensity: 2 per second in calm weather and 4 at weather
        // intensity 1. The start speed doubles over the same range.
        smokeEmission.rateOverTime = 2 + 2 * weather.intensity;
        smokeModule.startSpeed = smokeSpeed + weather.intensity * smokeSpeed * 1;
        
        // The plume aims half a unit up and weather.intensity units toward −X, so at weather 1 it
        // leans about 63° from vertical.
        smoke.transform.LookAt(smoke.transform.position + Vector3.up * 0.5f
             + Vector3.left * weather.intensity);

        // Sparks scale with both values: at intensity 1, the rate is 5 per second in calm weather
        // and 10 at weather 1.
        sparksEmission.rateOverTime = intensity * (5 + 5 * weather.intensity);
        sparks.transform.LookAt(sparks.transform.position + Vector3.up * 0.5f
            + Vector3.left * weather.intensity);

        pointLight.baseIntensity = intensity * lightIntensity;
        pointLight.intensityVariation = intensity * lightIntensityVariation;

        source.volume = intensity;
    }
}
