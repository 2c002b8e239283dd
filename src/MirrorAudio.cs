/*
 * Each frame, rolls this object 180 degrees about local z while MirrorMode.mirrored is set, and
 * otherwise resets it to zero.
 */
using UnityEngine;

public class MirrorAudio : MonoBehaviour
{
    Vector3 rotated;

    void Start()
    {
        rotated = new Vector3(0, 0, 180f);
    }

    void Update()
    {
        if (MirrorMode.mirrored)
            transform.localEulerAngles = rotated;
        else
            transform.localEulerAngles = Vector3.zero;
    }
}
