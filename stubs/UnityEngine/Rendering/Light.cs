// Stand-in for Unity's Light and ReflectionProbe (UnityEngine rendering): keep values, light nothing.
namespace UnityEngine
{
    public enum ReflectionProbeClearFlags { Skybox = 1, SolidColor = 2 }

    /// <summary>Keeps a light's brightness and shadow strength.</summary>
    public class Light : Behaviour
    {
        public float intensity = 1f;
        public float shadowStrength = 1f;
    }

    /// <summary>Keeps a probe's background settings and counts its renders.</summary>
    public class ReflectionProbe : Behaviour
    {
        int renders;
        public ReflectionProbeClearFlags clearFlags = ReflectionProbeClearFlags.Skybox;
        public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);

        /// <summary>Returns the number of renders asked so far, as a render id.</summary>
        public int RenderProbe() => ++renders;
    }
}
