/*
 * Registers an extra radio channel and its signal activator with the scene's radio, then either
 * turns the radio off or tunes it to a default channel.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class sAddRadioChannel : MonoBehaviour
{
    sRadioSystem radio;
    RadioSignalManager signals;
    public RadioChannel channel;
    public GameObject signalActivator;
    public int defaultChannel;

    // Start is called before the first frame update
    IEnumerator Start()
    {

        radio = FindFirstObjectByType<sRadioSystem>();
        signals = FindFirstObjectByType<RadioSignalManager>();

        yield return null;

        if(signals == null)
        {
            yield break;
        }

        radio.channels.Add(channel);
        // The activator array is copied into a list, extended by one and written back.
        List<GameObject> newSingals = new List<GameObject>();
        for (int i = 0; i < signals.signalActivators.Length; i++)
        {
            newSingals.Add(signals.signalActivators[i]);
        }

        newSingals.Add(signalActivator);
        signals.signalActivators = newSingals.ToArray();

        // A negative defaultChannel turns the radio off and skips tuning.
        if(defaultChannel < 0)
        {
            if (radio.isEnabled)
            {
                radio.ToggleRadio();
            }
            yield break;
        }

        yield return null;
        // When mirrored, channel 1 is used and the power state is left alone; otherwise the radio
        // is switched on before tuning.
        if (MirrorMode.mirrored)
        {
            defaultChannel = 1;
        }
        else if (!radio.isEnabled)
        {
            radio.ToggleRadio();
        }
        radio.currentChannelIndex = defaultChannel;
        radio.frequency = radio.channels[defaultChannel].frequency;

    }
}
