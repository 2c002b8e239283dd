/*
 * Animates an interior steering wheel and a hand. The wheel turns with the car's steering input,
 * or with an angle set from outside, and the view is mirrored in mirror mode. The hand slides from
 * a pivot riding on the wheel to a rest point as the turn grows.
 */
using UnityEngine;

public class InteriorInteraction : MonoBehaviour
{
    public Transform steeringWheel;
    public Transform hand;
    public Transform handRest;
    public Transform invertMirrored;

    Transform handPivot;
    Vector3[] handRestLocalPositions;

    sCarController car;
    public float steeringAngle;
    public bool externalSteeringAngle;

    Vector3 scale;
    Vector3 mirroredScale;

    // Start is called before the first frame update
    void Start()
    {
        // The pivot is parented to the wheel so it turns with it. The hand moves under this
        // object, so only the Lerp in AnimateSteeringWheel places it.
        handPivot = new GameObject("Hand Pivot").transform;
        handPivot.parent = steeringWheel;
        handPivot.position = hand.position;
        hand.parent = transform;
        car = GetComponentInParent<sCarController>();

        handRestLocalPositions = new Vector3[2];
        handRestLocalPositions[0] = handRest.localPosition;
        handRestLocalPositions[1] = new Vector3(0.2f, handRest.localPosition.y, 0.35f);

        scale = transform.localScale;
        mirroredScale = transform.localScale;
        mirroredScale.x = -mirroredScale.x;
    }

    // Update is called once per frame
    void Update()
    {
        AnimateSteeringWheel();
    }

    void AnimateSteeringWheel()
    {
        if (!externalSteeringAngle)
        {
            // Example: input of -1 gives curve(1) × -1 × 420, so with a curve reaching 1 the wheel
            // turns -420 degrees.
            steeringAngle = car.steeringCurve.Evaluate(Mathf.Abs(car.input.x)) * Mathf.Sign(car.input.x) * 420;
        }
        
        float rot = steeringAngle;
        if (MirrorMode.mirrored)
        {
            transform.localScale = mirroredScale;
            invertMirrored.localScale = mirroredScale;
            rot = -rot;
        }
        else
        {
            transform.localScale = scale;
            invertMirrored.localScale = scale;
        }
        steeringWheel.localEulerAngles = Vector3.up * rot;
        // The hand stays on the wheel up to 30 degrees and reaches the rest point at 90, and at 60
        // degrees alpha is 0.5.
        float alpha = Mathf.Clamp01((Mathf.Abs(rot) - 30) / (90f - 30));
        // Negative turns use the original rest position, and other turns use the fixed one at x
        // 0.2, z 0.35.
        handRest.localPosition = handRestLocalPositions[rot < 0 ? 0 : 1];
        hand.transform.position = Vector3.Lerp(handPivot.position, handRest.position, alpha);
    }
}
