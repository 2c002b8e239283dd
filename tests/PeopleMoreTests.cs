/*
 * Covers more talking and reward components through the shop rig. These include a dog guy who
 * toggles objects during a dip to black, and GiveProgram and GiveUpgrade rewards that destroy
 * themselves when done. Also covered are distance-triggered scripted dialog, a shopkeeper refused
 * by something on his head, an old roadside NPC that takes over the car camera, and a corrupt
 * clerk whose lines are rebuilt. Each test reads the HUD dialog through ReadDialog or steps frames
 * until a timed effect is due.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class PeopleMoreTests : ShopTest
{
    [Fact]
    public void BasicDogGuyTalksThenTogglesHisObjectsOnceWhileTheScreenIsDark()
    {
        World(money: 0);
        var go = new GameObject("Dog guy");
        // The object is built inactive so the dog guy's fields are set before it starts, and it is
        // activated afterwards.
        go.SetActive(false);
        go.transform.position = new Vector3(10, 0, 11.5f);
        // Body, Humming and DogHead are supplied as children, and Humming gets an AudioSource.
        Child(go.transform, "Body").localPosition = new Vector3(0, -0.5f, 0);
        Child(go.transform, "Humming").gameObject.AddComponent<AudioSource>();
        var dogGuy = go.AddComponent<BasicDogGuy>();
        dogGuy.dogHead = Child(go.transform, "DogHead").gameObject;
        dogGuy.campfire = new GameObject("Campfire");
        dogGuy.dialog = new[] { "Warm fire.", "Still warm." };
        var bridge = new GameObject("Bridge");
        bridge.SetActive(false);
        var rock = new GameObject("Rock");
        dogGuy.toEnable = new[] { bridge };
        dogGuy.toDisable = new[] { rock };
        go.SetActive(true);
        Out(new Vector3(10, 0, 10));

        Press();
        EngineLoop.Step(60);
        while (!hud.dialog.lineComplete) EngineLoop.Step();
        Assert.Equal("Warm fire.", hud.dialog.currentLine);
        // Pressing at the end of the line starts the dip to black, and the objects switch only
        // past 0.5 s into it.
        Press();
        EngineLoop.Step(20);
        Assert.False(bridge.activeSelf);
        Assert.True(Get<bool>(hud, "dippingToBlack"));
        EngineLoop.Step(20); // past 0.5 s into the dip
        Assert.True(bridge.activeSelf);
        Assert.False(rock.activeSelf);
        // A dialogIndex of 1 marks the first talk as done, so the toggles do not run on the next
        // talk.
        Assert.Equal(1, dogGuy.dialogIndex);

        bridge.SetActive(false); // a second talk says the last line and toggles nothing
        EngineLoop.Step(120);
        Press();
        EngineLoop.Step(60);
        Assert.Equal(new[] { "Still warm." }, ReadDialog());
        EngineLoop.Step(90);
        Assert.False(bridge.activeSelf);
    }

    [Fact]
    public void GiveProgramUnhidesTheDesktopFileAndGoes()
    {
        World(money: 0);
        var screen = new GameObject("Screen");
        screen.SetActive(false);
        var desktop = screen.AddComponent<DesktopDotExe>();
        // The desktop component is disabled so that only its file list is involved.
        desktop.enabled = false;
        desktop.files = new List<DesktopDotExe.File>
        {
            new DesktopDotExe.File(null, null) { name = "Snake", visible = false },
            new DesktopDotExe.File(null, null) { name = "Mail", visible = false },
        };
        screen.SetActive(true);
        // GiveProgram finds the file by name and makes only that one visible.
        var giver = Make<GiveProgram>("Reward", g => g.programName = "Snake");
        EngineLoop.Step(2);
        Assert.True(desktop.files[0].visible);
        Assert.False(desktop.files[1].visible);
        // Assert.False on the Unity object shows that the reward destroyed itself.
        Assert.False(giver);
    }

    [Fact]
    public void GiveUpgradeEnablesItInTheDarkWithInputLockedThenResumesTheDialog()
    {
        World(money: 0);
        var upgrade = new GameObject("Plough");
        upgrade.SetActive(false);
        hud.dialog.vowelsOnly = false;
        // The dialog is paused on its first line when the upgrade is given, so the test can see it
        // resume afterwards.
        hud.dialog.DoDialog("Here.\nEnjoy.", null);
        EngineLoop.Step(60);
        Assert.Equal("Here.", hud.dialog.currentLine);
        var giver = Make<GiveUpgrade>("Reward", g => g.toEnable = upgrade);
        // At 24 steps the screen is dark and input is locked but the upgrade is not yet on, and by
        // 36 it is enabled.
        EngineLoop.Step(24);
        Assert.False(upgrade.activeSelf);
        Assert.True(sInputManager.players[0].lockInput);
        EngineLoop.Step(12);
        Assert.True(upgrade.activeSelf);
        EngineLoop.Step(100);
        Assert.True(sInputManager.players[0].lockInput);
        // Input stays locked through step 136 and unlocks by step 156, when the giver is also
        // gone.
        EngineLoop.Step(20);
        Assert.False(sInputManager.players[0].lockInput);
        Assert.False(giver);
        EngineLoop.Step(60);
        // After that the paused dialog moves on to its second line.
        Assert.Equal("Enjoy.", hud.dialog.currentLine);
    }

    [Fact]
    public void ScriptedDialogSpeaksEachTriggerOnceInOrderWithTheItemForced()
    {
        World(money: 0);
        Out(new Vector3(10, 0, 10));
        // Item 3 is put in the inventory so forcedItem can equip it when a trigger fires.
        items.inventory.Add(3);
        var a = new GameObject("A").transform;
        a.position = new Vector3(10, 0, 14);
        var b = new GameObject("B").transform;
        b.position = new Vector3(10, 0, 15);
        var script = Make<ScriptedDialog>("Script", s =>
        {
            s.activator = guy.transform;
            // Both triggers are 0.5 m from the point (10, 0, 14.5), so one walk there queues both
            // lines in list order.
            s.triggerDistance = 2;
            s.forcedItem = 3;
            s.triggers = new List<ScriptedDialog.DialogTrigger>
            {
                new() { trigger = a, dialog = "Look, a lake." },
                new() { trigger = b, dialog = "Careful on the ice." },
            };
        });
        // From z 10 the guy is 4 m from the nearest trigger, beyond the 2 m distance, so nothing
        // starts.
        EngineLoop.Step(10);
        Assert.False(hud.dialog.dialogStarted);
        Walk(new Vector3(10, 0, 14.5f));
        Assert.Equal(3, items.heldItemIndex);
        Assert.Equal(new[] { "Look, a lake.", "Careful on the ice." }, ReadDialog());
        // Walking to the same spot again says nothing, because each trigger fires only once and
        // the queue is left empty.
        Walk(new Vector3(10, 0, 14.5f));
        Assert.Empty(ReadDialog());
        Assert.Empty(script.dialogQueue);
    }

    [Fact]
    public void AShopkeeperWithSomethingOnHisHeadSaysDoYouMindAndStaysClosed()
    {
        World(money: 0);
        Make<sNPCInformation>("NPC info", n =>
        {
            n.dialogAsset = new TextAsset("key,Bob\nvoice,low\nnote,\ngreeting,Hey.\nsign-off,Later.\n0,Bob 0.\n1,Bob 1.\n");
            n.npcData = new List<sNPCInformation.NPC> { new() { name = "Bob", dialog = new() } };
        });
        var bob = Person("Bob", new Vector3(10, 0, 11));
        var shop = bob.AddComponent<sShopNPC>();
        shop.camTarget = Child(bob.transform, "CamTarget").gameObject;
        bob.SetActive(true);
        var hat = new GameObject("Box on his head");
        // With a collider 2.5 m above Bob, the talk gives only "Do you mind?" and the shop stays
        // closed.
        hat.transform.position = new Vector3(10, 2.5f, 11);
        hat.AddComponent<BoxCollider>();
        Out(new Vector3(10, 0, 10));

        Press();
        Assert.Equal(new[] { "Do you mind?" }, ReadDialog());
        EngineLoop.Step(120);
        // The interaction point under Bob is found inactive two seconds after the exchange.
        Assert.False(bob.GetComponentInChildren<InteractionPoint>(true).gameObject.activeSelf);
    }

    [Fact]
    public void TheOldRoadsideNpcTalksWhenTheTruckStopsByAndHoldsTheCamera()
    {
        World(money: 0);
        // The truck is kinematic so it stays stopped 3 m from the trigger for the whole test.
        car.rb.isKinematic = true;
        var camGo = new GameObject("Car camera");
        camGo.SetActive(false);
        var cam = camGo.AddComponent<sCarCamera>();
        cam.enabled = false;
        var road = new GameObject("Road").transform;
        // Settings slot 0 holds the road target, and slot 3 is where the NPC puts its camera
        // target while it talks.
        cam.cameraSettings = new List<sCarCamera.Settings> { new() { target = road }, new(), new(), new() };
        camGo.SetActive(true);
        var gate = new GameObject("Gate");
        gate.SetActive(false);
        var npc = Make<sNPC_OLD>("Old NPC", n =>
        {
            n.hud = hud;
            n.carCamera = cam;
            n.trigger = Child(n.transform, "Trigger");
            n.trigger.position = car.transform.position + Vector3.forward * 3;
            n.cameraTarget = Child(n.transform, "Face");
            n.dialog = new[]
            {
                new sNPC_OLD.Dialog { text = "Stop here.", duration = 1, frames = new[] { 0 }, waitFor = new GameObject[0], toEnable = new[] { gate }, toDisable = new GameObject[0] },
                new sNPC_OLD.Dialog { text = "Bye.", duration = 1, frames = new[] { 0 }, waitFor = new GameObject[0], toEnable = new GameObject[0], toDisable = new GameObject[0] },
            };
        });
        npc.Init(null);
        // The HUD's private particles list holds the floating texts, and the s field of the last
        // one is the line shown.
        var shown = Get<List<sHUD.Particles>>(hud, "particles");
        EngineLoop.Step(25);
        Assert.Equal(0, cam.settingsIndex);
        EngineLoop.Step(10); // over 0.5 s stopped in range
        Assert.Equal(3, cam.settingsIndex);
        Assert.Same(npc.cameraTarget, cam.cameraSettings[3].target);
        Assert.Equal("Stop here.", Get<string>(shown[^1], "s"));
        EngineLoop.Step(62);
        // The first line enables the gate after its one-second duration, and then the second line
        // appears.
        Assert.True(gate.activeSelf);
        Assert.Equal("Bye.", Get<string>(shown[^1], "s"));
        EngineLoop.Step(62);
        Assert.Equal(1, npc.dialogIndex);
        Assert.Equal(0, cam.settingsIndex);
        // After the last line the camera returns to slot 0, and that slot still has its road
        // target.
        Assert.Same(road, cam.cameraSettings[0].target);
    }

    [Fact]
    public void ACorruptClerkGreetsWithHisOwnWordsAndBorrowsAnotherCharactersLine()
    {
        World(money: 0);
        // Eleven characters C0 to C10 have 18 rows keyed 0 to 17, and each cell reads "Cc line
        // (row - 4). Really".
        var sheet = "key" + string.Concat(Enumerable.Range(0, 11).Select(c => ",C" + c)) + "\n";
        for (int row = 0; row < 18; row++)
            sheet += row + string.Concat(Enumerable.Range(0, 11).Select(c => ",C" + c + " line " + (row - 4) + ". Really")) + "\n";
        Make<sNPCInformation>("NPC info", n =>
        {
            n.dialogAsset = new TextAsset(sheet);
            n.npcData = Enumerable.Range(0, 11).Select(c => new sNPCInformation.NPC { name = "C" + c, dialog = new() }).ToList();
        });
        var clerk = Person("Clerk", new Vector3(10, 0, 11.5f));
        var npc = clerk.AddComponent<sTransactionNPC>();
        npc.skipInfo = true;
        npc.dialog = new[] { "Hello.", "Nice day.", "$noPay Come back.", "Thanks." }.Select(t => new sTransactionNPC.Dialog { text = t }).ToArray();
        var checkout = clerk.AddComponent<GenericItemCheckout>();
        checkout.exit = new GameObject("Exit");
        var corrupt = clerk.AddComponent<sNPCCorrupt>();
        corrupt.lineIndex = 1;
        corrupt.suffix = "Hm.";
        corrupt.theft = "Keep it.";
        corrupt.greeting = "h i";
        corrupt.goodbye = "b y e";
        clerk.SetActive(true);
        Out(new Vector3(10, 0, 10));
        // sNPCCorrupt replaces the text after $noPay with its goodbye before any talk takes place.
        Assert.Equal("$noPay b y e", npc.dialog[2].text);

        Press();
        // The borrowed line is C10's row 16 (16 - 4 = 12), split at the sentence break, followed
        // by ":) ?" and the suffix.
        Assert.Equal(new[] { "h i", "C10 line 12.", "Really", ":) ?", "Hm.", "b y e" }, ReadDialog());
        Assert.Equal(1, corrupt.currentLine);
        // The theft text is written into the checkout's theftDialog.
        Assert.Equal(new[] { "Keep it." }, checkout.theftDialog.Select(d => d.text));
    }
}
