using System.Linq;
using UnityEngine;

/// <summary>
/// At start, disables every Light found in the scene except those under the car.
/// </summary>
public class DisableLights : MonoBehaviour
{
    sCarController car;
    // Start is called before the first frame update
    void Start()
    {
        car = FindObjectOfType<sCarController>();
        Light[] lights = FindObjectsOfType<Light>();
        Light[] carLights = car.GetComponentsInChildren<Light>();

        for (int i = 0; i < lights.Length; i++)
        {
            if (!carLights.Contains(lights[i]))
                lights[i].enabled = false;
        }
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
