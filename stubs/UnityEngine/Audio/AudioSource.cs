// Stand-in for Unity's AudioSource (UnityEngine audio module): keeps values, tracks play time.
using UnityEngine.Audio;

namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }
    public enum AudioVelocityUpdateMode { Auto, Fixed, Dynamic }

    /// <summary>Plays nothing; keeps its settings and knows whether, and how far, its clip is playing.</summary>
    public class AudioSource : Behaviour
    {
        AudioClip clipValue;
        float timeValue;
        bool playing;
        public float volume = 1f;
        public float pitch = 1f;
        public bool loop;
        public bool playOnAwake = true;
        public float spatialBlend;
        public float spread;
        public int priority = 128;
        public float dopplerLevel = 1f;
        public float minDistance = 1f;
        public float maxDistance = 500f;
        public AudioRolloffMode rolloffMode = AudioRolloffMode.Logarithmic;
        public AudioVelocityUpdateMode velocityUpdateMode = AudioVelocityUpdateMode.Auto;
        public AudioMixerGroup outputAudioMixerGroup;

        /// <summary>Setting another clip stops playback and rewinds, as Unity does.</summary>
        public AudioClip clip
        {
            get => clipValue;
            set
            {
                if (value == clipValue) return;
                clipValue = value;
                playing = false;
                timeValue = 0f;
            }
        }

        public float time
        {
            get => timeValue;
            set => timeValue = clipValue == null ? 0f : Mathf.Clamp(value, 0f, clipValue.length);
        }

        public bool isPlaying => playing;

        /// <summary>Starts from time; as in Unity, a source already playing restarts from the beginning.</summary>
        public void Play()
        {
            if (clipValue == null) return;
            if (playing || timeValue >= clipValue.length) timeValue = 0f;
            playing = true;
        }

        public void Stop()
        {
            playing = false;
            timeValue = 0f;
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);
        public void PlayOneShot(AudioClip clip, float volumeScale) => lastOneShot = clip;

        /// <summary>Stand-in only, for the host to read: the clip the last PlayOneShot was given.</summary>
        public AudioClip lastOneShot;

        /// <summary>A clone starts silent; like Unity on enable, a playOnAwake source with a clip starts playing.</summary>
        internal override void OnStandInAdded()
        {
            playing = false;
            timeValue = 0f;
            if (playOnAwake && clipValue != null && enabled && gameObject.activeInHierarchy) Play();
        }

        /// <summary>Advances every playing source by dt times its pitch; called by the loop each frame.</summary>
        internal static void StepAll(float dt)
        {
            foreach (var s in AllLive<AudioSource>())
            {
                if (!s.playing || !s.isActiveAndEnabled) continue;
                if (s.clipValue == null) { s.playing = false; continue; }
                float length = s.clipValue.length;
                s.timeValue += dt * Mathf.Abs(s.pitch);
                if (s.timeValue < length) continue;
                if (s.loop && length > 0f) s.timeValue %= length;
                else s.Stop();
            }
        }
    }
}
