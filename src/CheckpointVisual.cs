using UnityEngine;

public class CheckpointVisual : MonoBehaviour
{
    public float restingSpinVelocity;
    public float spinVelocity = 360;
    public float hitSpinForce = 360;
    Transform icon;
    // Start is called before the first frame update
    void Start()
    {
        icon = transform.GetChild(0);
    }

    // Update is called once per frame
    void Update()
    {
        // Lerp with deltaTime eases the spin back toward restingSpinVelocity after each hit adds
        // hitSpinForce.
        spinVelocity = Mathf.Lerp(spinVelocity, restingSpinVelocity, Time.deltaTime);
        icon.Rotate(-Vector3.up, spinVelocity * Time.deltaTime);
    }
    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.layer == LayerMask.NameToLayer("Car"))
        {
            spinVelocity += hitSpinForce;
        }
    }
}
