using UnityEngine;

/*Sets the main car body to be the root parent of any spring attached to it (like for bumpers),
 * this is necessary because of how the broken pieces are parented in the hierarchy. The script checks
 * to see if there is a car in the parents hierarchy.*/
public class SetSpringConnection : MonoBehaviour
{
    public SpringJoint[] joints;
    public SpringJoint joint;

    sCarController car;
    // Start is called before the first frame update
    void Start()
    {
        // The search starts at the root, so a car anywhere in the hierarchy counts. Without one,
        // this component stays disabled and Update never runs.
        car = GetParentInHierarchy(transform).GetComponentInChildren<sCarController>();

        if(car == null)
        {
            enabled = false;
            return;
        }

        joint = GetComponent<SpringJoint>();

        // Only unset connections are filled; joints already connected keep their body.
        if (joint && joint.connectedBody == null)
        {
            joint.connectedBody = car.rb;

            var rb = GetComponent<Rigidbody>();

            if(rb)
            {
                rb.centerOfMass = new Vector3(0, -0.1f, 0);
            }
        }

        for (int i = 0; i < joints.Length; i++)
        {
            if (joints[i].connectedBody == null)
                joints[i].connectedBody = car.rb;
        }

    }

    Transform GetParentInHierarchy(Transform t)
    {
        if (t.parent)
            return GetParentInHierarchy(t.parent);

        return t;
    }


    // Update is called once per frame
    void Update()
    {
        // Once the joint is gone, the piece is dropped when it is more than 3 units from its
        // parent. It is destroyed 2 seconds later, and this component is removed at once so the
        // check stops.
        if(joint == null)
        {
            if(transform.localPosition.magnitude > 3)
            {
                transform.parent = null;

                Destroy(gameObject, 2);
                Destroy(this);
            }
        }

        // The reference point is half the car's up vector below its origin. When the piece falls
        // below that plane, the joint is destroyed and the piece breaks off.
        Vector3 dirToBumper = transform.position - (car.transform.position - car.transform.up / 2);

        if(Vector3.Dot(car.transform.up, dirToBumper.normalized) < 0)
        {
            Destroy(joint);
        }
    }
}
