// Stand-in for URP's Volume (UnityEngine.Rendering): keeps its weight.
namespace UnityEngine.Rendering
{
    /// <summary>A post-processing volume; only its blend weight is kept.</summary>
    public class Volume : Behaviour
    {
        public float weight = 1f;
    }
}
