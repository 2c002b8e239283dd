/*
 * Plays an impact sound when this object collides, scaled by the collision speed. The AudioSource
 * is added on the first collision rather than in Start. Pitch and volume both rise with relative
 * speed up to maxVelocity.
 */
using UnityEngine;

public class ImpactSFX : MonoBehaviour
{
    public AudioClip[] impactSounds;
    public float minVelocity;
    public float maxVelocity;
    public bool playSoundOnStart;

    AudioSource source;


    public void Start()
    {


    }

    void OnCollisionEnter(Collision collision)
    {

        if (!enabled)
            return;

        // Builds the source on the first collision. This needs at least one clip in impactSounds.
        if (!source)
        {
            source = SetupAudioSource(gameObject, impactSounds[0], 1);
        }

        float velocity = collision.relativeVelocity.magnitude;

        if (velocity > minVelocity)
        {
            // With maxVelocity 10 and a speed of 5, pitch is 0.9 + 0.5 × 0.3 = 1.05 and volume is
            // 0.5. At or above maxVelocity, pitch is 1.2 and volume is 1.
            source.pitch = 0.9f + Mathf.Clamp01(velocity / maxVelocity) * 0.3f;
            if (source.gameObject.activeInHierarchy)
                source.PlayOneShot(impactSounds[UnityEngine.Random.Range(0, impactSounds.Length)], Mathf.Clamp01(velocity / maxVelocity));
        }
    }


    AudioSource SetupAudioSource(GameObject g, AudioClip clip, float startingVolume)
    {
        AudioSource source = g.AddComponent<AudioSource>();

        // Sends output to the first group matching "SFX" in the pause system's master mixer.
        source.outputAudioMixerGroup = PauseSystem.pauseSystem.masterMix.FindMatchingGroups("SFX")[0];
        source.clip = clip;
        source.volume = startingVolume;
        source.spatialBlend = 1;
        source.loop = false;
        source.dopplerLevel = 0;
        if (playSoundOnStart)
            source.Play();
        source.minDistance = 5;
        source.spread = 0;
        source.priority = 200;

        return source;
    }
}
