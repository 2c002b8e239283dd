// Small working replacement for Unity's Splines package: the component holding a Spline, evaluated in world space.
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    /// <summary>A component holding one Spline in its transform's local space.</summary>
    public class SplineContainer : MonoBehaviour
    {
        [SerializeField] Spline m_Spline = new Spline();

        public Spline Spline
        {
            get => m_Spline;
            set => m_Spline = value;
        }

        public float3 EvaluatePosition(float t)
        {
            m_Spline.Evaluate(t, out float3 p, out _, out _);
            return transform.TransformPoint(p);
        }
    }
}
