/*
 * Leans this object's up from its parent's up toward world up by at most maxAngle degrees, and the
 * curve, sampled at how much of that limit is used, blends it back toward the parent.
 */
using UnityEngine;

public class RotationDampening : MonoBehaviour
{
    public float maxAngle = 10;
    public AnimationCurve curve;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 goal = GetDirectionWithinLimit(transform.parent.up, Vector3.up, maxAngle);

        float alpha = Vector3.Angle(goal, transform.parent.up)/maxAngle;
        goal = Vector3.Slerp(goal, transform.parent.up, curve.Evaluate(alpha));

        transform.LookAt(transform.position + transform.parent.forward, goal);
    }

    Vector3 GetDirectionWithinLimit(Vector3 initialDirection, Vector3 targetDirection, float maxAngle)
    {
        float bigAngle = Vector3.Angle(initialDirection, targetDirection);
        // When the angle is within maxAngle the ratio is 1 or more, which Slerp clamps, so the
        // target is returned.
        float limiter = maxAngle/bigAngle;

        return Vector3.Slerp(initialDirection, targetDirection, limiter);
    }
}
