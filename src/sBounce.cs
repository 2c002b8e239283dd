using UnityEngine;

public class sBounce : MonoBehaviour
{
    public float speed = 1;
    public float intensity = 1;
    public Transform target;
    public AnimationCurve curve;

    float t;

    Vector3 defaultScale;
    // Start is called before the first frame update
    void Start()
    {
        defaultScale = target.localScale;
    }

    // Update is called once per frame
    void Update()
    {
        // The curve value is taken from x and added to y around the scale recorded in Start: 0.2
        // on a scale of 1 gives 0.8 by 1.2.
        float add = curve.Evaluate(Time.time*speed) * intensity;

        Vector3 newScale = defaultScale;
        newScale.x -= add;
        newScale.y += add;

        target.localScale = newScale;
    }
}
