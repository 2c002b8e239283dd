/*
 * Sways a LineRenderer wire along the object's right axis with a travelling sine wave whose speed
 * and size follow the global weather intensity. Start copies the original points once, and each
 * frame rebuilds every point from that copy, so offsets never accumulate.
 */
using System.Linq;
using UnityEngine;

public class PowerlineWobble : MonoBehaviour
{
    LineRenderer lr;
    Vector3[] startingPositions;
    Vector3[] positions;
    public AnimationCurve wireCurve;
    float t;
    float speed = 10f;
    float amplitude = 0.2f;
    private Transform _myTransform;

    // Start is called before the first frame update
    void Start()
    {
        lr = GetComponent<LineRenderer>();
        positions = new Vector3[lr.positionCount];
        lr.GetPositions(positions);
        startingPositions = positions.ToArray();

        _myTransform = transform;
    }

    private void Update()
    {
        WobbleLine();
    }

    void WobbleLine()
    {
        t += Time.deltaTime * speed * sWeatherSystem.instance.intensity;
        float pos = _myTransform.position.x;
        Vector3 axis = _myTransform.right;
        for (int i = 0; i < positions.Length; i++)
        {
            // Where the curve reads 1 the point stays still; with curve 0.5 and intensity 1 the
            // peak offset is 0.1. The wire needs at least two points.
            float pathProgress = 1f - wireCurve.Evaluate((float)i / (positions.Length - 1));
            float pathAmplitude = amplitude * pathProgress * sWeatherSystem.instance.intensity;
            // The i/4 term makes neighbouring points lag, and the x position offsets the phase
            // between separate wires.
            float offset = Mathf.Sin(t + i/4f + pos) * pathAmplitude;
            positions[i] = startingPositions[i] + axis * offset;
        }
        lr.SetPositions(positions);
    }
}
