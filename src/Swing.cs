/*
 * Simulates a hanging object as a pendulum. follower is the bob's offset, kept at most length 1,
 * pulled down by spring and kicked by changes in the pivot's own motion. Each physics step rotates
 * this transform so its up axis points away from the bob, and keeps the first child's heading
 * matched to the parent. It also plays a squeak on a jolt or when the bob passes straight down.
 */
using UnityEngine;

public class Swing : MonoBehaviour
{
    private Vector3 follower;
    private Vector3 velocity;
    private Vector3 pPosition;
    private Vector3 pVelocity;
    public float spring;
    public float dampen;
    AudioSource source;
    public GameObject visual;
    public bool clamp;
    bool canSqueak = true;

    // Start is called before the first frame update
    void Start()
    {
        follower = Vector3.zero;
        pPosition = transform.position;
        source = GetComponent<AudioSource>();
    }

    private void FixedUpdate()
    {
        // A change in the pivot's motion pushes the bob the opposite way, scaled by 2.
        Vector3 deltaPosition = transform.position - pPosition;
        pPosition = transform.position;
        Vector3 deltaVelocity = deltaPosition - pVelocity;
        pVelocity = deltaPosition;
        velocity += spring * Time.fixedDeltaTime * Vector3.down;
        velocity += -deltaVelocity * 2f;


        // Past full length, the velocity component along the rope is removed, and the clamp below
        // pulls the bob back to length 1.
        if(follower.magnitude > 1f)
        {
            velocity -= Vector3.Project(velocity, -follower.normalized);
        }



        follower = Vector3.ClampMagnitude(follower, 1f);
        
        // Applied every physics step; a value under 1 lets the swing settle.
        velocity *= dampen;
        follower += velocity * Time.fixedDeltaTime;
        
        Vector3 followerPos = -follower;
        Quaternion rot = Quaternion.FromToRotation(transform.parent.up, followerPos.normalized);
        
        transform.rotation = rot;
        
        // Sets the yaw of the parent's forward around its up axis, measured from world forward.
        transform.GetChild(0).localEulerAngles = Vector3.up * Vector3.SignedAngle(Vector3.forward, transform.parent.forward, transform.parent.up);



        // Horizontal length of the offset; near zero means the bob hangs straight down.
        float angle = new Vector2(follower.x,follower.z).magnitude;
        if(angle < 0.01f || deltaVelocity.magnitude > 0.2f)
        {
            if(canSqueak == true)
            {
                canSqueak = false;
                // For example, a speed of 1.5 gives a factor of 0.5, pitch 1.1 and half volume.
                float velocityFactor = Mathf.Clamp01(velocity.magnitude/3f);
                if(source)
                {
                    source.pitch = 1f + velocityFactor*0.2f;
                    if(!source.isPlaying)
                    {
                        source.PlayOneShot(source.clip, velocityFactor);
                    }
                }
            }
        }
        // Re-arms only when the bob is off vertical and no jolt is happening, so one event plays
        // one squeak.
        if(angle >= 0.01f && deltaVelocity.magnitude < 0.2f)
        {
            canSqueak = true;
        }

        if(visual!=null)
            visual.transform.position = follower+transform.position;
    }

    private Vector3 GetDirectionWithinLimit(Vector3 initialDirection, Vector3 targetDirection, float maxAngle)
	{
		float angle = Vector3.Angle(initialDirection, targetDirection);
		// For example, directions 60 degrees apart with maxAngle 15 give t = 0.25, a 15 degree
		// turn. Within maxAngle, t exceeds 1 and Slerp clamps it, returning the target.
		float t = maxAngle/angle;
		return Vector3.Slerp(initialDirection, targetDirection, t);
	}
}
