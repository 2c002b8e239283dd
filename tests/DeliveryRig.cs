using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;

/// <summary>
/// Builds the delivery scene's parts as the scene file would: input, localisation, the sky, a road
/// graph with towns and shops, the HUD on its MiniRenderer and the computer screen with the job
/// board. Resets the game statics these use.
/// </summary>
public abstract class DeliveryTest : EngineTest
{
    protected DeliveryTest()
    {
        sInputManager.players = null;
        ScreenSystem.mouse = Vector2.zero;
        LocalizationDictionary.localization = null;
        PayloadManager.instance = null;
        sWeatherSystem.instance = null;
        EndingManager.instance = null;
        InterSceneData.instance = null;
        sSaveSystem.instance = null;
        PayloadObject.PayloadObjects.Clear();
        PayloadPickUpObject.PayloadPickUpObjects.Clear();
        sShopNPC.shopKeeperPresent = false;
        Make<PlayerInput>("Input", p => p.actions = InputActionAsset.FromJson(File.ReadAllText(Src("Controls.inputactions"))))
            .gameObject.AddComponent<sInputManager>();
        Make<LocalizationDictionary>("Localization", l =>
        {
            l.simpleTables = new TextAsset[0];
            l.multiTables = new TextAsset[0];
        });
    }

    protected static string Src(string file, [CallerFilePath] string here = "")
    {
        return Path.Combine(Path.GetDirectoryName(here), "..", "src", file);
    }

    /// <summary>A save slot, as the title menu instantiates one.</summary>
    protected static void SaveSlot()
    {
        Make<sSaveSystem>("File1", s => s.saveName = "File1");
    }

    protected static GameObject Sky()
    {
        var sky = new GameObject("Sky");
        sky.SetActive(false);
        sky.AddComponent<sWeatherSystem>();
        var cycle = sky.AddComponent<sDayNightCycle>();
        cycle.reflectionProbe = sky.AddComponent<ReflectionProbe>();
        cycle.doTime = false;
        cycle.randomWeather = false;
        cycle.tempFluctuation = 0;
        new GameObject("Sun").AddComponent<Light>().transform.SetParent(sky.transform);
        sky.SetActive(true);
        return sky;
    }

    /// <summary>A road node, tagged as sPathFinder finds them.</summary>
    protected static sMapNode Node(string name, float x, float z, bool destination = false)
    {
        var node = Make<sMapNode>(name, n => n.destination = destination);
        node.tag = "Node";
        node.transform.position = new Vector3(x, 0, z);
        return node;
    }

    protected static Transform Town(string name, float x, float z)
    {
        var town = new GameObject(name);
        town.tag = "Town";
        town.transform.position = new Vector3(x, 0, z);
        return town.transform;
    }

    /// <summary>Links the nodes into a two-way road in the order given.</summary>
    protected static void Road(params sMapNode[] nodes)
    {
        for (int i = 0; i + 1 < nodes.Length; i++)
        {
            nodes[i].connections.Add(nodes[i + 1]);
            nodes[i + 1].connections.Add(nodes[i]);
        }
    }

    /// <summary>A shop on its node, offering payload index 0 of the PayloadManager.</summary>
    protected static ShopInfo Shop(sMapNode node, int keeper = 0)
    {
        node.gameObject.SetActive(false);
        var shop = node.gameObject.AddComponent<ShopInfo>();
        shop.payloadIndexes = new[] { 0 };
        shop.shopKeeperIndex = keeper;
        node.gameObject.SetActive(true);
        return shop;
    }

    /// <summary>The map navigation for the truck, built after the tagged nodes and towns.</summary>
    protected static sPathFinder Navigation(sCarController car, sMapNode seed)
    {
        var marker = new GameObject("Destination Marker");
        marker.SetActive(false);
        return Make<sPathFinder>("Navigation", f =>
        {
            f.seedNode = seed;
            f.car = car;
            f.destinationMarker = marker;
        });
    }

    /// <summary>
    /// A package prefab: two boxes of 0.5 mass each. The template lies in the scene at the origin
    /// (active, as a prefab asset is), held still with its colliders off.
    /// </summary>
    protected static GameObject PackagePrefab()
    {
        var prefab = new GameObject("Box Package");
        for (int i = 0; i < 2; i++)
        {
            var box = new GameObject("Box" + i);
            box.transform.SetParent(prefab.transform);
            box.AddComponent<BoxCollider>().enabled = false;
            var rb = box.AddComponent<Rigidbody>();
            rb.mass = 0.5f;
            rb.useGravity = false;
        }
        return prefab;
    }

    protected static Texture2D Sheet()
    {
        return new Texture2D(256, 256);
    }

    protected static MiniRenderer Renderer(GameObject go)
    {
        var R = go.AddComponent<MiniRenderer>();
        R.spriteSheet = R.fontSheet = R.fancyFontSheet = Sheet();
        R.fontDataFile = new TextAsset(File.ReadAllText(Src("FontInfo.xml")));
        return R;
    }

    /// <summary>
    /// The HUD as the scene holds it: renderer, sHUD, frost, audio, and the children
    /// DeliveryResults and sDialog; beside it the controls display and the desktop program.
    /// </summary>
    protected static sHUD Hud(GameObject sky, sPathFinder navigation, System.Action<sHUD> wire = null)
    {
        Make<sControlsDisplay>("Controls", c => c.mappings = new[] { Mapping(), Mapping(), Mapping(), Mapping() });
        Make<DesktopDotExe>("Desktop", d => d.files = new List<DesktopDotExe.File> { new DesktopDotExe.File(null, null) });
        var go = new GameObject("HUD");
        go.SetActive(false);
        Renderer(go);
        go.AddComponent<AudioSource>();
        go.AddComponent<FrostEffect>().screen = go.AddComponent<MeshRenderer>();
        var hud = go.AddComponent<sHUD>();
        hud.sky = sky;
        hud.navigation = navigation;
        hud.skipTutorial = true;
        hud.temperatureLimit = 100;
        hud.temperatureRate = 1;
        hud.tutorial = new sHUD.Dialog[0];
        hud.backdrop = new GameObject("Backdrop").AddComponent<SpriteRenderer>();
        var results = new GameObject("Results");
        results.transform.SetParent(go.transform);
        var r = results.AddComponent<DeliveryResults>();
        r.sounds = new AudioClip[7];
        r.coinSounds = new AudioClip[6];
        var dialog = new GameObject("Dialog");
        dialog.transform.SetParent(go.transform);
        dialog.AddComponent<AudioSource>();
        dialog.AddComponent<sDialog>();
        wire?.Invoke(hud);
        go.SetActive(true);
        return hud;
    }

    /// <summary>
    /// A town's road along +z on the truck's ground: the shop S at 0, N at 60 and the drop-off D
    /// at 150 in Alpha; Beta, 1 km on, has no shop, so it is closed and its two drop-offs are
    /// never offered. The truck stands at z = -10 facing +z, and the HUD draws on its renderer.
    /// </summary>
    protected void World(System.Action<sHUD> wireHud = null)
    {
        sky = Sky();
        shopNode = Node("S", 0, 0);
        var n = Node("N", 0, 60);
        drop = Node("D", 0, 150, true);
        Road(shopNode, n, drop, Node("E", 0, 1000, true), Node("F", 0, 1100, true));
        Town("Alpha", 0, 0);
        Town("Beta", 0, 1050);
        shop = Shop(shopNode);
        car = TruckRig.Arcade(0, -10);
        car.carCamera = TruckRig.ChaseCamera(car).camPivot.GetComponentInChildren<Camera>();
        nav = Navigation(car, shopNode);
        hud = Hud(sky, nav, h =>
        {
            Set(h, "fuelConsumption", AnimationCurve.Constant(0, 1, 1));
            wireHud?.Invoke(h);
        });
    }

    protected GameObject sky;
    protected sMapNode shopNode, drop;
    protected ShopInfo shop;
    protected sCarController car;
    protected sPathFinder nav;
    protected sHUD hud;

    /// <summary>
    /// The delivery parts of the scene around World(): pause, endings, the shopkeepers' lines,
    /// the package prefabs, the player on foot (in the truck at start) and the computer screen
    /// with the job board as program 0 beside its ChallengeManager, and a main menu as program 1.
    /// </summary>
    protected jobBoard Board(System.Action<jobBoard> wire = null)
    {
        Pause();
        Make<EndingManager>("Endings", e => e.endingActivators = new[] { new GameObject("a"), new GameObject("b"), new GameObject("c") });
        Make<sNPCInformation>("NPCs", n =>
        {
            n.dialogAsset = new TextAsset("key,Bob\nrow1,x\nrow2,x\ngreeting,Hi!\nsignoff,Bye!\nline0,Take this box.\nline1,Thanks again.\n");
            n.npcData = new List<sNPCInformation.NPC> { new sNPCInformation.NPC { name = "Bob", dialog = new List<string>() } };
        });
        Make<PayloadManager>("Payloads", p => p.payloads = new[] { PackagePrefab() });
        Guy();

        var go = new GameObject("Screen");
        go.SetActive(false);
        Renderer(go);
        go.AddComponent<AudioSource>();
        go.AddComponent<ChallengeManager>().challenges = new List<ChallengeManager.Challenge>();
        var board = go.AddComponent<jobBoard>();
        board.jobs = new List<jobBoard.Job>();
        board.sky = sky;
        board.navigation = nav;
        board.hud = hud;
        board.carCam = car.carCamera.transform;
        board.payloadParent = guy.payloadPivot;
        board.cityName = "Easy Town";
        board.GPSEnabled = true;
        board.poofPrefab = new GameObject("Poof");
        board.poofPrefab.SetActive(false);
        board.shopOwnerPrefab = Owner();
        board.spriteSheet = go.GetComponent<MiniRenderer>().spriteSheet;
        var menu = go.AddComponent<ScreenProgram>();
        go.AddComponent<ScreenSystem>().programs = new ScreenProgram[] { board, menu };
        wire?.Invoke(board);
        go.SetActive(true);
        return board;
    }

    protected sCharacterInteraction guy;

    /// <summary>The player on foot, starting in the truck, with hands for items, as ShopRig builds it.</summary>
    void Guy()
    {
        var body = PlayerRig.Body(car.transform.position);
        guy = body.AddComponent<sCharacterInteraction>();
        guy.car = car;
        guy.cam = Object.FindFirstObjectByType<sCameraController>();
        guy.hud = hud;
        guy.payloadPivot = Child(car.transform, "PayloadPivot");
        guy.packagePoint = Child(car.transform, "PackagePoint");
        guy.packagePlatform = Child(body.transform, "PackagePlatform").gameObject;
        guy.packagePlatform.SetActive(false);
        car.gameObject.name = "Car";
        var gate = Child(car.transform, "Tailgate").gameObject;
        gate.transform.localPosition = new Vector3(0, 0, -1.75f);
        gate.AddComponent<Rigidbody>().isKinematic = true;
        guy.tailgate = gate;
        gate.AddComponent<HingeJoint>();
        var itemsGo = Child(body.transform, "Items").gameObject;
        var items = itemsGo.AddComponent<sItemManager>();
        items.hands = Child(itemsGo.transform, "Hands");
        items.inventory = new List<int>();
        items.itemInfo = new sItemManager.ItemInfo[0];
        ShopTest.Display(itemsGo.transform);
        body.SetActive(true);
    }

    /// <summary>The shop owner prefab: appearance, shop NPC with its camera target, animator, voice.</summary>
    static GameObject Owner()
    {
        // Kept under an inactive holder, so the template itself never runs and its copies wake.
        var holder = new GameObject("Prefabs");
        holder.SetActive(false);
        var go = new GameObject("Shop Owner");
        go.transform.SetParent(holder.transform);
        go.AddComponent<Animator>();
        go.AddComponent<AudioSource>();
        var look = go.AddComponent<sNPCAppearence>();
        look.changeTexture = false;
        Set(look, "head", Child(go.transform, "Head"));
        go.AddComponent<sShopNPC>().camTarget = Child(go.transform, "CamTarget").gameObject;
        return go;
    }

    /// <summary>The truck bed's straps over the payload pivot: two nodes above it, two tethers below.</summary>
    protected static sStraps Straps(Transform pivot) => Make<sStraps>("Straps", s =>
    {
        s.gameObject.AddComponent<AudioSource>();
        s.line = s.gameObject.AddComponent<LineRenderer>();
        s.payloadPivot = pivot;
        s.nodes = new[] { Child(s.transform, "NodeL"), Child(s.transform, "NodeR") };
        s.nodes[0].localPosition = new Vector3(-2, 1, 0);
        s.nodes[1].localPosition = new Vector3(2, 1, 0);
        s.teathers = new[] { Child(s.transform, "TetherL"), Child(s.transform, "TetherR") };
        s.teathers[0].localPosition = new Vector3(-1, -1, 0);
        s.teathers[1].localPosition = new Vector3(1, -1, 0);
    });

    protected static Transform Child(Transform parent, string name)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent, false);
        return t;
    }

    /// <summary>Moves the mouse so that the screen reads canvas pixel (x, y), then clicks: a frame pressed, a frame released.</summary>
    protected static void Click(float x, float y)
    {
        InputHost.MovePointer(new Vector2((x + 0.5f) * Screen.width / 320f, (1 - (y + 0.5f) / 240f) * Screen.height));
        EngineLoop.Step();
        InputHost.Press("<Mouse>/leftButton");
        EngineLoop.Step();
        InputHost.Release("<Mouse>/leftButton");
        EngineLoop.Step();
    }

    /// <summary>The use button (e) pressed and released, a frame each.</summary>
    protected static void Use()
    {
        InputHost.Press("<Keyboard>/e");
        EngineLoop.Step();
        InputHost.Release("<Keyboard>/e");
        EngineLoop.Step();
    }

    static sControlsDisplay.Mapping Mapping()
    {
        return new sControlsDisplay.Mapping { label = "pause", keyboard = "esc", frames = new List<Rect> { new Rect(0, 0, 8, 8) } };
    }

    /// <summary>The pause system with the game's mixer.</summary>
    protected static PauseSystem Pause()
    {
        return Make<PauseSystem>("Pause", p => p.masterMix = AudioMixer.Create("SFX", "Engine"));
    }
}
