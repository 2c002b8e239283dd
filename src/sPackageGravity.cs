/*
 * Holds a loose package on the car by pulling its rigidbody toward a target, either its parent or
 * a package right below it, with a force taken from forceCurve by distance. The package breaks
 * when it drifts over 30 units from the target or hits something off the car layer away from its
 * parent. Kill spawns break effects and tells MailManager.
 */
using UnityEngine;

public class sPackageGravity : MonoBehaviour
{
    public AnimationCurve forceCurve;
    private Rigidbody rb;

    public float downForce = 10f;

    Vector3 startingLocalPosition;

    public GameObject breakParticles;

    public Transform target;
    Transform originalParent;

    private bool dead;
    public bool locked;

    public AudioClip breakSound;
    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        startingLocalPosition = transform.localPosition;
        // Destroy takes effect after this frame, so the rest of Awake still runs; dead makes
        // collisions ignored meanwhile.
        if (GetParentRecursive(transform).gameObject.layer != LayerMask.NameToLayer("Car")) {
            Destroy(this);
            dead = true;
        }

        target = transform.parent;
        // Replaces the target with a Package-tagged Car-layer body hit by a ray within 1 unit
        // below.
        GetBodyBelow();
        originalParent = transform.parent;
    }


    private void Update()
    {
        // Locking drops the physics body and this component, leaving the package fixed to its
        // parent.
        if (locked) {
            Destroy(rb);
            Destroy(this);
            return;
        }

        // Without a rigidbody there is nothing to pull, so the component removes itself.
        if (rb == null) {
            Destroy(this);
            return;
        }

        float distance = (transform.localPosition - startingLocalPosition).magnitude;

        if (transform.parent != null)
        {
            if (target == null) {
                target = transform.parent;
            }
            Vector3 dir = (target.position - transform.position);
            float evaluated = forceCurve.Evaluate(dir.magnitude) * 3f;

            if (locked) {
                rb.rotation = transform.parent.rotation;
            }
            else {
                // The force is curve(distance) * 3 * downForce times the frame time, applied at
                // the package's centre toward the target.
                rb.AddForceAtPosition(dir.normalized * evaluated * downForce * Time.deltaTime, transform.position);
            }

            if (dir.magnitude > 30f) {
                dead = true;
                Kill();
            }

        }
    }

    /// <summary>
    /// Pulls the body back onto a 0.05-unit radius around its rest point in parent space; at 0.2
    /// away, it is moved to 0.05 away in the same direction.
    /// </summary>
    void Lock() {

        Vector3 restPosition = transform.parent.TransformPoint(startingLocalPosition);
        Vector3 diff = rb.position - restPosition;
        if(diff.magnitude > 0.05f) {
            Vector3 positionOnCircle = restPosition + diff.normalized * 0.05f;

            rb.position = positionOnCircle;
        }
    }

    private void OnCollisionStay(Collision collision) {
        if (dead) return;

        if (collision.gameObject.layer != LayerMask.NameToLayer("Car")) {
            // Hits within 1.5 units of the parent do not break the package.
            if(transform.parent && Vector3.Distance(transform.position, transform.parent.position) < 1.5f) {
                return;
            }

            // The last child of its parent breaks after 1.01 s and the others after 0.1 s;
            // detaching it and setting dead make only one Kill get scheduled.
            if (transform.parent.childCount == 1) {
                Invoke(nameof(Kill), 1.01f);
            }
            else {
                Invoke(nameof(Kill), 0.1f);
            }
            transform.parent = null;
            dead = true;
        }
    }

    void Kill() {
        // The break prefab needs an AudioSource, and its pitch is set at random between 0.8 and
        // 1.1.
        AudioSource particles = Instantiate(breakParticles, transform.position, transform.rotation).GetComponent<AudioSource>();
        particles.pitch = Random.Range(0.8f, 1.1f);

        if (breakSound) {
            particles.clip = breakSound;
            particles.Play();
        }

        if (MailManager.instance) {
            MailManager.EnableByName("package");
        }
        transform.parent = null;
        Destroy(gameObject);
    }

    void GetBodyBelow() {
        if (Physics.Raycast(transform.position, -transform.up, out RaycastHit hit, 1f, LayerMask.GetMask("Car")) && hit.transform.CompareTag("Package"))
        {
            target = hit.transform;
        }
    }

    /// <summary>
    /// Walks up the parents and returns the root transform.
    /// </summary>
    Transform GetParentRecursive(Transform t) { 
        if (t.parent == null) {
            return t;
        }
        return GetParentRecursive(t.parent);
    }
}
