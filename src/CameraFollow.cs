using UnityEngine;

public class CameraFollow : MonoBehaviour
{
    public GameObject target;
    public float followSpeed = 2;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // LookAt only measures the aim. The turn is then eased, faster with a higher followSpeed.
        Quaternion from = transform.rotation;
        transform.LookAt(target.transform);
        Quaternion to = transform.rotation;
        transform.rotation = Quaternion.Slerp(from, to, Time.deltaTime * followSpeed);
    }
}
