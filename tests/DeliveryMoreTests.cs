using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class DeliveryMoreTests : DeliveryTest
{
    [Fact]
    public void AChallengeOnTheBoardIsTimedFromPickupItsBestTimeKeptInTheSaveAndACancelledRunKeepsIt()
    {
        SaveSlot();
        World();
        var rush = new ChallengeManager.Challenge { name = "Rush", difficulty = 3, timeToBeat = 60, shop = shop, destination = drop, payloadPrefab = PackagePrefab() };
        var board = Board(b => b.GetComponent<ChallengeManager>().challenges.Add(rush));
        EngineLoop.Step(70);

        // Clicked from "local", the challenges tab beside it offers the closest challenge first;
        // picked, started, and (standing in for the player) the owner's talk ends and the package
        // is picked up, going inactive.
        GameObject Run()
        {
            board.screenSystem.SetMenu(0);
            board.screenSystem.OpenMenu();
            Click(40, 14);
            Click(110, 14);
            EngineLoop.Step(60);
            var job = board.jobs[0];
            Assert.Equal(("Rush 1", true, rush), (job.name, job.isChallenge, job.challenge));
            Click(60, 60);
            Click(164, 232);
            EngineLoop.Step(200);
            Click(226, 210);
            EngineLoop.Step();
            Assert.Single(Object.FindObjectsByType<sShopNPC>(FindObjectsSortMode.None), n => n.camTarget.activeSelf).camTarget.SetActive(false);
            EngineLoop.Step(30);
            var package = Assert.Single(PayloadObject.PayloadObjects).gameObject;
            package.SetActive(false);
            return package;
        }

        // Carried 10 s and set down on the drop-off: completed in time, the time saved.
        var package = Run();
        EngineLoop.Step(600);
        Assert.Equal(2, board.progress);
        package.transform.position = drop.transform.position;
        package.SetActive(true);
        EngineLoop.Step(5);
        Assert.Equal(0, board.progress);
        Assert.InRange(rush.set.bestTime, 10f, 10.2f);
        Assert.True(rush.set.complete);
        float best = sSaveSystem.GetFloat("challenge_Rush_0");
        Assert.Equal(rush.set.bestTime, best);

        // A second run cancelled after its pickup keeps the best time.
        Run();
        EngineLoop.Step(60);
        board.CancelDelivery();
        EngineLoop.Step(5);
        Assert.Equal((0, best, best), (board.progress, rush.set.bestTime, sSaveSystem.GetFloat("challenge_Rush_0")));
    }

    [Fact]
    public void APackageThatHitsSomethingOffTheTruckBreaksWithItsSoundAndParticles()
    {
        // The truck's payload pivot holds a box 3 m off it, lying in a post off the truck.
        var pivot = Truck();
        var sound = AudioClip.Create("break", 44100, 1, 44100, false);
        var box = Box(pivot, new Vector3(0, 0, 3), sound);
        var post = new GameObject("Post").AddComponent<BoxCollider>();
        post.transform.position = new Vector3(0, 0, 3);

        EngineLoop.Step(30);
        Assert.Null(box.transform.parent);
        EngineLoop.Step(40);

        Assert.True(box == null);
        var played = Object.FindObjectsByType<AudioSource>(FindObjectsSortMode.None).Where(a => a.clip == sound).ToList();
        Assert.True(Assert.Single(played).isPlaying);
    }

    [Fact]
    public void TapeCarriedFromTheLastSceneHoldsTheCargoUntilItLeavesTheBed()
    {
        Make<InterSceneData>("InterSceneData");
        InterSceneData.SetBool("WasTaped", true);
        var pivot = Truck();
        var box = Box(Child(pivot, "Package"), Vector3.zero, null);
        var straps = Straps(pivot);

        // 0.1 s in, the saved tape is strapped over the cargo; its boxes are locked in place.
        EngineLoop.Step(10);
        Assert.True(straps.line.enabled);
        Assert.True(straps.line.positionCount >= 3);
        Assert.Null(box.GetComponent<sPackageGravity>());
        Assert.Null(box.GetComponent<Rigidbody>());

        // Cargo gone from the bed: the strap ends and the next scene gets no tape.
        Object.Destroy(pivot.GetChild(0).gameObject);
        EngineLoop.Step(2);
        Assert.False(straps.line.enabled);
        Assert.False(InterSceneData.GetBool("WasTaped", true));
    }

    [Fact]
    public void ANewGameStartsLockedWithItsItemsInTheFirstTownAndOpensTheNextOnceItCanPay()
    {
        SaveSlot();
        sSaveSystem.SetInt("deliveryStartGame", 1);
        World();
        var board = Board();
        nav.towns = nav.towns.Append(Town("Gamma", 0, 2000)).ToArray();
        var items = guy.GetComponentInChildren<sItemManager>();
        items.itemInfo = Enumerable.Range(0, 6).Select(i => new sItemManager.ItemInfo { price = 20 }).ToArray();
        var input = Object.FindFirstObjectByType<sInputManager>();
        var onboard = Make<OnboardManager>("Onboard", o =>
        {
            o.defaultInput = input;
            o.townResetVolumes = new[] { new GameObject("Reset Alpha") };
            o.energyMail = Mail("energy");
            o.fuelMail = Mail("fuel");
            o.coldMail = Mail("cold");
            o.cameraMail = Mail("camera");
            o.startingInventory = new List<int> { 3, 7 };
            o.death = Make<DeathManager>("Death");
        });
        EngineLoop.Step(5);

        // Locked in first person with the starting items; jobs only inside the first town.
        Assert.True(input.lockInput);
        Assert.True(guy.cam.firstPerson);
        Assert.Equal(new[] { 3, 7 }, items.inventory);
        Assert.Equal((0, true), (onboard.phase, board.sameTownDeliveries));
        Assert.Equal(new[] { true, false, false }, nav.towns.Select(t => t.gameObject.activeSelf));

        // The first pause unlocks; 2 s after it the camera mail opens, out of first person.
        Press("<Keyboard>/escape");
        Assert.True(PauseSystem.paused);
        Assert.False(input.lockInput);
        Press("<Keyboard>/escape");
        EngineLoop.Step(130);
        Assert.True(onboard.cameraMail.activeSelf);
        Assert.False(guy.cam.firstPerson);

        // Money over item 5's price opens the third town; low fuel and cold send their mails.
        hud.money = 25;
        hud.fuel = 0;
        hud.temperature = 10;
        EngineLoop.Step(2);
        Assert.Equal((1, false), (onboard.phase, board.sameTownDeliveries));
        Assert.Equal(new[] { true, false, true }, nav.towns.Select(t => t.gameObject.activeSelf));
        Assert.True(onboard.fuelMail.activeSelf && onboard.coldMail.activeSelf);
    }

    [Fact]
    public void SkippingTheTutorialInRallyModeOpensTheWorldAndGivesGpsAndTheDefaultItemsOnce()
    {
        World();
        Board();
        var items = guy.GetComponentInChildren<sItemManager>();
        items.inventory.Add(4);
        var upgrades = Make<TruckUpgrades>("Upgrades", u => u.enabled = false);
        var tutorial = new GameObject("Tutorial Town");
        var closed = Mail("Closed Road");
        sEasyRallyToggle.active = true;
        Make<sSkipTutorial>("Skip", s =>
        {
            s.toDisable = new[] { tutorial };
            s.toEnable = new[] { closed };
            s.defaultItems = new[] { 4, 9 };
        });
        sEasyRallyToggle.active = false;
        EngineLoop.Step(2);

        Assert.Equal((false, true, true), (tutorial.activeSelf, closed.activeSelf, upgrades.hasGPS));
        Assert.Equal(new[] { 9, 4 }, items.inventory);
    }

    static GameObject Mail(string name)
    {
        var mail = new GameObject(name + " mail");
        mail.SetActive(false);
        return mail;
    }

    static void Press(string key)
    {
        InputHost.Press(key);
        EngineLoop.Step(2);
        InputHost.Release(key);
        EngineLoop.Step(2);
    }

    /// <summary>The truck root on the "Car" layer, with its payload pivot.</summary>
    static Transform Truck()
    {
        var truck = new GameObject("Truck") { layer = LayerMask.NameToLayer("Car") };
        return Child(truck.transform, "PayloadPivot");
    }

    /// <summary>A package box with its gravity under parent, breaking with the given sound.</summary>
    static GameObject Box(Transform parent, Vector3 local, AudioClip sound)
    {
        var effect = new GameObject("Break Particles");
        effect.AddComponent<AudioSource>();
        var box = new GameObject("Box");
        box.SetActive(false);
        box.transform.SetParent(parent, false);
        box.transform.localPosition = local;
        box.AddComponent<BoxCollider>();
        box.AddComponent<Rigidbody>().useGravity = false;
        var gravity = box.AddComponent<sPackageGravity>();
        gravity.forceCurve = AnimationCurve.Constant(0, 100, 0);
        gravity.breakParticles = effect;
        gravity.breakSound = sound;
        box.SetActive(true);
        return box;
    }
}
