/*
 * Covers two kinds of on-foot interaction. The first is SnowcatManager's found cats, their shelf
 * bobbles and the bobble shown on the car. The second is lamps and gates switched by
 * InteractiveToggle and sToggleSave. Each time, the player is stood a metre in front of a target
 * facing +z and Press triggers it. Results are read from which objects are active and from saved
 * keys.
 */
using UnityEngine;
using Xunit;

public class SnowcatTests : OnFootTest
{
    /// <summary>
    /// Gives each cat or bobble a position and a MeshRenderer, so the car bobble has a material
    /// that can take a texture.
    /// </summary>
    static GameObject Bobble(string name, Vector3 at)
    {
        var go = new GameObject(name);
        go.transform.position = at;
        go.AddComponent<MeshRenderer>();
        return go;
    }

    [Fact]
    public void FindingASnowcatSavesItShowsItsBobbleAndPutsItOnTheCarWhereItsBobbleTakesItOff()
    {
        OnFoot();
        var textures = new Texture[] { new Texture2D(1, 1), new Texture2D(1, 1) };
        var onCar = Bobble("Car bobble", Vector3.zero);
        onCar.transform.SetParent(car.transform, false);
        var cats = Make<SnowcatManager>("Snowcats", m =>
        {
            m.snowcats = new[] { Bobble("Cat 0", new Vector3(-50, 0.5f, 0)), Bobble("Cat 1", new Vector3(10, 0.5f, 12)) };
            m.bobbles = new[] { Bobble("Bobble 0", new Vector3(20, 0.5f, 20)), Bobble("Bobble 1", new Vector3(20, 0.5f, 12)) };
            m.npcTextures = textures;
            m.carDisplayBobble = onCar;
            m.source = m.gameObject.AddComponent<AudioSource>();
        });
        EngineLoop.Step();
        // Before any cat is found, bobble 1 and the car bobble are both hidden.
        Assert.False(cats.bobbles[1].activeSelf);
        Assert.False(onCar.activeSelf);

        Stand(new Vector3(10, 0, 11), Vector3.forward);
        // The player at (10, 0, 11) faces cat 1 at (10, 0.5, 12), a metre ahead.
        Press();
        // The expected "01" marks only cat 1 as found.
        Assert.Equal("01", sSaveSystem.GetString("cats", ""));
        Assert.True(cats.bobbles[1].activeSelf);
        Assert.False(cats.bobbles[0].activeSelf);
        Assert.True(onCar.activeSelf);
        // The car bobble takes the found cat's texture, index 1, through the _BaseMap property,
        // and displayBobble records 1.
        Assert.Equal(textures[1], onCar.GetComponent<MeshRenderer>().material.GetTexture("_BaseMap"));
        Assert.Equal(1, sSaveSystem.GetInt("displayBobble"));

        // The found cat's bobble on the shelf, pressed while it is on the car, takes it off.
        Stand(new Vector3(20, 0, 11), Vector3.forward);
        EngineLoop.Step(30);
        Press();
        Assert.False(onCar.activeSelf);
        // -1 is saved once no bobble is shown on the car.
        Assert.Equal(-1, sSaveSystem.GetInt("displayBobble"));
    }

    [Fact]
    public void ASwitchTurnsItsLampOnAndOffAndASavedToggleKeepsItsStateForTheNextVisit()
    {
        OnFoot();
        var lamp = new GameObject("Lamp");
        lamp.SetActive(false);
        Make<InteractiveToggle>("Switch", t => { t.transform.position = new Vector3(10, 0.5f, 12); t.activator = lamp; t.activateLabel = "on"; t.deactivateLabel = "off"; });
        Stand(new Vector3(10, 0, 11), Vector3.forward);
        Press();
        Assert.True(lamp.activeSelf);
        EngineLoop.Step(30);
        Press();
        Assert.False(lamp.activeSelf);

        var gate = new GameObject("Gate");
        // A local factory, so the second lever is built exactly like the first, with the same gate
        // id.
        sToggleSave Lever() => Make<sToggleSave>("Lever", s =>
        {
            s.transform.position = new Vector3(20, 0.5f, 12);
            s.id = "gate";
            s.isInteractable = true;
            s.reusable = true;
            s.toggleOnLabel = "close";
            s.toggleOffLabel = "open";
            s.targetObjects = new[] { gate };
        });
        var lever = Lever();
        Stand(new Vector3(20, 0, 11), Vector3.forward);
        // The lever's name carries its prompt: "open" before the first press and "close" after it.
        Assert.Equal("open", lever.name);
        EngineLoop.Step(30);
        Press();
        Assert.False(gate.activeSelf);
        Assert.Equal("close", lever.name);
        // The hidden gate is saved as 0 under deliveryToggle plus the id.
        Assert.Equal(0, sSaveSystem.GetInt("deliveryToggle" + "gate"));

        // Next visit: a new lever reads the saved state and hides the gate again.
        Object.DestroyImmediate(lever.gameObject);
        // The gate is shown first, so the assertion proves that the new lever hid it.
        gate.SetActive(true);
        lever = Lever();
        EngineLoop.Step();
        Assert.False(gate.activeSelf);
        Assert.Equal("close", lever.name);
    }
}
