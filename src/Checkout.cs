/*
 * Runs a shop checkout. While this component is enabled, the player's live inventory holds only
 * the goods picked up in the shop, and the items carried in are parked in inventoryBackup. Each
 * frame the NPC price is the sum of the live items' prices, and while anything is unpaid the exit
 * is blocked and an InteractionPoint there plays theftDialog. MakePayment moves the goods into the
 * backup, and OnDisable copies the backup back as the inventory, so paid goods join what the
 * player brought.
 */
using UnityEngine;

public class Checkout : MonoBehaviour
{
    private sTransactionNPC npc;
    private sHUD hud;

    private sItemManager inventory;

    public GameObject exit;

    InteractionPoint theftTrigger;

    public sTransactionNPC.Dialog[] theftDialog;

    // Start is called before the first frame update
    void Start()
    {
        npc = GetComponent<sTransactionNPC>();
        hud = FindFirstObjectByType<sHUD>();
        if (!inventory)
        {
            inventory = FindFirstObjectByType<sItemManager>();
        }
        theftTrigger = new GameObject("leave").AddComponent<InteractionPoint>();
        theftTrigger.transform.position = exit.transform.position;
        theftTrigger.callback = "DoTheftMessage";
        theftTrigger.listener = gameObject;
        theftTrigger.enabled = false;
    }

    // Update is called once per frame
    void Update()
    {
        float cost = 0f;
        for(int i = 0; i < inventory.inventory.Count; i++)
        {
            // Example: items whose itemInfo prices are 2, 2 and 5 give a price of 9; an empty
            // inventory gives 0.
            cost += inventory.itemInfo[inventory.inventory[i]].price;
        }
        npc.price = cost;

        exit.SetActive(inventory.inventory.Count == 0);

        theftTrigger.enabled = (inventory.inventory.Count > 0);
    }

    public void DoTheftMessage()
    {
        StartCoroutine(npc.DoAltDialog(theftDialog));
    }

    public void MakePayment(float cost)
    {
        for(int i = 0; i < inventory.inventory.Count; i++)
        {
            inventory.inventoryBackup.Add(inventory.inventory[i]);
        }
        inventory.inventory.Clear();
        hud.SendPayment(cost);
    }

    public void PutItemsAway()
    {
        // Sends Putback with -1 to every object under the parent, then drops the unpaid list
        // without touching the backup.
        transform.parent.BroadcastMessage("Putback", -1, SendMessageOptions.DontRequireReceiver);
        //remove all items without adding to held
        inventory.inventory = new System.Collections.Generic.List<int>();
    }

    /// <summary>
    /// OnEnable runs before Start, so the inventory lookup is repeated here.
    /// </summary>
    private void OnEnable()
    {
        if (!inventory)
        {
            inventory = FindObjectOfType<sItemManager>();
        }
        inventory.inventoryBackup = new System.Collections.Generic.List<int>(inventory.inventory);
        inventory.inventory = new System.Collections.Generic.List<int>();
    }

    private void OnDisable()
    {
        if (!inventory)
        {
            inventory = FindObjectOfType<sItemManager>();
        }
        // Restores only when a backup exists, then clears it so a second disable changes nothing.
        if (inventory.inventoryBackup != null)
        {
            inventory.inventory = new System.Collections.Generic.List<int>(inventory.inventoryBackup);
        }
        inventory.inventoryBackup = null;
    }
}
