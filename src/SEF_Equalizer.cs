using UnityEngine;

/// <summary>
/// Sound effect filter: a three-band equalizer. The audio is split at lowFrequency and
/// highFrequency by one-pole low-passes and each band is scaled by its gain.
/// </summary>
public class SEF_Equalizer : MonoBehaviour
{
    public float lowGain = 1f;
    public float midGain = 1f;
    public float highGain = 1f;
    [Space]
    public float lowFrequency = 400f;
    public float highFrequency = 4000f;

    private int SAMPLE_RATE = 48000;

    float[] lowState = new float[8];
    float[] highState = new float[8];

    private void OnAudioFilterRead(float[] data, int channels)
    {
        float aLow = 1f - Mathf.Exp(-2f * Mathf.PI * lowFrequency / SAMPLE_RATE);
        float aHigh = 1f - Mathf.Exp(-2f * Mathf.PI * highFrequency / SAMPLE_RATE);

        // Data is interleaved by channel. The bands add back up to the input at gains of 1.
        for (int i = 0; i < data.Length; i++)
        {
            int c = i % channels;
            lowState[c] += aLow * (data[i] - lowState[c]);
            highState[c] += aHigh * (data[i] - highState[c]);

            float low = lowState[c];
            float mid = highState[c] - lowState[c];
            float high = data[i] - highState[c];
            data[i] = low * lowGain + mid * midGain + high * highGain;
        }
    }
}
