/*
 * Each frame, sets the Light to baseIntensity plus intensityVariation times 1D Perlin noise
 * sampled at time × flickerSpeed. The light is dark until the first Update.
 */
using UnityEngine;

public class LightFlicker : MonoBehaviour
{
    public float baseIntensity = 1;
    public float intensityVariation = 0.5f;
    public float flickerSpeed = 1;
    Light pointLight;

    void Start()
    {
        pointLight = GetComponent<Light>();
        pointLight.intensity = 0;
    }

    void Update()
    {
        float l = Mathf.PerlinNoise1D(Time.time * flickerSpeed);
        pointLight.intensity = baseIntensity + intensityVariation * l;
    }
}
