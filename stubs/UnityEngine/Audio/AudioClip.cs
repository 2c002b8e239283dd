// Stand-in for Unity's AudioClip (UnityEngine audio module): a length and format, no samples.
namespace UnityEngine
{
    /// <summary>A sound's length and format; the host makes blank ones with Create.</summary>
    public sealed class AudioClip : Object
    {
        int sampleCount;
        int channelCount;
        int sampleRate;

        AudioClip() { }

        public int samples => sampleCount;
        public int channels => channelCount;
        public int frequency => sampleRate;
        public float length => sampleRate > 0 ? (float)sampleCount / sampleRate : 0f;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, sampleCount = lengthSamples, channelCount = channels, sampleRate = frequency };

        public bool LoadAudioData() => true;
    }
}
