/*
 * Keeps the inventory object attached to the current camera every frame. It gets identity rotation
 * and the normal offset and uniform scale, or the first-person ones while the first-person
 * controller is working. Start sets relocateCameraWithInventory to false on the character.
 */
using UnityEngine;

public class sInventoryFix : MonoBehaviour
{
    sItemManager inventory;
    InventoryDisplay display;
    sCameraSystem cameraSystem;
    sFirstPersonController fpcc;
    sCharacterInteraction guy;

    public Vector3 offset;
    public float scale;

    public Vector3 firstPersonOffset;
    public float firstPersonScale;
    void Start()
    {
        inventory = FindFirstObjectByType<sItemManager>();
        display = FindFirstObjectByType<InventoryDisplay>();
        fpcc = FindFirstObjectByType<sFirstPersonController>();
        guy = FindFirstObjectByType<sCharacterInteraction>();
        guy.relocateCameraWithInventory = false;
    }

    void Update()
    {
        Vector3 localOffset = offset;
        float localScale = scale;
        if (fpcc.working)
        {
            localOffset = firstPersonOffset;
            localScale = firstPersonScale;
        }

        // Reparenting every frame follows whichever camera sCameraSystem currently holds.
        inventory.transform.parent = sCameraSystem.cam.transform;
        inventory.transform.localRotation = Quaternion.identity;
        inventory.transform.localPosition = localOffset;
        inventory.transform.localScale = Vector3.one * localScale;
    }
}
