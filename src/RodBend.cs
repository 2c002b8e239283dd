using UnityEngine;

public class RodBend : MonoBehaviour
{
    public Transform[] pivots;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Every pivot copies the first pivot's local rotation, so the bend adds up along the
        // chain. At least one pivot is required.
        Quaternion pivotRotation = pivots[0].localRotation;

        for (int i = 1; i < pivots.Length; i++)
            pivots[i].localRotation = pivotRotation;
    }
}
