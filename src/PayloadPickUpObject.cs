using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A package spawned straight into the player's hands. Every enabled one is listed in
/// PayloadPickUpObjects until the character stows it in the truck bed as a PayloadObject.
/// </summary>
public class PayloadPickUpObject : MonoBehaviour
{
    public static readonly List<PayloadPickUpObject> PayloadPickUpObjects = new List<PayloadPickUpObject>();

    public Transform Transform => transform;
    public GameObject GameObject => gameObject;

    void OnEnable()
    {
        PayloadPickUpObjects.Add(this);
    }

    void OnDisable()
    {
        PayloadPickUpObjects.Remove(this);
    }
}
