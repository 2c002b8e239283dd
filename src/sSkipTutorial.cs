/*
 * Awake turns off the toDisable objects when sEasyRallyToggle.active is set. One frame later,
 * Start turns on the toEnable objects, sets hasGPS on TruckUpgrades, and grants each default item
 * not already owned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class sSkipTutorial : MonoBehaviour
{
    sItemManager inventory;
    TruckUpgrades upgrades;

    public GameObject[] toEnable;
    public GameObject[] toDisable;
    public int[] defaultItems;
    bool disabledStuff;

    void Awake()
    {
        // disabledStuff is set even when the toggle is off, so an earlier call to DisableStuff
        // keeps Awake from running it again.
        if(disabledStuff == false)
        {
            DisableStuff();
        }
    }

    public void DisableStuff()
    {
        disabledStuff = true;
        if(sEasyRallyToggle.active == false)
        {
            return;
        }
        for (int i = 0; i < toDisable.Length; i++)
        {
            toDisable[i].SetActive(false);
        }
    }

    IEnumerator Start()
    {
        // When this starts together with sItemManager, waiting one frame lets its first Update
        // load the saved inventory, so the defaults are added on top of it rather than cleared.
        yield return null;
        for(int i = 0; i < toEnable.Length; i++)
        {
            toEnable[i].SetActive(true);
        }

        inventory = FindFirstObjectByType<sItemManager>();
        upgrades = FindFirstObjectByType<TruckUpgrades>();
        upgrades.hasGPS = true;

        for(int i = 0; i < defaultItems.Length; i++)
        {
            AddItem(defaultItems[i]);
        }  
    }

    void AddItem(int item)
    {
        // Adds one copy only when none is owned, so an owned item is not duplicated.
        if (inventory.inventory.Contains(item) == false)
        {
            inventory.AddToInventory(item, 1);
        }
    }
    
}
