/*
 * Plays suspension squeaks from the largest wheel suspension offset each physics step. A rise past
 * the threshold plays a random squeakIn clip, and a drop past it plays a random squeakOut clip.
 * Volume scales with how far the offset moved.
 */
using UnityEngine;

public class sSuspensionSFX : MonoBehaviour
{
    [SerializeField] private float threashold = 0.01f;
    [SerializeField] private float maxVelocity = 0.2f;

    [SerializeField] AudioClip[] squeakIn;
    [SerializeField] AudioClip[] squeakOut;

    AudioSource source;
    sCarController car;

    float previousOffset;

    // Start is called before the first frame update
    void Start()
    {
        // Needs at least one squeakIn clip and an "SFX" group in the master mixer.
        source = SetupAudioSource(gameObject, squeakIn[0], 1.0f);

        car = GetComponentInParent<sCarController>();
    }

    void FixedUpdate()
    {
        float offset = 0;
        // offset starts at 0, so when every wheel's offset is negative the result is 0.
        for (int i = 0; i < car.wheels.Length; ++i)
        {
            if (offset < car.wheels[i].suspention.offset)
            {
                offset = car.wheels[i].suspention.offset;
            }
        }

        // The change per physics step, not per second.
        float offsetChange = offset - previousOffset;
        previousOffset = offset;

        // With maxVelocity 0.2, a change of 0.1 gives volume 0.5, and 0.2 or more gives 1.
        float volume = Mathf.Clamp01(Mathf.Abs(offsetChange) / maxVelocity);
        
        if (offsetChange > threashold)
        {
            source.PlayOneShot(squeakIn[Random.Range(0, squeakIn.Length)], volume);
        }

        if (offsetChange < -threashold)
        {
            source.PlayOneShot(squeakOut[Random.Range(0, squeakOut.Length)], volume);
        }
    }

    AudioSource SetupAudioSource(GameObject g, AudioClip clip, float startingVolume)
    {
        AudioSource source = g.AddComponent<AudioSource>();
        source.outputAudioMixerGroup = PauseSystem.pauseSystem.masterMix.FindMatchingGroups("SFX")[0];
        source.clip = clip;
        source.volume = startingVolume;
        source.spatialBlend = 1.0f;
        source.loop = false;
        source.dopplerLevel = 0.0f;
        source.time = Random.Range(0.0f, clip.length);
        source.Play();
        source.minDistance = 5.0f;
        source.spread = 360;

        return source;
    }
}
