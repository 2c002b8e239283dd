using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Base of the shop and NPC tests: builds the world a shop scene holds around its people — input,
/// save slot, empty localisation, ending state, sky, the truck with its camera, the HUD (money,
/// fuel, dialog box, coin results; map navigation left inactive so the HUD does not drive) and the
/// player on foot (sCharacterInteraction, sItemManager with hands and inventory display). The
/// player starts in the truck, as the game does; Out() presses the button to get out.
/// </summary>
public abstract class ShopTest : EngineTest
{
    protected sHUD hud;
    protected sItemManager items;
    protected sCharacterInteraction guy;
    protected sCarController car;

    /// <summary>The game statics these tests use, cleared; then input, slot, words and ending.</summary>
    protected static void Basics(EndingManager.Ending ending = EndingManager.Ending.startup)
    {
        sSaveSystem.instance = null;
        LocalizationDictionary.localization = null;
        EndingManager.instance = null;
        sShopNPC.shopKeeperPresent = false;
        TruckRig.Player();
        Make<sSaveSystem>("Slot", s => s.saveName = "File1");
        Make<LocalizationDictionary>("Localization", l => { l.simpleTables = new TextAsset[0]; l.multiTables = new TextAsset[0]; });
        sSaveSystem.SetString("gameState", ending.ToString());
        Make<EndingManager>("Endings", e => e.endingActivators = new[] { new GameObject("a"), new GameObject("b"), new GameObject("c") });
    }

    /// <summary>Basics, the truck, the HUD with the given money and fuel, the player in the truck, item infos (price = 2 × index + 1).</summary>
    protected void World(float money, float fuel = 34, int itemCount = 20, EndingManager.Ending ending = EndingManager.Ending.startup)
    {
        Basics(ending);
        var sky = new GameObject("Sky").AddComponent<sDayNightCycle>();
        sky.enabled = false;
        car = TruckRig.Arcade();
        var chase = TruckRig.ChaseCamera(car);
        car.carCamera = chase.GetComponentInChildren<Camera>();

        var nav = new GameObject("Map");
        nav.SetActive(false);
        var hudGo = new GameObject("HUD");
        hudGo.SetActive(false);
        hud = hudGo.AddComponent<sHUD>();
        hud.audioSource = hudGo.AddComponent<AudioSource>();
        hud.navigation = nav.AddComponent<sPathFinder>();
        hud.navigation.car = car;
        hud.dayNightCycle = sky;
        hud.backdrop = new GameObject("Backdrop").AddComponent<SpriteRenderer>();
        hud.radio = new GameObject("Radio").AddComponent<sRadioSystem>();
        hud.radio.enabled = false;
        hud.money = money;
        hud.fuel = fuel;
        Set(hud, "particles", new List<sHUD.Particles>());
        Set(hud, "markers", new List<sHUD.Marker>());
        Set(hud, "warnings", new List<string>());
        var canvas = new GameObject("Canvas");
        canvas.SetActive(false);
        Set(hud, "R", canvas.AddComponent<MiniRenderer>());
        var box = new GameObject("Dialog");
        box.transform.SetParent(hudGo.transform);
        box.AddComponent<AudioSource>();
        hud.dialog = box.AddComponent<sDialog>();
        hud.results = new GameObject("Results").AddComponent<DeliveryResults>();
        hud.results.transform.SetParent(hudGo.transform);
        hudGo.SetActive(true);

        var body = PlayerRig.Body(car.transform.position);
        guy = body.AddComponent<sCharacterInteraction>();
        guy.car = car;
        guy.cam = chase;
        guy.hud = hud;
        guy.payloadPivot = Child(car.transform, "PayloadPivot");
        guy.packagePoint = Child(car.transform, "PackagePoint");
        guy.packagePlatform = Child(body.transform, "PackagePlatform").gameObject;
        guy.packagePlatform.SetActive(false);
        var itemsGo = Child(body.transform, "Items").gameObject;
        items = itemsGo.AddComponent<sItemManager>();
        items.hands = Child(itemsGo.transform, "Hands");
        items.hands.localPosition = new Vector3(0, 0.8f, 0);
        items.inventory = new List<int>();
        items.itemInfo = new sItemManager.ItemInfo[itemCount];
        for (int i = 0; i < itemCount; i++)
            items.itemInfo[i] = new sItemManager.ItemInfo { name = "item" + i, price = 2 * i + 1, prefab = Tool("item" + i) };
        Display(itemsGo.transform);
        body.SetActive(true);
        EngineLoop.Step(2);
    }

    /// <summary>A held-item prefab (a template kept far below the world) that answers the item messages.</summary>
    protected static GameObject Tool(string name)
    {
        var go = new GameObject(name);
        go.transform.position = Vector3.down * 1000;
        go.AddComponent<AudioSource>();
        go.AddComponent<ToolSounds>();
        return go;
    }

    /// <summary>One press and release of the use button (e), stepping a frame after each.</summary>
    protected static void Press(string key = "<Keyboard>/e")
    {
        InputHost.Press(key);
        EngineLoop.Step();
        InputHost.Release(key);
        EngineLoop.Step();
    }

    /// <summary>Reads the dialog box: waits for each line to finish writing, notes it, presses to go on;
    /// stops once no dialog has been running for half a second. Returns the lines seen.</summary>
    protected List<string> ReadDialog(int n = 30)
    {
        var seen = new List<string>();
        for (int i = 0; i < n; i++)
        {
            int idle = 0;
            while (!(hud.dialog.dialogStarted && hud.dialog.lineComplete) && idle < 30)
            {
                EngineLoop.Step();
                if (!hud.dialog.dialogStarted) idle++;
            }
            if (idle >= 30) break;
            seen.Add(hud.dialog.currentLine);
            Press();
        }
        return seen;
    }

    /// <summary>Parks the truck (kinematic, origin 1 m up so the door spheres clear the ground), gets
    /// out by the button, then walks to the spot.</summary>
    protected void Out(Vector3 spot)
    {
        car.rb.isKinematic = true;
        car.transform.position = new Vector3(0, 1, 0);
        Press();
        EngineLoop.Step(30);
        Walk(spot);
    }

    /// <summary>Puts the player at the spot facing +z (his model's -forward), as walking there would (half a second).</summary>
    protected void Walk(Vector3 spot)
    {
        guy.GetComponent<sCharacterController>().MoveTo(spot);
        guy.transform.rotation = Quaternion.LookRotation(Vector3.back);
        EngineLoop.Step(30);
    }

    /// <summary>A person at the position, facing -z (toward a player standing 1 m in front).</summary>
    protected static GameObject Person(string name, Vector3 position)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.position = position;
        go.transform.rotation = Quaternion.LookRotation(Vector3.back);
        go.AddComponent<Animator>();
        go.AddComponent<AudioSource>();
        return go;
    }

    /// <summary>Reads a field, public or private, as a test looks at the game's state.</summary>
    protected static T Get<T>(object target, string field) => (T)Get(target, field);

    protected static object Get(object target, string field)
    {
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly);
            if (f != null) return f.GetValue(target);
        }
        throw new System.MissingFieldException(target.GetType().Name, field);
    }

    /// <summary>The inventory's display under its items object: linear easing, label point and light.</summary>
    internal static void Display(Transform items)
    {
        var display = Child(items, "Display").gameObject.AddComponent<InventoryDisplay>();
        display.easeInOut = AnimationCurve.Linear(0, 0, 1, 1);
        display.sizeFalloff = AnimationCurve.Linear(0, 1, 1, 1);
        display.itemsTransform = Child(display.transform, "Items");
        display.labelPoint = Child(display.transform, "Label");
        Child(display.transform, "Light").gameObject.AddComponent<Light>();
    }

    protected static Transform Child(Transform parent, string name)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent, false);
        return t;
    }
}

/// <summary>What a held item in the game answers: PlaySound and Equip, sent by sItemManager.</summary>
public class ToolSounds : MonoBehaviour
{
    public int sounds;
    void PlaySound() { sounds++; }
    void Equip() { }
}
