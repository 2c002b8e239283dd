using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class RaceMoreTests : RaceRig
{
    [Fact]
    public void ARaceLaunchesOnTheThrottleShowsWrongWayEasesCatchUpRespawnsPackagesAndRetries()
    {
        RaceScene();
        JoinAndPickRace();
        Click(180, 108);  // race balancing: on
        var logged = new List<float>();
        Application.LogCallback boostLog = (text, stack, type) => { if (type == LogType.Log && float.TryParse(text, out float b)) logged.Add(b); };
        Click(160, 216);
        // Sweep 6 s, back 1 s, ticks at 7, 8 and 9 s: the throttle is held from 8.5 s past the last tick.
        EngineLoop.Step(510);
        InputHost.Press("<Keyboard>/w");
        Application.logMessageReceived += boostLog;
        EngineLoop.Step(42);
        Application.logMessageReceived -= boostLog;
        InputHost.Release("<Keyboard>/w");
        var cars = manager.players.ConvertAll(p => p.car);
        while (cars[0].rb.linearVelocity.z < 1) EngineLoop.Step();
        // The last tick logs each smoothed throttle; the start kicks by boostForce × (1 − throttle).
        Assert.Equal(3, logged.Count);
        Assert.Equal(100 * (1 - logged[0]) / cars[0].rb.mass, cars[0].rb.linearVelocity.z, 0.5f);
        Assert.True(errors.Count == 0, string.Join("\n---\n", errors));

        // Driving away from the target shows the wrong-way sign in player 1's quarter (top left, 160 × 120).
        var p0 = manager.players[0];
        var link = p0.navigation.currentPath[0];
        var target = Vector3.Distance(cars[0].transform.position, link.to.transform.position) < link.distance ? link.to : link.from;
        cars[0].rb.linearVelocity = (cars[0].transform.position - target.transform.position).normalized * 10;
        EngineLoop.Step();
        Assert.Equal(((int, int)?)(184, 56), SourceAt(hudR, 80, 36));

        // A package sits on each pivot; one lost, the truck is reset after 0.5 s and given another 1 s later.
        Assert.True(cars.TrueForAll(c => c.payloadPivot.childCount == 1));
        Object.Destroy(cars[0].payloadPivot.GetChild(0).gameObject);
        EngineLoop.Step(60);
        Assert.Equal(0, cars[0].payloadPivot.childCount);
        EngineLoop.Step(40);
        Assert.Equal(1, cars[0].payloadPivot.childCount);

        // Catch-up: each top speed eases to the base plus its placing's bonus.
        EngineLoop.Step(180);
        Assert.Equal(20f, manager.maxSpeed);
        Assert.All(manager.players, p => Assert.Equal(20 + p.placment, p.car.maxSpeed, 0.01f));

        // Retry from the pause menu: fresh trucks back on the start spots, a new countdown.
        InputHost.Press("<Keyboard>/escape");
        EngineLoop.Step();
        InputHost.Release("<Keyboard>/escape");
        EngineLoop.Step();
        Click(160, 216);
        EngineLoop.Step();
        Assert.False(PauseSystem.paused);
        Assert.Equal(3, manager.players.Count);
        Assert.False(cars[0]);
        Assert.Equal(new Vector3(-2, 0, 0), manager.players[0].car.transform.position - Vector3.up * manager.players[0].car.transform.position.y);
    }

    [Fact]
    public void AJunctionAheadWherePathTurnsRightShowsTheArrowPointingRight()
    {
        RaceScene();
        // A diagonal B–D makes B a junction; the path A, B, C turns right there.
        nodes[1].connections.Add(nodes[3]);
        nodes[3].connections.Add(nodes[1]);
        JoinAndPickRace();
        Click(160, 216);
        EngineLoop.Step(60 * 10 + 5);
        var car = manager.players[0].car;
        car.transform.rotation = Quaternion.identity;
        DriveTo(car, new Vector3(0, 0, 25), 10);
        // The 90° arrow (176, 32) is mirrored for a right turn, so its top left pixel reads 191.
        Assert.Equal(((int, int)?)(191, 32), SourceAt(hudR, 72, 28));
    }
}

public class RallyMoreTests : RallyRig
{
    [Fact]
    public void AConeHitByTheTruckHidesAndThrowsAFlyingCopyThatIsGoneIn3s()
    {
        // Copies are only spawned in a loaded scene: the input and localisation are kept across its load.
        foreach (var t in Object.FindObjectsByType<Transform>(FindObjectsSortMode.None)) Object.DontDestroyOnLoad(t.gameObject);
        UnityEngine.SceneManagement.SceneManager.LoadNow(1);
        TrialScene(0);
        var cone = KnockableCone(new Vector3(0, 0.5f, 15));
        for (int i = 0; i < 180 && cone.activeSelf; i++)
        {
            car.rb.linearVelocity = new Vector3(0, 0, 10);
            EngineLoop.Step();
        }
        Assert.False(cone.activeSelf);
        var flying = System.Array.Find(Object.FindObjectsByType<sConePhysics>(FindObjectsSortMode.None), c => !c.coneSpawner);
        Assert.Equal(new Vector3(0, 0.5f, 15), flying.transform.position);
        // Thrown up at 7 and sideways at −5 to 4 under gravity: 0.5 s on it is about 2.3 higher.
        EngineLoop.Step(30);
        Assert.InRange(flying.transform.position.y, 2.6f, 2.9f);
        Assert.InRange(flying.transform.position.x, -2.5f, 2f);
        EngineLoop.Step(155);
        Assert.False(flying);
        // The crash copy brings the cone back 8 s after the hit.
        EngineLoop.Step(320);
        Assert.True(cone.activeSelf);
    }

    [Fact]
    public void ATrialsBoardDrawsItsSavedTimesDroppingEmptyOnesWhenTheTruckIsInItsRange()
    {
        SaveSlot();
        float[] saved = { 41.25f, 0, 52.5f, 75.75f };
        sSaveSystem.SetInt("Hill Climb_times", saved.Length);
        for (int i = 0; i < saved.Length; i++) sSaveSystem.SetFloat("Hill Climb_times_" + i, saved[i]);
        TrialScene(0, wireHud: Readable);
        var R = hud.GetComponent<MiniRenderer>();
        Make<sEasyRacing>("Hill Climb", r =>
        {
            r.transform.position = new Vector3(0, 0, 7);
            r.checkpoints = new[] { new GameObject("Gate").transform };
            r.checkpoints[0].position = new Vector3(0, 0, 20);
        });
        // Right-aligned to x 384 from y 40, 9 px a row in the 8×8 font.
        Place(2, 3);
        Assert.Equal(new[] { "0:41:25", "0:52:50", "1:15:75", "" }, System.Array.ConvertAll(new[] { 43, 52, 61, 70 }, y => TruckRig.TextAt(R, 328, y)));
        // Beyond the start range (13) it is not drawn.
        Place(-20, 2);
        Assert.Equal("", TruckRig.TextAt(R, 328, 43));
    }

    [Fact]
    public void TheRallyMenuRetriesAndResumesARaceHidesItselfShowsTheDistanceAndWatchesTheReplay()
    {
        var race = RallyMode(r => { r.free = true; r.checkpoints = new[] { r.checkpoints[0], WorldRig.Child(r.transform, "Finish", new Vector3(0, 0, 33)) }; });
        var R = hud.GetComponent<MiniRenderer>();
        Tap("<Keyboard>/enter", 2);
        // Armed at the gate, through it after the countdown; pause opens the menu over the slowed race, with only "retry".
        void Launch() { Place(17.5f, 3); EngineLoop.Step(640); Place(20.5f); }
        Launch();
        Tap("<Keyboard>/escape", 10);
        Assert.Equal(0.1f, Time.timeScale);
        Assert.Equal(("EasyCo EasyRally", "retry"), (TruckRig.TextAt(R, 68, 67), TruckRig.TextAt(R, 68, 193)));
        Tap("<Keyboard>/enter", 2);
        Assert.False(sEasyRally.menuOpen || race.raceStarted);
        Assert.Equal(7f, car.transform.position.z, 0.01f);
        Assert.Equal(1f, Time.timeScale);

        // Paused again, start resumes the race as it was.
        Launch();
        Tap("<Keyboard>/escape", 15);
        Tap("<Keyboard>/escape", 2);
        Assert.False(sEasyRally.menuOpen);
        Assert.True(race.raceActuallyStarted && replay.recording);
        Assert.Equal(1f, Time.timeScale);

        // 5 s after the finish the menu opens, the take playing behind it; 4 s idle hide it, B shows the km driven.
        Place(30, 30);
        Place(40.5f);
        EngineLoop.Step(305);
        Assert.True(replay.playing);
        Assert.Equal("start", TruckRig.TextAt(R, 68, 193));
        EngineLoop.Step(240);
        Assert.Equal(("", ""), (TruckRig.TextAt(R, 68, 67), TruckRig.TextAt(R, 68, 193)));
        Tap("<Keyboard>/space", 2);
        Assert.Equal("0km", TruckRig.TextAt(R, 68, 193));

        // Right brings the menu back and right again picks "watch": A hides the menu and plays the take from its start.
        Tap("<Keyboard>/rightArrow", 2);
        Tap("<Keyboard>/rightArrow", 2);
        Assert.Equal("watch", TruckRig.TextAt(R, 68, 193));
        Tap("<Keyboard>/enter", 3);
        Assert.Equal("", TruckRig.TextAt(R, 68, 67));
        Assert.Equal(20.5f, car.transform.position.z, 0.1f);
    }

    [Fact]
    public void AThousandUnitsDrivenFastInRallyModeCoverTheHudWithTheFlowOverlayUntilTheTruckStops()
    {
        RallyMode(r => r.free = true);
        var R = hud.GetComponent<MiniRenderer>();
        Tap("<Keyboard>/enter", 2);
        // At 50 (to and fro on the ground) the meter fills in 20 s; then sprite (8, 8) is stretched over the canvas on layer 8 and the money hides.
        for (int i = 0; i < 1260; i++)
        {
            car.rb.linearVelocity = new Vector3(0, 0, i / 120 % 2 == 0 ? 50 : -50);
            EngineLoop.Step();
            if (i == 1150) Assert.Equal(new Vector2(-1, -1), TruckRig.SpriteAt(R, 228, 128));
        }
        Assert.Equal(new Vector2(12, 12), TruckRig.SpriteAt(R, 228, 128));
        Assert.Equal("", TruckRig.TextAt(R, 68, 193));
        // Stopping empties the meter.
        Place(50, 3);
        Assert.Equal(new Vector2(-1, -1), TruckRig.SpriteAt(R, 228, 128));
        Assert.Equal("$0.00", TruckRig.TextAt(R, 68, 193));
    }
}
