/*
 * Drives a day-night cycle from time in 0..1. It rotates the sun, sets ambient and fog color from
 * a curve or gradient, and scales the light by daylight and weather. It also runs random weather:
 * WeatherCycle picks a target intensity for a random real-time span, and Update eases the shared
 * intensity toward it with small noise. Another coroutine re-renders the reflection probe each
 * second using the fog color. Temperature combines time of day, wind chill and noise.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Rendering;

public class sDayNightCycle : MonoBehaviour
{
    [Range(0, 1)]
    public float time = 0.25f;
    public bool changeSkyColor = true;
    public bool doTime = true;

    [Header("Time")]
    public float weatherSpeed = 0.01f;
    public float dayDuration = 60f;
    [Space]
    public Color dayTime;
    public Color nightTime;
    public Gradient skyColor;
    public AnimationCurve dayLight;
    private float localYRotation;
    private Light lightSource;

    [Header("Temperature")]
    public float lowTemp = -20;
    public float highTemp = -8;
    public AnimationCurve tempOverTime;
    public float temperatureBuff;
    public float windChill = -10;
    public float tempFluctuation = 2;
    public float noiseSpeed = 1;

    [Space]
    public ReflectionProbe reflectionProbe;
    public float darkness;
    private float actualDarkness;
    public bool randomWeather = true;
    
    private float weatherTarget;
    private Coroutine weatherCycle;

    public bool oldLighting = true;
        
    private bool firstStarted = true;

    private IEnumerator Start()
    {
        localYRotation = transform.localEulerAngles.y;
        lightSource = GetComponentInChildren<Light>();

        StartCoroutine(UpdateSkyReflection());
        SetRandomWeather();

        sHUD hud = FindAnyObjectByType<sHUD>();

        yield return null;

        if (doTime && hud != null)
        {
            // After one frame, sets time from the HUD's play time, offset by 0.251; 30 s into a 60
            // s day gives 0.5 + 0.251 = 0.751.
            time = (((float)(hud.timePlayed % dayDuration) / dayDuration) + 0.251f) % 1f;
        }
        Debug.Log(time);
    }

    private void Update()
    {
        // Maps time 0 and 1 to -180 and 180 degrees of pitch, and 0.5 to 0.
        transform.localEulerAngles = new Vector3(Mathf.Lerp(-180, 180, time), localYRotation, 0);
        // Triangle wave: 0 at time 0 or 1 and 1 at time 0.5; time 0.25 gives 0.5.
        float timeOfDay = 1 - Mathf.Abs(time * 2 - 1);

        Color color;
        if (oldLighting)
        {
            color = Color.Lerp(nightTime, dayTime, dayLight.Evaluate(timeOfDay));
        }
        else
        {
            // The gradient is read in reverse, so full daylight samples position 0.
            color = skyColor.Evaluate(1 - dayLight.Evaluate(timeOfDay));
        }

        if (changeSkyColor)
        {
            RenderSettings.fogColor = color;
        }

        RenderSettings.ambientLight = color;

        actualDarkness = Mathf.Lerp(actualDarkness, darkness, Time.deltaTime);
        // Fog ends up as the sky color blended toward black by actualDarkness, which eases toward
        // darkness each frame.
        RenderSettings.fogColor = Color.Lerp(color, Color.black, actualDarkness);

        // Storm intensity caps the light; intensity 0.7 limits it to 0.3.
        lightSource.intensity = Mathf.Min(dayLight.Evaluate(timeOfDay), 1 - sWeatherSystem.instance.intensity);
        if (!oldLighting)
        {
            lightSource.intensity = 0;
        }
        lightSource.shadowStrength = lightSource.intensity;

        // Perlin noise in 0..1 is scaled to -0.1..0.1.
        float noiseVariation = Mathf.PerlinNoise1D(Time.unscaledTime * weatherSpeed) * 0.2f - 0.1f;
        float targetWithVariation = weatherTarget + noiseVariation;

        // With random weather off, the target equals the current intensity, so others control it.
        if (!randomWeather)
        {
            targetWithVariation = sWeatherSystem.instance.intensity;
        }

        // Changes by at most 1/20 per real second, so going from 0 to 1 takes 20 seconds.
        sWeatherSystem.instance.intensity = Mathf.MoveTowards(sWeatherSystem.instance.intensity, Mathf.Clamp(targetWithVariation, 0, 1), Time.unscaledDeltaTime / 20);

        if (doTime)
        {
            // Advances one full cycle per dayDuration seconds and wraps at 1.
            time = (time + Time.deltaTime * (1 / dayDuration)) % 1;
        }
    }

    public void SetRandomWeather()
    {
        // Stops any previous cycle, so only one WeatherCycle runs.
        if (weatherCycle != null)
        {
            StopCoroutine(weatherCycle);
        }

        weatherCycle = StartCoroutine(WeatherCycle());
    }

    private IEnumerator WeatherCycle()
    {
        float[] weathers = new float[] { 0 ,0.1f, 0.02f, 0.4f, 1};

        while (true)
        {
            weatherTarget = weathers[UnityEngine.Random.Range(0, weathers.Length)];
            // The very first pick is forced to clear weather.
            if (firstStarted)
            {
                weatherTarget = 0;
                firstStarted = false;
            }
            // The integer overload gives whole seconds from 0 to 479.
            float length = UnityEngine.Random.Range(0, 480);
            yield return new WaitForSecondsRealtime(length);
        }
    }

    private IEnumerator UpdateSkyReflection()
    {
        while (true)
        {
            if (oldLighting)
            {
                reflectionProbe.clearFlags = ReflectionProbeClearFlags.Skybox;
            }
            else
            {
                reflectionProbe.clearFlags = ReflectionProbeClearFlags.SolidColor;
            }

            reflectionProbe.backgroundColor = RenderSettings.fogColor;

            reflectionProbe.RenderProbe();
            yield return new WaitForSecondsRealtime(1);
        }
    }

    public void SetTemperatureBuff(float temperature)
    {
        // Only raises the buff, keeping the highest value passed in.
        temperatureBuff = Mathf.Max(temperature, temperatureBuff);
    }

    public float Temperature()
    {
        // For example, curve 0.5 over -20..-8 gives -14; full intensity adds -10 wind chill; with
        // fluctuation 2, noise adds -1..1.
        return Mathf.Lerp(lowTemp, highTemp, tempOverTime.Evaluate(time)) + windChill * sWeatherSystem.instance.intensity + (Mathf.PerlinNoise1D(Time.time * noiseSpeed) * tempFluctuation - tempFluctuation / 2);
    }
}
