/*
 * Mixes four looping engine sounds for the parent car from its forward speed, throttle and wheel
 * slide. Update first derives a smoothed speed and a throttle term, then eases rpmFloor and rpm
 * toward values read from rpmCurve. rpm becomes the blend, and a wobbled copy sets the pitches.
 * Blend crossfades idle into the drive and intense loops around blendPoint and scales everything
 * by engineVolume, which fades to zero while paused. Each loop lives on its own child AudioSource
 * created in Start.
 */
using UnityEngine;

public class sEngineSFX : MonoBehaviour
{
    public AudioClip idleLoop;
    public AudioClip idleLowFuelLoop;
    public AudioClip driveLoop;
    public AudioClip intenseLoop;

    private AudioSource idle;
    private AudioSource idleLowFuel;
    private AudioSource drive;
    private AudioSource intense;
    AudioDistortionFilter distortionFilter;

    sCarController car;

    [Space]
    [Range(0.0f, 1.0f)]
    public float blend;
    [Range(0.0f, 1.0f)]
    public float intensity;

    public AnimationCurve blendCurve;
    [Space]
    public float blendPoint = 0.2f;
    public float blendWidth = 0.1f;

    [Space]
    public float idlePitchStart = 1.0f;
    public float idlePitchRange = 0.1f;
    [Space]
    public float drivePitchStart = 0.6f;
    public float drivePitchRange = 0.6f;
    public float offset = -0.2f;

    [Space]
    [Range(0.0f, 1.0f)]
    public float rpm;
    [Range(0.0f, 1.0f)]
    public float rpmFloor;
    [Space]
    public AnimationCurve rpmCurve;
    public AnimationCurve intensityCurve;
    public AnimationCurve wobbleCurve;

    [Space]
    [Range(0.0f, 1.0f)]
    public float speed;

    [Space]
    public float rpmWobbleFrequency = 30.0f;
    public float rpmWobbleFrequencyRange = 5.0f;
    public float rpmWobbleAmplitude = 0.2f;

    [Space]
    public bool doShifting;
    [Space]
    public float maxSpeed = 30.0f;
    [Space]
    public float engineVolumeMax = 0.5f;
    float engineVolume = 1.0f;

    // Start is called before the first frame update
    void Start()
    {
        car = GetComponentInParent<sCarController>();

        idle = newSFX(idleLoop, 1.0f);
        idleLowFuel = newSFX(idleLowFuelLoop, 1.0f);

        drive = newSFX(driveLoop, 0.4f);
        intense = newSFX(intenseLoop, 0.5f);

        distortionFilter = intense.gameObject.AddComponent<AudioDistortionFilter>();
    }

    // Update is called once per frame
    void Update()
    {
        float forwardVelocity = Vector3.Project(car.rb.linearVelocity, car.transform.forward).magnitude;

        float tireSpinSpeed = car.tireSpinThreashold * car.drivePowerScale;

        // Throttle fades out as forward speed nears tireSpinSpeed. With tireSpinSpeed = 10 and
        // speed 5, rpmInput is half of input.y; at speed 10 or more it is 0, and with
        // tireSpinSpeed = 0 it is always 0.
        float rpmInput = car.input.y * Mathf.InverseLerp(tireSpinSpeed, 0, Mathf.Abs(forwardVelocity));

        if (car.Airbourne())
        {
            // In the air, speed no longer fades the throttle, so full input gives half the rpm
            // input.
            rpmInput = car.input.y / 2.0f;
        }

        float speed = forwardVelocity / maxSpeed;
        // Speed is scaled by throttle plus 0.2. With no input it counts at 20%, and from 0.8 input
        // upward it counts in full.
        speed *= Mathf.Clamp01(Mathf.Abs(car.input.y) + 0.2f);
        this.speed = Mathf.Lerp(this.speed, speed, Time.deltaTime * 8.0f);

        float maxSlide = 0;
        for (int i = 0; i < car.wheels.Length; ++i)
        {
            if (car.wheels[i].slide > maxSlide)
            {
                maxSlide = car.wheels[i].slide;
            }
        }

        // The largest wheel slide is mapped so that 10 or more gives 1.
        float tirePitch = Mathf.Clamp(maxSlide / 10.0f , 0, 1);

        // Under strong slip below 90% speed, the drive and intense loops jump to random points.
        // This happens once the drive loop has passed max(0.5, 2·(1−tirePitch)) seconds, which is
        // 0.5 s at tirePitch 0.75.
        if (tirePitch > 0.5f && drive.time > Mathf.Max(0.5f, (1.0f - tirePitch) * 2.0f) && this.speed < 0.9f)
        {
            drive.time = 0.04f + Random.Range(0.0f, 1.0f);
            intense.time = 0.04f + Random.Range(0.0f, 1.0f);
        }

        intensity = Mathf.Lerp(intensity, car.Airbourne() ? 0 : intensityCurve.Evaluate(Mathf.Max(rpm)), Time.deltaTime * 2.0f);
        distortionFilter.distortionLevel = intensityCurve.Evaluate(Mathf.Max(this.speed)) * 0.5f;

        // rpmFloor trails the curve at the larger of smoothed speed and throttle, 0.05 below it,
        // and rpm drops to it after a shift.
        rpmFloor = Mathf.Lerp(rpmFloor, rpmCurve.Evaluate(Mathf.Max(this.speed, rpmInput)) - 0.05f, Time.deltaTime * 1.0f);

        if (doShifting)
        {
            // rpm climbs slowly toward the curve at double speed. Once it exceeds 0.95, it falls
            // back to rpmFloor and both loops jump to random points.
            rpm = Mathf.Lerp(rpm, rpmCurve.Evaluate(Mathf.Max(this.speed * 2.0f, rpmInput)), Time.deltaTime * 0.5f);
            
            if (rpm > 0.95)
            {
                rpm = rpmFloor;
                drive.time = Random.Range(0.0f, 1.0f);
                intense.time = Random.Range(0.0f, 1.0f);
            }
        }
        
        else
        {
            rpm = rpmFloor;
        }

        blend = rpm;

        float wobbledRpm = rpm;

        // Both the frequency and the amplitude of the sine wobble grow with wobbleCurve evaluated
        // at rpm.
        wobbledRpm += Mathf.Sin(Time.time * (rpmWobbleFrequency + wobbleCurve.Evaluate(rpm) * rpmWobbleFrequencyRange)) * (wobbleCurve.Evaluate(rpm) * rpmWobbleAmplitude);

        float targetVol = PauseSystem.paused ? 0 : engineVolumeMax;
        
        // Unscaled time keeps the fade running even when the time scale is zero.
        engineVolume = Mathf.Lerp(engineVolume, targetVol, Time.unscaledDeltaTime * 2.0f);

        Blend();

        idle.pitch = GetPitch(wobbledRpm, idlePitchStart, idlePitchRange, 0.0f, blendPoint);
        idleLowFuel.pitch = idle.pitch;
        
        drive.pitch = GetPitch(wobbledRpm, drivePitchStart, drivePitchRange, blendPoint, 1.0f);
        // The intense loop follows the drive pitch with a fixed offset, −0.2 by default.
        intense.pitch = drive.pitch + offset;
    }

    float GetPitch(float rpm, float start, float range, float blendStart, float blendEnd)
    {
        // alpha maps rpm across the window from blendStart to blendEnd and may reach 1.1. For
        // drive with rpm 0.6, a 0.2–1 window gives alpha 0.5 and pitch 0.6+0.3=0.9.
        float alpha = Mathf.Clamp((rpm - blendStart) / (blendEnd - blendStart), 0, 1.1f);

        return Mathf.LerpUnclamped(start, start + range, alpha);
    }

    void Blend()
    {
        // Crossfade window centred on blendPoint. With 0.2 and 0.1, perc is 0 at blend 0.15 and 1 at
        // 0.25.
        float perc = Mathf.Clamp01((blend - (blendPoint - blendWidth / 2)) / blendWidth);

        float lerped = blendCurve.Evaluate(perc) * engineVolume;

        // Idle is normalised to 0–1, but lerped still carries engineVolume, up to engineVolumeMax.
        idle.volume = engineVolume / engineVolumeMax;
        // The low-fuel idle grows as drivePowerScale falls: half the idle level at 0, silent at 1.
        idleLowFuel.volume = (engineVolume / engineVolumeMax) * (1.0f - car.drivePowerScale) * 0.5f;
        
        drive.volume = lerped * (1.0f - blendCurve.Evaluate(intensity));
        // intensity splits lerped between the drive and intense loops, so together they sum to
        // lerped.
        intense.volume = lerped * blendCurve.Evaluate(intensity);
    }

    AudioSource newSFX(AudioClip clip, float startingVolume)
    {
        GameObject obj = new GameObject("AudioSource");
        obj.transform.SetParent(transform, false);
        return SetupAudioSource(obj, clip, startingVolume);
    }

    AudioSource SetupAudioSource(GameObject g, AudioClip clip, float startingVolume)
    {
        AudioSource source = g.AddComponent<AudioSource>();
        // Needs an "Engine" group in the pause system's master mixer; the first match is used.
        source.outputAudioMixerGroup = PauseSystem.pauseSystem.masterMix.FindMatchingGroups("Engine")[0];
        source.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;
        source.clip = clip;
        source.volume = startingVolume;
        source.spatialBlend = 1.0f;
        source.loop = true;
        source.dopplerLevel = 1.0f;
        // Each loop starts at a random point in its clip.
        source.time = Random.Range(0.0f, clip.length);
        source.Play();
        source.minDistance = 5.0f;
        source.rolloffMode = AudioRolloffMode.Linear;
        source.spread = 0.0f;
        source.maxDistance = 100;

        return source;
    }
}
