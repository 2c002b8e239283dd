using UnityEngine;

/// <summary>
/// The outdoor ambient sound on this object's AudioSource: its placed volume scaled by volume (0 to
/// 1), and by insideVolume while playerInside is active.
/// </summary>
public class sAmbiance : MonoBehaviour
{
    public float volume = 1f;
    public GameObject playerInside;
    public float insideVolume = 0.3f;

    AudioSource source;
    float baseVolume;

    void Start()
    {
        source = GetComponent<AudioSource>();
        baseVolume = source.volume;
    }

    void Update()
    {
        source.volume = baseVolume * volume * (playerInside.activeInHierarchy ? insideVolume : 1f);
    }
}
