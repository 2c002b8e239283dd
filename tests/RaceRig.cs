using System.IO;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Base of the racing tests: builds the race scene's objects as the scene holds them — input,
/// pause, sky, ground, a square road loop (A (0,0,0), B (0,0,60), C (60,0,60), D (60,0,0)), a
/// Race over checkpoints A, C, A with four start spots, the HUD renderer with RaceManager, and the
/// screen with RaceDotExe as program 1 beside its PlayerManager. Prefabs are active objects under
/// an inactive holder, so only their clones run, as with Unity's prefab assets.
/// </summary>
public abstract class RaceRig : ScreenRig
{
    protected RaceDotExe menu;
    protected PlayerManager playerManager;
    protected RaceManager manager;
    protected Race race;
    protected sMapNode[] nodes;
    protected sDayNightCycle sky;
    protected MiniRenderer screenR, hudR;
    protected Transform prefabs, town;

    /// <summary>Builds the scene; the first frame runs.</summary>
    protected void RaceScene()
    {
        var input = TruckRig.Player();
        Pause();
        sky = WorldRig.Sky();
        TruckRig.Ground();
        prefabs = new GameObject("Prefabs").transform;
        prefabs.gameObject.SetActive(false);

        nodes = new sMapNode[4];
        Vector3[] spots = { Vector3.zero, new Vector3(0, 0, 60), new Vector3(60, 0, 60), new Vector3(60, 0, 0) };
        for (int i = 0; i < 4; i++)
        {
            nodes[i] = new GameObject("Node" + i) { tag = "Node" }.AddComponent<sMapNode>();
            nodes[i].transform.position = spots[i];
            nodes[i].destination = true;
        }
        for (int i = 0; i < 4; i++)
        {
            nodes[i].connections.Add(nodes[(i + 1) % 4]);
            nodes[i].connections.Add(nodes[(i + 3) % 4]);
        }
        town = new GameObject("Town") { tag = "Town" }.transform;
        town.position = new Vector3(30, 0, 30);

        var raceGo = new GameObject("Race 1");
        raceGo.SetActive(false);
        race = raceGo.AddComponent<Race>();
        race.checkpoints = new[] { nodes[0], nodes[2], nodes[0] };
        // The package's mass is read from its Rigidbodies, so it is a template kept below the world.
        race.payload = new GameObject("Package");
        race.payload.transform.position = Vector3.down * 1000;
        var packageBody = race.payload.AddComponent<Rigidbody>();
        packageBody.mass = 3;
        packageBody.isKinematic = true;
        for (int i = 0; i < 4; i++)
            WorldRig.Child(raceGo.transform, "Start" + i, new Vector3(i % 2 * 4 - 2, 0, -4 * (i / 2)));
        raceGo.SetActive(true);

        var hud = new GameObject("RaceHUD");
        hud.SetActive(false);
        hudR = Renderer(hud);
        manager = hud.AddComponent<RaceManager>();
        manager.playerColors = new[] { Color.red, Color.blue, Color.green, Color.yellow };
        manager.catchUp = new[] { 0f, 1f, 2f, 3f };
        manager.checkpointPrafab = Template("Checkpoint");
        manager.poofPrefab = Template("Poof");
        hud.SetActive(true);

        var screen = new GameObject("Screen");
        screen.SetActive(false);
        screenR = Renderer(screen);
        var first = screen.AddComponent<ScreenProgram>();
        menu = screen.AddComponent<RaceDotExe>();
        first.spriteSheet = menu.spriteSheet = screenR.spriteSheet;
        menu.raceManager = manager;
        Set(menu, "ambientCam", new GameObject("AmbientCam"));
        Set(menu, "races", new System.Collections.Generic.List<Race> { race });
        playerManager = screen.AddComponent<PlayerManager>();
        playerManager.menuInput = input.GetComponent<PlayerInput>();
        playerManager.playerPrefab = PlayerPrefab();
        screen.AddComponent<ScreenSystem>().programs = new ScreenProgram[] { first, menu };
        screen.SetActive(true);
        EngineLoop.Step();
    }

    /// <summary>An empty prefab.</summary>
    protected GameObject Template(string name)
    {
        var go = new GameObject(name);
        go.transform.SetParent(prefabs);
        return go;
    }

    /// <summary>
    /// The race player prefab: the arcade truck (player 1's input, payload pivot, rounded model),
    /// its path finder, autopilot, chase camera (listener, snow particles) and PlayerInput with
    /// sInputManager.
    /// </summary>
    GameObject PlayerPrefab()
    {
        var root = Template("RacePlayer").transform;
        var car = TruckRig.Arcade(0, -200);
        car.player = 1;
        car.transform.SetParent(root);
        car.payloadPivot = WorldRig.Child(car.transform, "PayloadPivot", Vector3.up);
        WorldRig.Child(WorldRig.Child(car.transform, "Rounded").gameObject.AddComponent<RotationRounding>().transform, "Body")
            .gameObject.AddComponent<MeshRenderer>();

        var nav = WorldRig.Child(root, "Navigation").gameObject.AddComponent<sPathFinder>();
        nav.car = car;
        nav.seedNode = nodes[0];
        nav.towns = new[] { town };
        nav.destinationMarker = Template("Marker");
        WorldRig.Child(root, "Autopilot").gameObject.AddComponent<sAutopilot>().navigation = nav;

        var cam = TruckRig.ChaseCamera(car);
        cam.transform.parent.SetParent(root);
        // Each player's camera is a plain one. Each new sCameraSystem destroys the older one's
        // object, so it sits on an object of its own, and the newest serves the field of view.
        Object.DestroyImmediate(cam.GetComponentInChildren<sCameraSystem>(true));
        var fov = WorldRig.Child(root, "CameraSystem").gameObject;
        fov.AddComponent<Camera>().enabled = false;
        fov.AddComponent<sCameraSystem>();
        cam.GetComponentInChildren<Camera>(true).gameObject.AddComponent<AudioListener>();
        WorldRig.Child(cam.transform, "Snow").gameObject.AddComponent<ParticleSystem>();

        var input = WorldRig.Child(root, "Input").gameObject;
        input.AddComponent<PlayerInput>().actions = InputActionAsset.FromJson(File.ReadAllText(Src("Controls.inputactions")));
        input.AddComponent<sInputManager>();
        return root.gameObject;
    }

    /// <summary>Joins the keyboard and the gamepad with a button each, adds a computer driver in seat 3, picks race 1 and goes to its settings.</summary>
    protected void JoinAndPickRace()
    {
        Tap("<Keyboard>/enter");
        Tap("<Gamepad>/buttonSouth");
        Click(176, 120);
        Click(160, 216);
        Click(40, 40);
        Click(160, 216);
    }

    /// <summary>Puts a truck at rest on a spot of the track (placed, not driven), then runs frames.</summary>
    protected static void DriveTo(sCarController car, Vector3 spot, int frames = 5)
    {
        car.transform.position = car.rb.position = spot + Vector3.up * 0.45f;
        car.rb.linearVelocity = Vector3.zero;
        EngineLoop.Step(frames);
    }
}
