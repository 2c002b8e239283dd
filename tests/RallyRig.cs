using UnityEngine;

/// <summary>
/// Base of the rally tests: the delivery HUD (money, results) over the rally truck standing on
/// flat ground at (0, z) facing +z, the sky, the replay recorder and the rally-mode holder.
/// Resets the rally statics.
/// </summary>
public abstract class RallyRig : DeliveryTest
{
    protected sRallyDriving rally;
    protected sEasyReplay replay;
    protected sEasyRally easyRally;

    protected RallyRig()
    {
        sEasyRallyToggle.instance = null;
        sCone.activeCone = null;
        HandheldRadio.channel = 0;
        Time.timeScale = 1;
    }

    /// <summary>
    /// The time-trial scene. The rally holder only holds the truck (its menu is off, as in
    /// TruckPartsTests); the truck settles for 2 s, then the HUD's money is set.
    /// </summary>
    protected void TrialScene(float z, float money = 0, bool holder = true, System.Action<sHUD> wireHud = null)
    {
        sky = Sky();
        shopNode = Node("S", 0, 0);
        Road(shopNode, Node("N", 0, 300, true), Node("E", 0, 1000, true), Node("F", 0, 1100, true));
        Town("Alpha", 0, 0);
        rally = TruckRig.Rally(0, z);
        car = rally.car ?? Object.FindFirstObjectByType<sCarController>();
        car.carCamera = Object.FindFirstObjectByType<sCameraController>().camPivot.GetComponentInChildren<Camera>();
        nav = Navigation(car, shopNode);
        hud = Hud(sky, nav, wireHud);
        sEasyRallyToggle.active = true;
        if (holder) easyRally = Make<sEasyRally>("EasyRally", e => { e.enabled = false; e.currentCar = rally; });
        if (holder) Replay();
        EngineLoop.Step(120);
        hud.money = money;
    }

    /// <summary>
    /// A scene cone at spot: a box the truck can hit, Crashable (no bumper needed) and
    /// sConePhysics as the spawner of a flying copy (a prefab: active under an inactive holder).
    /// </summary>
    protected static GameObject KnockableCone(Vector3 spot)
    {
        var holder = new GameObject("Prefabs");
        holder.SetActive(false);
        var flying = new GameObject("ConeWithPhysics");
        flying.transform.SetParent(holder.transform);
        flying.AddComponent<sConePhysics>();
        var cone = new GameObject("Cone");
        cone.SetActive(false);
        cone.transform.position = spot;
        cone.AddComponent<BoxCollider>();
        cone.AddComponent<Crashable>().requireBumper = false;
        var spawner = cone.AddComponent<sConePhysics>();
        spawner.coneSpawner = true;
        spawner.coneWithPhysics = flying;
        cone.SetActive(true);
        return cone;
    }

    /// <summary>
    /// Rally mode as its scene holds it: the toggle (on), the trial scene with the truck at z = 50,
    /// the upgrade sync, goals, free cam, the desktop's fifth file and first widget, the race
    /// "Hill" from (0, 0, 7) through a gate at z = 20 (wired by race), and the sEasyRally menu
    /// (opening at start) with the replay; four frames run.
    /// </summary>
    protected sEasyRacing RallyMode(System.Action<sEasyRacing> wireRace = null)
    {
        Make<sEasyRallyToggle>("Toggle", t => t.startActive = true);
        TrialScene(50, holder: false, wireHud: Readable);
        car.carCamera.gameObject.AddComponent<sCameraRotate>();
        Make<TruckUpgrades>("Upgrades", u => u.enabled = false);
        Make<sUpgradeSync>("Trucks", s => { s.slowRWD = s.fastRWD = s.slowAWD = s.fastAWD = s.car = rally; });
        Make<sGoals>("Goals", g => g.enabled = false);
        Make<sFreeCam>("FreeCam", f =>
        {
            f.cam = f.gameObject.AddComponent<Camera>();
            f.target = new GameObject("Target").transform;
            f.hudDisplay = hud.gameObject;
        });
        var desktop = Object.FindFirstObjectByType<DesktopDotExe>();
        while (desktop.files.Count < 5) desktop.files.Add(new DesktopDotExe.File(null, null));
        desktop.widgets ??= new System.Collections.Generic.List<DesktopDotExe.Widget>();
        desktop.widgets.Add(new DesktopDotExe.Widget());
        var race = Make<sEasyRacing>("Hill", r =>
        {
            r.transform.position = new Vector3(0, 0, 7);
            r.checkpoints = new[] { new GameObject("Gate").transform };
            r.checkpoints[0].position = new Vector3(0, 0, 20);
            wireRace?.Invoke(r);
        });
        easyRally = Make<sEasyRally>("EasyRally", e => { e.startOpen = true; e.currentRace = race; });
        Replay();
        EngineLoop.Step(4);
        return race;
    }

    /// <summary>The rally HUD's canvas (68 px borders around 320 × 256) drawn from TruckRig.Sheet(), so TruckRig.TextAt/SpriteAt read it.</summary>
    protected static void Readable(sHUD hud)
    {
        var R = hud.GetComponent<MiniRenderer>();
        R.width = 456;
        R.height = 256;
        R.spriteSheet = R.fontSheet = R.fancyFontSheet = TruckRig.Sheet();
    }

    /// <summary>Presses and releases a key or button, a frame each.</summary>
    protected static void Tap(string path, int after = 1)
    {
        UnityEngine.InputSystem.InputHost.Press(path);
        EngineLoop.Step();
        UnityEngine.InputSystem.InputHost.Release(path);
        EngineLoop.Step(after);
    }

    /// <summary>The replay recorder with an empty take.</summary>
    protected void Replay() => replay = Make<sEasyReplay>("Replay", r => r.record = new sEasyReplay.Recording());

    /// <summary>Puts the truck at rest at (0, y, z) facing +z, then runs frames.</summary>
    protected void Place(float z, int frames = 2)
    {
        car.transform.SetPositionAndRotation(new Vector3(0, car.transform.position.y, z), Quaternion.identity);
        car.rb.position = car.transform.position;
        car.rb.rotation = Quaternion.identity;
        car.rb.linearVelocity = Vector3.zero;
        car.rb.angularVelocity = Vector3.zero;
        EngineLoop.Step(frames);
    }

    /// <summary>A cone placed at (0, 0, z) as the held cone item places it (ButtonPressed with the item manager).</summary>
    protected sCone Cone(float z, sItemManager items)
    {
        var cone = new GameObject("Cone").AddComponent<sCone>();
        cone.connections = new System.Collections.Generic.List<sCone>();
        cone.transform.position = new Vector3(0, 0, z);
        cone.SendMessage("ButtonPressed", items);
        return cone;
    }

    /// <summary>The item used on the point that reports to owner, as sItemManager does when the held item is near it.</summary>
    protected static void UseOn(Component owner, int item)
    {
        foreach (var p in Object.FindObjectsByType<InteractionPoint>(FindObjectsSortMode.None))
            if (p.listener == owner.gameObject && p.validItemInteractions != null && p.validItemInteractions.Contains(item)) { p.DoAction(item); break; }
        EngineLoop.Step(2);
    }

    /// <summary>The inventory the held items report with (built inactive: only passed along).</summary>
    protected static sItemManager Items()
    {
        var go = new GameObject("Items");
        go.SetActive(false);
        return go.AddComponent<sItemManager>();
    }

    /// <summary>Types a cheat word key by key while paused, then waits past the once-a-second check.</summary>
    protected static void Cheat(string word)
    {
        PauseSystem.paused = true;
        foreach (char c in word)
        {
            UnityEngine.InputSystem.InputHost.Press("<Keyboard>/" + c);
            EngineLoop.Step();
            UnityEngine.InputSystem.InputHost.Release("<Keyboard>/" + c);
            EngineLoop.Step();
        }
        EngineLoop.Step(61);
        PauseSystem.paused = false;
    }
}
