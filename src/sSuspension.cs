/*
 * A raycast spring for one wheel. Each physics step it casts from above the wheel down to the
 * wheel point; if ground lies in between, it pushes the car's Rigidbody up at the wheel by
 * compression times spring minus damping. It also sinks the wheel on "offRoad" ground and exposes
 * contactTag, the contact position, offset and a friction scale derived from compression.
 */
using UnityEngine;

public class sSuspension : MonoBehaviour
{
    private Rigidbody rb;
    
    private Vector3 homePosition;
    private Vector3 sinkPosition;

    public float spring;
    public float dampen;
    public float offset;
    public Vector3 position;
    public string contactTag;

    public float frictionScale = 1f;

    public float maxCompression = 0.75f;

    public float snowSink = 0.05f;
    public float height;
    void Awake(){
        height = transform.localPosition.y;
    }
    void Start(){
        rb = FindRootParent(transform).GetComponentInChildren<Rigidbody>();
        homePosition = transform.localPosition;
        // The sink position is snowSink along the wheel's local up from home.
        sinkPosition = homePosition + transform.localRotation * Vector3.up * snowSink;
    }

    private void FixedUpdate(){
        // height is reapplied every step, so changing it moves the wheel's rest position.
        homePosition.y = height;
        sinkPosition = homePosition + transform.localRotation * Vector3.up * snowSink;
        DoSuspention();
    }

    void DoSuspention(){
        // Example: at local y -0.5 the ray starts 0.75 above the wheel along the body's up and
        // ends at the wheel point.
        Vector3 origin = transform.position - transform.localPosition.y * rb.transform.up * 1.5f;
        Vector3 dir = transform.position - origin;

        RaycastHit hit;
        // The Car and Players layers and all triggers are excluded.
        if(Physics.Raycast(origin, dir, out hit, dir.magnitude, ~LayerMask.GetMask(new string[] {"Car", "Players"}), QueryTriggerInteraction.Ignore)){
            contactTag = hit.transform.tag;
            position = hit.point;
            Debug.DrawRay( origin, dir, Color.green);

            transform.localPosition = homePosition;
            if(contactTag == "offRoad"){
                transform.localPosition = sinkPosition;
            }

            float upwardVelocity = Vector3.Dot(transform.up, rb.GetPointVelocity(transform.position));

            // Distance from the wheel point back to the hit, meaning how far the ground reaches
            // past the wheel.
            offset = Vector3.Distance(transform.position, hit.point);

            float force = offset * spring - (dampen * upwardVelocity);
            
            // A negative force is clamped to zero, so the spring never pulls the car down.
            rb.AddForceAtPosition(Mathf.Max(force, 0) * transform.up * Time.fixedDeltaTime, transform.position);
        }else{
            Debug.DrawRay( origin, dir, Color.white);
            offset = 0;
            position = transform.position;
        }

        frictionScale = offset / maxCompression;

        float unclampedScale = frictionScale;

        frictionScale = Mathf.Clamp(frictionScale, 0f, 1f);

        // Compression beyond maxCompression adds only a tenth of the excess: with maxCompression
        // 0.75 and offset 0.9, the scale 1.2 becomes 1.02.
        if(unclampedScale > 1f)
        {
            frictionScale += (unclampedScale - frictionScale) * 0.1f;
        }
    }

    /// <summary>
    /// Walks up to the topmost parent; the Rigidbody is then taken from that root or any of its
    /// children.
    /// </summary>
    Transform FindRootParent(Transform child){
        if(child.parent){
            return FindRootParent(child.parent);
        }else{
            return child;
        }
    }
}
