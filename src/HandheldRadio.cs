/*
 * Each button press plays the radio's sound and advances a static channel through 0–7, wrapping
 * back to 0. Because the field is static, every radio shares one channel.
 */
using UnityEngine;

public class HandheldRadio : MonoBehaviour
{
    public static int channel;

    void Awake()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }

    void PlaySound()
    {
        GetComponent<AudioSource>().Play();
    }

    void ButtonPressed(sItemManager inventory)
    {
        PlaySound();
        channel = (channel + 1) % 8;
    }
}
