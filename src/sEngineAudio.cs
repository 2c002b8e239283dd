/*
 * Plays a layered, 3D engine sound driven by the parent engine's RPM and throttle. Start hides any
 * scene-wide engine sound object, finds the parent engine and creates four looping child audio
 * sources routed to the mixer's "Engine" group, with a distortion filter on the intense layer.
 * Each frame, Update normalises RPM, adds a sine wobble and eases the master volume toward zero
 * while paused. Blend then sets the layer volumes, and GetPitch maps the wobbled RPM onto each
 * layer's pitch band, split at blendPoint.
 */
using System;
using UnityEngine;

public class sEngineAudio : MonoBehaviour
{
    private void Start()
    {
        sEngineSFX engineSFX = FindFirstObjectByType<sEngineSFX>();
        if (engineSFX)
        {
            engineSFX.gameObject.SetActive(false);
        }

        engine = GetComponentInParent<sEngine>();
        rallyDriving = engine.GetComponentInParent<sRallyDriving>();

        idle = newSFX(idleLoop, 1f);
        idleLowFuel = newSFX(idleLowFuelLoop, 1f);
        drive = newSFX(driveLoop, 0.4f);
        intense = newSFX(intenseLoop, 0.5f);
        distortionFilter = intense.gameObject.AddComponent<AudioDistortionFilter>();
    }

    private void Update()
    {
        if (!engine) return;

        // Normalised against 7000, so 3500 RPM gives 0.5.
        rpm = engine.engineRPM / 7000f;
        intensity = engine.throttle;

        var blendZone = Mathf.InverseLerp(.9f, 1f, rpm);

        // This only fires above 0.95 normalised RPM. At 0.975, blendZone is 0.75 and the threshold
        // is max(0.5, 0.5) = 0.5 seconds, so once drive has played past that point both loops jump
        // back to a random time between 0.04 and 1.04.
        if (blendZone > .5f && drive.time > Mathf.Max(.5f, (1f - blendZone) * 2f))
        {
            drive.time = 0.04f + UnityEngine.Random.Range(0, 1f);
            intense.time = 0.04f + UnityEngine.Random.Range(0, 1f);
        }

        distortionFilter.distortionLevel = intensityCurve.Evaluate(rpm) * .5f;
        blend = rpm;

        var rpmWobble = rpm;
        rpmWobble += Mathf.Sin(Time.time *
                    (rpmWobbleFrequency + wobbleCurve.Evaluate(rpm) * rpmWobbleFrequencyRange)) *
                    (wobbleCurve.Evaluate(rpm) * rpmWobbleAmplitude);

        float newVol = PauseSystem.paused ? 0 : engineVolumeMax;
        
        // Uses unscaled time so the fade still runs when the time scale is zero. engineVolume
        // starts at 1 and eases toward engineVolumeMax.
        engineVolume = Mathf.Lerp(engineVolume, newVol, Time.unscaledDeltaTime * 2);

        Blend();

        idle.pitch = GetPitch(rpmWobble, idlePitchStart, idlePitchRange, 0, blendPoint);
        idleLowFuel.pitch = idle.pitch;
        drive.pitch = GetPitch(rpmWobble, drivePitchStart, drivePitchRange, blendPoint, 1f);
        intense.pitch = drive.pitch + offset;
    }

    private float GetPitch(float rpm, float start, float range, float blendStart, float blendEnd)
    {
        // The clamp allows up to 10% past the band. For drive, with blendPoint 0.2, an rpm of 0.6
        // gives (0.6 - 0.2) / 0.8 = 0.5 and a pitch of 0.9, and intense then sits at 0.7.
        var perc = Mathf.Clamp((rpm - blendStart) / (blendEnd - blendStart), 0, 1.1f);
        return Mathf.LerpUnclamped(start, start + range, perc);
    }

    private void Blend()
    {
        // With blendPoint 0.2 and width 0.1, the window is 0.15 to 0.25, so blend 0.2 gives perc
        // 0.5.
        float perc = Mathf.Clamp01((blend - (blendPoint - blendWidth / 2f)) / blendWidth);
        float lerped = blendCurve.Evaluate(perc) * engineVolume;
        idle.volume = engineVolume * 4f;
        idleLowFuel.volume = 0f;
        // Throttle splits lerped between drive and intense, so their volumes always add up to
        // lerped. Idle ignores RPM.
        drive.volume = lerped * (1f - blendCurve.Evaluate(intensity));
        intense.volume = lerped * blendCurve.Evaluate(intensity);
    }

    AudioSource newSFX(AudioClip clip, float startingVolume)
    {
        var g = new GameObject("AudioSource");
        // Parenting keeps each sound at the engine's position, and passing false keeps the local
        // transform at zero.
        g.transform.SetParent(transform, false);
        return SetupAudioSource(g, clip, startingVolume);
    }

    AudioSource SetupAudioSource(GameObject g, AudioClip clip, float startingVolume)
    {
        var source = g.AddComponent<AudioSource>();
        // Indexing [0] needs the master mixer to contain a group matching "Engine".
        source.outputAudioMixerGroup = PauseSystem.pauseSystem.masterMix.FindMatchingGroups("Engine")[0];
        source.velocityUpdateMode = AudioVelocityUpdateMode.Dynamic;
        source.clip = clip;
        source.volume = startingVolume;
        source.spatialBlend = 1;
        source.loop = true;
        source.dopplerLevel = 1;
        // clip must be set. Each layer starts at a random point in its clip.
        source.time = UnityEngine.Random.Range(0, clip.length);
        source.Play();

        source.minDistance = 5;
        // The source plays at full level within 5 units and is silent at 100.
        source.rolloffMode = AudioRolloffMode.Linear;
        source.spread = 0;
        source.maxDistance = 100;

        return source;
    }

    [Space]
    public AudioClip idleLoop;
    public AudioClip idleLowFuelLoop;
    public AudioClip driveLoop;
    public AudioClip intenseLoop;
    AudioSource idle;
    AudioSource idleLowFuel;
    AudioSource drive;
    AudioSource intense;

    [Space]
    public float blendPoint = .2f;
    public float blendWidth = 0.1f;

    [Space]
    public float idlePitchStart = 1f;
    public float idlePitchRange = .1f;

    [Space]
    public float drivePitchStart = .6f;
    public float drivePitchRange = .6f;
    public float offset = -.2f;

    [Space]
    public float rpmWobbleFrequency = 30f;
    public float rpmWobbleFrequencyRange = 5f;
    public float rpmWobbleAmplitude = 0.2f;

    [Space]
    public float engineVolumeMax = .5f;
    float engineVolume = 1f;

    private AudioDistortionFilter distortionFilter;
    private sEngine engine;
    private sRallyDriving rallyDriving;

    /// <summary>
    /// blend, intensity and rpm are overwritten every frame by Update.
    /// </summary>
    [Space, Range(0f, 1f)] public float blend;
    [Range(0f, 1f)] public float intensity;

    public AnimationCurve blendCurve;

    [Space] [Range(0f, 1f)]
    public float rpm;

    [Range(0f, 1f)]
    public float rpmFloor;

    [Space]
    public AnimationCurve rpmCurve;

    public AnimationCurve intensityCurve;
    public AnimationCurve wobbleCurve;
}
