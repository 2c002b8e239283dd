/*
 * Drives shop sales end to end from the on-foot player: a fuel clerk, shelf goods, carried items,
 * an upgrade, a blind bag and a roadside toll. Each test sets money and other state through World,
 * builds the seller as a Person with sTransactionNPC, then walks, presses, and checks the spoken
 * lines, money, inventory and exit. Script lines that begin with $ are not spoken as written.
 * ReadDialog returns the plain lines and the price line, plus the text after $noPay when there is
 * nothing to sell. An inactive exit object is how a store keeps the player in until the goods are
 * paid for.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ShopTests : ShopTest
{
    /// <summary>
    /// Wraps plain strings as transaction dialog entries, so each test can write its script inline.
    /// </summary>
    static sTransactionNPC.Dialog[] Lines(params string[] texts) =>
        texts.Select(t => new sTransactionNPC.Dialog { text = t }).ToArray();

    [Fact]
    public void FuelClerkFillsTheTankByTheLitreAtThePostedPrice()
    {
        World(money: 100, fuel: 14);
        var clerk = Person("Fuel clerk", new Vector3(10, 0, 11.5f));
        var npc = clerk.AddComponent<sTransactionNPC>();
        npc.skipInfo = true;
        npc.partialPayments = true;
        npc.dialog = Lines("Hi there.", "$noPay tank", "$price", "$partial", "$cantPay ", "Drive safe.");
        clerk.AddComponent<FuelPrice>().costPerLiter = 1.5f;
        clerk.SetActive(true);
        Out(new Vector3(10, 0, 10));

        Press();
        var said = ReadDialog();

        // $30 at 1.5 a litre is 20 litres, which takes the tank from 14 to 34 and the money from
        // 100 to 70.
        Assert.Equal(new[] { "Hi there.", "That will cost $30.00", "Drive safe." }, said);
        Assert.Equal(34f, hud.fuel);
        Assert.Equal(70f, hud.money);
    }

    [Fact]
    public void ShelfGoodsBlockTheExitUntilPaidAtTheCheckout()
    {
        World(money: 20);
        var store = new GameObject("Store");
        var shelf = Person("Shelf", new Vector3(10, 0.5f, 11));
        shelf.transform.SetParent(store.transform);
        var goods = shelf.AddComponent<PurchasableItem>();
        goods.itemIndex = 3;
        goods.display = Child(shelf.transform, "Box").gameObject;
        shelf.SetActive(true);
        var exit = new GameObject("Exit door");
        exit.transform.position = new Vector3(20, 0.5f, 11);
        var clerk = Person("Clerk", new Vector3(30, 0, 11.5f));
        clerk.transform.SetParent(store.transform);
        var npc = clerk.AddComponent<sTransactionNPC>();
        npc.skipInfo = true;
        npc.partialPayments = true;
        npc.dialog = Lines("Hello.", "$noPay ", "$price", "$cantPay ", "Thanks.");
        clerk.AddComponent<Checkout>().exit = exit;
        clerk.GetComponent<Checkout>().theftDialog = Lines("Pay first.");
        clerk.SetActive(true);

        Out(new Vector3(10, 0, 10));
        Press();
        Assert.Equal(3, items.heldItemIndex);
        // Picking the goods up renames the shelf to its put-back prompt.
        Assert.Equal("put back", shelf.name);
        // Backspace stows the held item, which leaves item 3 in the inventory while the exit stays
        // closed.
        Press("<Keyboard>/backspace");
        Assert.Equal(new[] { 3 }, items.inventory);
        Assert.False(exit.activeSelf);

        Walk(new Vector3(20, 0, 10));
        Press();
        Assert.Equal(new[] { "Pay first." }, ReadDialog());

        Walk(new Vector3(30, 0, 10));
        Press();
        Assert.Equal(new[] { "Hello.", "That will cost $7.00", "Thanks." }, ReadDialog());
        // The $7 price leaves 13 of the 20. After paying, the inventory is emptied and item 3 is
        // kept in inventoryBackup.
        Assert.Equal(13f, hud.money);
        Assert.Empty(items.inventory);
        Assert.Equal(new[] { 3 }, items.inventoryBackup);
        Assert.True(exit.activeSelf);
    }

    /// <summary>A sled for sale (Pickup + PurchaseItem, item 5, two in the pack) at (10, 1.5, 11); the exit at x 20; the clerk with GenericItemCheckout at x 30.</summary>
    (GameObject sled, GameObject exit) SledShop()
    {
        var sled = Person("Sled", new Vector3(10, 0.5f, 11));
        sled.AddComponent<Pickup>();
        var sale = sled.AddComponent<PurchaseItem>();
        sale.itemIndex = 5;
        sale.count = 2;
        sled.SetActive(true);
        var exit = new GameObject("Exit door");
        exit.transform.position = new Vector3(20, 0.5f, 11);
        var clerk = Person("Clerk", new Vector3(30, 0, 11.5f));
        var npc = clerk.AddComponent<sTransactionNPC>();
        npc.skipInfo = true;
        npc.dialog = Lines("Hello.", "$noPay ", "$price", "$cantPay ", "Thanks.");
        clerk.AddComponent<GenericItemCheckout>().exit = exit;
        clerk.SetActive(true);
        Out(new Vector3(10, 0, 10));
        Press();
        return (sled, exit);
    }

    [Fact]
    public void CarriedGoodsAreStoppedAtTheExitThenPaidAndHandedOver()
    {
        World(money: 30);
        var (sled, exit) = SledShop();
        // Carrying the sled does not make it the held item. Its pickup label shows item 5 and the
        // price for the pack.
        Assert.Equal(-1, items.heldItemIndex);
        Assert.Equal("item5\n$22.00", sled.GetComponent<Pickup>().pickup.name);
        EngineLoop.Step();
        Assert.False(exit.activeSelf);

        Walk(new Vector3(20, 0, 10));
        Press();
        Assert.Equal(new[] { "You need to pay for that" }, ReadDialog());

        Walk(new Vector3(30, 0, 10));
        Press();
        Assert.Equal(new[] { "Hello.", "That will cost $22.00", "Thanks." }, ReadDialog());
        // 30 - 22 leaves 8, and the sled becomes held item 5.
        Assert.Equal(8f, hud.money);
        Assert.Equal(5, items.heldItemIndex);
        Assert.Equal(new[] { 5 }, items.inventory);
        // The paid pickup is expected to sit two levels below the sled's parent.
        Assert.Equal(sled.transform.parent, sled.GetComponent<Pickup>().pickup.transform.parent.parent);
        Assert.True(exit.activeSelf);
    }

    [Fact]
    public void InTheShutdownEndingGoodsWalkOutUnpaid()
    {
        World(money: 30, ending: EndingManager.Ending.shutdown);
        var (sled, exit) = SledShop();
        Assert.False(exit.activeSelf);

        Walk(new Vector3(20, 0, 10));
        Press();

        // In the shutdown ending, walking out opens the exit, hands over item 5, charges nothing
        // and destroys the sled.
        Assert.True(exit.activeSelf);
        Assert.Equal(5, items.heldItemIndex);
        Assert.Equal(new[] { 5 }, items.inventory);
        Assert.Equal(30f, hud.money);
        Assert.False(sled);
    }

    [Fact]
    public void AnUpgradeIsStoppedAtTheExitThenPaidAndInstalled()
    {
        World(money: 30);
        var winch = new GameObject("Winch");
        winch.SetActive(false);
        var box = Person("Winch box", new Vector3(10, 0.5f, 11));
        box.AddComponent<Pickup>();
        var sale = box.AddComponent<PurchaseUpgrade>();
        sale.label = "winch";
        sale.description = "Pulls you out.";
        sale.price = 12;
        sale.upgradeToggle = winch;
        box.SetActive(true);
        var exit = new GameObject("Exit door");
        exit.transform.position = new Vector3(20, 0.5f, 11);
        var clerk = Person("Mechanic", new Vector3(30, 0, 11.5f));
        var npc = clerk.AddComponent<sTransactionNPC>();
        npc.skipInfo = true;
        npc.dialog = Lines("Hello.", "$noPay ", "$itemDescription", "$price", "$cantPay ", "Bye.");
        clerk.AddComponent<UpgradeCheckout>().exit = exit;
        clerk.SetActive(true);
        Out(new Vector3(10, 0, 10));
        Press();
        // The upgrade's pickup takes the label as its name.
        Assert.Equal("winch", box.GetComponent<Pickup>().pickup.name);

        Walk(new Vector3(20, 0, 10));
        Press();
        Assert.Equal(new[] { "You need to pay for that" }, ReadDialog());

        Walk(new Vector3(30, 0, 10));
        Press();
        // $itemDescription brings in the description. The last line is the install notice rather
        // than the script's own "Bye.".
        Assert.Equal(new[] { "Hello.", "Pulls you out.", "That will cost $12.00", "Your upgrade will be installed right away." }, ReadDialog());
        Assert.Equal(18f, hud.money);
        EngineLoop.Step(120);
        // The winch is switched on within 120 steps, and "All set!" follows within 100 more, after
        // which nothing is held.
        Assert.True(winch.activeSelf);
        EngineLoop.Step(100);
        Assert.Equal(new[] { "All set!" }, ReadDialog());
        Assert.False(items.holdingItem);
    }

    [Fact]
    public void ABlindBagUnlocksTheLastLockedCosmeticThenThereIsNothingToSell()
    {
        World(money: 60);
        var wardrobe = Make<sCosmeticInfo>("Cosmetics", c => c.cosmetics = new[]
        {
            new sCosmeticInfo.Info { name = "cap", unlocked = true },
            new sCosmeticInfo.Info { name = "scarf" },
        });
        var clerk = Person("Gacha clerk", new Vector3(10, 0, 11.5f));
        var npc = clerk.AddComponent<sTransactionNPC>();
        npc.skipInfo = true;
        npc.dialog = Lines("Hi.", "$noPay Sold out.", "$price", "$cantPay ", "Enjoy.");
        clerk.AddComponent<GachaPurchase>();
        clerk.SetActive(true);
        Out(new Vector3(10, 0, 10));

        Press();
        // $50 out of 60 leaves 10. The only locked cosmetic, scarf at index 1, is the one unlocked
        // and saved.
        Assert.Equal(new[] { "Hi.", "That will cost $50.00", "Enjoy." }, ReadDialog());
        Assert.Equal(10f, hud.money);
        Assert.True(wardrobe.HasCosmetic(1));
        Assert.True(sSaveSystem.GetBool("costmeticUnlocked_scarf", false));
        EngineLoop.Step(120);
        // Assert.Single also checks that exactly one particle message was shown.
        Assert.Equal("unlocked scarf", Get(Assert.Single(Get<System.Collections.IList>(hud, "particles")), "s"));

        Walk(new Vector3(10, 0, 10));
        Press();
        // With nothing left locked, the text after $noPay is spoken and no money is taken.
        Assert.Equal(new[] { "Hi.", "Sold out." }, ReadDialog());
        Assert.Equal(10f, hud.money);
    }

    [Fact]
    public void ATollIsPaidOnceTheTruckComesBackAndStopsBesideIt()
    {
        World(money: 10);
        // A kinematic body stays exactly where the test places it.
        car.rb.isKinematic = true;
        var gate = new GameObject("Open road");
        gate.SetActive(false);
        var toll = Make<ProximityPay>("Toll", p => { p.hud = hud; p.price = 40; p.toEnable = new[] { gate }; });
        toll.transform.position = new Vector3(0, 0, 30);
        EngineLoop.Step(30);
        // Money is raised only after the first 30 steps. The truck is then placed about 3.6 m from
        // the toll.
        hud.money = 50;
        car.transform.position = new Vector3(2, 0.45f, 27);
        EngineLoop.Step(25);
        Assert.False(gate.activeSelf);

        // The gate opens 25 to 35 steps after the truck stops beside the toll, and nTowns reads 2.
        EngineLoop.Step(10);
        Assert.True(gate.activeSelf);
        Assert.Equal(2, hud.navigation.nTowns);
        Assert.Equal(50f, hud.money);
        EngineLoop.Step(60);
        // The charge lands after the gate opens: 50 - 40 leaves 10 within 60 more steps.
        Assert.Equal(10f, hud.money);
    }
}
