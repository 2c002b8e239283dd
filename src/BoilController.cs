using UnityEngine;

/// <summary>
/// The water in a pot. fill (0 to 1) raises the surface from depth below its placed height up to
/// it; intensity (0 to 1) sets how hard the bubbles in its children boil.
/// </summary>
public class BoilController : MonoBehaviour
{
    public float fill;
    public float intensity;
    public float depth = 0.2f;
    public float maxBubbleRate = 30f;

    Vector3 fullPosition;
    ParticleSystem bubbles;

    void Start()
    {
        fullPosition = transform.localPosition;
        bubbles = GetComponentInChildren<ParticleSystem>();
    }

    void Update()
    {
        transform.localPosition = fullPosition + Vector3.down * depth * (1f - fill);
        var emission = bubbles.emission;
        emission.rateOverTime = intensity * maxBubbleRate;
    }
}
