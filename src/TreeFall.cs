/*
 * Sets up a knocked-over tree when added: an optional hinge about hingeAxis, impact sounds, a
 * trimmed set of capsule colliders, and a spatial audio source that plays the start-of-fall clip.
 * While selfRightingTorque is positive, FixedUpdate twists the body back toward upright, using the
 * Rigidbody found in Start.
 */
using UnityEngine;
using UnityEngine.Audio;

public class TreeFall : MonoBehaviour
{
    public float selfRightingTorque = 1;
    public Vector3 hingeAxis = Vector3.right;

    private Rigidbody rb;

    public bool hasHinge;

    public AudioClip startFall;
    public AudioClip endFall;
    public AudioMixerGroup group;
    private AudioSource source;

    private void Start()
    {
        rb = GetComponent<Rigidbody>();

        // hinge

        if (hasHinge)
        {
            var joint = gameObject.AddComponent<HingeJoint>();

            joint.axis = hingeAxis;
            // The anchor at local zero makes the hinge turn about the object's origin.
            joint.anchor = Vector3.zero;
        }

        // impact sound 

        var impactSFX = gameObject.AddComponent<ImpactSFX>();

        impactSFX.impactSounds = new AudioClip[] { endFall, startFall };
        impactSFX.minVelocity = 0.1f;
        impactSFX.maxVelocity = 50f;

        // this is all a hack to get around the fact that
        // the capsule collider and the wind zone require
        // different lowest y coords

        var colliders = GetComponents<CapsuleCollider>();
        CapsuleCollider lowestCollider = null;
        // Picks the capsule whose center is lowest; ties keep the earlier one.
        for (int i = 0; i < colliders.Length; i++)
        {
            if (lowestCollider == null || colliders[i].center.y < lowestCollider.center.y)
            {
                lowestCollider = colliders[i];
            }
        }

        // The lowest capsule is shrunk first; with more than one it is then destroyed, so only a
        // lone capsule keeps the shrunken radius.
        lowestCollider.radius = 0.01f;

        if (colliders.Length > 1)
        {
            Destroy(lowestCollider);
        }

        // start fall sound

        AddAudioSource();

        source.PlayOneShot(startFall, 1f);
    }

    private void FixedUpdate()
    {
        // lock to forward - with weights

        if (selfRightingTorque <= 0)
        {
            return;
        }

        // Torque is this angle in degrees times the cross product, whose length is the sine of the
        // angle: a 30 degree tilt with torque 1 gives 0.5 times 30, or 15.
        var dif = Vector3.Angle(transform.up, Vector3.up);  // amount to correct by
        if (dif > 0.001)
        {

            var rightAxis = Vector3.Cross(transform.up, Vector3.up);  // direction to correct to
            rb.AddTorque(rightAxis * dif * selfRightingTorque);  // apply torque
        }
    }
    private void AddAudioSource()
    {
        source = gameObject.AddComponent<AudioSource>();

        source.loop = false;
        source.volume = 1f;
        source.pitch = 1f;
        source.spatialBlend = 1f;
        source.rolloffMode = AudioRolloffMode.Logarithmic;
        // Fully 3D sound with logarithmic rolloff between 10 and 500 units.
        source.minDistance = 10;
        source.maxDistance = 500;
        source.outputAudioMixerGroup = group;
    }
}
