/*
 * Samples a Spline into three parallel arrays of positions, tangents and up vectors. One method
 * uses a fixed count of evenly spaced parameter values; the other derives its steps from a
 * distance interval over the spline's world-space length. Both walk t from 0 toward 1, call
 * SplineUtility.Evaluate at each t and append the converted results to three lists of equal
 * length. On rejected input or a failed evaluation, all outputs become null and false is returned.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;

public static class SplineUtil
{
    /// <summary>
    /// 在给定的 Spline 上均匀采样 N 个点，返回每个点的坐标（Vector3[]）。
    /// </summary>
    /// <param name="spline">样条曲线对象（Spline）。</param>
    /// <param name="n">采样点数（至少为1）。</param>
    /// <param name="positions">输出：采样得到的点坐标数组。</param>
    /// <param name="tangents">输出：采样得到的切线数组。</param>
    /// <param name="upVectors">输出：采样得到的上方向数组。</param>
    /// <returns>true 表示成功，false 表示失败。</returns>
    public static bool SampleSplineUniform(Spline spline, int n, out Vector3[] positions, out Vector3[] tangents, out Vector3[] upVectors)
    {
        if (n < 1)
        {
            positions = null;
            tangents = null;
            upVectors = null;
            return false;
        }

        List<Vector3> posList = new List<Vector3>();
        List<Vector3> tangentList = new List<Vector3>();
        List<Vector3> upList = new List<Vector3>();

        // Samples sit at t = i/(n-1), so the first is at 0 and the last at 1; for n = 5, step is
        // 0.25 and t runs 0, 0.25, 0.5, 0.75, 1. When n is 1 the division gives infinity, but the
        // loop stops after the single sample at t = 0.
        float step = 1f / (n - 1);
        float t = 0f;
        while (posList.Count < n)
        {
            // Clamping to 1 keeps float drift in the summed steps from pushing the last sample
            // past the end. A failed evaluation discards every sample gathered so far.
            if (!SplineUtility.Evaluate(spline, math.min(t, 1f), out float3 pos, out float3 tangent, out float3 upVector))
            {
                positions = null;
                tangents = null;
                upVectors = null;
                return false;
            }

            Vector3 position = new Vector3(pos.x, pos.y, pos.z);
            Vector3 tangentvector = new Vector3(tangent.x, tangent.y, tangent.z);
            Vector3 upvector = new Vector3(upVector.x, upVector.y, upVector.z);

            posList.Add(position);
            tangentList.Add(tangentvector);
            upList.Add(upvector);

            t += step;
        }

        positions = posList.ToArray();
        tangents = tangentList.ToArray();
        upVectors = upList.ToArray();

        return true;
    }


    /// <summary>
    /// 在Spline均匀采样。
    /// 可以在给定的Spline上均匀的采样。<para/>
    /// 特别说明：根据间隔和spline总长度的比值，最后一个采样点与倒数第二个采样点之间的间隔可能会被多或少。<para/>
    /// </summary>
    /// <param name="spline">Spline对象</param>
    /// <param name="containerTransform">Spline组件的Transform</param>
    /// <param name="interval">采样的间隔。意味着positions中任意两个点之间的距离都应该等于或相近于参考值。</param>
    /// <param name="positions">输出的坐标数组</param>
    /// <param name="tangents">输出的切线数组</param>
    /// <param name="upVectors">输出的上方向数组</param>
    /// <returns>是否采样成功</returns>
    public static bool SampleSplineInterval(Spline spline, Transform containerTransform, float interval, out Vector3[] positions, out Vector3[] tangents, out Vector3[] upVectors)
    {
        Matrix4x4 matrix4X4 = Matrix4x4.TRS(containerTransform.position, containerTransform.rotation, containerTransform.lossyScale);
        // Length is measured through the container's position, rotation and lossy scale, so
        // interval is a world-space distance, while Evaluate below gets no matrix and returns
        // points in the spline's own space.
        float length = SplineUtility.CalculateLength(spline, matrix4X4);

        if (interval <= 0 || interval > length)
        {
            positions = null;
            tangents = null;
            upVectors = null;
            return false;
        }

        List<Vector3> posList = new List<Vector3>();
        List<Vector3> tangentList = new List<Vector3>();
        List<Vector3> upList = new List<Vector3>();

        float step = interval / length;
        float t = 0f;
        while (t <= 1f)
        {
            if (!SplineUtility.Evaluate(spline, t, out float3 pos, out float3 tangent, out float3 upVector))
            {
                positions = null;
                tangents = null;
                upVectors = null;
                return false;
            }

            Vector3 position = new Vector3(pos.x, pos.y, pos.z);
            Vector3 tangentvector = new Vector3(tangent.x, tangent.y, tangent.z);
            Vector3 upvector = new Vector3(upVector.x, upVector.y, upVector.z);

            posList.Add(position);
            tangentList.Add(tangentvector);
            upList.Add(upvector);

            // When the next step would overshoot 1, t is pulled back so the increment lands on
            // exactly 1, giving a final sample at the end with a shorter gap. For length 10 and
            // interval 3, t goes 0, 0.3, 0.6, 0.9, then 0.7 + 0.3 = 1, and the next step to 1.3
            // ends the loop; the 0.999 bound keeps this from repeating once t is 1.
            if(t < 0.999f && t + step > 1){
                t = 1 - step;
            }
            t += step;
        }

        positions = posList.ToArray();
        tangents = tangentList.ToArray();
        upVectors = upList.ToArray();

        return true;
    }
}
