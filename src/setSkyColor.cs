/*
 * Each frame, matches the attached camera's background color to the current fog color, if a Camera
 * is present.
 */
using UnityEngine;

public class setSkyColor : MonoBehaviour
{
    private Camera cam;
    private ReflectionProbe probe;
    
    private void Start()
    {
        cam = GetComponent<Camera>();
    }

    private void Update()
    {
        if (cam) 
        {
            cam.backgroundColor = RenderSettings.fogColor;
        }
    }
}
