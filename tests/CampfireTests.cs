using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class CampfireTests : OnFootTest
{
    const int Lighter = 3, Wood = 4;
    Campfire fire;

    /// <summary>The world for fires: weather, ambiance (outdoors), the wood and lighter items, a campfire prefab of the given life.</summary>
    GameObject Fireside(float lifeSpan)
    {
        OnFoot();
        sWeatherSystem.instance = null;
        new GameObject("Weather").AddComponent<sWeatherSystem>();
        Make<sAmbiance>("Ambiance", a => { a.gameObject.AddComponent<AudioSource>(); a.playerInside = new GameObject("Inside"); a.playerInside.SetActive(false); });

        var wood = Tool("wood");
        wood.AddComponent<BoxCollider>();
        wood.AddComponent<ThrowableItem>();
        items.itemInfo[Wood].prefab = wood;
        var lighter = Tool("lighter");
        lighter.SetActive(false);
        lighter.AddComponent<Animator>();
        lighter.AddComponent<Lighter>().flame = Child(lighter.transform, "Flame").gameObject;
        lighter.GetComponent<Lighter>().flame.AddComponent<Light>();
        lighter.GetComponent<Lighter>().sounds = new AudioClip[4];
        lighter.SetActive(true);
        items.itemInfo[Lighter].prefab = lighter;

        var prefab = new GameObject("Campfire");
        prefab.SetActive(false);
        prefab.transform.position = Vector3.down * 1000;
        prefab.AddComponent<AudioSource>();
        var c = prefab.AddComponent<Campfire>();
        c.fire = Flames(prefab.transform);
        c.lifeSpan = lifeSpan;
        c.log = Child(prefab.transform, "Log").gameObject;
        c.normalView = Child(prefab.transform, "Normal").gameObject;
        c.burntView = Child(prefab.transform, "Burnt").gameObject;
        c.potPlacement = Child(prefab.transform, "Pot");
        prefab.SetActive(true);
        return prefab;
    }

    /// <summary>The flames of a fire (FireIntensity with its particles, light and sound) under the parent.</summary>
    static FireIntensity Flames(Transform parent)
    {
        var intensity = Child(parent, "Fire").gameObject.AddComponent<FireIntensity>();
        intensity.gameObject.AddComponent<AudioSource>();
        intensity.flames = Child(intensity.transform, "Flames").gameObject.AddComponent<ParticleSystem>();
        intensity.smoke = Child(intensity.transform, "Smoke").gameObject.AddComponent<ParticleSystem>();
        intensity.sparks = Child(intensity.transform, "Sparks").gameObject.AddComponent<ParticleSystem>();
        intensity.pointLight = Child(intensity.transform, "Light").gameObject.AddComponent<LightFlicker>();
        intensity.pointLight.gameObject.AddComponent<Light>();
        return intensity;
    }

    /// <summary>Takes the item from the inventory, then waits out the hands' 0.5 s use delay.</summary>
    void Take(int id)
    {
        items.EquipFromInventory(id);
        EngineLoop.Step(30);
    }

    /// <summary>Two wood laid at (10, 0, 12) and combined by the button into a campfire; the guy stands 1 m before it.</summary>
    void Build(float lifeSpan)
    {
        var prefab = Fireside(lifeSpan);
        var loose = new GameObject("Loose wood").AddComponent<CombineItem>();
        loose.transform.position = new Vector3(10, 0, 12);
        loose.outcomePrefab = prefab;
        items.AddToInventory(Wood, 2);
        items.AddToInventory(Lighter, 1);
        Stand(new Vector3(10, 0, 11), Vector3.forward);
        Take(Wood);
        Press();
        EngineLoop.Step(30);
        Assert.False(loose);
        fire = Object.FindObjectsByType<Campfire>(FindObjectsSortMode.None).Single(f => f.transform.position.y > -1);
        Assert.Equal(0, fire.state);
    }

    /// <summary>Builds the fire, adds the second wood and works the lighter until it burns; the lighter stays in the hands.</summary>
    void Lit(float lifeSpan)
    {
        Build(lifeSpan);
        Take(Wood);
        Press();
        EngineLoop.Step(30);
        Assert.Equal(1, fire.state);
        Assert.False(items.holdingItem);

        // At the dry fire each press works the lighter (open, strike: half the strikes fail) until lit.
        Random.InitState(1);
        Take(Lighter);
        for (int i = 0; i < 8 && fire.state == 1; i++)
        {
            Press();
            EngineLoop.Step(30);
        }
        Assert.Equal(2, fire.state);
    }

    [Fact]
    public void WoodBuildsAFireTheLighterLightsItItWarmsTheGuyNearItBurnsDownAndIsCleanedUp()
    {
        Lit(lifeSpan: 12);
        var sky = Object.FindFirstObjectByType<sDayNightCycle>();
        sky.temperatureBuff = 0;
        EngineLoop.Step();
        // 3 at the fire, falling to 0 at 6 m: the guy stands 1 m away.
        Assert.Equal(2.5f, sky.temperatureBuff, 2);
        Assert.True(fire.fire.intensity > 0.5f);

        // It burns for lifeSpan (12 s), then lies burnt until cleaned up.
        EngineLoop.Step(60 * 12);
        Assert.Equal(3, fire.state);
        Assert.False(fire.normalView.activeSelf);
        Assert.Equal(Vector3.one, fire.burntView.transform.localScale);
        items.PutAway();
        EngineLoop.Step(30);
        Press();
        EngineLoop.Step();
        Assert.False(fire);
    }

    [Fact]
    public void WoodFeedsALitFireTheEmptyHandPutsItOutThenDismantlesItBackToWood()
    {
        Lit(lifeSpan: 12);
        items.PutAway();
        items.AddToInventory(Wood, 1);
        EngineLoop.Step(60 * 5);
        Take(Wood);
        float age = fire.lifeTime;
        Press();
        EngineLoop.Step(30);
        // A third of the life (4 s) is wound back 0.2 s after the log is thrown in; 32 frames passed.
        Assert.Equal(age - 4 + 32 / 60f, fire.lifeTime, 2);
        Assert.False(items.holdingItem);

        // Empty-handed, the press puts the lit fire out (dry, to be lit again), the next dismantles it.
        Press();
        Assert.Equal(1, fire.state);
        EngineLoop.Step(30);
        Assert.True(fire.fire.intensity < 0.2f);
        Press();
        Assert.False(fire);
        // Once lit, it gives back one wood, dropped where it stood.
        var wood = Object.FindObjectsByType<ItemID>(FindObjectsSortMode.None).Single(i => i.id == Wood);
        Assert.Equal(10f, wood.transform.position.x, 2);
        Assert.Equal(12f, wood.transform.position.z, 2);
        Assert.False(items.holdingItem);
    }

    [Fact]
    public void APotOnALitFireBrewsCoffeeCompletesItsGoalAndHandsOutTwoPortions()
    {
        const int Pot = 7, Beans = 12, Coffee = 8;
        Lit(lifeSpan: 100);
        items.PutAway();
        items.itemInfo[Pot].prefab = PlayerRig.Prefab("pot", g =>
        {
            var water = Child(g.transform, "Water").gameObject.AddComponent<BoilController>();
            Child(water.transform, "Bubbles").gameObject.AddComponent<ParticleSystem>();
            var p = g.AddComponent<CookingPot>();
            p.sounds = new AudioClip[3];
            p.recipes = new List<CookingPot.Recipe> { new() { ingredient = Beans, output = Coffee, yield = 2, brewTime = 3 } };
        });
        var done = new GameObject("Coffee brewed");
        done.SetActive(false);
        Make<sGoals>("Goals", g => { g.enabled = false; g.sideGoals = new[] { new sGoals.Goal { name = "Brew Coffee", items = new[] { done.transform } } }; });
        items.AddToInventory(Pot, 1);
        items.AddToInventory(Beans, 1);
        EngineLoop.Step(30);

        Take(Pot);
        Press();
        var pot = Object.FindFirstObjectByType<CookingPot>();
        Assert.False(items.holdingItem);
        Assert.Equal(fire.potPlacement.position + Vector3.up * 0.2f, pot.transform.position);
        Assert.False(fire.fire.flames.gameObject.activeSelf);

        EngineLoop.Step(30);
        Take(Beans);
        Press();
        var water = pot.GetComponentInChildren<BoilController>();
        Assert.Equal(1f, water.fill);
        Assert.Null(pot.GetComponent<ItemID>());
        EngineLoop.Step(90);
        Assert.Equal(0.5f, water.intensity, 1);
        EngineLoop.Step(100);
        Assert.True(done.activeSelf);

        // Each portion taken lowers the water by half; then the pot can be picked up again (item 7).
        Press();
        Assert.Equal(Coffee, items.heldItemIndex);
        Assert.Equal(0.5f, water.fill, 3);
        items.PutAway();
        EngineLoop.Step(30);
        Press();
        EngineLoop.Step();
        Assert.Equal(Coffee, items.heldItemIndex);
        Assert.Equal(0f, water.fill);
        Assert.Equal(Pot, pot.GetComponent<ItemID>().id);
        Assert.Equal(new List<int> { Coffee, Lighter }, items.inventory);
    }

    /// <summary>On foot, with fresh weather and no fires yet, and a flammable 6 × 6 m bush at (20, 0.5, 10).</summary>
    BoxCollider Bush()
    {
        OnFoot();
        sWeatherSystem.instance = null;
        new GameObject("Weather").AddComponent<sWeatherSystem>();
        FireSpread.fires = null;
        var bush = new GameObject("Bush") { tag = "Flammable" }.AddComponent<BoxCollider>();
        bush.size = new Vector3(6, 1, 6);
        bush.transform.position = new Vector3(20, 0.5f, 10);
        return bush;
    }

    [Fact]
    public void AWildfireSpreadsOverABushWarmsTheGuyBurnsTheBushDownAndDiesOut()
    {
        var bush = Bush();
        Random.InitState(3);
        var prefab = PlayerRig.Prefab("Wildfire", g => { Flames(g.transform); g.AddComponent<FireSpread>(); });
        prefab.GetComponent<FireSpread>().firePrefab = prefab;
        Stand(new Vector3(20, 0, 6), Vector3.forward);
        var sky = Object.FindFirstObjectByType<sDayNightCycle>();
        sky.temperatureBuff = 0;

        Object.Instantiate(prefab, new Vector3(20, 0.5f, 10), Quaternion.identity);
        EngineLoop.Step(60 * 5);
        Assert.True(FireSpread.fires.Count > 2);
        Assert.True(sky.temperatureBuff > 0.5f);

        // Under several fires the bush's 60 s of health go sooner; with nothing left to burn they all fade and go.
        EngineLoop.Step(60 * 30);
        Assert.False(bush);
        EngineLoop.Step(60 * 3);
        Assert.Empty(FireSpread.fires);
    }

    [Fact]
    public void AFireWhoseSpreadsTakeNoHoldBurnsABushForItsFullMinute()
    {
        var bush = Bush();
        // Each spread lands only an ember, so this fire alone burns the bush, 1 health of 60 a second.
        var prefab = PlayerRig.Prefab("Fire", g => { Flames(g.transform); g.AddComponent<FireSpread>().firePrefab = new GameObject("Ember"); });
        Object.Instantiate(prefab, bush.transform.position, Quaternion.identity);
        EngineLoop.Step(60 * 55);
        Assert.True(bush);
        EngineLoop.Step(60 * 10);
        Assert.False(bush);
    }
}
