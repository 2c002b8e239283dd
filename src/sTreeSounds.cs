/*
 * Plays an ambient tree sound from a random start point. It is disabled beyond 80 units from
 * target, and its volume follows the weather intensity.
 */
using Unity.VisualScripting;
using UnityEngine;
using static UnityEngine.UI.Image;

public class sTreeSounds : MonoBehaviour
{
    AudioSource source;
    public Transform target;


    void Start()
    {
        source = GetComponent<AudioSource>();

        source.time = Random.Range(0, source.clip.length);

    }

    void FixedUpdate()
    {
        if (Vector3.Distance(target.position, transform.position) > 80f)
            source.enabled = false;
        else
            source.enabled = true;


        // Intensity 0 gives volume 0.5, 0.4 gives 0.7, and 1 gives 1.
        source.volume = 0.5f + sWeatherSystem.instance.intensity * 0.5f;
    }
}
