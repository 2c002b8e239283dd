/*
 * Swaps between a night set and a day set of objects when a brightness value from the day-night
 * cycle crosses threashold. The shutdown ending forces full brightness. The dark flag records
 * which set applies, so objects change only on a crossing.
 */
using UnityEngine;

public class DaylightSensor : MonoBehaviour
{
    public GameObject[] nightTime;
    public GameObject[] dayTime;
    public float threashold;

    private sDayNightCycle cycle;
    private bool dark = true;  // assume its dark time to start

    private void Start()
    {
        cycle = FindAnyObjectByType<sDayNightCycle>();

        // Brightness peaks at 1 when cycle.time is 0.5 and falls to 0 at 0 and 1; time 0.25 gives
        // 0.5. Storing dark as true when above the threshold means the first Update normally sees
        // a crossing and applies a set.
        dark = (1f - Mathf.Abs((cycle.time * 2f) - 1f)) > threashold;

        if (EndingManager.instance && EndingManager.instance.currentEnding == EndingManager.Ending.shutdown)
            dark = true;
    }
    private void Update()
    {
        var timeOfDay = 1f - Mathf.Abs((cycle.time * 2f) - 1f);

        if (EndingManager.instance && EndingManager.instance.currentEnding == EndingManager.Ending.shutdown)
            timeOfDay = 1f;

        // At exactly the threshold neither branch runs, so the current set stays.
        if (timeOfDay < threashold && !dark)
        {
            dark = true;

            foreach (var obj in nightTime)
            {
                obj.SetActive(true);
            }

            foreach (var obj in dayTime)
            {
                obj.SetActive(false);
            }
        }

        if (timeOfDay > threashold && dark)
        {
            dark = false;

            foreach (var obj in nightTime)
            {
                obj.SetActive(false);
            }

            foreach (var obj in dayTime)
            {
                obj.SetActive(true);
            }
        }
    }
}
