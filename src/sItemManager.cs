/*
 * Manages what the player carries: a list of item ids, an optional held item in the hands, and the
 * nearest pickup or interaction point. Each Update reads input, animates the hands, rescans the
 * scene for the closest ItemID and InteractionPoint, and shows a HUD label or icon for whichever
 * is nearer. The character's button event then picks up the pickup, fires the interaction, or
 * forwards the press to the held item. Item ids index itemInfo for prefab and name. Counts per
 * name are saved through sSaveSystem when the component is disabled and loaded on the first
 * Update.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class sItemManager : MonoBehaviour
{
    sHUD hud;
    [HideInInspector] public sCharacterInteraction guy;
    [HideInInspector] public sCarController car;
    [HideInInspector] public InventoryDisplay display;

    /// <summary>
    /// Item IDs that other scripts name.
    /// </summary>
    public const int WRENCH = 19;
    public enum ItemTypes { Tape = 15 }

    public bool holdingItem;
    public GameObject heldItem;
    /// <summary>
    /// An index into itemInfo, or -1 when a generic object from EquipGenaric is held.
    /// </summary>
    public int heldItemIndex;
    public Transform hands;
    public float interactRange = 1.5f;
    public float interactDelay = 0.5f;

    [Space]

    public bool useSaveData;

    [System.Serializable]
    public class ItemInfo
    {
        public string name;
        public string description;
        public float price;
        public GameObject prefab;
        public int itemInfoIndex;
    }

    [Header("Inventory")]
    public List<int> inventory;
    /// <summary>
    /// Set to null in Awake. When SaveInventory finds it non-null, it restores the inventory from
    /// it before saving.
    /// </summary>
    [HideInInspector] public List<int> inventoryBackup;

    [Header("Item Information")]
    public ItemInfo[] itemInfo;

    bool itemInUse;

    float handScale;
    /// <summary>
    /// Resting local height of the hands, read in Awake; AnimateHands uses it as the fully raised
    /// height.
    /// </summary>
    public float handsY;

    ItemID closestItem;
    InteractionPoint closestInteraction;
    float lastSearchTime;

    /// <summary>
    /// Stays true from an empty-handed press until LateUpdate, so scripts running later in the same
    /// frame can see that the press was handled.
    /// </summary>
    [HideInInspector] public bool interacted;

    bool inventoryLoaded = false;

    private void Awake()
    {
        hud = FindFirstObjectByType<sHUD>();
        guy = FindFirstObjectByType<sCharacterInteraction>();
        car = FindAnyObjectByType<sCarController>();
        display = GetComponentInChildren<InventoryDisplay>();
        // ButtonPressed runs whenever the character raises this event; presses are not polled
        // here.
        guy.OnButtonPressed += ButtonPressed;

        handsY = hands.transform.localPosition.y;
        inventoryBackup = null;
    }

    void Start()
    {
      
    }

    void PrintInventoryDebug()
    {
        string s = "inventory";
        for (int i = 0; i < itemInfo.Length; i++)
        {
            int count = 0;
            for (int j = 0; j < inventory.Count; j++)
            {
                if (inventory[j] == i)
                {
                    count++;
                }
            }
            s += " ,  " + itemInfo[i].name + " : " + count;
        }
        Debug.Log(s);
    }

    public void SaveInventory()
    {
        if(useSaveData == false)
        {
            return;
        }
        if(inventoryBackup != null)
        {
            // Restores a copy of the backup, so later edits do not change it, then drops the
            // backup.
            inventory = new List<int>(inventoryBackup);
            inventoryBackup = null;
        }
        for (int i = 0; i < itemInfo.Length; i++)
        {
            // The held item is counted too, so the saved totals include it.
            int count = holdingItem && heldItemIndex == i ? 1 : 0;
            for (int j = 0; j < inventory.Count; j++)
            {
                if (inventory[j] == i)
                {
                    count++;
                }
            }

            // The key is the item name after a fixed prefix, so renaming an item loses its saved
            // count.
            sSaveSystem.SetInt("deliveryItemCount" + itemInfo[i].name, count);
        }
    }

    public void LoadInventory()
    {
        if (useSaveData == false)
        {
            return;
        }
        // Rebuilds the list from the saved counts, grouped by id in itemInfo order. E.g. a count
        // of 2 for id 0 and 1 for id 3 gives [0,0,3].
        inventory.Clear();
        for (int i = 0; i < itemInfo.Length; i++)
        {
            int count = sSaveSystem.GetInt("deliveryItemCount" + itemInfo[i].name, 0);
            for (int j = 0; j < count; j++)
            {
                inventory.Add(i);
            }
        }
    }

    void OnDisable()
    {
        SaveData();
    }

    void SaveData()
    {
        // Before saving, each campfire still holding a pot has it cleared, and one item 7 is added
        // to the inventory.
        Campfire[] campfires = FindObjectsByType<Campfire>(FindObjectsSortMode.None);
        for (int i = 0; i < campfires.Length; i++)
        {
            
            if(campfires[i].pot != null)
            {
                AddToInventory(7, 1);
                campfires[i].pot = null;
            }
        }
        Debug.Log("Inventory stored");

        SaveInventory();
    }

    void Update()
    {
        DoInput();
        AnimateHands();

        // The scan of every ItemID and InteractionPoint runs at most once per 0.05 s; between
        // scans the cached results are reused.
        if (Time.time - lastSearchTime > 0.05f) //check every few frames
        {
            lastSearchTime = Time.time;
            closestItem = FindClosestItem();
            closestInteraction = FindClosestInteraction();
        }

        if (InteractionIsCloser())
        {
            DoInteractions();
        }
        else
        {
            DoItemPickup();
        }

        // Loading waits for the first Update, after the scene's Awake and Start calls have run.
        if(!inventoryLoaded)
        {
            inventoryLoaded = true;
            LoadInventory();
        }

        // Counts the post-action lockout down to zero; ButtonPressed ignores presses while it is
        // above zero.
        interactTimer = Mathf.Max(0, interactTimer - Time.deltaTime);
    }

    void LateUpdate()
    {
        // Clears the per-frame press flag after every Update has run.
        interacted = false;
    }

    void DoInteractions()
    {
        if(display.inventoryOpen)
        {
            return;
        }

        if(!CanInteract())
        {
            return;
        }
        

        InteractionPoint p = closestInteraction;
        if (p == null)
        {
            return;
        }
        // Only a point within interactRange of the hands gets its display callback and HUD marker;
        // a farther point stays cached but unmarked.
        if (Vector3.Distance(hands.position, p.transform.position) < interactRange)
        {
            p.UpdateDisplay();

            if (!hud)
            {
                return;
            }

            if (p.useIcon == false)
            {
                hud.DrawWorldPointLabel(p.transform.position, p.gameObject.name);
            }
            else
            {
                hud.DrawWorldPointSprite(p.transform.position, p.icon.x, p.icon.y, p.icon.width, p.icon.height);
            }
            
        }
    }

    bool LookingAt(Vector3 point)
    {
        Vector3 offset = point - guy.transform.position;
        offset.y = 0;
        // Keeps points whose horizontal offset has a positive dot product with -forward, i.e.
        // points on the side opposite the character's forward axis.
        return Vector3.Dot(-guy.transform.forward, offset.normalized) > 0;
    }

    InteractionPoint FindClosestInteraction()
    {
        InteractionPoint[] points = FindObjectsByType<InteractionPoint>(FindObjectsSortMode.None);
        InteractionPoint closest = null;

        for (int i = 0; i < points.Length; i++)
        {
            if (!points[i].enabled)
            {
                continue;
            }
            if (!LookingAt(points[i].transform.position))
            {
                continue;
            }

            // While holding, a point qualifies only if ignoreItems is set or its list contains the
            // held id, so a generic object (id -1) needs -1 in the list. With empty hands, a point
            // with a non-empty list is skipped.
            if(holdingItem && points[i].ignoreItems == false)
            {
                if (points[i].validItemInteractions == null || points[i].validItemInteractions.Contains(heldItemIndex) == false)
                {
                    continue;
                }
            }
            else if (!holdingItem)
            {
                if(points[i].validItemInteractions != null && points[i].validItemInteractions.Count > 0)
                {
                    continue;
                }
            }

            Vector3 handsPos = hands.position;
            // Keeps the point nearest the hands; on equal distance, the earlier one stays.
            if (closest == null || Vector3.Distance(handsPos, points[i].transform.position) < Vector3.Distance(handsPos, closest.transform.position))
            {
                closest = points[i];
            }
        }
        return closest;
    }

    void DoItemPickup()
    {

        if(display.inventoryOpen)
        {
            return;
        }

        if(holdingItem)
        {
            return;
        }

        if(!CanInteract())
        {
            return;
        }

        if (closestItem == null)
        {
            return;
        }
        // Marks a pickup within reach with a fixed sprite region.
        if (Vector3.Distance(hands.position, closestItem.transform.position) < interactRange)
        {
            hud.DrawWorldPointSprite(closestItem.transform.position, 80,32, 12, 12);
        }
    }

    bool InteractionIsCloser()
    {
        if(closestInteraction == null)
        {
            return false;
        }
        // While holding, the interaction always wins, because pickups are not offered then.
        if(closestItem == null || holdingItem)
        {
            return true;
        }

        float interactionDist = Vector3.Distance(hands.position, closestInteraction.transform.position);
        float itemDist = Vector3.Distance(hands.position, closestItem.transform.position);

        // On equal distance, the pickup wins.
        return interactionDist < itemDist;
    }

    ItemID FindClosestItem()
    {
        ItemID[] items = FindObjectsByType<ItemID>(FindObjectsSortMode.None);
        ItemID closest = null;

        for (int i = 0; i < items.Length; i++)
        {
            // Pickups get the same facing test but no filtering and no range limit; range is
            // checked where they are shown or taken.
            if(!LookingAt(items[i].transform.position))
            {
                continue;
            }

            Vector3 handsPos = hands.position;
            if(closest == null || Vector3.Distance(handsPos, items[i].transform.position) < Vector3.Distance(handsPos, closest.transform.position))
            {
                closest = items[i];
            }
        }

        return closest;
    }

    void AnimateHands()
    {
        float time = 0.2f;
        // Over a 0.2 s ramp, handScale moves 5 per second, toward 1 while holding and toward 0
        // otherwise.
        handScale = Mathf.Clamp(handScale + Time.deltaTime * (1f / time) * (holdingItem ? 1 : -1), 0f, 1f);

        // Reuses the display's ease curve. If the curve ends at 1, full hand scale is 1.33.
        float p = display.easeInOut.Evaluate(handScale) * 1.33f;

        hands.localScale = Vector3.one * p;
        // The base position is (0, 0.5, -0.65) plus a lift that grows with p. E.g. handsY 1.0 and
        // p 1.33 give y = 0.5 + 0.5 × 1.33 = 1.165.
        hands.localPosition = ((Vector3.up - (Vector3.forward * 1.3f)) * 0.5f) + ((handsY - 0.5f) * p * Vector3.up);
    }

   
    /// <summary>
    /// Inserts the copies at the front, so the newest come first; a count of zero or less adds
    /// nothing.
    /// </summary>
    public void AddToInventory(int itemIndex, int count)
    {
        for (int i = 0; i < count; i++)
        {
            inventory.Insert(0, itemIndex);
        }
    }

    public void EquipItem(int itemIndex)
    {
        holdingItem = true;
        heldItemIndex = itemIndex;
        // itemIndex must index itemInfo. The prefab is spawned as a child of hands.
        heldItem = Instantiate(itemInfo[heldItemIndex].prefab, hands);
        // PlaySound uses SendMessage's default of requiring a receiver, while Equip is optional.
        heldItem.SendMessage("PlaySound");
        heldItem.SendMessage("Equip", SendMessageOptions.DontRequireReceiver);
        // Clearing the cached point and restarting the scan timer means no point chosen for the
        // old hands is used; the next scan picks one that accepts the new item.
        lastSearchTime = Time.time;
        closestInteraction = null;
    }


    public void EquipGenaric(GameObject thing)
    {
        holdingItem = true;
        // -1 marks a held object with no itemInfo entry. The back, close-inventory and swap paths
        // release it with RemoveGeneric instead of PutAway.
        heldItemIndex = -1;
        heldItem = thing;
        lastSearchTime = Time.time;
        closestInteraction = null;
    }

    public void RemoveGeneric(bool putAway = false)
    {

        // PutAway is sent only when asked. The object is released from the hands but not destroyed
        // here.
        if (heldItem && putAway)
        {
            heldItem.SendMessage("PutAway", SendMessageOptions.DontRequireReceiver);
        }
        heldItem = null;
        holdingItem = false;
    }

    public void EquipFromInventory(int itemIndex)
    {
        if(holdingItem)
        {
            return;
        }
        if(itemIndex < 0)
        {
            return;
        }
        EquipItem(itemIndex);
        // List.Remove drops only the first copy of that id.
        inventory.Remove(itemIndex);
    }

    public void PutAway()
    {
        // Returns the held id to the front of the inventory and resets the display selection to
        // its first entry.
        inventory.Insert(0, heldItemIndex);
        display.selectedItem = 0;
        heldItem.SendMessage("PlaySound", SendMessageOptions.DontRequireReceiver);
        // The old object lingers 0.2 s; DoSwap waits the same 0.2 s before equipping the next
        // item.
        Destroy(heldItem, 0.2f);
        heldItem = null;
        holdingItem = false;
        SetItemBusy(false);
    }

    public void RemoveItem()
    {
        Destroy(heldItem, 0.2f);
        heldItem = null;
        holdingItem = false;
        SetItemBusy(false);
    }
    
    public void DetachItem()
    {
        heldItem.transform.parent = null;
        // Leaves the held object in the scene tagged with the held id, so FindClosestItem can find
        // it and it can be picked up again.
        heldItem.AddComponent<ItemID>().id = heldItemIndex;
        heldItem = null;
        holdingItem = false;
        SetItemBusy(false);
    }

    public void Swap()
    {
        // GetIndex is read now, so selection changes made during the coroutine's wait do not
        // change which item is swapped in.
        StartCoroutine(DoSwap(display.GetIndex()));
    }

    IEnumerator DoSwap(int index)
    {
        if(index < 0)
        {
            yield break;
        }
        // The id is read before PutAway inserts the held item at the front, an insert that would
        // shift every position by one.
        bool equip = inventory.Count > 0;
        int itemIndex = inventory[index];

        if (heldItem)
        {
            if (heldItemIndex < 0)
            {
                RemoveGeneric(true);
            }
            else
            {
                PutAway();
            }
        }

        // Matches the 0.2 s delayed Destroy of the old held object.
        yield return new WaitForSeconds(0.2f);
        if (equip)
        {
            // EquipFromInventory still refuses if something was put in the hands during the wait.
            EquipFromInventory(itemIndex);
        }
    }

    public void SetItemBusy(bool busy)
    {
        itemInUse = busy;
    }

    bool CanInteract()
    {
        // Interaction requires no package carried, car.GuyActive true, no busy item, and the
        // inventory display fully open or fully closed.
        return !guy.holdingPackage && car.GuyActive && !itemInUse && (display.percentOpened == 0f || display.percentOpened == 1f);
    }

    public void BackButtonPressed()
    {
        // Back is ignored while the held item is marked busy through SetItemBusy.
        if(holdingItem && !itemInUse)
        {
            if (heldItemIndex >= 0)
            {
                PutAway();
            }
            else
            {
                RemoveGeneric(true);
            }
        }
    }

    void DoInput()
    {
        if(sInputManager.players[0].backPressed)
        {
            BackButtonPressed();
        }

        if(sInputManager.players[0].inventoryPressed && car.GuyActive && !display.inventoryOpen)
        {
            if(holdingItem)
            {
                // Opening while holding preselects the empty choice, so a quick open and release
                // puts the held item away.
                display.selectedItem = -1;
            }
            display.OpenInventory();
        }
        if(sInputManager.players[0].inventoryReleased && car.GuyActive && display.inventoryOpen)
        {         
            display.CloseInventory();
            // On release, the empty choice with something in hand puts it away. Otherwise Swap
            // runs if the inventory has items, and Swap does nothing for the empty choice.
            if (display.selectedItem < 0 && heldItem)
            {
                if (heldItemIndex < 0)
                {
                    RemoveGeneric(true);
                }
                else
                {
                    PutAway();
                }
            }
            else
            {
                if(inventory.Count > 0)
                {
                    Swap();
                }
            }
        }

        SetItemSelect(sInputManager.players[0].playerInput);
    }

    bool inputActive = false;

    /// <summary>
    /// Edge-triggered: a stick tilt past 0.5 moves the selection once, and inputActive blocks
    /// repeats until the stick returns inside the dead zone or the inventory is empty.
    /// </summary>
    public void SetItemSelect(Vector2 input)
    {
        if (inventory.Count == 0)
        {
            inputActive = false;
            return;
        }
        if (input.x > 0.5f)
        {
            if (inputActive == false)
            {
                display.ChangeSelection(1);
            }
        }
        else if (input.x < -0.5f)
        {
            if (inputActive == false)
            {
                display.ChangeSelection(-1);
            }
        }
        else
        {
            inputActive = false;
            return;
        }
        inputActive = true;
    }

    float interactTimer;

    /// <summary>
    /// Presses pass only outside the lockout, with CanInteract true and the character controller
    /// on; that controller is turned off while the inventory is open.
    /// </summary>
    void ButtonPressed()
    {
        if(!CanInteract())
        {
            return;
        }

        if(interactTimer > 0)
        {
            return;
        }

        if(display.inventoryOpen && inventory.Count > 0)
        {
            return;
        }

        if(display.cc.enabled == false)
        {
            return;
        }

        if(holdingItem)
        {
            // When holding, the press uses the item on the nearest qualifying point if it is in
            // reach; otherwise the held object handles the press itself.
            bool holdingInteractingItem = false;
            if(closestInteraction != null)
            {
                if (Vector3.Distance(hands.position, closestInteraction.transform.position) < interactRange)
                {
                    holdingInteractingItem = true;
                }
            }

            if (holdingInteractingItem)
            {
                // closestInteraction was already filtered to accept heldItemIndex, so the listener
                // receives that held id.
                closestInteraction.DoAction(heldItemIndex);
                closestInteraction = null;
                // Backdating lastSearchTime forces a rescan on the next Update. interactTimer blocks
                // presses for interactDelay.
                lastSearchTime = Time.time - interactDelay;
                interactTimer = interactDelay;
            }
            else
            {
                if (heldItem)
                {
                    // Passes this manager along, so the receiver gets a reference to it.
                    heldItem.SendMessage("ButtonPressed", this, SendMessageOptions.DontRequireReceiver);
                }
            }
            return;
        }

        // Set for every empty-handed press that passed the gates, whether or not anything was in
        // reach.
        interacted = true;

        if (InteractionIsCloser())
        {
            // The range is checked again because the cached point may be beyond interactRange.
            if (Vector3.Distance(hands.position, closestInteraction.transform.position) < interactRange)
            {
                closestInteraction.DoAction();
                closestInteraction = null;
                lastSearchTime = Time.time - interactDelay;
                interactTimer = interactDelay;
            }
        }
        else
        {
            if (closestItem != null)
            {
                if (Vector3.Distance(hands.position, closestItem.transform.position) < interactRange)
                {
                    // Picking up puts the item straight into the hands rather than the inventory,
                    // and the scene copy is destroyed.
                    EquipItem(closestItem.id);
                    Destroy(closestItem.gameObject);
                    closestItem = null;
                    lastSearchTime = Time.time - interactDelay;
                    interactTimer = interactDelay;
                }
            }
        }

    }
}
