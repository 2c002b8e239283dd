/*
 * Turns each paired object on while the player has enough of its item, polling the shared
 * sItemManager every frame. A pair is met when the inventory holds at least count copies or the
 * item is in hand; with held set, only holding it counts.
 */
using System.Collections.Generic;
using UnityEngine;

public class InventoryWatcher : MonoBehaviour
{
    sItemManager inventory;

    [System.Serializable]
    public class itemObjectPair
    {
        public GameObject hasItem;
        public int item;
        public bool held = false;
        public int count = 1;
    }

    public List<itemObjectPair> pairs;

    void Start()
    {
        inventory = FindObjectOfType<sItemManager>();
    }

    void Update()
    {
        for(int i = 0; i < pairs.Count; i++)
        {
            // Equipping removes the item from the inventory list, so the hands are tested
            // separately.
            bool invHas = CountItem(pairs[i]) >= pairs[i].count;
            bool heldHas = inventory.holdingItem && inventory.heldItemIndex == pairs[i].item;

            if(pairs[i].held)
            {
                pairs[i].hasItem.SetActive(heldHas);
            }
            else
            {
                pairs[i].hasItem.SetActive(invHas || heldHas);
            }
        }
    }

    int CountItem(itemObjectPair pair)
    {
        int count = 0;
        for (int i = 0; i < inventory.inventory.Count; i++)
        {
            if (inventory.inventory[i] == pair.item)
            {
                count++;
            }
        }
        return count;
    }
}
