using UnityEngine;

/// <summary>
/// Snaps the car model's world rotation to whole steps of step degrees on each axis, for the
/// low-fi look; the model lags the turn it would have by less than one step.
/// </summary>
public class RotationRounding : MonoBehaviour
{
    public float step = 5f;

    Quaternion placedRotation;

    void Start()
    {
        placedRotation = transform.localRotation;
    }

    void LateUpdate()
    {
        Vector3 e = (transform.parent.rotation * placedRotation).eulerAngles;
        transform.rotation = Quaternion.Euler(Mathf.Round(e.x / step) * step, Mathf.Round(e.y / step) * step, Mathf.Round(e.z / step) * step);
    }
}
