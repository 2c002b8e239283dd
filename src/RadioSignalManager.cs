/*
 * Sets each radio channel's signal every frame from the car's distance to that channel's activator
 * object. When the car comes within signalDistance, it forces the radio on and tunes it to that
 * channel, saving the earlier channel and frequency. When the car leaves, it tunes back. Signal
 * values are written into the RadioChannel assets, which sRadioSystem reads when it mixes music
 * and static.
 */
using UnityEngine;

public class RadioSignalManager : MonoBehaviour
{
    sRadioSystem radio;
    public GameObject[] signalActivators;
    public float lowSignal = 0.1f;
    [Space]
    public Transform[] deadZones;
    [Space]
    public float signalDistance = 150;
    public float maxSignal = 0.5f;

    float radioPreviousFrequency = 99.1f;
    /// <summary>
    /// Holds one flag per channel, set while the car is within that channel's range. The radio
    /// state is saved once on entry and restored once on exit.
    /// </summary>
    bool[] hasChangedChannels;
    sCarController car;

    bool radioWasOn;
    int radioPreviousChannel;

    bool inDeadZone;

    void Start()
    {
        radio = FindFirstObjectByType<sRadioSystem>();
        car = FindFirstObjectByType<sCarController>();

        // The scene must contain an sRadioSystem and an sCarController. signalActivators must have
        // an entry for every channel index.
        hasChangedChannels = new bool[radio.channels.Count];

        for (int i = 0; i < radio.channels.Count; i++)
        {
            radio.channels[i].signal = lowSignal;
            hasChangedChannels[i] = false;
        }
    }

    void Update()
    {
        if (EndingManager.instance.currentEnding == EndingManager.Ending.shutdown)
        {
            for (int i = 0; i < radio.channels.Count; i++)
            {
                radio.channels[i].signal = 0;
            }
            return;
        }

        // Computed once per frame, before any station is checked.
        inDeadZone = InDeadZone();


        for (int i = 0; i < radio.channels.Count; i++)
        {
            CheckStation(i);
        }
    }

    bool InDeadZone()
    {

        for (int i = 0; i < deadZones.Length; i++)
        {
            // Only active dead zones count. Being within signalDistance of any one puts every
            // station out of range.
            if (deadZones[i].transform.gameObject.activeInHierarchy)
                if (Vector3.Distance(car.transform.position, deadZones[i].position) < signalDistance)
                    return true;
        }

        return false;
    }


    void CheckStation(int index)
    {
        RadioChannel channel = radio.channels[index];
        // signalActivators is indexed in parallel with radio.channels.
        GameObject target = signalActivators[index];

        if (target == null)
        {
            channel.signal = lowSignal;
            return;
        }

        if (target.activeSelf)
        {
            channel.signal = 1;
            return;
        }


        // While car.GuyActive is set, stations are never forced and stay at lowSignal.
        if (car.GuyActive)
        {
            channel.signal = lowSignal;
            return;
        }

        float dist = Vector3.Distance(car.transform.position, target.transform.position);

        // Doubling the range distance makes the range test below fail.
        if (inDeadZone)
            dist = signalDistance * 2;

        if (dist < signalDistance)
        {
            // On the first in-range frame, plays the error sound and saves the radio state.
            // radioPreviousChannel is a single field shared by all channels.
            if (!hasChangedChannels[index])
            {
                hasChangedChannels[index] = true;
                radio.headlights.PlaySound(radio.headlights.errorSound, 0.5f);

                radioWasOn = radio.isEnabled;
                radioPreviousChannel = radio.currentChannelIndex;
                radioPreviousFrequency = radio.frequency;
            }

            // forcedRadio makes sRadioSystem reject user tuning and power input.
            radio.forcedRadio = true;

            if (radio.gameObject.activeSelf)
                if (!radio.isEnabled)
                    radio.ToggleRadio();

            radio.SetFrequency(index, radioPreviousFrequency);
            // With lowSignal 0.1, maxSignal 0.5, signalDistance 150 and a distance of 75, the
            // factor is 0.5, so the signal is Lerp(0.2, 0.5, 0.5) = 0.35.
            channel.signal = Mathf.Lerp(lowSignal + 0.1f, maxSignal, 1 - Mathf.Clamp01(dist / signalDistance));
            return;
        }

        // On the first frame out of range, tunes back to the saved channel. An index of -1 keeps
        // the current frequency.
        if (hasChangedChannels[index])
        {
            radio.headlights.PlaySound(radio.headlights.errorSound, 0.5f);
            radio.SetFrequency(radioPreviousChannel, radioPreviousFrequency);
        }

        channel.signal = lowSignal;
        hasChangedChannels[index] = false;
    }

}
