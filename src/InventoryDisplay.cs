/*
 * Shows a carousel of inventory items floating near the player while the inventory is open, and
 * labels the selected entry through the HUD. OpenInventory turns the character controller off and
 * builds one slot per distinct item id in SetupItems. Each LateUpdate then turns the display to
 * face away from the car camera, slides and scales the slots toward the selection, and eases the
 * whole display in or out. selectedItem is a position in the distinct list, and -1 is an extra
 * empty choice; GetIndex maps a selection back to a position in the item manager's inventory.
 */
using System.Collections.Generic;
using UnityEngine;

public class InventoryDisplay : MonoBehaviour
{
    sItemManager itemManager;
    sHUD hud;
    Camera cam;
    public Transform labelPoint;
    public Transform itemsTransform;
    public AnimationCurve sizeFalloff;
    public AnimationCurve easeInOut;

    [HideInInspector] public sCharacterController cc;

    public int selectedItem;
    public int selectedItemIndex;
    public bool inventoryOpen;
    /// <summary>
    /// Eased openness from 0 to 1; sItemManager.CanInteract allows interaction only when this is
    /// exactly 0 or 1, not while it animates.
    /// </summary>
    public float percentOpened;
    /// <summary>
    /// Resting local height captured in Start; the display rises to it when fully open.
    /// </summary>
    float localY;

    Light light;

    void Start()
    {
        itemManager = GetComponentInParent<sItemManager>();
        hud = FindObjectOfType<sHUD>();
        cam = itemManager.car.carCamera;
        cc = itemManager.guy.GetComponent<sCharacterController>();

        light = GetComponentInChildren<Light>();
        localY = transform.localPosition.y;
    }

    void LateUpdate()
    {
        Vector3 point = cam.transform.position;
        Vector3 fromCam = point - transform.position;
        // Aims at the point mirrored through the display (2 × position − camera), so the forward
        // axis points away from the camera.
        transform.LookAt(transform.position - fromCam);

        UpdateItems();
        UpdateDisplay();

        if (!inventoryOpen)
        {
            return;
        }

        if(!hud)
        {
            return;
        }

        // Pulls back a selection left out of range after the list shrank; with an empty list,
        // Count − 1 is −1, so the empty choice is picked.
        selectedItem = Mathf.Min(items.Count - 1, selectedItem);
        if (selectedItem >= 0)
        {
            selectedItemIndex = items[selectedItem];
            int count = CountItem(items[selectedItem]);
            // A count suffix is added only for more than one copy, e.g. three copies read "Name
            // (3)".
            string desc = LocalizationDictionary.Translate(itemManager.itemInfo[items[selectedItem]].name) + (count > 1 ? " (" + count + ")" : "");
            hud.DrawWorldPointLabel(labelPoint.position, desc);
        }
        else
        {
            // The empty choice reads "put away" while something is held and "cancel" otherwise,
            // naming what releasing the inventory button on it will do.
            selectedItemIndex = -1;
            if (itemManager.holdingItem)
            {
                hud.DrawWorldPointLabel(labelPoint.position, "put away");
            }
            else
            {
                hud.DrawWorldPointLabel(labelPoint.position, "cancel");
            }
        }
    }

    void UpdateDisplay()
    {
        float time = 0.25f;
        // With time 0.25, openness changes by 4 per second, so a full open or close takes a
        // quarter second; the clamp keeps it within 0..1.
        percentOpened = Mathf.Clamp(percentOpened + Time.deltaTime * (1f / time) * (inventoryOpen ? 1 : -1), 0f, 1f);

        float p = easeInOut.Evaluate(percentOpened);

        light.intensity = p;
        transform.localScale = Vector3.one * p;
        // At p = 0 the display sits at local height 1.5 with zero scale; at p = 1 it reaches
        // localY. E.g. localY 2.5 and p 0.5 give height 2.0.
        transform.localPosition = Vector3.up * 1.5f + ((localY - 1.5f) * p * Vector3.up);

        // Once nearly closed, one leftover slot is destroyed per frame, so the carousel empties
        // over several frames.
        if(!inventoryOpen && percentOpened < 0.1f && itemsTransform.childCount > 0)
        {
            Destroy(itemsTransform.GetChild(0).gameObject);
        }
    }

    /// <summary>
    /// Returns the inventory position of the first copy of the selected id, or -1 for the empty
    /// choice; sItemManager.Swap uses this value.
    /// </summary>
    public int GetIndex()
    {
        if(selectedItem < 0)
        {
            return -1;
        }

        int item = items[selectedItem];
        return itemManager.inventory.IndexOf(item);
    }

    public void OpenInventory()
    {
        // Opening is refused while the controller is already off or a package is held. Opening
        // turns the controller off, and CloseInventory turns it back on.
        if (cc.enabled == false)
        {
            return;
        }

        if (itemManager.guy.holdingPackage == true)
        {
            return;
        }

        cc.enabled = false;
        inventoryOpen = true;

        SetupItems();
    }

    public void CloseInventory()
    {
        cc.enabled = true;
        inventoryOpen = false;
    }

    public void ChangeSelection(int delta)
    {
        if(!inventoryOpen)
        {
            return;
        }
        // The selection wraps through -1. With 3 items, stepping right from 2 gives -1, and
        // stepping left from -1 gives 2.
        selectedItem += delta;
        if(selectedItem >= items.Count)
        {
            selectedItem = -1;
        }
        if(selectedItem < -1)
        {
            selectedItem = items.Count - 1;
        }

        if(selectedItem >= 0)
        {
            // Slot order matches items, so the slot at selectedItem holds the item prefab as its
            // first child.
            itemsTransform.GetChild(selectedItem).GetChild(0).SendMessage("PlaySound");
        }

    }

    void UpdateItems()
    {
        for (int i = 0; i < itemsTransform.childCount; i++)
        {
            Transform t = itemsTransform.GetChild(i);

            // Slots are spaced 0.75 apart with the selected one at x = 0. Each frame moves them a
            // deltaTime × 4 fraction of the way there.
            float x = (i - selectedItem) * 0.75f;
            t.localPosition = Vector3.Lerp(t.localPosition, new Vector3(x,0,0), Time.deltaTime * 4);

            // Scale is based on the current distance from the centre, not the target distance.
            // Slots 1.5 units or more away use the curve's end value.
            float scale = sizeFalloff.Evaluate(Mathf.Clamp01(Mathf.Abs(t.localPosition.x/1.5f)));
            t.localScale = Vector3.one * scale;

            // Spins each slot 180 degrees per second about its vertical axis.
            t.localEulerAngles += new Vector3(0, Time.deltaTime * 180, 0);
        }
    }

    int CountItem(int item)
    {
        int count = 0;
        for (int i = 0; i < itemManager.inventory.Count; i++)
        {
            if(item == itemManager.inventory[i])
            {
                count++;
            }
        }
        return count;
    }

    List<int> items;

    void SetupItems()
    {
        for (int i = 0; i < itemsTransform.childCount; i++)
        {
            Destroy(itemsTransform.GetChild(i).gameObject);
        }

        items = new List<int>();
        // Walks backwards and inserts at the front, so each distinct id keeps the place of its
        // last copy. E.g. inventory [3,5,3,7] gives [5,3,7].
        for (int i = itemManager.inventory.Count - 1; i >= 0; i--)
        {
            if(items.Contains(itemManager.inventory[i]) == false)
            {
                items.Insert(0, itemManager.inventory[i]);
            }    
        }
        // Keeps the previous selection where it still fits. sItemManager sets it to -1 before
        // opening while holding, and PutAway sets it to 0.
        selectedItem = Mathf.Clamp(selectedItem, -1, items.Count - 1);

        for (int i = 0; i < items.Count; i++)
        {
            GameObject slot = new GameObject("Item");
            slot.transform.parent = itemsTransform;
            slot.transform.localPosition = Vector3.zero;
            slot.transform.localEulerAngles = new Vector3(10,0,0);

            GameObject itembase = Instantiate(itemManager.itemInfo[items[i]].prefab, slot.transform);
            // Doubles the prefab's own scale inside its slot; UpdateItems separately scales the
            // slot itself.
            itembase.transform.localScale *= 2;

            foreach(Light light in itembase.GetComponentsInChildren<Light>())
            {
                // Turns off any lights the prefab carries while it sits in the carousel.
                light.enabled = false;
            }

            if(i == selectedItem)
            {
                // The preselected item plays its sound once on opening, as ChangeSelection does
                // for later moves.
                itembase.SendMessage("PlaySound");
            }
        }
    }
}
