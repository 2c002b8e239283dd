/*
 * Labels a shop item that sits on a Pickup. The label is the item's translated name, or "Blind
 * Bag" for cosmetics, plus a price. The price is the item's price times count, unless
 * overridePrice keeps the inspector value. Each frame, the whole pickupParent is destroyed once
 * the cosmetic is owned, or, when canHaveMultiple is false, once the inventory contains the item.
 * Pickup's Awake must have created its pickup point before this Start runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PurchaseItem : MonoBehaviour
{
    Pickup pickup;
    public int itemIndex;
    [Space] public bool isCosmetic;

    [Header("Cost")]
    public float price;
    public bool overridePrice;
    public int count = 1;

    sItemManager inventory;

    [Space]
    public bool canHaveMultiple = true;

    [HideInInspector]
    public sItemManager.ItemInfo info;

    sCosmeticInfo cosmetics;
    sTransactionNPC npc;

    IEnumerator Start()
    {
        inventory = FindFirstObjectByType<sItemManager>();
        pickup = GetComponent<Pickup>();
        info = inventory.itemInfo[itemIndex];
        
        if(!overridePrice)
            price = info.price * count;

        if (!isCosmetic)
            pickup.pickup.name = LocalizationDictionary.Translate(info.name) + "\n" + ToMoney(price);
        else
        {
            pickup.pickup.name = LocalizationDictionary.Translate("Blind Bag") + "\n" + ToMoney(price);
            cosmetics = FindFirstObjectByType<sCosmeticInfo>();
        }

        yield return null;
    }

    void Update()
    {
        // cosmetics is found only for cosmetic items, and isCosmetic is checked first, so a null
        // value is never read.
        if (isCosmetic && cosmetics.HasCosmetic(itemIndex))
            Destroy(pickup.transform.parent.gameObject);

        if(!canHaveMultiple)
            if(inventory.inventory.Contains(itemIndex))
                Destroy(pickup.transform.parent.gameObject);
    }

    string ToMoney(float n)
    {
        // This truncates toward zero instead of rounding. For example, 4.999 gives dollars 4 and
        // cents 99, for "$4.99".
        int dollars = (int)n;
        string cents = Mathf.Abs((int)(n * 100) % 100) + "";
        if (cents.Length < 2)
            cents = "0" + cents;

        return "$" + dollars + "." + cents;
    }
}
