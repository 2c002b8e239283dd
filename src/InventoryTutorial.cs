/*
 * Draws control prompts that guide the player through using one key item, but only while they
 * carry it and stand near this object. Each frame it checks possession, then distance, then picks
 * a prompt from the car state, whether the inventory is open, and what is held.
 */
using UnityEngine;

public class InventoryTutorial : MonoBehaviour
{
    private sHUD hud;
    private MiniRenderer R;
    private sItemManager inventory;
    private InventoryDisplay display;
    private sControlsDisplay controls;

    public float distance = 10f;
    public int keyItem;

    void Start()
    {
        hud = FindFirstObjectByType<sHUD>();
        inventory = FindFirstObjectByType<sItemManager>();
        display = inventory.display;
        controls = FindFirstObjectByType<sControlsDisplay>();
        R = hud.GetComponent<MiniRenderer>();
    }

    void Update()
    {
        // Stops unless the key item is either stored in the inventory or currently held.
        if (!inventory.inventory.Contains(keyItem) && !(inventory.holdingItem && inventory.heldItemIndex == keyItem)) return;

        // Prompts are centred horizontally, 12 pixels above the bottom of the renderer.
        Vector2 pos = new Vector2(R.width / 2, R.height - 12);

        // Distance is measured from the car camera's parent, so the prompt follows where the
        // camera rig is rather than this object's own frame.
        if (Vector3.Distance(hud.navigation.car.carCamera.transform.parent.position, transform.position) > distance) return;

        if (!hud.navigation.car.GuyActive) controls.DrawControl(R, 0, "get out", pos.x, pos.y);
        else if (display.inventoryOpen)
        {
            if (display.selectedItemIndex == keyItem) controls.DrawControl(R, 2, "select (release)", pos.x, pos.y);
            else controls.DrawControl(R, 6, "change selection", pos.x, pos.y);
        }
        else if (!inventory.holdingItem || inventory.heldItemIndex != keyItem)
        {
            controls.DrawControl(R, 2, "inventory (hold)", pos.x, pos.y);
        }
        else
        {
            controls.DrawControl(R, 1, "put away", pos.x, pos.y);
            // The second prompt sits 14 pixels higher so the two do not overlap.
            controls.DrawControl(R, 0, "use item", pos.x, pos.y - 14);
        }
        
    }
}
