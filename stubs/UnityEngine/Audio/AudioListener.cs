// Stand-in for Unity's AudioListener (UnityEngine audio module): keeps values.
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
    }
}
