/*
 * Lowers the resolution of the audio passing through this object. Unity calls OnAudioFilterRead on
 * the audio thread with interleaved samples. The code quantizes each left/right pair to fewer
 * levels, then repeats it across several frames so the sound seems to have a lower sample rate.
 */
using UnityEngine;

public class Bitcrusher : MonoBehaviour
{
    public bool filter = true;

    private int SAMPLE_RATE = 48000;

    public int BitDepth = 4;
    public int BitRate = 2048;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnAudioFilterRead(float[] data, int channels)
    {
        if (BitRate > SAMPLE_RATE)
            BitRate = SAMPLE_RATE;

        if (BitRate < 1)
            BitRate = 1;

        if (BitDepth < 1)
            BitDepth = 1;

        // With BitDepth 4, sampleAmount is 15. A sample is shifted from [-1,1] to [0,2], scaled to
        // [0,30], rounded and mapped back, so the output moves in steps of 1/15.
        int sampleAmount = (int)Mathf.Pow(2, BitDepth);
        sampleAmount -= 1;

        // This is integer division. The default 2048 gives 48000/2048 = 23, so each quantized pair
        // is written over 23 frames before the next input pair is read.
        int sampleReduction = SAMPLE_RATE / BitRate;

        for (int i = 0; i < data.Length;)
        {

            float
       leftChannel = Mathf.Round((data[i] + 1f) * sampleAmount) / sampleAmount - 1;

            float
           rightChannel = Mathf.Round((data[i+1] + 1f) * sampleAmount) / sampleAmount - 1;

            for (int j = 0; j < sampleReduction*2 && i < data.Length; i += 2, j += 2)
            {
               
                data[i] = leftChannel;
                data[i + 1] = rightChannel;
            }
        }
    }
}
