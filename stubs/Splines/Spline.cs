// Small working replacement for Unity's Splines package: knots and a spline of cubic Bezier curves between them.
using System;
using System.Collections.Generic;
using Unity.Mathematics;

namespace UnityEngine.Splines
{
    /// <summary>How a knot's tangents are set when it is added: given as is, zero, or smoothed from its neighbours.</summary>
    public enum TangentMode
    {
        AutoSmooth,
        Linear,
        Broken
    }

    /// <summary>A spline knot: position, tangents relative to the knot (in its rotated frame) and rotation.</summary>
    [Serializable]
    public struct BezierKnot
    {
        public float3 Position;
        public float3 TangentIn;
        public float3 TangentOut;
        public quaternion Rotation;

        public BezierKnot(float3 position) : this(position, default, default, quaternion.identity) { }

        public BezierKnot(float3 position, float3 tangentIn, float3 tangentOut) : this(position, tangentIn, tangentOut, quaternion.identity) { }

        public BezierKnot(float3 position, float3 tangentIn, float3 tangentOut, quaternion rotation)
        {
            Position = position;
            TangentIn = tangentIn;
            TangentOut = tangentOut;
            Rotation = rotation;
        }
    }

    /// <summary>
    /// An ordered list of knots joined by cubic Bezier curves (closing back to the first knot when Closed).
    /// Normalised t runs over the whole spline by arc length.
    /// </summary>
    [Serializable]
    public class Spline
    {
        const int SamplesPerCurve = 64;

        List<BezierKnot> m_Knots = new List<BezierKnot>();
        List<TangentMode> m_Modes = new List<TangentMode>();
        bool m_Closed;
        float[][] m_ArcTables;

        public Spline() { }

        public int Count => m_Knots.Count;

        public bool Closed
        {
            get => m_Closed;
            set { m_Closed = value; Changed(); }
        }

        public BezierKnot this[int index]
        {
            get => m_Knots[index];
            set { m_Knots[index] = value; m_Modes[index] = TangentMode.Broken; Changed(); }
        }

        public void Add(BezierKnot knot, TangentMode mode = TangentMode.Broken)
        {
            m_Knots.Add(knot);
            m_Modes.Add(mode);
            Changed();
        }

        public void Add(float3 position, TangentMode mode = TangentMode.AutoSmooth) => Add(new BezierKnot(position), mode);

        internal int CurveCount => m_Knots.Count < 2 ? 0 : m_Closed ? m_Knots.Count : m_Knots.Count - 1;

        void Changed()
        {
            m_ArcTables = null;
            for (int i = 0; i < m_Knots.Count; i++)
            {
                if (m_Modes[i] == TangentMode.Broken) continue;
                BezierKnot k = m_Knots[i];
                if (m_Modes[i] == TangentMode.Linear)
                {
                    k.TangentIn = default;
                    k.TangentOut = default;
                }
                else
                {
                    // Catmull-Rom tangents expressed as Bezier handles, in the knot's rotated frame.
                    Vector3 p = k.Position;
                    Vector3 prev = i > 0 ? (Vector3)m_Knots[i - 1].Position : m_Closed && m_Knots.Count > 2 ? m_Knots[m_Knots.Count - 1].Position : p;
                    Vector3 next = i < m_Knots.Count - 1 ? (Vector3)m_Knots[i + 1].Position : m_Closed && m_Knots.Count > 2 ? m_Knots[0].Position : p;
                    Vector3 handle = Quaternion.Inverse(Rot(k)) * ((next - prev) / 6f);
                    k.TangentOut = handle;
                    k.TangentIn = -handle;
                }
                m_Knots[i] = k;
            }
        }

        static Quaternion Rot(BezierKnot k)
        {
            Quaternion q = k.Rotation;
            return q.x == 0f && q.y == 0f && q.z == 0f && q.w == 0f ? Quaternion.identity : q;
        }

        /// <summary>The four Bezier control points of curve i, in the spline's space.</summary>
        internal void ControlPoints(int curve, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3)
        {
            BezierKnot a = m_Knots[curve], b = m_Knots[(curve + 1) % m_Knots.Count];
            p0 = a.Position;
            p1 = p0 + Rot(a) * a.TangentOut;
            p3 = b.Position;
            p2 = p3 + Rot(b) * b.TangentIn;
        }

        internal Vector3 UpAt(int curve, float t)
        {
            Vector3 u0 = Rot(m_Knots[curve]) * Vector3.up;
            Vector3 u1 = Rot(m_Knots[(curve + 1) % m_Knots.Count]) * Vector3.up;
            return Vector3.Slerp(u0, u1, t);
        }

        /// <summary>Per curve, cumulative lengths at SamplesPerCurve+1 evenly spaced curve parameters.</summary>
        float[][] ArcTables()
        {
            if (m_ArcTables != null) return m_ArcTables;
            int n = CurveCount;
            var tables = new float[n][];
            for (int c = 0; c < n; c++)
            {
                ControlPoints(c, out Vector3 p0, out Vector3 p1, out Vector3 p2, out Vector3 p3);
                tables[c] = SplineUtility.ArcTable(p0, p1, p2, p3, SamplesPerCurve);
            }
            m_ArcTables = tables;
            return tables;
        }

        /// <summary>Maps normalised spline t (by arc length) to a curve index and that curve's own parameter.</summary>
        internal void SplineToCurveT(float t, out int curve, out float curveT)
        {
            float[][] tables = ArcTables();
            int n = tables.Length;
            float total = 0f;
            foreach (float[] table in tables) total += table[SamplesPerCurve];
            t = Mathf.Clamp01(t);
            if (total <= 0f)
            {
                float scaled = t * n;
                curve = Math.Min((int)scaled, n - 1);
                curveT = scaled - curve;
                return;
            }
            float target = t * total;
            curve = 0;
            while (curve < n - 1 && target > tables[curve][SamplesPerCurve])
            {
                target -= tables[curve][SamplesPerCurve];
                curve++;
            }
            float[] arc = tables[curve];
            if (arc[SamplesPerCurve] <= 0f) { curveT = 0f; return; }
            int i = 1;
            while (i < SamplesPerCurve && arc[i] < target) i++;
            float seg = arc[i] - arc[i - 1];
            float f = seg > 0f ? Mathf.Clamp01((target - arc[i - 1]) / seg) : 0f;
            curveT = (i - 1 + f) / SamplesPerCurve;
        }
    }
}
