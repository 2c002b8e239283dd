using UnityEngine;

/// <summary>
/// Copies local rotation each frame. World rotations match only when the parents match.
/// </summary>
public class MatchLocalRotation : MonoBehaviour
{
    public Transform target;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        transform.localEulerAngles = target.localEulerAngles;    
    }
}
