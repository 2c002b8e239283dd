/*
 * Spins this object about its own up axis by frequency degrees each second.
 */
using UnityEngine;

public class LightOscillate : MonoBehaviour
{
    public float frequency;

    private void Start()
    {

    }
    private void Update()
    {
        transform.Rotate(Vector3.up, Time.deltaTime * frequency);
    }
}
