using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Builds, in code, the truck as a scene holds it: the player's input object, a ground box, the
/// arcade truck (body, sCarController, four wheels with their sSuspension, headlights) and, on
/// top of it, the rally drivetrain. Wheel order is FL, FR, BL, BR. Resets the statics it uses.
/// </summary>
public static class TruckRig
{
    /// <summary>Local positions of the four sSuspension objects (FL, FR, BL, BR); the views sit at the same x/z.</summary>
    public static readonly Vector3[] WheelSpots =
    {
        new Vector3(-0.8f, -0.6f, 1.3f), new Vector3(0.8f, -0.6f, 1.3f),
        new Vector3(-0.8f, -0.6f, -1.3f), new Vector3(0.8f, -0.6f, -1.3f),
    };

    /// <summary>The path of a file in src/ (e.g. "Controls.inputactions").</summary>
    public static string Src(string file, [CallerFilePath] string here = "") =>
        Path.Combine(Path.GetDirectoryName(here), "..", "src", file);

    /// <summary>Player 0: an object with PlayerInput (src/Controls.inputactions) and sInputManager; clears sInputManager.players first.</summary>
    public static sInputManager Player()
    {
        sInputManager.players = null;
        var go = new GameObject("Player");
        go.SetActive(false);
        go.AddComponent<PlayerInput>().actions = InputActionAsset.FromJson(File.ReadAllText(Src("Controls.inputactions")));
        var input = go.AddComponent<sInputManager>();
        go.SetActive(true);
        return input;
    }

    /// <summary>A flat 400×1×400 ground box whose top is at y = top, tagged with the given surface tag.</summary>
    public static BoxCollider Ground(float top = 0f, string tag = "Untagged")
    {
        var go = new GameObject("Ground") { tag = tag };
        go.transform.position = new Vector3(0f, top - 0.5f, 0f);
        var box = go.AddComponent<BoxCollider>();
        box.size = new Vector3(400f, 1f, 400f);
        return box;
    }

    /// <summary>Player, ground and the arcade truck resting on it at (x, z), facing +z; returns its sCarController.</summary>
    public static sCarController Arcade(float x = 0f, float z = 0f)
    {
        if (sInputManager.players == null || sInputManager.players.Length == 0) Player();
        if (Object.FindFirstObjectByType<BoxCollider>() == null && Object.FindFirstObjectByType<TerrainCollider>() == null) Ground();

        var body = new GameObject("Truck") { layer = LayerMask.NameToLayer("Car") };
        body.SetActive(false);
        // Rests with the springs compressed 0.15 (4 × 0.15 × 1000 / 60 ≈ m·g for mass 1).
        body.transform.position = new Vector3(x, 0.45f, z);
        body.AddComponent<Rigidbody>().mass = 1f;
        // The body's box clears the ground by 0.05 at rest.
        var box = body.AddComponent<BoxCollider>();
        box.size = new Vector3(2f, 1f, 3.5f);
        box.center = new Vector3(0f, 0.1f, 0f);
        var car = body.AddComponent<sCarController>();
        car.centerOfMass = new Vector3(0f, -0.4f, 0f);
        car.centerOfMassVisual = Child(body.transform, "CenterOfMass");
        car.powerCurve = Line(1f, 0f);
        car.steeringCurve = Line(0f, 1f);
        car.throttleCurve = Line(0f, 1f);
        car.maxSpeed = 20f;
        car.speedLimitForce = 100f;
        car.downForce = 10f;
        car.materials = new[]
        {
            new sCarController.Material { name = "DeepSnow", drivePowerScale = 0.5f, frictionScale = 0.5f, enforceSpeedLimit = true, speedLimitScale = 0.3f },
            new sCarController.Material { name = "Road" },
            new sCarController.Material { name = "OffRoad", drivePowerScale = 0.8f, frictionScale = 0.8f },
            new sCarController.Material { name = "Ice", frictionScale = 0.2f },
        };
        car.wheels = new sCarController.Wheel[4];
        for (int i = 0; i < 4; i++) car.wheels[i] = Wheel(body.transform, i);

        var lights = Child(body.transform, "Headlights").gameObject.AddComponent<Headlights>();
        lights.gameObject.AddComponent<AudioSource>();
        var beams = Child(lights.transform, "Beams").gameObject;
        beams.SetActive(false);
        SetField(lights, "headLights", beams);
        var model = Child(body.transform, "Model").gameObject;
        model.AddComponent<MeshRenderer>();
        SetField(lights, "model", model);
        SetField(lights, "emissiveBreaking", new Texture2D(1, 1) { name = "Braking" });
        SetField(lights, "emissiveRegular", new Texture2D(1, 1) { name = "Regular" });
        lights.horn = AudioClip.Create("horn", 4410, 1, 44100, false);

        body.SetActive(true);
        return car;
    }

    /// <summary>The rally drivetrain on the arcade truck (sRallyDriving, sEngine, sClutch, sGearbox 5 speeds, sAutoGearshift, sDifferential RWD, sDrivingVisuals, cab steering wheel, chase camera, cheats, HUD); Setup runs on the second frame.</summary>
    public static sRallyDriving Rally(float x = 0f, float z = 0f)
    {
        var car = Arcade(x, z);
        car.transform.position += Vector3.up * 0.5f;
        Cab(car);
        if (Object.FindAnyObjectByType<sCameraController>() == null) ChaseCamera(car);
        if (Object.FindAnyObjectByType<sHUD>() == null) Hud();
        if (!sCheatManager.cheats) Cheats();

        var go = new GameObject("RallyDriving");
        go.SetActive(false);
        var rally = go.AddComponent<sRallyDriving>();
        rally.engine = go.AddComponent<sEngine>();
        rally.clutch = go.AddComponent<sClutch>();
        rally.gearbox = go.AddComponent<sGearbox>();
        rally.gearbox.gearRatios = new[] { -3.5f, 0f, 3.5f, 2.2f, 1.5f, 1.1f, 0.9f };
        rally.gearbox.shiftDuration = 0.2f;
        rally.diff = go.AddComponent<sDifferential>();
        rally.diff.type = sDifferential.DriveTrain.RWD;
        rally.diff.finalDriveRatio = 4f;
        rally.visuals = go.AddComponent<sDrivingVisuals>();
        rally.centerOfMass = new Vector3(0f, -0.3f, 0f);
        rally.springStiffness = rally.springStiffnessFront = 40000f;
        rally.damperStiffness = rally.damperStiffnessFront = 3000f;
        rally.wheelbase = 2.6f;
        rally.rearTrackLength = 1.6f;
        rally.brakingForce = 3000f;
        rally.clutchSensitivity = 5f;
        // Automatic: neutral → 1st on throttle, then up at 20/40/60/85 km/h, down below 2000 rpm.
        var auto = go.AddComponent<sAutoGearshift>();
        auto.car = rally;
        auto.gearBehaviours = new[]
        {
            Shift(1, 2, 1, -1000f, 0f), Shift(2, 3, 2, 20f, 0f), Shift(3, 4, 2, 40f, 2000f),
            Shift(4, 5, 3, 60f, 2000f), Shift(5, 6, 4, 85f, 2000f), Shift(6, 6, 5, 1000f, 2000f),
        };
        go.SetActive(true);
        return rally;
    }

    /// <summary>A flat 400 m terrain tagged "offRoad" centred on the origin, with its sTerrainHeightSampler: splat layer 1 (road) west of x = 0, layer 2 (off-road) east.</summary>
    public static Terrain OffRoad()
    {
        var data = new TerrainData { size = new Vector3(400f, 10f, 400f), alphamapResolution = 4 };
        var splat = new float[4, 4, 3];
        for (int z = 0; z < 4; z++) for (int x = 0; x < 4; x++) splat[z, x, x < 2 ? 1 : 2] = 1f;
        data.SetAlphamaps(0, 0, splat);
        sTerrainHeightSampler.instance = null;
        var go = new GameObject("Terrain") { tag = "offRoad" };
        go.SetActive(false);
        go.transform.position = new Vector3(-200f, 0f, -200f);
        var terrain = go.AddComponent<Terrain>();
        terrain.terrainData = data;
        go.AddComponent<TerrainCollider>();
        go.AddComponent<sTerrainHeightSampler>().terrain = terrain;
        go.SetActive(true);
        return terrain;
    }

    /// <summary>The frame last presented by a renderer.</summary>
    public static Texture2D Frame(MiniRenderer R)
    {
        RenderTexture.active = R.rt;
        var frame = new Texture2D(R.width, R.height);
        frame.ReadPixels(new Rect(0, 0, R.width, R.height), 0, 0);
        return frame;
    }

    /// <summary>The sheet spot (x, y) of the Sheet() pixel presented at canvas pixel (x, y), or (-1, -1) where nothing was drawn.</summary>
    public static Vector2 SpriteAt(MiniRenderer R, int x, int y)
    {
        Color c = Frame(R).GetPixel(x, R.height - 1 - y);
        return c.a == 0 ? new Vector2(-1, -1) : new Vector2(Mathf.RoundToInt(c.r * 255), Mathf.RoundToInt(c.g * 255));
    }

    /// <summary>A renderer drawing from Sheet(), awake but held inactive (nothing presents it): a canvas a test presents itself.</summary>
    public static MiniRenderer Canvas()
    {
        var go = new GameObject("Canvas");
        var R = go.AddComponent<MiniRenderer>();
        go.SetActive(false);
        R.spriteSheet = Sheet();
        return R;
    }

    /// <summary>Presents the next frame and checks the repair's progress bar in it: a segment (sprite 160,48, 7 px apart from 35 px left of the middle, 40 px above it) per tenth repaired, the last one off in the second half of each second.</summary>
    public static void AssertFixingBar(MiniRenderer R, float damage)
    {
        int tenths = (int)((1f - damage) * 10);
        R.Display();
        EngineLoop.Step();
        R.Display();
        int n = 0;
        while (n < 10 && SpriteAt(R, R.width / 2 - 35 + 7 * n, R.height / 2 - 40) == new Vector2(160, 48)) n++;
        Xunit.Assert.Equal(tenths - (Time.time % 1 > 0.5f ? 1 : 0), n);
    }

    /// <summary>A 256×256 sheet whose pixel at sheet spot (x, y) has red x/255 and green y/255.</summary>
    public static Texture2D Sheet()
    {
        var sheet = new Texture2D(256, 256);
        for (int y = 0; y < 256; y++)
            for (int x = 0; x < 256; x++)
                sheet.SetPixel(x, 255 - y, new Color(x / 255f, y / 255f, 0.5f, 1));
        return sheet;
    }

    /// <summary>The 8×8 text presented by the Hud() renderer on canvas row y from x on (after a Step).</summary>
    public static string TextAt(MiniRenderer R, int x, int y)
    {
        var frame = Frame(R);
        string text = "";
        for (; x < R.width; x += 8)
        {
            Color c = frame.GetPixel(x, R.height - 1 - y);
            int sx = Mathf.RoundToInt(c.r * 255), sy = Mathf.RoundToInt(c.g * 255);
            if (c.a == 0 || sx % 8 != 0 || sy % 8 != 0) break;
            text += (char)(32 + sx / 8 + sy / 8 * 32);
        }
        return text;
    }

    /// <summary>A straight two-way road of 10 destination nodes ("Node", every 20 m along z from -40) in one town ("Town"), and the truck's sPathFinder on it.</summary>
    public static sPathFinder Road(sCarController car)
    {
        var town = new GameObject("Town") { tag = "Town" };
        var nodes = new sMapNode[10];
        for (int i = 0; i < nodes.Length; i++)
        {
            var node = new GameObject("Node" + i) { tag = "Node" };
            node.transform.position = new Vector3(0f, 0f, -40f + 20f * i);
            nodes[i] = node.AddComponent<sMapNode>();
            nodes[i].destination = true;
        }
        for (int i = 0; i < nodes.Length; i++)
        {
            if (i > 0) nodes[i].connections.Add(nodes[i - 1]);
            if (i < nodes.Length - 1) nodes[i].connections.Add(nodes[i + 1]);
        }
        var go = Child(car.transform, "Navigation").gameObject;
        go.SetActive(false);
        var path = go.AddComponent<sPathFinder>();
        path.car = car;
        path.seedNode = nodes[0];
        go.SetActive(true);
        return path;
    }

    /// <summary>The cheat manager the title scene keeps (replaces sCheatManager.cheats); no cheat on until typed while paused.</summary>
    public static sCheatManager Cheats()
    {
        sCheatManager.cheats = null;
        return new GameObject("Cheats").AddComponent<sCheatManager>();
    }

    /// <summary>The cab's InteriorInteraction (steering wheel, hand, hand rest, mirrored part) under the truck.</summary>
    public static InteriorInteraction Cab(sCarController car)
    {
        var go = Child(car.transform, "Interior").gameObject;
        go.SetActive(false);
        var cab = go.AddComponent<InteriorInteraction>();
        cab.steeringWheel = Child(go.transform, "SteeringWheel");
        cab.hand = Child(cab.steeringWheel, "Hand");
        cab.hand.localPosition = new Vector3(-0.2f, 0f, 0f);
        cab.handRest = Child(go.transform, "HandRest");
        cab.handRest.localPosition = new Vector3(-0.3f, -0.3f, 0.2f);
        cab.invertMirrored = Child(go.transform, "Mirrored");
        go.SetActive(true);
        return cab;
    }

    /// <summary>The chase camera as the scene holds it: sCameraController → pivot → Camera with sCameraSystem; first-person pivot in the cab.</summary>
    public static sCameraController ChaseCamera(sCarController car)
    {
        sCameraSystem.instance = null;
        var holder = new GameObject("CameraHolder").transform;
        var go = Child(holder, "CameraController").gameObject;
        go.SetActive(false);
        var pivot = Child(go.transform, "CamPivot");
        pivot.localPosition = new Vector3(0f, 2f, -6f);
        var camera = Child(pivot, "MainCamera").gameObject;
        camera.AddComponent<Camera>();
        camera.AddComponent<sCameraSystem>();
        var cam = go.AddComponent<sCameraController>();
        cam.car = car;
        cam.camPivot = pivot.gameObject;
        cam.camDistance = 6f;
        cam.target = car.transform;
        cam.carTarget = Child(holder, "CarTarget");
        cam.firstPersonPivot = Child(car.transform, "FirstPersonPivot");
        cam.firstPersonPivot.localPosition = new Vector3(-0.4f, 0.6f, 0.3f);
        go.SetActive(true);
        return cam;
    }

    /// <summary>sHUD.hud, held inactive (its own drawing needs the delivery scene), drawing into a renderer presented every frame; its stats and the static DebugDraw/DebugLog work.</summary>
    public static MiniRenderer Hud()
    {
        var go = new GameObject("HUDScreen");
        go.SetActive(false);
        var R = go.AddComponent<MiniRenderer>();
        R.spriteSheet = R.fontSheet = R.fancyFontSheet = Sheet();
        go.AddComponent<Presenter>();
        go.SetActive(true);
        var hudObject = new GameObject("HUD");
        hudObject.SetActive(false);
        var hud = hudObject.AddComponent<sHUD>();
        SetField(hud, "R", R);
        typeof(sHUD).GetField("hud", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, hud);
        return R;
    }

    /// <summary>Presents the HUD renderer at the end of each frame.</summary>
    class Presenter : MonoBehaviour, IMiniRenderable
    {
        MiniRenderer R;
        public void Init(MiniRenderer R) { this.R = R; }
        public void FrameUpdate() { R.Display(); }
    }

    static sCarController.Wheel Wheel(Transform body, int i)
    {
        var suspension = Child(body, "Suspension" + i);
        suspension.localPosition = WheelSpots[i];
        var s = suspension.gameObject.AddComponent<sSuspension>();
        s.spring = 1000f;
        s.dampen = 60f;

        // The view's children in the order sCarController.Awake reads them: spinning mesh first,
        // then dust, skid, and the snow-skid system two levels under a pivot.
        var view = Child(body, "Wheel" + i);
        view.localPosition = new Vector3(WheelSpots[i].x, -0.5f, WheelSpots[i].z);
        var mesh = Child(view, "Mesh");
        Child(view, "Dust").gameObject.AddComponent<ParticleSystem>();
        Child(view, "Skid").gameObject.AddComponent<ParticleSystem>();
        Child(Child(Child(view, "SnowPivot"), "SnowHolder"), "SnowSkid").gameObject.AddComponent<ParticleSystem>();
        return new sCarController.Wheel
        {
            suspention = s,
            view = view,
            snowTread = Child(mesh, "SnowTread"),
            iceChains = Child(mesh, "IceChains"),
            steering = i < 2,
            drive = i >= 2,
            speedScale = 1f,
            frictionCurve = Line(1f, 1f),
        };
    }

    static sAutoGearshift.ShiftBehaviour Shift(int gear, int up, int down, float maxSpeed, float minRPM) =>
        new sAutoGearshift.ShiftBehaviour { gear = gear, shiftUp = up, shiftDown = down, maxSpeed = maxSpeed, minRPM = minRPM };

    static Transform Child(Transform parent, string name)
    {
        var t = new GameObject(name).transform;
        t.SetParent(parent, false);
        return t;
    }

    static AnimationCurve Line(float from, float to) => AnimationCurve.Linear(0f, from, 1f, to);

    static void SetField(object target, string field, object value) =>
        target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public)
            .SetValue(target, value);
}
