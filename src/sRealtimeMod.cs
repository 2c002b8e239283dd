/*
 * Each frame, sets the day-night cycle's time to the fraction of the local day that has passed,
 * unless a cheat check with 4 has toggled it off.
 */
using UnityEngine;

public class sRealtimeMod : MonoBehaviour
{
    bool working = true;

    sDayNightCycle sky;

    void Start()
    {
        sky = FindFirstObjectByType<sDayNightCycle>();
    }

    void Update()

    {
        if(sCheatManager.HasCheat(4, true))
        {
            working = !working;
        }

        if(working == false)
        {
            return;
        }

        System.DateTime now = System.DateTime.Now;
        System.DateTime midnight = new System.DateTime(now.Year,now.Month, now.Day, 0, 0, 0, now.Kind);
        System.TimeSpan span = now - midnight;
        double secondsPassed = span.TotalSeconds;

        // Seconds since local midnight divided by 86400; e.g. 18:00 gives 64800 / 86400 = 0.75.
        sky.time = (float)secondsPassed/86400;
    }
}
