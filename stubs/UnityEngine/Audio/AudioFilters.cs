// Stand-in for Unity's audio filter components (UnityEngine audio module): keep values.
namespace UnityEngine
{
    /// <summary>Low-pass filter settings.</summary>
    public class AudioLowPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
        public float lowpassResonanceQ = 1f;
    }

    /// <summary>High-pass filter settings.</summary>
    public class AudioHighPassFilter : Behaviour
    {
        public float cutoffFrequency = 5000f;
    }

    /// <summary>Distortion filter settings.</summary>
    public class AudioDistortionFilter : Behaviour
    {
        public float distortionLevel = 0.5f;
    }
}
