/*
 * Checks the weather components against one another in one scene. A sky rig and a weather system
 * carry an intensity that the other components read or set: snow, camera colour, blowing snow, a
 * limit, distance, altitude, a fog volume, a daylight sensor, the demo and the realtime clock. The
 * long test steps the loop in stages and derives most expected values from the live intensity and
 * sky time, so the formulas themselves are what is checked. The last test covers AdoptLook
 * detaching a particle burst from a parent model that has no MeshFilter.
 */
using System;
using UnityEngine;
using Xunit;

public class WeatherTests : EngineTest
{
    [Fact]
    public void DayNightCycleDrivesWeatherLightFogSnowAndTemperature()
    {
        RenderSettings.fogDensity = 0.01f;
        var sky = WorldRig.Sky(time: 0.25f, intensity: 1f);
        var snow = new GameObject("Snow").AddComponent<ParticleSystem>();
        var emission = snow.emission; emission.rateOverTime = 100f;
        Make<setSnowIntensity>("SnowIntensity", s => s.percipitation = snow);
        var cam = Make<Camera>("SkyCam"); cam.gameObject.AddComponent<setSkyColor>();
        var gust = Make<ParticleSystem>("Gust", p => { var e = p.emission; e.rateOverTime = 50f; });
        gust.gameObject.AddComponent<BlowingSnow>().intensityCurve = WorldRig.Line(-1f, 1f);
        Make<LimitWeather>("Limit", l => l.weatherMax = 0.5f);

        EngineLoop.Step(60);   // one second: the first target is clear weather, 1/20 per second
        var weather = sWeatherSystem.instance;
        Assert.Equal(0.45f, weather.intensity, 2);
        Assert.Equal(0.25f + 1f / 60f, sky.time, 3);
        Assert.Equal(Mathf.Lerp(0.01f, 0.05f, weather.intensity), RenderSettings.fogDensity, 3);
        Assert.Equal(weather.intensity * 30f, snow.main.startSpeed.constant, 3);
        Assert.Equal(weather.intensity * 100f, snow.emission.rateOverTime.constant, 3);
        Assert.Equal(1f + 2f * weather.intensity, snow.main.simulationSpeed, 3);
        Assert.Equal(RenderSettings.fogColor, cam.backgroundColor);
        Assert.False(gust.emission.enabled);   // curve(0.45) < 0
        // Daylight is 1 - |2t - 1|, which peaks at 1 when t is 0.5. At t ≈ 0.267 that gives about
        // 0.53, against 1 - 0.45 = 0.55 from the storm, so the light takes the smaller, 0.53.
        Assert.Equal(Mathf.Min(1f - Math.Abs(sky.time * 2 - 1), 1f - weather.intensity), sky.GetComponentInChildren<Light>().intensity, 2);
        // With t ≈ 0.267 and intensity 0.45 this is -20 + 3.2 - 4.5 ≈ -21.3.
        Assert.Equal(-20f + 12f * sky.time - 10f * weather.intensity, sky.Temperature(), 2);

        // Distance sets the storm, height darkens the sky, a fog volume thickens around the camera,
        // the daylight sensor lights the night set.
        sky.randomWeather = false;
        var car = TruckRig.Arcade();
        var camera = TruckRig.ChaseCamera(car);
        var far = WorldRig.Child(null, "Far", new Vector3(0, 0, 50));
        Make<WeatherIntensityDistance>("ByDistance", w => w.target = far);
        Make<AltitudeVisualControl>("Altitude", a => { a.startHeight = -100f; a.darknessCurve = WorldRig.Line(0f, 1f); });
        var fog = Make<BoxCollider>("FogVolume", b => { b.size = new Vector3(100, 100, 100); b.isTrigger = true; });
        var fogRenderer = fog.gameObject.AddComponent<MeshRenderer>();
        fogRenderer.material.SetFloat("_FogDensity", 0.2f);
        fog.gameObject.AddComponent<FogVolume>().blend = WorldRig.Line(0f, 1f);
        var night = new GameObject("StreetLight"); night.SetActive(false);
        Make<DaylightSensor>("Sensor", d => { d.nightTime = new[] { night }; d.dayTime = new GameObject[0]; d.threashold = 0.6f; });
        EngineLoop.Step(30);
        Assert.Equal(0.25f, weather.intensity, 3);
        // Darkness maps the car's height onto -100..100, so a car near y = 0 gives about 0.5.
        Assert.Equal(Mathf.InverseLerp(-100f, 100f, car.transform.position.y), sky.darkness, 3);
        Assert.Equal(0.1f, RenderSettings.fogDensity, 3);
        Assert.Equal(0f, fogRenderer.material.GetFloat("_FogDensity"), 3);
        Assert.True(night.activeSelf);
        // Both the far target and the distance component are destroyed before the demo runs, so
        // the demo's preset alone sets the intensity checked below.
        UnityEngine.Object.Destroy(far.gameObject);
        UnityEngine.Object.Destroy(UnityEngine.Object.FindFirstObjectByType<WeatherIntensityDistance>().gameObject);

        // The demo steps to its preset; then real time takes the clock until cheat 4 stops it.
        var demo = sky.gameObject.AddComponent<sWeatherDemo>();
        demo.weatherDuration = 0.5f;
        demo.weather = new() { new sWeatherDemo.Weather { time = 0.75f, stormIntensity = 0.3f } };
        // At 60 frames a second, 40 frames is about 0.67 s, longer than the 0.5 s weatherDuration,
        // so the demo has reached its only preset.
        EngineLoop.Step(40);
        Assert.Equal(0.3f, weather.intensity, 3);
        Assert.Equal(0.75f, sky.time, 2);
        UnityEngine.Object.Destroy(demo);
        // sCheatManager.cheats is static, so it is reset before the fresh manager is made.
        sCheatManager.cheats = null;
        Make<sCheatManager>("Cheats");
        Make<sRealtimeMod>("Realtime");
        EngineLoop.Step();
        // The real-time clock divides seconds since midnight by 86400, the seconds in a day, so
        // noon maps to 0.5.
        Assert.Equal((float)(DateTime.Now.TimeOfDay.TotalSeconds / 86400), sky.time, 2);
    }

    [Fact]
    public void ABurstUnderAModelWithNoMeshFilterStillLeavesItsParent()
    {
        var model = new GameObject("Skinned model");
        var burst = new GameObject("Burst");
        burst.transform.SetParent(model.transform);
        burst.SetActive(false);
        var look = burst.AddComponent<AdoptLook>();
        look.particles = burst.AddComponent<ParticleSystem>();
        look.deParent = true;
        burst.SetActive(true);
        // Activating with deParent set detaches the burst even though its parent carries no
        // MeshFilter.
        Assert.Null(burst.transform.parent);
    }
}
