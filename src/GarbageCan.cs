/*
 * At Start, creates a "throw away" interaction point one unit above the can. The point accepts
 * only the item indices in trashableItems and calls ThrowOut. ThrowOut removes the held item from
 * the inventory, spawns that item's prefab inside the can for one second so it plays its sound,
 * then plays the can's own sound and animation.
 */
using System.Collections.Generic;
using UnityEngine;

public class GarbageCan : MonoBehaviour
{
    InteractionPoint actionPoint;
    public List<int> trashableItems;

    // Start is called before the first frame update
    void Start()
    {
        actionPoint = new GameObject("throw away").AddComponent<InteractionPoint>();

        actionPoint.transform.parent = transform;
        actionPoint.transform.position = transform.position + Vector3.up;

        actionPoint.listener = gameObject;
        actionPoint.callback = "ThrowOut";

        // The list is copied, so later edits to trashableItems do not change what the point
        // accepts.
        actionPoint.validItemInteractions = new List<int>(trashableItems);
    }

    void ThrowOut(int itemIndex)
    {
        sItemManager inventory = FindObjectOfType<sItemManager>();
        inventory.RemoveItem();

        GameObject trash = Instantiate(inventory.itemInfo[itemIndex].prefab, transform);
        trash.SendMessage("PlaySound");
        Destroy(trash, 1);

        GetComponent<AudioSource>().Play();
        GetComponent<Animator>().Play("ThrowOut");
    }
}
