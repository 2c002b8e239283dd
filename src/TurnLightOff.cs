/*
 * Sets this object's Light intensity to zero every LateUpdate once the ending is shutdown, after
 * ordinary Update code has run.
 */
using UnityEngine;

public class TurnLightOff : MonoBehaviour
{
    private Light targetLight;
    private void Start()
    {
        targetLight = GetComponent<Light>();
    }
    private void LateUpdate()
    {
        if (EndingManager.instance.currentEnding == EndingManager.Ending.shutdown)
        {
            targetLight.intensity = 0f;
        }
    }
}
