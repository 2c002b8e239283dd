/*
 * On its first Update, makes every child AudioSource fully 2D, then removes itself.
 */
using UnityEngine;

public class SetAudio2D : MonoBehaviour
{

    void Update()
    {
        AudioSource[] audioSources = this.GetComponentsInChildren<AudioSource>();
        foreach(AudioSource audio in audioSources)
        {
            audio.spatialBlend = 0f;
        }

        Destroy(this);
    }
}
