/*
 * Equips itemIndex when spawned during a running HUD dialog, putting away any held item first;
 * otherwise it does nothing, and Update destroys it on its first frame regardless.
 */
using System.Collections;
using UnityEngine;

public class GiveItem : MonoBehaviour
{
    public int itemIndex;
    private sHUD hud;
    private sItemManager inventory;

    void OnEnable()
    {
        transform.parent = null;
    }

    // Start is called before the first frame update
    IEnumerator Start()
    {
        hud = FindObjectOfType<sHUD>();
        // Start has no waits, so it finishes in the same frame it begins.
        if (!hud || !hud.dialog || !hud.dialog.dialogStarted) yield break;

        inventory = FindObjectOfType<sItemManager>();

        if (inventory.holdingItem)
        {
            inventory.PutAway();
            Debug.Log("put item away");
        }

        Debug.Log("equiped new item");
        inventory.EquipItem(itemIndex);

        Destroy(gameObject);
    }

    private void Update()
    {
        Destroy(gameObject);
    }
}
