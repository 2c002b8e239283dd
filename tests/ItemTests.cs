/*
 * Exercises the item manager and the on-foot camera mount through the OnFootTest rig. One long
 * scenario moves an item from the ground into the hand, onto the wheel, into a bin and through a
 * save round trip. The second test checks where the inventory wheel sits relative to the camera.
 * Every step builds on the state the previous one left, so the assertions depend on their order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class ItemTests : OnFootTest
{
    [Fact]
    public void PickUpPutAwayChooseOnTheWheelThrowInTheBinAndKeepTheCountsInTheSave()
    {
        OnFoot();
        // The found object is destroyed on pick-up, which the Assert.False on the Unity object
        // checks, so only the copy parented to hands remains.
        var found = new GameObject("Found").AddComponent<ItemID>();
        found.id = 3;
        found.transform.position = new Vector3(10, 0.5f, 11);
        Stand(new Vector3(10, 0, 10), Vector3.forward);
        Press();
        Assert.True(items.holdingItem);
        Assert.Equal(3, items.heldItemIndex);
        Assert.Equal(items.hands, items.heldItem.transform.parent);
        Assert.Equal(1, items.heldItem.GetComponent<ToolSounds>().sounds);
        Assert.False(found);

        // Opening the wheel while holding starts on the empty slot: releasing puts the item away.
        Hold("<Keyboard>/tab", 20);
        Assert.False(items.holdingItem);
        Assert.Equal(new List<int> { 3 }, items.inventory);

        // Two of item 5 come first on the wheel; one step right chooses item 3.
        items.AddToInventory(5, 2);
        var shelf = new GameObject("Shelf");
        // The watcher pairs the shelf with two of item 5, so the shelf is expected to be active
        // once the inventory holds both.
        Make<InventoryWatcher>("Watcher", w => w.pairs = new List<InventoryWatcher.itemObjectPair> { new() { hasItem = shelf, item = 5, count = 2 } });
        InputHost.Press("<Keyboard>/tab");
        EngineLoop.Step(20);
        Hold("<Keyboard>/d");
        // Releasing tab after the step equips the chosen slot, and equipping takes item 3 out of
        // the inventory list.
        InputHost.Release("<Keyboard>/tab");
        EngineLoop.Step(20);
        Assert.Equal(3, items.heldItemIndex);
        Assert.Equal(new List<int> { 5, 5 }, items.inventory);
        Assert.True(shelf.activeSelf);

        var bin = Make<GarbageCan>("Bin", g =>
        {
            g.trashableItems = new List<int> { 3 };
            g.gameObject.AddComponent<Animator>();
            g.gameObject.AddComponent<AudioSource>().clip = AudioClip.Create("lid", 44100, 1, 44100, false);
            // The bin is 1 m ahead of the stand point at z 11, so a forward press reaches it, and
            // item 3 is in trashableItems, so the held item goes in.
            g.transform.position = new Vector3(10, -0.5f, 12);
        });
        Stand(new Vector3(10, 0, 11), Vector3.forward);
        Press();
        Assert.False(items.holdingItem);
        Assert.True(bin.GetComponent<AudioSource>().isPlaying);
        Assert.True(bin.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("ThrowOut"));

        // Saved by name when the manager is disabled; loaded back on its first Update.
        items.useSaveData = true;
        items.gameObject.SetActive(false);
        // Keys are deliveryItemCountitem followed by the id, and item 3 was binned, so its count
        // reads 0.
        Assert.Equal(2, sSaveSystem.GetInt("deliveryItemCountitem5"));
        Assert.Equal(0, sSaveSystem.GetInt("deliveryItemCountitem3"));
        items.inventory.Clear();
        // Clearing the private inventoryLoaded flag through reflection makes the next Update
        // reload the counts into the emptied list.
        Set(items, "inventoryLoaded", false);
        items.gameObject.SetActive(true);
        EngineLoop.Step();
        Assert.Equal(new List<int> { 5, 5 }, items.inventory);

        // Disabled while one is held, the save counts it too and the inventory keeps only the other.
        items.EquipFromInventory(5);
        items.gameObject.SetActive(false);
        items.gameObject.SetActive(true);
        Assert.Equal(2, sSaveSystem.GetInt("deliveryItemCountitem5"));
        Assert.Equal(new List<int> { 5 }, items.inventory);
    }

    [Fact]
    public void TheInventoryFixHoldsTheWheelBeforeTheCameraWithFirstPersonValuesWhileThatViewWorks()
    {
        OnFoot();
        // The inventory fix reads the static sCameraSystem.cam, and pointing it at the guy's
        // camera is what makes that camera the expected parent.
        sCameraSystem.cam = guy.cam.cam;
        // The first-person controller starts disabled and not working, so the third-person offset
        // and scale apply until working is set below.
        var firstPerson = Make<sFirstPersonController>("First person", f => f.enabled = false);
        Make<sInventoryFix>("Inventory fix", f =>
        {
            f.offset = new Vector3(0, -1, 3);
            f.scale = 0.5f;
            f.firstPersonOffset = new Vector3(0, -0.5f, 1);
            f.firstPersonScale = 0.25f;
        });
        guy.cam.transform.position = new Vector3(5, 5, 5);
        EngineLoop.Step();
        Assert.False(guy.relocateCameraWithInventory);
        Assert.Equal(sCameraSystem.cam.transform, items.transform.parent);
        Assert.Equal(new Vector3(0, -1, 3), items.transform.localPosition);
        Assert.Equal(Vector3.one * 0.5f, items.transform.localScale);
        // The world-position check confirms that the offset is applied in the camera's local space
        // after the camera moved to (5, 5, 5).
        Assert.Equal(sCameraSystem.cam.transform.TransformPoint(new Vector3(0, -1, 3)), items.transform.position);

        firstPerson.working = true;
        EngineLoop.Step();
        Assert.Equal(new Vector3(0, -0.5f, 1), items.transform.localPosition);
        Assert.Equal(Vector3.one * 0.25f, items.transform.localScale);
    }
}
