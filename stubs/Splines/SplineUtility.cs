// Small working replacement for Unity's Splines package: evaluation and length of a Spline.
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    /// <summary>Evaluates splines: position, tangent (derivative of the curve) and up vector at normalised t.</summary>
    public static class SplineUtility
    {
        const int LengthSamplesPerCurve = 64;

        /// <summary>Position, tangent and up vector at normalised t in the spline's space; false for an empty spline.</summary>
        public static bool Evaluate(this Spline spline, float t, out float3 position, out float3 tangent, out float3 upVector)
        {
            if (spline == null || spline.Count < 1)
            {
                position = default;
                tangent = default;
                upVector = default;
                return false;
            }
            if (spline.CurveCount == 0)
            {
                BezierKnot k = spline[0];
                position = k.Position;
                tangent = default;
                upVector = (Quaternion)k.Rotation * Vector3.up;
                return true;
            }
            spline.SplineToCurveT(t, out int curve, out float ct);
            spline.ControlPoints(curve, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3);
            Vector3 tan = BezierTangent(p0, p1, p2, p3, ct);
            Vector3 up = spline.UpAt(curve, ct);
            Vector3 dir = tan.normalized;
            if (dir != Vector3.zero)
            {
                Vector3 ortho = (up - dir * Vector3.Dot(up, dir)).normalized;
                if (ortho != Vector3.zero) up = ortho;
            }
            position = BezierPoint(p0, p1, p2, p3, ct);
            tangent = tan;
            upVector = up;
            return true;
        }

        /// <summary>Length of the spline after transforming it by the given matrix (e.g. the container's local-to-world).</summary>
        public static float CalculateLength(Spline spline, Matrix4x4 transform)
        {
            float total = 0f;
            for (int c = 0; c < spline.CurveCount; c++)
            {
                spline.ControlPoints(c, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3);
                float[] arc = ArcTable(transform.MultiplyPoint3x4(p0), transform.MultiplyPoint3x4(p1),
                    transform.MultiplyPoint3x4(p2), transform.MultiplyPoint3x4(p3), LengthSamplesPerCurve);
                total += arc[LengthSamplesPerCurve];
            }
            return total;
        }

        internal static Vector3 BezierPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float u = 1f - t;
            return u * u * u * p0 + 3f * u * u * t * p1 + 3f * u * t * t * p2 + t * t * t * p3;
        }

        internal static Vector3 BezierTangent(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            float u = 1f - t;
            return 3f * u * u * (p1 - p0) + 6f * u * t * (p2 - p1) + 3f * t * t * (p3 - p2);
        }

        /// <summary>Cumulative chord lengths at samples+1 evenly spaced parameters of one cubic Bezier curve.</summary>
        internal static float[] ArcTable(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, int samples)
        {
            var table = new float[samples + 1];
            Vector3 prev = p0;
            for (int i = 1; i <= samples; i++)
            {
                Vector3 p = BezierPoint(p0, p1, p2, p3, (float)i / samples);
                table[i] = table[i - 1] + Vector3.Distance(prev, p);
                prev = p;
            }
            return table;
        }
    }
}
