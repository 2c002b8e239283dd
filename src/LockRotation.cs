/*
 * Resets the object to its starting world rotation every frame, cancelling rotation inherited from
 * parents.
 */
using UnityEngine;

public class LockRotation : MonoBehaviour
{
    private Quaternion rotation;

    private void Start()
    {
        rotation = transform.rotation;
    }

    private void Update()
    {
        transform.rotation = rotation;
    }
}
