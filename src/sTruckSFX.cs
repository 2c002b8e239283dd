/*
 * Plays looping tire-roll and tire-slide sounds for the parent car and computes a target engine
 * pitch from speed, acceleration and throttle. Each Update first eases volumeScale toward 0 while
 * paused or toward 1 otherwise. DrivingSFX then picks the surface clips and sets the tire volume
 * and pitch, and SlideSFX sets the slide volume and pitch. The surface comes from a majority vote
 * of the wheels' contact tags, and clips are swapped and restarted only when the winner changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class sTruckSFX : MonoBehaviour
{
    [SerializeField] private AudioClip driveClip;
    [Header("Drive Settings")]
    public float idlePitch = 0.9f;

    [SerializeField] private AudioClip tireClip;
    [SerializeField] private AudioClip tireClipWood;
    [SerializeField] private AudioClip tireClipIce;
    [SerializeField] private AudioClip tireClipSnow;
    public float midEqLow = 0.35f;
    public float midEqHigh = 1.2f;

    [SerializeField] private AudioClip slideClip;
    [SerializeField] private AudioClip slideClipIce;
    [SerializeField] private AudioClip slideClipSnow;

    class SFX
    {
        public AudioSource audio;
        public SEF_Equalizer eq;
        public SEF_lowpass lowpass;
    }
    
    SFX tire;
    SFX slide;

    private string currentTag = "";

    sCarController car;

    public float maxAcceleration;
    public float maxPitch;

    public AnimationCurve pitchOverAcceleration;

    public float velocityPitchContribution;
    public float pitchDamper;

    public float targetPitch;
    float acceleration;
    float lastVelocity;

    public float volumeScale;

    void Start()
    {
        car = GetComponentInParent<sCarController>();

        tire = newSFX(tireClip, 0.0f, false);
        slide = newSFX(slideClip, 0.0f, false);
    }

    void Update()
    {
        if (PauseSystem.paused)
        {
            // Unscaled time lets the fade-out advance while paused; the fade-in uses scaled time.
            volumeScale = Mathf.Lerp(volumeScale, 0, Time.unscaledDeltaTime * 4.0f);
        }

        else
        {
            volumeScale = Mathf.Lerp(volumeScale, 1, Time.deltaTime);
        }

        DrivingSFX();

        SlideSFX();
    }

    void FixedUpdate()
    {
        
    }

    void SlideSFX()
    {
        float slide = 0;
        float slideVelocity = 0;
        for (int i = 0; i < car.wheels.Length; ++i)
        {
            if (car.wheels[i].slide > slide)
            {
                slide = car.wheels[i].slide;
                // Slide pitch follows the velocity of the body point at the wheel that slides
                // most.
                slideVelocity = car.rb.GetPointVelocity(car.wheels[i].suspention.position).magnitude;
            }
        }

        // A slide of 10 or more aims at full level before the 0.9 and volumeScale factors. Pitch
        // aims from 0.8 at rest up to 1.3 at a point speed of 10.
        this.slide.audio.volume = volumeScale * Mathf.Lerp(this.slide.audio.volume, Mathf.Clamp(slide / 10.0f, 0, 1), Time.deltaTime * 10.0f) * 0.9f;
        this.slide.audio.pitch = Mathf.Lerp(this.slide.audio.pitch, 0.8f + Mathf.Clamp(slideVelocity / 10.0f, 0, 1) * 0.5f, Time.deltaTime * 10.0f);
    }

    void DrivingSFX()
    {
        float forwardVelocity = Vector3.Project(car.rb.linearVelocity, car.transform.forward).magnitude;

        if (car.Airbourne())
        {
            forwardVelocity = 0;
        }

        // Airborne frames count as zero speed, so leaving the ground reads as a sharp
        // deceleration.
        acceleration = (forwardVelocity - lastVelocity) / Time.deltaTime;
        lastVelocity = forwardVelocity;

        SetTireSound();

        // Tire volume aims at full from forward speed 10, and pitch goes from 1 to 1.5 as speed
        // approaches car.maxSpeed.
        tire.audio.volume = volumeScale * Mathf.Lerp(tire.audio.volume, Mathf.Clamp(forwardVelocity / 10, 0, 1), Time.deltaTime * 4.0f);
        tire.audio.pitch = Mathf.Lerp(tire.audio.pitch, 1 + Mathf.Clamp(forwardVelocity / car.maxSpeed, 0, 1) * 0.5f, Time.deltaTime * 4.0f);

        // Throttle adds the gap between input-scaled tireSpinThreashold and current speed.
        // Pressing the pedal while slow therefore raises acceleration before the speed changes.
        acceleration += Mathf.Max((Mathf.Abs(car.input.y) * car.tireSpinThreashold) - forwardVelocity, 0);

        targetPitch = idlePitch + Mathf.Max(forwardVelocity * velocityPitchContribution, 0);

        if (acceleration > 0)
        {
            // With maxPitch 1.5 and a curve value of 1, this adds 0.5 to the pitch.
            targetPitch += pitchOverAcceleration.Evaluate(Mathf.Clamp(acceleration / maxAcceleration, 0, 1)) * (maxPitch - 1);
        }

        // Below 0.1 throttle, the pitch drops straight to idle whatever the speed.
        if (Mathf.Abs(car.input.y) < 0.1f)
        {
            targetPitch = idlePitch;
        }
    }

    void GetCurrentTag()
    {
        List<string> tags = new();
        List<int> votes = new();

        for (int i = 0; i < car.wheels.Length; ++i)
        {
            string tag = car.wheels[i].suspention.contactTag;

            if (tags.Contains(tag))
            {
                int index = tags.IndexOf(tag);
                votes[index] += 1;
            }

            else
            {
                tags.Add(tag);
                votes.Add(1);
            }
        }

        int maxIndex = -1;
        for (int i = 0; i < votes.Count; ++i)
        {
            // The strict comparison keeps the earlier tag on a tie. With no wheels, currentTag is
            // left unchanged.
            if (maxIndex < 0 || votes[maxIndex] < votes[i])
            {
                maxIndex = i;
            }
        }

        if (maxIndex >= 0)
        {
            currentTag = tags[maxIndex];
        }
    }

    void SetTireSound()
    {
        string prev = currentTag;
        GetCurrentTag();

        // Clips are swapped and both sources replayed only when the winning surface changes.
        if (currentTag == prev)
        {
            return;
        }
        
        // Any other tag uses the default clips, and Bridge keeps the default slide clip.
        if (currentTag == "offRoad")
        {
            tire.audio.clip = tireClipSnow;
            slide.audio.clip = slideClipSnow;
        }

        else if (currentTag == "Ice")
        {
            tire.audio.clip = tireClipIce;
            slide.audio.clip = slideClipIce;
        }

        else if (currentTag == "Bridge")
        {
            tire.audio.clip = tireClipWood;
            slide.audio.clip = slideClip;
        }

        else
        {
            tire.audio.clip = tireClip;
            slide.audio.clip = slideClip;
        }

        tire.audio.Play();
        slide.audio.Play();
    }

    SFX newSFX(AudioClip clip, float startingVolume, bool hasEQ)
    {
        SFX sfx = new();
        GameObject obj = new GameObject("AudioSource");
        // Each sound gets its own child object placed at this object's position.
        obj.transform.SetParent(transform, false);
        sfx.audio = SetupAudioSource(obj, clip, startingVolume);

        if (hasEQ)
        {
            sfx.eq = obj.AddComponent<SEF_Equalizer>();
        }

        return sfx;
    }

    AudioSource SetupAudioSource(GameObject g, AudioClip clip, float startingVolume)
    {
        AudioSource source = g.AddComponent<AudioSource>();
        // Needs an "SFX" group in the pause system's master mixer; the first match is used.
        source.outputAudioMixerGroup = PauseSystem.pauseSystem.masterMix.FindMatchingGroups("SFX")[0];
        source.velocityUpdateMode = AudioVelocityUpdateMode.Fixed;
        source.clip = clip;
        source.volume = startingVolume;
        source.spatialBlend = 1.0f;
        source.loop = true;
        source.dopplerLevel = 0.0f;
        source.time = Random.Range(0.0f, clip.length);
        source.Play();
        source.minDistance = 5.0f;
        source.rolloffMode = AudioRolloffMode.Linear;
        source.maxDistance = 30;

        return source;
    }
}
