/*
 * Turns a transaction NPC into an upgrade installer by answering the messages sTransactionNPC
 * sends during a conversation. UpdatePrice prices the held upgrade and stages it on the counter,
 * MakePayment runs the installation, and PutItemsAway returns the item when the sale fails. The
 * NPC's closing line is swapped for installation text when the player can afford the item, and put
 * back after payment. A "leave" point at the exit plays a theft line through the NPC.
 */
using System.Collections;
using UnityEngine;

public class UpgradeCheckout : MonoBehaviour
{
    sTransactionNPC npc;
    sHUD hud;
    sItemManager inventory;

    public GameObject exit;
    InteractionPoint theftTrigger;

    public sTransactionNPC.Dialog[] theftDialog;

    public string installationText = "Ok I'll install it right away.";
    public sTransactionNPC.Dialog[] installedDialog;
    PurchaseUpgrade item;

    private string normalEndText;
    

    // Start is called before the first frame update
    void Start()
    {
        npc = GetComponent<sTransactionNPC>();
        hud = FindFirstObjectByType<sHUD>();
        inventory = FindFirstObjectByType<sItemManager>();

        // Uses the same item interaction value, -1, as the NPC's "buy" point, and calls
        // DoTheftMessage on this object.
        theftTrigger = new GameObject("leave").AddComponent<InteractionPoint>();
        theftTrigger.transform.position = exit.transform.position;
        theftTrigger.validItemInteractions = new System.Collections.Generic.List<int>() { -1 };
        theftTrigger.callback = "DoTheftMessage";
        theftTrigger.listener = gameObject;


        // Saved so MakePayment can put back the closing line that UpdatePrice replaces.
        normalEndText = npc.dialog[npc.dialog.Length - 1].text;

        theftDialog = new sTransactionNPC.Dialog[]
        {
            new sTransactionNPC.Dialog()
        };


        theftDialog[0].text = LocalizationDictionary.Translate("You need to pay for that");

        installationText = LocalizationDictionary.Translate("Your upgrade will be installed right away.");

        installedDialog = new sTransactionNPC.Dialog[]
        {
            new sTransactionNPC.Dialog()
        };

        installedDialog[0].text = LocalizationDictionary.Translate("All set!");
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void UpdatePrice(sTransactionNPC npc)
    {
        if (!inventory)
            inventory = FindFirstObjectByType<sItemManager>();

        if(inventory.heldItem == null)
        {
            item = null;
            // With a price of -1, sTransactionNPC shows its $noPay line, which ends the talk
            // unpaid and sends PutItemsAway.
            npc.price = -1;

            return;
        }

        item = inventory.heldItem.GetComponent<PurchaseUpgrade>();

        if (item == null)
        {
            npc.price = -1;

            inventory.RemoveGeneric(true);

            return;
        }
        
        npc.price = item.price;

        for (int i = 0; i < npc.dialog.Length; i++)
        {
            // The marker stays at the front so the next call still finds the line; sTransactionNPC
            // strips it when showing the line.
            if (npc.dialog[i].text.Contains("$itemDescription"))
            {
                npc.dialog[i].text = "$itemDescription" + LocalizationDictionary.Translate(item.description);
            }
        }

        if(hud.money >= item.price)
            npc.dialog[npc.dialog.Length - 1].text = installationText;


        // The upgrade leaves the inventory and waits one unit forward and one up from this object,
        // parented to it, until it is installed or put away.
        inventory.RemoveGeneric();
        item.transform.position = transform.position + transform.forward + transform.up;
        item.transform.parent = transform;

        
    }
    

    public void MakePayment(float cost)
    {
        if (item == null)
            return;

        npc.actionPoint.gameObject.SetActive(false);
        StartCoroutine(InstallUpgrade());

        
        npc.dialog[npc.dialog.Length -1].text = normalEndText;

    }

    IEnumerator InstallUpgrade()
    {
        yield return null;

        // The earlier lock state is restored afterwards, so a lock set elsewhere survives the
        // sequence.
        bool locked = sInputManager.players[0].lockInput;
        sInputManager.players[0].lockInput = true;

        yield return new WaitForSeconds(1);
        hud.DipToBlack(2);

        yield return new WaitForSeconds(0.5f);

        // Runs half a second after DipToBlack starts, so the item is swapped for the upgrade
        // during the fade.
        PutItemsAway();

        item.upgradeToggle.SetActive(true);

        yield return new WaitForSeconds(2);


        sInputManager.players[0].lockInput = locked;
        

        npc.actionPoint.gameObject.SetActive(true);

        StartCoroutine(npc.DoAltDialog(installedDialog));
    }

    void PutItemsAway()
    {
        if (item)
            item.SendMessage("PutAway");
    }

    public void DoTheftMessage()
    {
        StartCoroutine(npc.DoAltDialog(theftDialog));
    }
}
