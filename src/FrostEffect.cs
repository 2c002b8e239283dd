using UnityEngine;

/// <summary>
/// Frost over the HUD screen: intensity (0 to 1) is passed to the screen material as
/// "_FrostIntensity".
/// </summary>
public class FrostEffect : MonoBehaviour
{
    public float intensity;
    public Renderer screen;

    void Update()
    {
        screen.material.SetFloat("_FrostIntensity", intensity);
    }
}
