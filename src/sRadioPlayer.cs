/*
 * A second radio speaker that plays the station chosen by its own currentChannelIndex from
 * sRadioSystem's channel list. It uses the same unscaled-clock schedule, so it stays in step with
 * the main radio. Start copies the fade curves and modulation from sRadioSystem.instance, which
 * must already exist. Each fixed step re-derives the clip that should be playing. Each frame mixes
 * music against the static on the first child from the signal strength.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;

public class sRadioPlayer : MonoBehaviour
{
    [Range(0f, 1f)] public float signalStrength;
    /// <summary>
    /// Replaced in Start by the radio system's value.
    /// </summary>
    float modulation = 500;

    [Space]
    public float frequency = 88.1f;
    AnimationCurve musicFade;
    AnimationCurve noiseFade;

    public int currentChannelIndex;

    /// <summary>
    /// The volume target; radioVolume eases toward it each frame.
    /// </summary>
    [SerializeField] float outsideVolume = 0;

    public AudioSource source;
    AudioLowPassFilter lowPass;
    AudioLowPassFilter noiseLowPass;
    AudioHighPassFilter highPass;
    AudioSource noise;

    float targetVolume;
    float radioVolume;


    sRadioSystem radioSystem;
    int frameCount;

    void Start()
    {
        source = GetComponent<AudioSource>();
        lowPass = GetComponent<AudioLowPassFilter>();
        highPass = GetComponent<AudioHighPassFilter>();
        source.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;

        // Child 0 must carry the static AudioSource and its low-pass filter.
        noiseLowPass = transform.GetChild(0).GetComponent<AudioLowPassFilter>();
        noise = transform.GetChild(0).GetComponent<AudioSource>();

        radioSystem = sRadioSystem.instance;
        musicFade = radioSystem.musicFade;
        noiseFade = radioSystem.noiseFade;

        modulation = radioSystem.modulation;

    }

    void Update()
    {
        // With the sources disabled, ChangeChannel returns at once, so playback is not restarted.
        if(EndingManager.instance.currentEnding == EndingManager.Ending.shutdown)
        {
            source.enabled = false;
            noise.enabled = false;
        }

        source.spatialBlend = 1;
        targetVolume = outsideVolume;

        lowPass.enabled = true;
        // The static copies the music filter settings so both sound muffled alike.
        noiseLowPass.enabled = lowPass.enabled;
        noiseLowPass.cutoffFrequency = lowPass.cutoffFrequency;
        noiseLowPass.lowpassResonanceQ = lowPass.lowpassResonanceQ;


        // Closes about 4 × deltaTime of the gap each frame, roughly 6.7% at 60 fps. ChangeChannel
        // resets radioVolume to 0, so each new clip fades in.
        radioVolume = Mathf.Lerp(radioVolume, targetVolume, Time.deltaTime * 4);

        DoSignal();
    }

    void OnEnable()
    {
        // On the first enable, Start has not run and radioSystem is null, so the call is skipped.
        if (radioSystem)
            ChangeChannel(0, false, false);
    }

    public string Frequency()
    {
        // Rounds to hundredths with a '.' separator. For example, 99.1 gives "99.1", and 100 gives
        // "100", which becomes "100.0".
        string f = (Mathf.Round(frequency * 100) / 100).ToString(System.Globalization.CultureInfo.InvariantCulture);

        if (!f.Contains("."))
            f += ".0";

        return f;
    }

    int GetCurrentChannel()
    {
        for (int i = 0; i < radioSystem.channels.Count; i++)
        {
            // Compares in hundredths so small float error still matches a station.
            if (Mathf.Round(frequency * 100) == Mathf.Round(radioSystem.channels[i].frequency * 100))
            {
                return i;
            }
        }

        return -1;
    }

    void DoSignal()
    {
        float strength = signalStrength;

        // The channel signal scales the strength only when the strength is positive.
        if (strength > 0)
            strength *= radioSystem.channels[currentChannelIndex].signal;


        // Perlin flicker is weighted by the missing strength. At signalStrength 1 there is no
        // flicker. At 0.8 with channel signal 0.5, the result is 0.4 minus up to 0.2 × noise.
        strength -= Mathf.PerlinNoise1D(Time.time * modulation) * (1 - signalStrength);

        strength = Mathf.Clamp01(strength);

        // As strength falls, the noise curve raises the music high-pass cutoff, up to 2000 Hz, and
        // also raises the static volume.
        highPass.cutoffFrequency = noiseFade.Evaluate(1 - strength) * 2000;
        noise.volume = noiseFade.Evaluate(1 - strength) * radioVolume;
        source.volume = musicFade.Evaluate(strength) * radioVolume;
    }

    void FixedUpdate()
    {
        // A negative index means no station, so playback stops.
        if (currentChannelIndex < 0)
        {
            signalStrength = 0;
            source.Stop();
            return;
        }
        // Passing source.isPlaying means an unchanged clip that is still playing is left alone. A
        // clip that has ended is restarted at its scheduled position.
        ChangeChannel(0, source.isPlaying, false);

        frameCount++;
        // Every 300 fixed steps, the playback time is forced back onto the shared schedule.
        if (frameCount > 300)
        {
            frameCount = 0;
            ChangeChannel(0, source.isPlaying, true);
        }
    }

    void ChangeChannel(int delta, bool ignoreSameTrack, bool syncTime)
    {
        if (!source.enabled)
            return;

        currentChannelIndex += delta;

        // A double modulo keeps the index in range. With 5 channels, -1 gives (-1 + 5) % 5 = 4.
        currentChannelIndex = ((currentChannelIndex % radioSystem.channels.Count) + radioSystem.channels.Count) % radioSystem.channels.Count;

        float startTime = GetStartTimeAndClip(radioSystem.channels[currentChannelIndex], out AudioClip clip);


        // Sets the time even when the clip is unchanged and the method returns below.
        if (syncTime)
            source.time = startTime;

        if (ignoreSameTrack && clip == source.clip)
            return;

        source.clip = clip;
        source.time = startTime;
        source.Play();

        // Starts the fade-in from silence for the new clip.
        radioVolume = 0;
    }

    float GetStartTimeAndClip(RadioChannel channel, out AudioClip clip)
    {
        float totalLength = 0;

        for (int i = 0; i < channel.queue.Length; i++)
        {
            totalLength += channel.queue[i].length;
        }

        // With queue clips of 120 s and 180 s, the cycle lasts 300 s. At 400 s, timeIn is 100 in
        // the first clip. At 250 s, it is 130 into the second clip.
        float timeIn = Time.unscaledTime % totalLength;

        for (int i = 0; i < channel.queue.Length; i++)
        {
            if (timeIn < channel.queue[i].length)
            {
                clip = channel.queue[i];
                return timeIn;
            }
            timeIn -= channel.queue[i].length;
        }

        // An empty queue finds no clip.
        clip = null;
        return -1;
    }
}
