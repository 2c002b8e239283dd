/*
 * Jitters this object around its starting local position with Perlin noise, scaled per axis by
 * direction and amplitude.
 */
using UnityEngine;

public class TrainShake : MonoBehaviour
{
    private Vector3 startingLocalPosition;

    public float amplitude;
    public float frequency;
    public Vector3 direction;

    private Vector3 rand;

    private void Start()
    {
        startingLocalPosition = transform.localPosition;
        // Random per-axis offsets into the noise keep the three axes, and separate instances, from
        // moving in step.
        rand = Random.insideUnitSphere * 10;
    }
    private void Update()
    {
        // The noise is roughly 0 to 1, so each axis moves only toward the positive side of
        // direction.
        var x = Mathf.PerlinNoise1D((Time.time * frequency) + rand.x) * amplitude * direction.x;
        var y = Mathf.PerlinNoise1D((Time.time * frequency) + rand.y) * amplitude * direction.y;
        var z = Mathf.PerlinNoise1D((Time.time * frequency) + rand.z) * amplitude * direction.z;
        transform.localPosition = startingLocalPosition + (Vector3.right * x) + (Vector3.up * y) + (Vector3.forward * z);
    }
}
