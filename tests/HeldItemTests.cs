/*
 * Checks items the guy holds on foot: the radio, lantern, thrown items, drinks, birdseed and
 * shovel. Hold puts a prefab behind an item id, moves it through the inventory into the hands and
 * waits half a second. Ground gives a flat terrain for height sampling, and Hands adds the two
 * hand objects that the birdseed and shovel position. Most tests press to use the item and then
 * step frames. The birdseed and shovel tests send their named step methods with SendMessage to
 * move through each stage.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class HeldItemTests : OnFootTest
{
    /// <summary>Makes the prefab item id, takes it from the inventory into the hands, away from the truck's points.</summary>
    T Hold<T>(int id, GameObject prefab) where T : Component
    {
        // The prefab replaces the table entry for this id, so each test here uses its own id from
        // 5 to 11.
        items.itemInfo[id].prefab = prefab;
        items.AddToInventory(id, 1);
        items.EquipFromInventory(id);
        // Thirty steps let the equip finish before heldItem is read.
        EngineLoop.Step(30);
        return items.heldItem.GetComponent<T>();
    }

    [Fact]
    public void TheRadioCyclesItsChannelAndTheLanternLightsWarmsAndGoesOut()
    {
        OnFoot();
        Stand(new Vector3(10, 0, 10), Vector3.forward);
        HandheldRadio.channel = 6;
        // PlayerRig.Prefab's AudioSource gets a one-second clip (44100 samples at 44100 Hz), so
        // the test can check that it is playing.
        Hold<HandheldRadio>(5, PlayerRig.Prefab("radio", g => { g.AddComponent<HandheldRadio>(); g.GetComponent<AudioSource>().clip = AudioClip.Create("static", 44100, 1, 44100, false); }));
        Press();
        Press();
        // Two presses from channel 6 end on channel 0, so the channel count wraps back round.
        Assert.Equal(0, HandheldRadio.channel);
        Assert.True(items.heldItem.GetComponent<AudioSource>().isPlaying);
        // The radio is put away and 30 steps pass, so the hands are empty before the next Hold.
        items.PutAway();
        EngineLoop.Step(30);

        var lantern = Hold<StormLantern>(6, PlayerRig.Prefab("lantern", g =>
        {
            Child(g.transform, "Light").gameObject.AddComponent<Light>().intensity = 2;
            g.AddComponent<StormLantern>().flame = Child(g.transform, "Flame").gameObject;
        }));
        var sky = Object.FindFirstObjectByType<sDayNightCycle>();
        sky.temperatureBuff = 0;
        // Random is seeded so any random values used while lighting repeat the same way each run.
        Random.InitState(2);
        Press();
        EngineLoop.Step(10);
        Assert.Equal(1, lantern.state);
        Assert.Equal(2f, lantern.GetComponentInChildren<Light>().intensity);
        Assert.Equal(Vector3.one, lantern.flame.transform.localScale);
        // One lit lantern adds a third to temperatureBuff.
        Assert.Equal(1 / 3f, sky.temperatureBuff, 4);
        Press();
        EngineLoop.Step(10);
        Assert.Equal(0, lantern.state);
        Assert.Equal(0f, lantern.GetComponentInChildren<Light>().intensity);
    }

    [Fact]
    public void AThrownItemLeavesTheHandsWithItsCollidersOnAndFallsAsAPickup()
    {
        OnFoot();
        // Turning playerInside off marks the guy as outdoors, where throwing is allowed.
        Make<sAmbiance>("Ambiance", a => { a.gameObject.AddComponent<AudioSource>(); a.playerInside = new GameObject("Inside"); a.playerInside.SetActive(false); });
        Stand(new Vector3(10, 0, 10), Vector3.forward);
        var ball = Hold<ThrowableItem>(7, PlayerRig.Prefab("snowball", g => { g.AddComponent<SphereCollider>(); g.AddComponent<ThrowableItem>(); }));
        Assert.False(ball.GetComponent<Collider>().enabled);
        Vector3 start = ball.transform.position;

        Press();
        Assert.False(items.holdingItem);
        Assert.Null(ball.transform.parent);
        Assert.True(ball.GetComponent<Collider>().enabled);
        // The thrown item carries its id in ItemID, so it can be picked up again as item 7.
        Assert.Equal(7, ball.GetComponent<ItemID>().id);
        // 3 m/s along the guy's facing (+z here), falling onto the ground, where it stays.
        EngineLoop.Step(30);
        // Half a second at 3 m/s covers 1.5 along z, hence the 1.4–1.6 range.
        Assert.InRange(ball.transform.position.z - start.z, 1.4f, 1.6f);
        // At rest on the ground, the collider's bottom sits at 0 and the ball has no vertical
        // speed.
        Assert.Equal(0f, ball.GetComponent<Collider>().bounds.min.y, 3);
        Assert.Equal(0f, ball.GetComponent<Rigidbody>().linearVelocity.y);

        // One that starts with physics drops in place even indoors, where throwing is barred.
        Object.FindFirstObjectByType<sAmbiance>().playerInside.SetActive(true);
        // Instantiated straight from the prefab rather than thrown, so startWithPhysics alone
        // gives it a Rigidbody and an enabled collider.
        var rock = Object.Instantiate(PlayerRig.Prefab("rock", g => { g.AddComponent<SphereCollider>(); g.AddComponent<ThrowableItem>().startWithPhysics = true; }));
        Assert.NotNull(rock.GetComponent<Rigidbody>());
        Assert.True(rock.GetComponent<Collider>().enabled);
    }

    [Fact]
    public void DrinksGiveEnergyAndWarmthAndTheEnergyDrinkWaitsForTheGps()
    {
        OnFoot();
        Stand(new Vector3(10, 0, 10), Vector3.forward);
        hud.energy = 0;
        var coffee = Hold<Drink>(8, PlayerRig.Prefab("coffee", g => { var d = g.AddComponent<Drink>(); d.liquid = Child(g.transform, "Liquid").gameObject; d.temperatureBuffTime = 30; }));
        Press();
        // Energy arrives only after the drink ends: still 0 at 90 steps, and 540 after 40 more.
        EngineLoop.Step(90);
        Assert.False(coffee.liquid.activeSelf);
        Assert.Equal(0f, hud.energy);
        EngineLoop.Step(40);
        // One bar (720 / 4) times 3.
        Assert.Equal(540f, hud.energy, 2);
        // warmingEffect takes the drink's temperatureBuffTime of 30.
        Assert.Equal(30f, hud.warmingEffect);
        Assert.False(items.holdingItem);
        EngineLoop.Step(30);

        // A disabled TruckUpgrades without a GPS is what makes the energy drink refuse below.
        var upgrades = Make<TruckUpgrades>("Upgrades", u => u.enabled = false);
        var can = Hold<EnergyDrink>(9, PlayerRig.Prefab("can", g => g.AddComponent<EnergyDrink>()));
        Set(can, "drinkTryCount", 0);
        Press();
        EngineLoop.Step(200);
        Assert.Equal(540f, hud.energy, 2);
        Assert.True(items.holdingItem);
        // The refusal shows as a text particle on the HUD, and the test reads its string from
        // private fields.
        Assert.Equal("can't drink yet", Get<string>(Get<List<sHUD.Particles>>(hud, "particles").Find(p => p is sHUD.TextParticles), "s"));

        upgrades.hasGPS = true;
        Press();
        EngineLoop.Step(170);
        // Half the capacity (360), up to the capacity; the crushed can (item 1) is in the hands.
        Assert.Equal(720f, hud.energy, 2);
        Assert.Equal(1, items.heldItemIndex);
        Assert.Equal("item1(Clone)", items.heldItem.name);
    }

    /// <summary>A flat terrain at height 0 that sTerrainHeightSampler reads.</summary>
    static void Ground()
    {
        // The static instance is cleared so the sampler added below becomes the instance.
        sTerrainHeightSampler.instance = null;
        var terrain = Make<Terrain>("Terrain", t => t.terrainData = new TerrainData());
        terrain.transform.position = new Vector3(-500, 0, -500);
        terrain.gameObject.AddComponent<sTerrainHeightSampler>().terrain = terrain;
    }

    /// <summary>The guy's hands (sPlayerHands with its two hand objects).</summary>
    sPlayerHands Hands()
    {
        var hands = guy.gameObject.AddComponent<sPlayerHands>();
        hands.rightHand = Child(guy.transform, "RightHand").gameObject;
        hands.leftHand = Child(guy.transform, "LeftHand").gameObject;
        return hands;
    }

    [Fact]
    public void ThrownSeedScattersLandsOnTheGroundAndCallsInSeedBirds()
    {
        OnFoot();
        Ground();
        var bird = PlayerRig.Prefab("Bird", g => g.AddComponent<sBird>().caw = new AudioClip[1]);
        // With numberOfBirds at 0, every bird counted later comes from the seeds.
        var spawner = Make<sBirdSpawner>("Birds", s => { s.bird = bird; s.numberOfBirds = 0; });
        // The achievement counts as shown once its first child, hidden here, is active.
        var achievement = new GameObject("ACH_BIRDS");
        Child(achievement.transform, "Badge").gameObject.SetActive(false);
        var hands = Hands();
        Stand(new Vector3(10, 0, 10), Vector3.forward);
        // The seeds are scaled to 0.1 and given gravity 10; the test expects resting seeds between
        // 0.05 and 0.1 high.
        var seedPrefab = PlayerRig.Prefab("Seed", g => { g.AddComponent<sSimplePhysics>().gravity = 10; g.transform.localScale = Vector3.one * 0.1f; });
        var seeds = Hold<birdseedItem>(10, PlayerRig.Prefab("birdseed", g => { var b = g.AddComponent<birdseedItem>(); b.seedPrefab = seedPrefab; b.leftHandPoint = Child(g.transform, "LeftPoint"); }));

        Press();
        Assert.True(seeds.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Throw"));
        Assert.False(guy.GetComponent<sCharacterController>().enabled);
        EngineLoop.Step();
        // Within one step, the left hand moves to the bag's LeftPoint.
        Assert.Equal(seeds.leftHandPoint.position, hands.leftHand.transform.position);
        // SpawnSeeds releases the seeds, and 150 steps let them land and the birds arrive.
        seeds.SendMessage("SpawnSeeds");
        EngineLoop.Step(150);
        // 20 seeds, one bird per 5; the seeds lie on the ground, each bird took one.
        Assert.Equal(4, spawner.seedBirds.childCount);
        // 20 seeds minus the 4 taken by birds leaves 16 on the ground.
        Assert.Equal(16, spawner.seeds.childCount);
        foreach (Transform seed in spawner.seeds)
            Assert.InRange(seed.position.y, 0.05f, 0.1f);
        // After 2 s the hands and walking are back, the bag is gone and the achievement shows.
        Assert.True(guy.GetComponent<sCharacterController>().enabled);
        Assert.False(items.holdingItem);
        Assert.True(achievement.transform.GetChild(0).gameObject.activeSelf);
    }

    [Fact]
    public void TheShovelDigsTheSnowPileInFrontDownByAFifth()
    {
        OnFoot();
        Hands();
        var pile = new GameObject("Snow pile").transform;
        pile.position = new Vector3(10, 0, 11);
        var snow = Child(pile, "Snow").gameObject.AddComponent<BoxCollider>();
        // The Shovelable tag marks what the shovel can dig, and the pile sits one unit in front of
        // the guy.
        snow.tag = "Shovelable";
        Stand(new Vector3(10, 0, 10), Vector3.forward);
        var shovel = Hold<sShovel>(11, PlayerRig.Prefab("shovel", g =>
        {
            var s = g.AddComponent<sShovel>();
            s.leftHandPoint = Child(g.transform, "LeftPoint");
            s.shovelableScale = AnimationCurve.Linear(0, 0, 1, 1);
        }));

        Press();
        Assert.False(guy.GetComponent<sCharacterController>().enabled);
        // DoShovel and FinishShoveling are sent by hand, and walking comes back only after
        // FinishShoveling.
        shovel.SendMessage("DoShovel");
        EngineLoop.Step(10);
        // Each DoShovel leaves 0.8 of the current scale: from 1 to 0.8, then from 0.8 to 0.64.
        Assert.Equal(Vector3.one * 0.8f, pile.localScale);
        shovel.SendMessage("FinishShoveling");
        Assert.True(guy.GetComponent<sCharacterController>().enabled);
        shovel.SendMessage("DoShovel");
        EngineLoop.Step(10);
        Assert.Equal(0.64f, pile.localScale.x, 4);

        // With nothing shovelable in front, the press does nothing.
        Stand(new Vector3(20, 0, 10), Vector3.forward);
        Press();
        Assert.True(guy.GetComponent<sCharacterController>().enabled);
    }
}
