/*
 * Sells a single held item at a counter. UpdatePrice reads the PurchaseItem on the held object,
 * sets the NPC price and parks the item in front of the counter; MakePayment then unlocks it as a
 * cosmetic, or equips it and adds any extra copies to the inventory. Each frame, while the player
 * holds an item whose heldItemIndex is -1, the exit is deactivated and a theft trigger at its spot
 * is enabled. Under the shutdown ending that trigger calls Steal, which hands the item over
 * without payment and sends Teleport to the exit.
 */
using UnityEngine;

public class GenericItemCheckout : MonoBehaviour
{
    private sCosmeticInfo info;
    private sTransactionNPC npc;
    private sHUD hud;

    private sItemManager inventory;

    public GameObject exit;

    InteractionPoint theftTrigger;

    public sTransactionNPC.Dialog[] theftDialog;

    /// <summary>
    /// Set by UpdatePrice and Steal; MakePayment does nothing while it is null.
    /// </summary>
    private PurchaseItem item;
    // Start is called before the first frame update
    void Start()
    {
        npc = GetComponent<sTransactionNPC>();
        hud = FindObjectOfType<sHUD>();
        inventory = FindObjectOfType<sItemManager>();
        info = FindObjectOfType<sCosmeticInfo>();
        theftTrigger = new GameObject("leave").AddComponent<InteractionPoint>();
        theftTrigger.transform.position = exit.transform.position;
        // Lists -1 as the only valid item interaction for the trigger.
        theftTrigger.validItemInteractions = new System.Collections.Generic.List<int>() { -1 };
        theftTrigger.callback = "DoTheftMessage";
        theftTrigger.listener = gameObject;
        theftTrigger.enabled = false;
        // The theft message is rebuilt here from a translated string, replacing any theftDialog
        // set in the inspector.
        theftDialog = new sTransactionNPC.Dialog[] { new sTransactionNPC.Dialog() };
        theftDialog[0].text = LocalizationDictionary.Translate("You need to pay for that");
    }

    // Update is called once per frame
    void Update()
    {
        if(EndingManager.instance.currentEnding == EndingManager.Ending.shutdown)
        {
            // Once switched to Steal, the callback is not set back anywhere in this class.
            theftTrigger.callback = "Steal";
        }
        if (inventory.heldItem && inventory.heldItemIndex == -1)
        {
            theftTrigger.enabled = true;
            exit.SetActive(false);
        }
        else
        {
            theftTrigger.enabled = false;
            exit.SetActive(true);
        }
    }

    public void UpdatePrice(sTransactionNPC npc)
    {
        if (!inventory)
        {
            inventory = FindObjectOfType<sItemManager>();
        }
        if (inventory.heldItem == null)
        {
            item = null;
            // A price of -1 covers both cases: no held item, and a held item without PurchaseItem.
            npc.price = -1;
            return;
        }
        item = inventory.heldItem.GetComponent<PurchaseItem>();
        if(item == null)
        {
            npc.price = -1;
            // Held objects that are not for sale are removed with RemoveGeneric(true) rather than
            // priced.
            inventory.RemoveGeneric(true);
            return;
        }

        npc.price = item.price;

        inventory.RemoveGeneric(false);
        // Moves the item one unit forward and one unit up from the counter and parents it there.
        item.transform.position = transform.position + transform.forward + transform.up;
        item.transform.parent = transform;
    }

    public void MakePayment(float cost)
    {
        if (item == null) return;

        item.SendMessage("PutAway");
        if (item.isCosmetic)
        {
            info.UnlockCosmetic(item.itemIndex);
            return;
        }
        inventory.EquipItem(item.itemIndex);
        // Example: a count of 3 equips one and adds two more to the inventory.
        if(item.count > 1)
        {
            inventory.AddToInventory(item.itemIndex, item.count - 1);
        }
    }

    void PutItemsAway()
    {
        if (item)
        {
            item.SendMessage("PutAway");
        }
    }

    public void DoTheftMessage()
    {
        StartCoroutine(npc.DoAltDialog(theftDialog));
    }

    public void Steal()
    {
        if (!inventory)
        {
            inventory = FindObjectOfType<sItemManager>();
        }
        if (inventory.heldItem == null)
        {
            item = null;
            npc.price = -1;
            return;
        }
        item = inventory.heldItem.GetComponent<PurchaseItem>();
        if (item == null)
        {
            npc.price = -1;
            inventory.RemoveGeneric(true);
            return;
        }

        // Unlike a sale, this removes the item with RemoveGeneric(true) and does not unlock
        // cosmetics.
        inventory.RemoveGeneric(true);

        exit.SetActive(true);
        exit.SendMessage("Teleport", SendMessageOptions.DontRequireReceiver);

        if (!item.isCosmetic)
        {
            inventory.EquipItem(item.itemIndex);
            if (item.count > 1)
            {
                inventory.AddToInventory(item.itemIndex, item.count - 1);
            }
        }

        // Removes the whole object the item is parented under.
        Destroy(item.transform.parent.gameObject);
    }
}
