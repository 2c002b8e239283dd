/*
 * Dims a light linearly with distance to its target, which is the player when one is found. With
 * maxDistance 10, a distance of 4 gives 0.6 of the starting intensity, and 10 or more turns it
 * off.
 */
using UnityEngine;

public class LightByDistance : MonoBehaviour
{
    Light lightSource;
    public Transform target;
    private float startingIntensity;

    public float maxDistance;

    // Start is called before the first frame update
    void Start()
    {
        lightSource = GetComponent<Light>();
        startingIntensity = lightSource.intensity;

        sCharacterInteraction player = FindObjectOfType<sCharacterInteraction>();
        if (player != null)
        {
            target = player.transform; 
        }

    }

    // Update is called once per frame
    void Update()
    {
        float distance = Vector3.Distance(transform.position, target.position);
        lightSource.intensity = (1 - Mathf.Clamp01(distance/maxDistance)) * startingIntensity;
    }
}
