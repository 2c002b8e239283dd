/*
 * Seeks a voice clip to the sample for a lowercase letter, starting playback if needed.
 */
using UnityEngine;

public class LetterToSpeech
{
    public static void ReadLetters(AudioSource source, char letter)
    {
        const float recordedLetters = 4;
        string letters = $"abcdefghijklmnopqrstuvwxyz";
        int index = -1;

        for(int i = 0; i < letters.Length; i++)
        {
            if (letters[i] == letter) 
            { 
                index = i; break; 
            }
        }

        if (index == -1)
        {
            return;
        }

        // Letters sit half a second apart, so 'c' (index 2) seeks to 1.0 s; characters outside a
        // to z, including capitals, returned above without sound.
        float time = (1.0f / recordedLetters) * index * 2; //2 as they were recorded half speed

        if (!source.isPlaying) source.Play();
        source.time = time;
    }
}
