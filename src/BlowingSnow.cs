/*
 * Scales a particle system's emission with the global weather intensity. Start records the
 * constant rate set on the particle system, and each frame the intensity is mapped through
 * intensityCurve, clamped to 0–1 and multiplied by that rate, with emission switched off at zero.
 */
using UnityEngine;

public class BlowingSnow : MonoBehaviour
{
    public AnimationCurve intensityCurve;

    ParticleSystem particles;
    ParticleSystem.EmissionModule emissionModule;
    ParticleSystem.MainModule mainModule;
    int emissionRate;
    void Start()
    {
        particles = GetComponent<ParticleSystem>();

        emissionModule = particles.emission;
        mainModule = particles.main;
        emissionRate = (int)emissionModule.rateOverTime.constant;
    }
    void Update()
    {
        float intensity = Mathf.Clamp01(intensityCurve.Evaluate(sWeatherSystem.instance.intensity));

        if (intensity > 0)
        {
            emissionModule.rateOverTime = intensity * emissionRate;
            emissionModule.enabled = true;
        }
        else
        {
            emissionModule.enabled = false;
        }
    }

}
