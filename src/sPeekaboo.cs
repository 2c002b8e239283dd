/*
 * Eases hider toward the hide or peek pose each frame, depending on whether the hide point lies in
 * front of the seeker or behind it.
 */
using UnityEngine;

public class sPeekaboo : MonoBehaviour
{
    public Transform hider;
    public Transform seeker;

    public Transform hide;
    public Transform peek;

    public float peekSpeed = 1;
    public float hideSpeed = 4;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 directionToTarget = (hide.position - seeker.position).normalized;
        Vector3 forwardDirection = -seeker.forward;

        // Dot with the seeker's backward vector. A negative value means the hide point is in front
        // of the seeker, which peeks; for example, a seeker facing it directly gives -1.
        float dotProduct = Vector3.Dot(directionToTarget, forwardDirection);
        if (dotProduct < 0)
        {
            Peek();
        } else {
            Hide();
        }
    }

    /// <summary>
    /// The blend factor is frame time times speed, so the approach is frame-rate dependent. With
    /// the defaults, hiding moves 4 times as fast as peeking.
    /// </summary>
    void Hide() {
        hider.rotation = Quaternion.Slerp(hider.rotation, hide.rotation, Time.deltaTime * hideSpeed);
        hider.position = Vector3.Lerp(hider.position, hide.position, Time.deltaTime * hideSpeed);
    }

    void Peek() {
        hider.rotation = Quaternion.Slerp(hider.rotation, peek.rotation, Time.deltaTime * peekSpeed);
        hider.position = Vector3.Lerp(hider.position, peek.position, Time.deltaTime * peekSpeed);
    }
}
