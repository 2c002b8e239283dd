/*
 * Builds a dead shopkeeper with a repair unit in front of him, then drives the on-foot player with
 * the wrench through three presses: one refused for low energy, one that runs the whole repair,
 * and one after nothing is left to fix. The checks follow repair.damage from 1 down to 0. They
 * then read the results the repair shares with the rest of the game: the NPC's dead flag, the
 * saved delivery counter, the shop dialog and which of the two models is shown.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class RepairTests : ShopTest
{
    [Fact]
    public void TheWrenchRepairsADeadShopkeeperWhenThereIsEnergyForIt()
    {
        World(money: 0);
        sSaveSystem.SetInt("deliveryNPCBob", 10);
        var info = Make<sNPCInformation>("NPC info", n =>
        {
            // The asset has five header rows and then rows keyed 0 to 14 reading "Bob 0." to "Bob
            // 14.". The dialog expected after the repair joins the greeting with row 0.
            n.dialogAsset = new TextAsset("k,Bob\nv,x\nn,\ngreeting,Hey.\nsign-off,Later.\n" + string.Concat(System.Linq.Enumerable.Range(0, 15).Select(i => i + ",Bob " + i + ".\n")));
            n.npcData = new List<sNPCInformation.NPC> { new() { name = "Bob", dialog = new() } };
        });
        Make<sDialog>("Dialog", d => d.gameObject.AddComponent<AudioSource>());
        var bob = Person("Bob", new Vector3(10, 0, 12));
        var shop = bob.AddComponent<sShopNPC>();
        shop.camTarget = Child(bob.transform, "CamTarget").gameObject;
        var broken = Child(bob.transform, "Broken").gameObject;
        var fixedModel = Child(bob.transform, "Fixed").gameObject;
        fixedModel.SetActive(false);
        var unit = Child(bob.transform, "Repair");
        // The unit stands between Bob at z 12 and the player's start at z 10, one metre from each.
        unit.position = new Vector3(10, 0.9f, 11);
        Child(unit, "Spot").localPosition = new Vector3(0.5f, 0, 0);
        unit.gameObject.AddComponent<AudioSource>();
        var repair = unit.gameObject.AddComponent<sEasyGuyRepair>();
        repair.listener = unit.gameObject;
        repair.callback = "Repair";
        repair.DPS = 0.5f;
        repair.damage = 1;
        repair.celebration = new GameObject("Confetti");
        repair.sfx = new[] { AudioClip.Create("clank", 441, 1, 44100, false) };
        unit.gameObject.AddComponent<sRepairSD>();
        var swap = unit.gameObject.AddComponent<sBasicRepair>();
        swap.toEnable = fixedModel;
        swap.toDisable = broken;
        bob.SetActive(true);
        Out(new Vector3(10, 0, 10));
        Assert.True(info.IsDead(0));
        Assert.True(repair.action.gameObject.activeSelf);

        items.AddToInventory(sItemManager.WRENCH, 1);
        items.EquipFromInventory(sItemManager.WRENCH);
        EngineLoop.Step(30);
        hud.energy = 100; // under one bar of four: too tired
        Press();
        EngineLoop.Step(10);
        Assert.True(guy.GetComponent<sCharacterController>().enabled);
        Assert.Equal("low energy", Get(Get<System.Collections.IList>(hud, "particles")[0], "s"));
        // The refused press leaves the damage untouched, and the player keeps control.
        Assert.True(repair.damage > 0.9f);

        hud.energy = 720;
        var R = TruckRig.Canvas();
        Set(hud, "R", R);
        EngineLoop.Step(30);
        Press();
        Assert.False(guy.GetComponent<sCharacterController>().enabled);
        EngineLoop.Step(60);
        // With damage 1 and DPS 0.5, the test expects about half the damage gone after the first
        // 60 steps and all of it after 120.
        Assert.InRange(repair.damage, 0.4f, 0.5f);
        TruckRig.AssertFixingBar(R, repair.damage);
        EngineLoop.Step(60);

        Assert.Equal(0f, repair.damage);
        Assert.True(guy.GetComponent<sCharacterController>().enabled);
        // Once the repair ends, the player is expected back at the spot it started from, within 1
        // cm.
        Assert.True(Vector3.Distance(new Vector3(10, 0, 10), guy.transform.position) < 0.01f);
        Assert.False(info.IsDead(0));
        // The counter seeded with 10 reads 0 after a completed repair. The expected dialog pairs
        // that 0 with the line "Bob 0.".
        Assert.Equal(0, sSaveSystem.GetInt("deliveryNPCBob", -1));
        Assert.Equal("Hey.\nBob 0.", shop.dialog);
        Assert.True(fixedModel.activeSelf);
        Assert.False(broken.activeSelf);

        // Nothing left to fix: the wrench ends the work at once, with one more celebration.
        EngineLoop.Step(30);
        Press();
        EngineLoop.Step(10);
        Assert.True(guy.GetComponent<sCharacterController>().enabled);
        // The template itself is named "Confetti", so only clones are counted: one from finishing
        // the repair and one from this press.
        Assert.Equal(2, Object.FindObjectsByType<Transform>(FindObjectsSortMode.None).Count(t => t.name == "Confetti(Clone)"));
    }
}
