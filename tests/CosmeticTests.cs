/*
 * Runs the cosmetics flow on foot. Info builds a table with a head item at index 0 and a body item
 * at index 1. The first test sets up a coat stand, the guy's appearance and a warmth rule around
 * that table. It takes the stand from locked to unlocked to equipped, then destroys the table and
 * builds a fresh one to check what comes back from the save. The second test checks that the alt
 * appearance hides the guy's meshes and sets its own parts on his. It also checks that it swaps
 * the ragdoll prefab and the horn, and that UndoChange reverses the hiding.
 */
using UnityEngine;
using Xunit;

public class CosmeticTests : OnFootTest
{
    /// <summary>
    /// Entry order matters: the stand and the warmth rule both refer to the coat as index 1, so
    /// inserting an entry before it would change what they point at. Calling Info a second time
    /// later stands for a new game reading the same save.
    /// </summary>
    sCosmeticInfo Info() => Make<sCosmeticInfo>("Cosmetics", c => c.cosmetics = new[]
    {
        new sCosmeticInfo.Info { name = "beanie", type = sCosmeticInfo.Type.head, prefab = PlayerRig.Prefab("beanie", g => { }) },
        new sCosmeticInfo.Info { name = "coat", type = sCosmeticInfo.Type.body, prefab = PlayerRig.Prefab("coat", g => { }) },
    });

    [Fact]
    public void AnUnlockedCoatShowsOnItsStandIsEquippedThereWarmsTheGuyAndStaysInTheSave()
    {
        OnFoot();
        var info = Info();
        var stand = Make<CosmeticInteraction>("Coat stand", s =>
        {
            s.transform.position = new Vector3(10, 0.5f, 12);
            s.cosmeticIndex = 1;
            s.type = sCosmeticInfo.Type.body;
            s.poofPrefab = PlayerRig.Prefab("poof", g => { });
            s.gameObject.AddComponent<AudioSource>();
            // The stand's own appearance hangs the coat model under Hanger, and the checks after
            // unlocking read child 0 of that transform.
            s.gameObject.AddComponent<sCosmeticAppearance>().bodyPivot = Child(s.transform, "Hanger");
        });
        var look = guy.gameObject.AddComponent<sCosmeticAppearance>();
        // usePlayerEquiped makes this appearance follow the table's equipped body, so equipping at
        // the stand shows the coat under Torso.
        look.usePlayerEquiped = true;
        look.bodyPivot = Child(guy.transform, "Torso");
        // Item 1 counts for 2 warmth, so wearing only the coat should give exactly the buff of 2
        // checked later.
        Make<sClothingWarmth>("Clothing", w => { w.validItems = new[] { 1 }; w.buffPerItem = 2; });
        var sky = Object.FindFirstObjectByType<sDayNightCycle>();
        // One unit short of the stand and facing +z puts it straight ahead, so Press reaches it.
        Stand(new Vector3(10, 0, 11), Vector3.forward);

        // Locked: the stand is nameless and bare, and using it equips nothing.
        Assert.Equal("", stand.name);
        Press();
        Assert.Equal(-1, info.playerEquipedBody);
        info.UnlockCosmetic(1);
        // One frame lets the stand react to the unlock: it renames itself, spawns the coat under
        // Hanger and plays the poof.
        EngineLoop.Step();
        Assert.Equal("coat", stand.name);
        Assert.Equal("coat(Clone)", stand.transform.Find("Hanger").GetChild(0).name);
        Assert.NotNull(stand.transform.Find("poof(Clone)"));

        // Half a second passes before the second press, and the buff is zeroed so the later value
        // of 2 comes only from the coat.
        EngineLoop.Step(30);
        sky.temperatureBuff = 0;
        Press();
        Assert.Equal(1, info.playerEquipedBody);
        Assert.Equal("coat(Clone)", look.bodyPivot.GetChild(0).name);
        Assert.Equal(2f, sky.temperatureBuff);

        // A new game's cosmetics table reads the unlock and the equipped coat back.
        Object.DestroyImmediate(info.gameObject);
        var loaded = Info();
        // One step lets the new table load its state from the save.
        EngineLoop.Step();
        Assert.True(loaded.HasCosmetic(1));
        Assert.False(loaded.HasCosmetic(0));
        Assert.Equal(1, loaded.playerEquipedBody);
        // -1 means an empty slot, as on the locked stand earlier; only the body slot was ever
        // equipped.
        Assert.Equal(-1, loaded.playerEquipedHead);
    }

    [Fact]
    public void TheAltAppearanceHidesTheGuysPartsWearsItsOwnAndSwapsRagdollAndHorn()
    {
        OnFoot();
        // Each part gets a MeshRenderer so the test can watch which parts are hidden or shown.
        Transform Part(Transform parent, string name) { var t = Child(parent, name); t.gameObject.AddComponent<MeshRenderer>(); return t; }
        var ragdoll = guy.gameObject.AddComponent<sCharacterRagdoll>();
        ragdoll.enabled = false;
        var alt = Make<sAltAppearance>("Alt", a =>
        {
            a.guy = guy;
            a.ragdoll = ragdoll;
            a.altRagdoll = new GameObject("Alt ragdoll");
            a.horn = AudioClip.Create("honk", 100, 1, 1000, false);
            a.guyHandLeft = Part(guy.transform, "HandL"); a.guyHandRight = Part(guy.transform, "HandR");
            a.guyHead = Part(guy.transform, "Head"); a.guyTorso = Part(guy.transform, "Torso");
            a.steeringLeftHand = Part(car.transform, "WheelL"); a.steeringRightHand = Part(car.transform, "WheelR");
            a.altHandLeft = Part(a.transform, "AltHandL"); a.altHandRight = Part(a.transform, "AltHandR");
            a.altHead = Part(a.transform, "AltHead"); a.altTorso = Part(a.transform, "AltTorso");
            a.altSteeringLeftHand = Part(a.transform, "AltWheelL"); a.altSteeringRightHand = Part(a.transform, "AltWheelR");
        });
        // One step applies the alt look: the ragdoll prefab and the truck horn are swapped, the
        // guy's head mesh is hidden, and the alt head becomes its child at the same position.
        EngineLoop.Step();
        Assert.Equal(alt.altRagdoll, ragdoll.ragdollPrefab);
        Assert.Equal("honk", car.GetComponentInChildren<Headlights>().horn.name);
        Assert.False(alt.guyHead.GetComponent<MeshRenderer>().enabled);
        Assert.Equal(alt.guyHead, alt.altHead.parent);
        Assert.Equal(alt.guyHead.position, alt.altHead.position);

        // UndoChange shows the guy's meshes again, hides the alt meshes and deactivates the alt
        // torso object outright.
        alt.UndoChange();
        Assert.True(alt.guyHead.GetComponent<MeshRenderer>().enabled);
        Assert.False(alt.altHead.GetComponent<MeshRenderer>().enabled);
        Assert.False(alt.altTorso.gameObject.activeSelf);
    }
}
