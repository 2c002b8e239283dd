/*
 * Hides the object once it has shrunk below a fraction of its starting scale, leaving a final
 * burst from each child particle system.
 */
using UnityEngine;

public class ShrinkDestroy : MonoBehaviour
{
    Vector3 startingScale;
    public float threashold;

    void Start()
    {
        startingScale = transform.localScale;
    }

    // Update is called once per frame
    void Update()
    {
        // Compares vector lengths; with threashold 0.5 and a (1,1,1) start, it triggers once a
        // uniform scale drops below 0.5.
        if(transform.localScale.magnitude / startingScale.magnitude < threashold)
        {
            ParticleSystem[] particles = GetComponentsInChildren<ParticleSystem>();
            for (int i = 0; i < particles.Length; i++)
            {
                // Unparented so the burst survives the deactivation below; each one is destroyed a
                // second later.
                particles[i].transform.parent = null;
                particles[i].Emit(2000);
                Destroy(particles[i].gameObject, 1f);
            }

            gameObject.SetActive(false);
        }
    }
}
