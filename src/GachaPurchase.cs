/*
 * Sells a random locked cosmetic. UpdatePrice sets the NPC's price to 50 while any cosmetic is
 * still locked, and to -1 otherwise. MakePayment picks a random locked index, unlocks it, and
 * names it on the HUD two seconds later.
 */
using System.Collections.Generic;
using UnityEngine;

public class GachaPurchase:MonoBehaviour
{
    sCosmeticInfo info;
    sHUD hud;
    void Start()
    {
        info = FindObjectOfType<sCosmeticInfo>();
        hud = FindObjectOfType<sHUD>();
    }

    public void UpdatePrice(sTransactionNPC npc)
    {
        npc.price = -1;

        for (int i = 0; i < info.cosmetics.Length; i++)
        {
            if(!info.cosmetics[i].unlocked)
            {
                npc.price = 50;
            }
        }
    }

    int newItem = -1;
    public void MakePayment(float cost)
    {

        List<int> empty = new List<int>();
        for (int i = 0; i < info.cosmetics.Length; i++)
        {
            if(!info.cosmetics[i].unlocked)
            {
                empty.Add(i);
            }
        }

        // The integer Random.Range excludes its upper bound, so any list entry can be chosen. If
        // every cosmetic is unlocked, the list is empty and this indexing throws. UpdatePrice's -1
        // price marks that state.
        newItem = empty[Random.Range(0, empty.Count)];
        info.UnlockCosmetic(newItem);

        // The chosen index stays in newItem so Display can read it when the delayed call fires.
        Invoke("Display", 2);
    }

    void Display()
    {
        hud.DisplayText("unlocked " + info.cosmetics[newItem].name, 2);
    }
}
