using UnityEngine;

/// <summary>
/// Builds, in code, the world objects the weather, snow, radio and scene tests share: the sky
/// (sWeatherSystem beside sDayNightCycle with its sun Light and reflection probe) and small
/// helpers. Resets the statics it fills.
/// </summary>
public static class WorldRig
{
    /// <summary>The weather system and the day/night cycle at the given time, a day of dayDuration seconds; the cycle's sun maps day light linearly.</summary>
    public static sDayNightCycle Sky(float time = 0.25f, float intensity = 0f, float dayDuration = 60f)
    {
        sWeatherSystem.instance = null;
        var weatherGo = new GameObject("Weather");
        weatherGo.SetActive(false);
        var weather = weatherGo.AddComponent<sWeatherSystem>();
        weather.intensity = intensity;
        weather.maxFogDensity = 0.05f;
        weather.snowSlope = 30f;
        weather.snowSpeedMultiplier = 3f;
        weather.snowEmissionCurve = Line(0f, 1f);
        weatherGo.SetActive(true);

        var go = new GameObject("Sky");
        go.SetActive(false);
        new GameObject("Sun").AddComponent<Light>().transform.SetParent(go.transform, false);
        var sky = go.AddComponent<sDayNightCycle>();
        sky.time = time;
        sky.dayDuration = dayDuration;
        sky.dayTime = Color.white;
        sky.nightTime = Color.black;
        sky.dayLight = Line(0f, 1f);
        sky.tempOverTime = Line(0f, 1f);
        sky.tempFluctuation = 0f;
        sky.reflectionProbe = go.AddComponent<ReflectionProbe>();
        go.SetActive(true);
        return sky;
    }

    /// <summary>A car the scene's finders see, at a point, that does not drive: an idle sCarController (no wheels) on a kinematic body.</summary>
    public static sCarController StandInCar(Vector3 position)
    {
        if (sInputManager.players == null || sInputManager.players.Length == 0) TruckRig.Player();
        var go = new GameObject("Car");
        go.SetActive(false);
        go.transform.position = position;
        go.AddComponent<Rigidbody>().isKinematic = true;
        var car = go.AddComponent<sCarController>();
        car.wheels = new sCarController.Wheel[0];
        car.enabled = false;
        var lights = Child(go.transform, "Headlights").gameObject;
        lights.AddComponent<AudioSource>();
        var beams = Child(lights.transform, "Beams").gameObject;
        beams.SetActive(false);
        var model = Child(go.transform, "Model").gameObject;
        model.AddComponent<MeshRenderer>();
        var headlights = lights.AddComponent<Headlights>();
        Set(headlights, "headLights", beams);
        Set(headlights, "model", model);
        headlights.errorSound = AudioClip.Create("error", 4410, 1, 44100, false);
        go.SetActive(true);
        return car;
    }

    /// <summary>An sHUD held inactive (its drawing needs the delivery scene) that can take payments: results, navigation to the car, the car's camera, a renderer's size.</summary>
    public static sHUD PayingHud(sCarController car)
    {
        var go = new GameObject("HUD");
        go.SetActive(false);
        var hud = go.AddComponent<sHUD>();
        Set(hud, "R", go.AddComponent<MiniRenderer>());
        hud.navigation = go.AddComponent<sPathFinder>();
        hud.navigation.car = car;
        if (car.carCamera == null) car.carCamera = Child(car.transform, "Camera").gameObject.AddComponent<Camera>();
        hud.results = new GameObject("Results").AddComponent<DeliveryResults>();
        return hud;
    }

    /// <summary>The EndingManager with its three activators (shutdown, reset, restore), at an ending.</summary>
    public static EndingManager Endings(EndingManager.Ending ending = EndingManager.Ending.startup)
    {
        EndingManager.instance = null;
        var go = new GameObject("Endings");
        go.SetActive(false);
        var endings = go.AddComponent<EndingManager>();
        endings.endingActivators = new[] { new GameObject("Shutdown"), new GameObject("Reset"), new GameObject("Restore") };
        go.SetActive(true);
        EngineLoop.Step();   // Start reads the saved state
        endings.currentEnding = ending;
        return endings;
    }

    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(target, value);

    /// <summary>A radio channel at a frequency whose tracks last the given seconds each.</summary>
    public static RadioChannel Channel(float frequency, params float[] seconds)
    {
        var channel = ScriptableObject.CreateInstance<RadioChannel>();
        channel.frequency = frequency;
        var clips = new AudioClip[seconds.Length];
        for (int i = 0; i < clips.Length; i++) clips[i] = AudioClip.Create(frequency + "-" + i, (int)(seconds[i] * 1000), 1, 1000, false);
        Set(channel, "tracks", clips);
        return channel;
    }

    /// <summary>An audio object as the radios need it: source, low and high pass, a noise child (source and low pass) first.</summary>
    public static GameObject RadioBody(string name)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        var noise = Child(go.transform, "Noise").gameObject;
        noise.AddComponent<AudioSource>();
        noise.AddComponent<AudioLowPassFilter>();
        go.AddComponent<AudioSource>();
        go.AddComponent<AudioLowPassFilter>();
        go.AddComponent<AudioHighPassFilter>();
        return go;
    }

    /// <summary>The car radio (sRadioSystem) in the car with the given channels, linear fades.</summary>
    public static sRadioSystem Radio(sCarController car, params RadioChannel[] channels)
    {
        sRadioSystem.instance = null;
        var go = RadioBody("Radio");
        var radio = go.AddComponent<sRadioSystem>();
        radio.car = car;
        radio.channels = new System.Collections.Generic.List<RadioChannel>(channels);
        radio.musicFade = Line(0f, 1f);
        radio.noiseFade = Line(0f, 1f);
        go.SetActive(true);
        return radio;
    }

    /// <summary>A straight curve from (0, from) to (1, to).</summary>
    public static AnimationCurve Line(float from, float to) => AnimationCurve.Linear(0f, from, 1f, to);

    /// <summary>A new child object under parent (or at the root), at a local position.</summary>
    public static Transform Child(Transform parent, string name, Vector3 local = default)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent, false);
        t.localPosition = local;
        return t;
    }
}
