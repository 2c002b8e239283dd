using UnityEngine;

/// <summary>
/// Sound effect filter: a one-pole low-pass at cutoffFrequency on the audio passing this object.
/// </summary>
public class SEF_lowpass : MonoBehaviour
{
    public float cutoffFrequency = 5000f;

    private int SAMPLE_RATE = 48000;

    float[] last = new float[8];

    private void OnAudioFilterRead(float[] data, int channels)
    {
        // Each sample moves the output this fraction of the way toward the input.
        float a = 1f - Mathf.Exp(-2f * Mathf.PI * cutoffFrequency / SAMPLE_RATE);

        // Data is interleaved by channel.
        for (int i = 0; i < data.Length; i++)
        {
            int c = i % channels;
            last[c] += a * (data[i] - last[c]);
            data[i] = last[c];
        }
    }
}
