using UnityEngine;

public class Follow : MonoBehaviour
{
    public Transform target;
    public float speed;
    Vector3 offset;

    public bool fixedY = true;
    // Start is called before the first frame update
    void Start()
    {
        // The offset is taken from the starting placement and kept for the whole time.
        offset = transform.position - target.transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        // Height is saved before the move and restored when fixedY is set.
        var y = transform.position.y;

        // Lerp clamps t at 1, so a large speed or frame time snaps straight onto the target.
        transform.position = Vector3.Lerp(transform.position, target.transform.position + offset, Time.deltaTime * speed);

        if(fixedY)
        {

            transform.position = new Vector3(
                transform.position.x,
                y,
                transform.position.z
                );
        }
    }
}
