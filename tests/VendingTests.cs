/*
 * Drives a vending machine through the shop's test world. Machine builds the machine with a button
 * child and a slot child, and each test stands the player in front of it with Out. Press then acts
 * on the machine's InteractionPoint, whose name shows the current prompt. Between presses the
 * tests step the engine loop and read hud.money and the held item, following a purchase through
 * payment, jam, kick and pickup, and through the two refund paths.
 */
using UnityEngine;
using Xunit;

public class VendingTests : ShopTest
{
    /// <summary>A machine selling item 4 for $5 at (10, 0, 11), its button and slot at its front.</summary>
    VendingMachine Machine()
    {
        var go = Person("Vending machine", new Vector3(10, 0, 11));
        var machine = go.AddComponent<VendingMachine>();
        machine.itemIndex = 4;
        machine.buttonPosition = Child(go.transform, "Button");
        machine.buttonPosition.localPosition = new Vector3(0.2f, 0.5f, 0);
        machine.dispensorPosition = Child(go.transform, "Slot");
        machine.dispensorPosition.localPosition = new Vector3(0, 0.3f, 0);
        go.SetActive(true);
        return machine;
    }

    [Fact]
    public void PayKickTheJamAndTakeTheCan()
    {
        World(money: 12);
        var machine = Machine();
        Out(new Vector3(10, 0, 10));
        var point = machine.GetComponentInChildren<InteractionPoint>();
        Assert.Equal("buy", point.name);

        Press();
        // Paying takes the $5 at once: 12 - 5 = 7. Money is still 7 after the can is taken, so
        // kicking and taking cost nothing more.
        Assert.Equal(7f, hud.money);
        Random.InitState(1); // the check passes (not the 1 in 100), then one jam
        EngineLoop.Step(180);
        Assert.Equal("kick", point.name);
        Press();
        EngineLoop.Step(90);
        Assert.Equal("take", point.name);
        Press();
        EngineLoop.Step(10);

        Assert.Equal(4, items.heldItemIndex);
        Assert.Equal(7f, hud.money);
    }

    [Fact]
    public void TheOneInAHundredRejectAndAShortPaymentAreRefunded()
    {
        World(money: 12);
        var machine = Machine();
        Out(new Vector3(10, 0, 10));
        var point = machine.GetComponentInChildren<InteractionPoint>();

        Press();
        Random.InitState(146); // the 1 in 100
        EngineLoop.Step(230);
        Assert.Equal(12f, hud.money);
        Assert.Equal("try again", point.name);

        // With $3 against the $5 price the press is refused: money stays 3 and no item is held.
        hud.money = 3;
        EngineLoop.Step(120);
        Press();
        EngineLoop.Step(230);
        Assert.Equal(3f, hud.money);
        Assert.Equal("not enough", point.name);
        Assert.False(items.holdingItem);
    }
}
