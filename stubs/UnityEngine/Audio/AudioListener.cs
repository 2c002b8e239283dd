// Stand-in for Unity's AudioListener (UnityEngine audio module): keeps values; the host plays the audio thread.
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>The ears of the scene: an enable switch and the global volume and pause.</summary>
    public class AudioListener : Behaviour
    {
        public static float volume = 1f;
        public static bool pause;

        internal static void ResetStatics()
        {
            volume = 1f;
            pause = false;
        }

        /// <summary>Host side, as the audio thread would: passes a buffer of interleaved samples through the
        /// OnAudioFilterRead of each enabled behaviour on the object, in component order.</summary>
        public static void FilterRead(GameObject obj, float[] data, int channels)
        {
            foreach (var b in obj.GetComponents<MonoBehaviour>().Where(b => b.isActiveAndEnabled))
                b.GetType().GetMethod("OnAudioFilterRead", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    ?.Invoke(b, new object[] { data, channels });
        }
    }
}
