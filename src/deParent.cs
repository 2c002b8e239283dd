/*
 * On Awake detaches every child, leaving them at the scene root.
 */
using UnityEngine;

public class deParent : MonoBehaviour
{
    void Awake()
    {
        transform.DetachChildren();
    }
}
