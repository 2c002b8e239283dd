/*
 * The main car radio, reached through the static instance. It reads player input to toggle power
 * and to scan the frequency band. It stops on a station, either for good or for a timed pause.
 * Each channel's queue plays on a schedule taken from the unscaled clock. Static is mixed in from
 * the channel signal, and the sound is muffled while car.GuyActive is set. RadioSignalManager
 * drives it through SetFrequency, ToggleRadio and forcedRadio. Update runs input, scanning, the
 * signal mix, the volume targets and the track sync, in that order, every frame.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

public class sRadioSystem : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake. sRadioPlayer reads it in Start.
    /// </summary>
    public static sRadioSystem instance;

    /// <summary>
    /// UpdateTracks sets this to 1 on a station and to 0 between stations.
    /// </summary>
    [Range(0f, 1f)] public float signalStrength;
    public float modulation = 500;

    [Space]
    public float frequency = 88.1f;
    public float frequencyMin = 88.1f;
    public float frequencyMax = 107.9f;
    public AnimationCurve musicFade;
    public AnimationCurve noiseFade;

    [Space]
    public List<RadioChannel> channels;

    [Space]
    public int currentChannelIndex;
    [Space]
    public float channelsPerSecond = 4;
    public float scanPauseDuration = 3;
    float scanDirection = 1;

    public sCarController car;
    public Headlights headlights;

    [SerializeField] float outsideVolume = 0;

    public AudioSource source;
    AudioLowPassFilter lowPass;
    AudioLowPassFilter noiseLowPass;
    AudioHighPassFilter highPass;
    AudioSource noise;

    float targetVolume;
    float radioVolume;

    /// <summary>
    /// scanning moves the frequency. scanningPaused waits on a station for ResumeScan.
    /// stopScanningAtChannel makes the next station end the scan instead of pausing it.
    /// </summary>
    bool scanning;
    bool scanningPaused;
    public bool stopScanningAtChannel;

    float resyncTimer;

    public bool isEnabled;

    /// <summary>
    /// Set by RadioSignalManager. While set, tuning and power input only play the error sound.
    /// </summary>
    public bool forcedRadio;

    private void Awake()
    {
        if (instance)
            Destroy(instance);

        instance = this;
    }

    void Start()
    {
        source = GetComponent<AudioSource>();
        lowPass = GetComponent<AudioLowPassFilter>();
        highPass = GetComponent<AudioHighPassFilter>();
        source.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;

        noiseLowPass = transform.GetChild(0).GetComponent<AudioLowPassFilter>();
        noise = transform.GetChild(0).GetComponent<AudioSource>();

        // Headlights supplies the click and error sounds. Without a car, the value set in the
        // inspector stays.
        if (car)
            headlights = car.GetComponentInChildren<Headlights>();

        foreach (RadioChannel ch in channels)
        {
            // Each channel's queue is built once here and written into the asset. sRadioPlayer
            // reads the same queue.
            ch.queue = ch.GetRandomizedClone();
        }

        // The index is -1 unless a channel sits at 99.1.
        frequency = 99.1f;
        currentChannelIndex = GetCurrentChannel();
    }

    void OnDestroy()
    {
    }

    void Update()
    {
        // Mirrors power for RadioSignalManager, which saves it.
        isEnabled = source.enabled;

        if (!PauseSystem.paused)
            if (sInputManager.players[0].radioPressed)
                SetInput(sInputManager.players[0].radioInput);


        noiseLowPass.enabled = lowPass.enabled;
        noiseLowPass.cutoffFrequency = 1500;
        noiseLowPass.lowpassResonanceQ = 2;

        // Follows the car so the 3D sound comes from it.
        if (car)
            transform.position = car.transform.position;

        radioVolume = Mathf.Lerp(radioVolume, targetVolume, Time.deltaTime * 4);


        DoScanning();
        DoSignal();

        // DoSignal already set the low-pass for this frame. This branch overrides it with a fixed
        // muffle and 3D sound at outsideVolume. Otherwise the sound is 2D at full volume and
        // DoSignal's filter stays.
        if (!car || car.GuyActive)
        {
            lowPass.cutoffFrequency = 1500;
            lowPass.lowpassResonanceQ = 4;
            source.spatialBlend = 1;
            targetVolume = outsideVolume;
        }
        else
        {
            targetVolume = 1;
            source.spatialBlend = 0;
        }

        UpdateTracks();
    }


    public string Frequency()
    {
        string f = (Mathf.Round(frequency * 100) / 100).ToString(System.Globalization.CultureInfo.InvariantCulture);

        if (!f.Contains("."))
            f += ".0";

        return f;
    }

    public void SetFrequency(int index, float frequency)
    {
        // A negative index leaves the frequency as it is. Otherwise the frequency is taken from
        // channels[index]. Any scan and any pending ResumeScan are cancelled.
        if (index >= 0)
        {
            currentChannelIndex = index;
            this.frequency = channels[index].frequency;
        }

        scanning = false;
        scanningPaused = false;
        CancelInvoke();
    }

    public bool IsScanning()
    {
        // True during an automatic scan or its pause. False while stepping to the next station.
        return !stopScanningAtChannel && (scanning || scanningPaused);
    }

    void DoScanning()
    {
        if (!scanning)
            return;

        // At 60 fps with channelsPerSecond 4, the step is 0.067, which is raised to 0.1 per frame.
        if (scanDirection > 0)
        {
            frequency += Mathf.Max(Time.deltaTime * channelsPerSecond * scanDirection, 0.1f);
        }
        else
        {
            frequency -= Mathf.Max(Time.deltaTime * channelsPerSecond, 0.1f);
        }
        WrapFrequency();

        // When a station is found, the frame ends the scan.
        currentChannelIndex = GetCurrentChannel();

        if (currentChannelIndex >= 0)
        {
            // An automatic scan waits scanPauseDuration, then continues through the name-based
            // Invoke of ResumeScan. A step scan just clears its flag and stays. The direction
            // resets upward either way.
            scanDirection = 1;
            scanning = false;
            if (!stopScanningAtChannel)
            {
                scanningPaused = true;
                Invoke("ResumeScan", scanPauseDuration);
            }
            else
                stopScanningAtChannel = false;
        }
    }


    void ResumeScan()
    {
        scanning = true;
        scanningPaused = false;
    }

    public int GetCurrentChannel()
    {
        for (int i = 0; i < channels.Count; i++)
        {
            // Matches in hundredths to tolerate float drift from repeated 0.1 steps.
            bool freq = Mathf.Round(frequency * 100) == Mathf.Round(channels[i].frequency * 100);
            bool signal = channels[i].signal > 0.5f;
            // This overwrite means only the frequency decides a match.
            signal = true;

            if (freq && signal)
            {
                return i;
            }
        }

        return -1;
    }


    void WrapFrequency()
    {
        if (frequency > frequencyMax)
        {
            frequency = frequencyMin;
        }

        if (frequency < frequencyMin)
        {
            frequency = frequencyMax;
        }
    }

    void DoSignal()
    {
        float strength = signalStrength;

        if (currentChannelIndex >= 0)
        {
            if (strength > 0)
                strength *= channels[currentChannelIndex].signal;
        }


        strength -= Mathf.PerlinNoise1D(Time.time * modulation) * (1 - signalStrength);

        strength = Mathf.Clamp01(strength);

        highPass.cutoffFrequency = noiseFade.Evaluate(1 - strength) * 2000;
        noise.volume = noiseFade.Evaluate(1 - strength) * radioVolume;
        source.volume = musicFade.Evaluate(strength) * radioVolume;

        // Strength 0 gives a 400 Hz cutoff, strength 1 gives 22000 Hz, and 0.5 gives 11200 Hz.
        lowPass.cutoffFrequency = Mathf.Lerp(400, 22000, strength);
        lowPass.lowpassResonanceQ = Mathf.Lerp(4, 1, noiseFade.Evaluate(strength));
    }

    void UpdateTracks()
    {
        // Between stations, the music stops. DoSignal on the next frame then sees strength 0.
        if (currentChannelIndex < 0)
        {
            signalStrength = 0;
            source.Stop();
            return;
        }
        // On a station, full strength removes the flicker term, so the mix follows only the
        // channel signal. The track sync skips an unchanged clip that is still playing.
        signalStrength = 1;
        ChangeChannel(0, source.isPlaying, false);

        // Counted in seconds here, so the time is resynced every 300 s.
        resyncTimer += Time.deltaTime;
        if (resyncTimer > 300)
        {
            resyncTimer = 0;
            ChangeChannel(0, source.isPlaying, true);
        }
    }

    public void SetInput(InputAction.CallbackContext context)
    {
        if (context.performed)
        {
            SetInput(context.ReadValue<Vector2>());
        }
    }

    public void SetInput(Vector2 v)
    {
        // Input is ignored while car.GuyActive is set. x steps the scan, y < 0 toggles power, and
        // y > 0 toggles automatic scanning.
        if (car && car.GuyActive)
            return;

        // Any horizontal input starts a one-station step in its direction.
        if (Mathf.Abs(v.x) > 0)
        {
            if (forcedRadio)
            {
                headlights.PlaySound(headlights.errorSound, 0.5f);
                return;
            }

            if (!source.enabled)
                return;

            scanning = true;
            scanningPaused = false;
            CancelInvoke();
            scanDirection = v.x < 0 ? -1 : 1;
            stopScanningAtChannel = true;
        }

        if (v.y < 0)
        {
            if (!forcedRadio)
            {
                // Passes the power state as it was before the toggle.
                if (car)
                    headlights.PlaySound(source.enabled);

                ToggleRadio();
            }
            else
                headlights.PlaySound(headlights.errorSound, 0.5f);
        }

        if (v.y > 0)
        {
            if (!source.enabled)
                return;

            if (forcedRadio)
                return;

            if (car)
                headlights.PlaySound(source.enabled);

            // Trace: on pause, ResumeScan sets scanning true and CancelInvoke drops the timer,
            // then the toggle sets it false, so scanning stops. While idle the toggle starts
            // scanning, and while scanning it stops it.
            if (scanningPaused)
            {
                ResumeScan();
                CancelInvoke();
            }

            scanning = !scanning;
        }
    }

    public void ToggleRadio()
    {
        // The static follows power. The scan is reset and the volume fades in again from 0.
        source.enabled = !source.enabled;
        noise.enabled = source.enabled;
        scanning = false;
        scanningPaused = false;
        CancelInvoke();
        radioVolume = 0;
    }

    void ChangeChannel(int delta, bool ignoreSameTrack, bool syncTime)
    {
        if (!source.enabled)
            return;

        currentChannelIndex += delta;

        currentChannelIndex = ((currentChannelIndex % channels.Count) + channels.Count) % channels.Count;

        float startTime = GetStartTimeAndClip(channels[currentChannelIndex], out AudioClip clip);

        // An empty queue leaves no clip, so playback stops.
        if (clip == null)
        {
            source.Stop();
            return;
        }

        if (syncTime)
            source.time = startTime;

        if (ignoreSameTrack && clip == source.clip)
            return;

        source.time = startTime;
        source.clip = clip;
        source.time = startTime;
        source.Play();

        radioVolume = 0;
    }

    float GetStartTimeAndClip(RadioChannel channel, out AudioClip clip)
    {

        float totalLength = 0;

        for (int i = 0; i < channel.queue.Length; i++)
        {
            totalLength += channel.queue[i].length;
        }

        // Every listener reading the same unscaled clock lands at the same point in the cycle.
        // With clips of 120 s and 180 s, 250 s maps to 130 s into the second clip.
        float timeIn = Time.unscaledTime % totalLength;

        for (int i = 0; i < channel.queue.Length; i++)
        {
            if (timeIn <= channel.queue[i].length)
            {
                clip = channel.queue[i];
                return timeIn;
            }
            timeIn -= channel.queue[i].length;
        }

        clip = null;
        return -1;
    }
}
