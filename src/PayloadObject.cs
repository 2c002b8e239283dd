using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A delivery package lying loose in the world. Every enabled one is listed in PayloadObjects, so
/// the character can offer to pick it up; a picked-up (inactive) package leaves the list.
/// </summary>
public class PayloadObject : MonoBehaviour
{
    public static readonly List<PayloadObject> PayloadObjects = new List<PayloadObject>();

    public Transform Transform => transform;
    public GameObject GameObject => gameObject;

    void OnEnable()
    {
        PayloadObjects.Add(this);
    }

    void OnDisable()
    {
        PayloadObjects.Remove(this);
    }
}
