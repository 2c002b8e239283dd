/*
 * Shows a buyable item whose GameObject name is set to its price. Two InteractionPoint components
 * on the same object take turns. Pickup hides the display, equips the item and renames the object
 * "put back". Putback accepts only the same item index; it removes the item, restores the display
 * and restores the price. OnEnable returns to the unbought state, and 0.1 seconds later hides
 * everything if duplicates are disallowed and inventoryBackup already holds this item. UpdateLabel
 * draws the item's name on the HUD below its position.
 */
using System.Collections.Generic;
using UnityEngine;

public class PurchasableItem : MonoBehaviour
{
    public int itemIndex;
    public GameObject display;
    InteractionPoint pickup;
    InteractionPoint putback;
    sItemManager inventory;
    sHUD hud;
    public bool allowDuplicates = true;

    void Start()
    {
        inventory = FindObjectOfType<sItemManager>();
        hud = FindObjectOfType<sHUD>();

        name = ToMoney(inventory.itemInfo[itemIndex].price);

        pickup = gameObject.AddComponent<InteractionPoint>();
        pickup.callback = "Pickup";
        pickup.listener = gameObject;
        pickup.displayUpdateCallback = "UpdateLabel";

        putback = gameObject.AddComponent<InteractionPoint>();
        putback.callback = "Putback";
        putback.listener = gameObject;
        putback.enabled = false;
        putback.validItemInteractions = new List<int>();
        putback.validItemInteractions.Add(itemIndex);
    }

    void UpdateLabel()
    {
        hud.DrawWorldPointLabel(transform.position, inventory.itemInfo[itemIndex].name, new Vector2(0, -8));
    }

    void OnEnable()
    {
        // OnEnable runs before Start on the first enable, when inventory is still null, so the
        // reset is skipped then.
        if (!inventory)
            return;

        display.SetActive(true);
        if (pickup != null)
            pickup.enabled = true;
        if (putback != null)
            putback.enabled = false;
        Invoke("DisableIfDuplicate", 0.1f);
        name = ToMoney(inventory.itemInfo[itemIndex].price);
    }

    void DisableIfDuplicate()
    {
        if (!allowDuplicates)
            if (inventory.inventoryBackup != null)
                if (inventory.inventoryBackup.Contains(itemIndex))
                {
                    display.SetActive(false);
                    if (pickup != null)
                        pickup.enabled = false;
                    if (putback != null)
                        putback.enabled = false;
                }
    }

    string ToMoney(float n)
    {
        // The price is rounded to whole cents, then split. For example, 3.07 becomes 307 cents,
        // which gives dollars 3 and cents "7", padded to "07" for "$3.07".
        int dollars = Mathf.RoundToInt(n * 100) / 100;
        string cents = Mathf.Abs(Mathf.RoundToInt(n * 100) % 100) + "";
        if (cents.Length < 2)
            cents = "0" + cents;

        return "$" + dollars + "." + cents;
    }

    void Pickup()
    {
        pickup.enabled = false;
        putback.enabled = true;
        display.SetActive(false);
        inventory.EquipItem(itemIndex);
        // While the item is held, the object's name reads "put back".
        name = "put back";
    }

    void Putback(int index)
    {
        pickup.enabled = true;
        putback.enabled = false;
        display.SetActive(true);
        inventory.RemoveItem();
        name = ToMoney(inventory.itemInfo[itemIndex].price);
    }
}
