/*
 * Makes an object carryable. Awake inserts a new "pickupParent" between the object and its old
 * parent. Under that parent it builds a pickup point at the parent's origin and a place point at
 * the object's starting pose, and both call back into this object. DoPickup moves the object into
 * the inventory's hands and swaps which point is shown. DoPlace only asks the inventory to remove
 * it, while PutAway restores it under pickupParent at full scale. Update hides both points while a
 * shopkeeper is present.
 */
using System.Collections.Generic;
using UnityEngine;

public class Pickup : MonoBehaviour
{
    [HideInInspector]
    public InteractionPoint pickup;
    [HideInInspector]
    public InteractionPoint place;
    [HideInInspector]
    public sItemManager inventory;

    Vector3 scale;
    GameObject interactPointsObject;
    void Awake()
    {
        GameObject pickupParent = new GameObject("pickupParent");
        pickupParent.transform.position = transform.position;
        pickupParent.transform.rotation = transform.rotation;
        pickupParent.transform.parent = transform.parent;
        // The object's home becomes pickupParent's origin. PutAway returns there through
        // pickup.transform.parent.parent, which is pickupParent.
        transform.parent = pickupParent.transform;

        interactPointsObject = new GameObject("interactPointsObject");
        interactPointsObject.transform.parent = pickupParent.transform;
        interactPointsObject.transform.localPosition = Vector3.zero;

        GameObject placePoint = new GameObject("place");
        placePoint.transform.parent = interactPointsObject.transform;
        placePoint.transform.position = transform.position;
        placePoint.transform.rotation = transform.rotation;

        GameObject pickupPoint = new GameObject("pickup");
        pickupPoint.transform.parent = interactPointsObject.transform;
        pickupPoint.transform.localPosition = Vector3.zero;

        pickup = pickupPoint.AddComponent<InteractionPoint>();
        pickup.listener = gameObject;
        pickup.callback = "DoPickup";

        place = placePoint.AddComponent<InteractionPoint>();
        place.listener = gameObject;
        place.callback = "DoPlace";
        place.validItemInteractions = new List<int>();
        // The place point accepts only the item index −1.
        place.validItemInteractions.Add(-1);
        // The place point stays hidden until the object is picked up.
        place.gameObject.SetActive(false);

        // The original scale is saved so PutAway can restore it exactly after the held copy is
        // scaled down.
        scale = transform.localScale;
    }

    void Start()
    {
        inventory = FindObjectOfType<sItemManager>();
    }

    void Update()
    {
        // Both points sit under interactPointsObject, so one toggle hides or shows them together
        // without changing which one is active.
        interactPointsObject.SetActive(!sShopNPC.shopKeeperPresent);
    }

    void DoPickup()
    {
        pickup.gameObject.SetActive(false);
        place.gameObject.SetActive(true);
        transform.parent = inventory.hands;
        // A zero local position and identity rotation align the object with the hands.
        transform.localPosition = Vector3.zero;

        transform.localScale = scale * 0.7518797f;
        transform.localRotation = Quaternion.identity;
        
        inventory.EquipGenaric(gameObject);
    }

    void DoPlace()
    {
        inventory.RemoveGeneric(true);
    }

    void PutAway()
    {
        pickup.gameObject.SetActive(true);
        place.gameObject.SetActive(false);
        transform.parent = pickup.transform.parent.parent;
        transform.localPosition = Vector3.zero;

        transform.localScale = scale;
        transform.localRotation = Quaternion.identity;
    }
}
