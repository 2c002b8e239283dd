/*
 * An asset describing one radio station: its frequency, its current signal level, and its clips.
 * GetRandomizedClone builds the playable list that the radio systems store in queue.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "Radio Channel", menuName = "ScriptableObjects/NewRadioChannel", order = 1)]
public class RadioChannel : ScriptableObject
{
    public float frequency = 99.9f;
    public float signal = 1;

    [SerializeField] AudioClip[] tracks;
    public AudioClip[] queue;
    public List<AudioClip> externalTracks;

    public AudioClip[] GetRandomizedClone()
    {
        // A non-empty externalTracks list replaces tracks completely. The clips keep their given
        // order.
        var clips = tracks.ToList();

        if (externalTracks != null && externalTracks.Count > 0)
        {
            clips.Clear();
            clips.AddRange(externalTracks);
        }

        // Walks backward so that removing a null entry does not shift an unvisited index.
        for (int i = clips.Count - 1; i >= 0; i--)
        {
            if (clips[i] == null)
                clips.RemoveAt(i);
        }

        return clips.ToArray();
    }
}
