using UnityEngine;

public class SnowStuck : MonoBehaviour
{
    [SerializeField]
    private float forceScale = 100f;
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// Needs other to have a rigidbody. The Lerp factor clamps at 1: forceScale 100 at 0.02 s gives
    /// 2, so velocity stops outright.
    /// </summary>
    void OnTriggerStay(Collider other){
        Rigidbody rb = other.attachedRigidbody;
        Vector3 dir = transform.position - other.transform.position;
        float scale = Mathf.Max(0.5f, Vector3.Dot(rb.linearVelocity, dir));
        rb.linearVelocity = Vector3.Lerp(rb.linearVelocity, Vector3.zero, Time.deltaTime * forceScale * scale);
        rb.angularVelocity = Vector3.Lerp(rb.angularVelocity, Vector3.zero, Time.deltaTime * forceScale);
    }
}
