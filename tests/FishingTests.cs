using UnityEngine;
using Xunit;

public class FishingTests : OnFootTest
{
    [Fact]
    public void TheRodCastsIntoTheHoleAFishBitesAndReelingInTheHookWindowLandsAFishItem()
    {
        const int Rod = 13, Fish = 14;
        OnFoot();
        Make<sAmbiance>("Ambiance", a => { a.gameObject.AddComponent<AudioSource>(); a.playerInside = new GameObject("Inside"); a.playerInside.SetActive(false); });
        var fishItem = PlayerRig.Prefab("fish", g => { g.AddComponent<SphereCollider>().radius = 0.2f; g.AddComponent<ThrowableItem>().itemInfoIndex = Fish; });
        // The ice hole 2.5 m ahead of the guy: a flat box tagged FishingHole, its surface at the ice.
        var hole = Make<FishingHole>("Hole", h =>
        {
            h.tag = "FishingHole";
            h.transform.position = new Vector3(10, 0, 12.5f);
            h.gameObject.AddComponent<BoxCollider>().size = new Vector3(3, 0.2f, 3);
            h.gameObject.AddComponent<AudioSource>();
            h.fish = Child(h.transform, "Fish").gameObject;
            h.splashes = Child(h.transform, "Splashes").gameObject.AddComponent<ParticleSystem>();
            h.fishPrefab = fishItem;
        });
        Stand(new Vector3(10, 0, 10), Vector3.forward);
        // Tilted 60 degrees forward, so the rod's up throws ahead of the guy.
        items.itemInfo[Rod].prefab = PlayerRig.Prefab("rod", g =>
        {
            g.transform.localRotation = Quaternion.Euler(-60, 0, 0);
            var r = g.AddComponent<FishingRod>();
            r.bobber = Child(Child(g.transform, "Tip"), "Bobber").gameObject;
            r.reelCurve = AnimationCurve.Linear(0, 0, 1, 1);
            r.gravity = 10;
        });
        items.AddToInventory(Rod, 1);
        items.EquipFromInventory(Rod);
        EngineLoop.Step(30);
        var rod = items.heldItem.GetComponent<FishingRod>();

        Press();
        Assert.False(guy.GetComponent<sCharacterController>().enabled);
        EngineLoop.Step(90);
        Assert.Equal(hole, rod.fishingHole);
        Assert.True(hole.hookInWater);

        // Bites come after 1–6 s and one to three teases; the hook window is 1 s.
        Random.InitState(5);
        for (int i = 0; i < 60 * 60 && !hole.hooked; i++) EngineLoop.Step();
        Assert.True(hole.hooked);
        Press();
        EngineLoop.Step(60);
        Assert.False(hole.hooked);
        Assert.True(guy.GetComponent<sCharacterController>().enabled);
        Assert.Equal(rod.transform.Find("Tip"), rod.bobber.transform.parent);
        // The fish lands out of the hole as a pickable item.
        var caught = Object.FindFirstObjectByType<ThrowableItem>();
        Assert.Equal(Fish, caught.GetComponent<ItemID>().id);
        Assert.NotNull(caught.GetComponent<Rigidbody>());
        Assert.Null(caught.transform.parent);
        // It lies on the ice in front of the guy; the rod put away on the wheel and a step closer, E picks it up.
        Assert.Equal(0.1f, caught.GetComponent<Collider>().bounds.min.y, 3);
        Hold("<Keyboard>/tab", 20);
        EngineLoop.Step(19);
        Stand(new Vector3(10, 0, 11), Vector3.forward);
        Press();
        Assert.Equal(Fish, items.heldItemIndex);
        Assert.False(caught);
    }
}
