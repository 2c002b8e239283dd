/*
 * Destroys this object's Animator once the ending is shutdown; after destruction the reference
 * compares as null, so Destroy is not called again.
 */
using UnityEngine;

public class TurnAnimationOff : MonoBehaviour
{
    private Animator animator;

    private void Start()
    {
        animator = GetComponent<Animator>();
    }
    private void Update()
    {
        if (EndingManager.instance.currentEnding == EndingManager.Ending.shutdown)
        {
            if (animator)
                Destroy(animator);
        }
    }
}
