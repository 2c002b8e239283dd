/*
 * Runs whole trucks through the engine loop with simulated keyboard and mouse input and checks how
 * their parts act together. The parts covered are the parked rally freeze and cab controls,
 * autopilot and dusk headlights, chase camera views, sounds, reset volumes and bounds, saved
 * upgrades with the bumper, rally damage with the crash scene, and repairing on foot. Each test
 * builds its rig and steps a few frames so components start. It then presses input and steps a
 * fixed count, or loops one step at a time under a cap until a condition holds. Tests using the
 * save system clear its static instance at start and end.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

public class TruckPartsTests : EngineTest
{
    [Fact]
    public void ParkedRallyTruckLocksAndThrottleFreesItLightsHornAndCabWheelFollowInput()
    {
        // TruckRig.Rally builds the rally truck, and its sCarController is then found by type
        // rather than returned.
        var rally = TruckRig.Rally();
        var car = Object.FindFirstObjectByType<sCarController>();
        RallyHolds(rally);
        var brake = car.gameObject.AddComponent<sParkingBrake>();
        // Data-only parts build and run beside it without effect.
        car.gameObject.AddComponent<sAlternateTruckHandling>();
        car.gameObject.AddComponent<sCruiseControl>();

        // 200 steps with no input let the truck settle, after which freezeTimer must be past 2 s
        // and the body pinned with every position and rotation constraint.
        EngineLoop.Step(200);
        Assert.True(rally.rb.linearVelocity.magnitude < 0.1f, "speed " + rally.rb.linearVelocity.magnitude);
        Assert.True(car.freezeTimer > 2f, "timer " + car.freezeTimer);
        Assert.Equal(RigidbodyConstraints.FreezePosition | RigidbodyConstraints.FreezeRotation, rally.rb.constraints);

        // Throttle must zero freezeTimer and lift the constraints, and the right turn gives the
        // nonzero steering angle the cab checks need.
        InputHost.Press("<Keyboard>/w");
        InputHost.Press("<Keyboard>/d");
        EngineLoop.Step(20);
        Assert.Equal(0f, car.freezeTimer);
        Assert.Equal(RigidbodyConstraints.None, rally.rb.constraints);
        // The cab's wheel turns six times the road wheels' angle; from 30° to 90° the hand goes from the wheel to its rest spot.
        var cab = Object.FindFirstObjectByType<InteriorInteraction>();
        Assert.Equal(rally.wheels[0].steeringAngle * 6, cab.steeringAngle, 3);
        // (The cab updates before the drivetrain, so its wheel shows last frame's angle.)
        float shown = cab.steeringWheel.localEulerAngles.y;
        // 31 to 89 keeps the wheel strictly inside the 30°-to-90° blend band, so the hand is
        // neither fully on the wheel nor at rest.
        Assert.InRange(shown, 31f, 89f);
        var onWheel = cab.steeringWheel.Find("Hand Pivot").position;
        // The blend factor is (shown − 30) / 60, so at 60° the hand is halfway between the wheel's
        // Hand Pivot and handRest, and at 45° it is a quarter of the way.
        var expected = Vector3.Lerp(onWheel, cab.handRest.position, (shown - 30f) / 60f);
        Assert.True(Vector3.Distance(expected, cab.hand.position) < 1e-3f, expected + " vs " + cab.hand.position);

        // L must turn on headlightsOn and the Beams child, and H must play the horn as a one-shot
        // on the headlights' AudioSource, each checked after one step.
        var lights = car.headlights;
        InputHost.Press("<Keyboard>/l");
        EngineLoop.Step(1);
        Assert.True(lights.headlightsOn);
        Assert.True(lights.transform.Find("Beams").gameObject.activeSelf);
        InputHost.Press("<Keyboard>/h");
        EngineLoop.Step(1);
        Assert.Equal(lights.horn, lights.GetComponent<AudioSource>().lastOneShot);
    }

    /// <summary>The rally scene's sEasyRally, here only holding the current truck (its own menu is another job's, so it stays off).</summary>
    static void RallyHolds(sRallyDriving rally)
    {
        // The toggle is raised only while sEasyRally is made and is lowered straight after, so
        // everything that follows runs with it off.
        sEasyRallyToggle.active = true;
        Make<sEasyRally>("EasyRally", e => { e.enabled = false; e.currentCar = rally; });
        sEasyRallyToggle.active = false;
    }

    [Fact]
    public void AutopilotDrivesAlongTheRouteAndSwitchesTheHeadlightsOnAtDusk()
    {
        TruckRig.Ground().gameObject.layer = LayerMask.NameToLayer("Road");
        var car = TruckRig.Arcade();
        car.player = -1;
        var nav = TruckRig.Road(car);
        nav.destinationMarker = new GameObject("Marker");
        // The cycle is disabled so its time stays at 0.1, the dusk setting under which the
        // headlights must come on.
        Make<sDayNightCycle>("Sky", s => { s.enabled = false; s.time = 0.1f; });
        var pilot = Make<sAutopilot>("Autopilot", a => { a.navigation = nav; a.autoPilotEnabled = true; });
        // Two steps let the road nodes and the autopilot start before the destination is set and a
        // path toward Node9 is built.
        EngineLoop.Step(2);
        var end = GameObject.Find("Node9").GetComponent<sMapNode>();
        nav.SetDestination(end);
        nav.PathTowardsDestination();

        // After 300 steps the truck must be past z = 40, within 3 m of x = 0 and moving forward at
        // over 5 m/s, with the autopilot's target on x = 0 ahead of it.
        EngineLoop.Step(300);
        Assert.True(car.transform.position.z > 40f, "at " + car.transform.position);
        Assert.InRange(car.transform.position.x, -3f, 3f);
        Assert.True(car.rb.linearVelocity.z > 5f, "speed " + car.rb.linearVelocity);
        Assert.Equal(0f, pilot.transform.position.x);
        Assert.True(pilot.transform.position.z > car.transform.position.z, "steering at " + pilot.transform.position);
        Assert.True(car.headlights.headlightsOn);
    }

    [Fact]
    public void ChaseCameraFollowsAndWidensWithSpeedLooksAroundAndSwitchesToFirstPersonOnC()
    {
        var car = TruckRig.Arcade();
        var cam = TruckRig.ChaseCamera(car);
        var camera = Object.FindFirstObjectByType<sCameraSystem>();
        // Mouse look sits under the pivot (yaw object, pitch object, look); the cab swaps on C; a shake and a follower on the cameras.
        var yaw = new GameObject("LookYaw").transform;
        // Passing false keeps each new object at its parent's local origin rather than at its own
        // world position.
        yaw.SetParent(cam.camPivot.transform, false);
        var pitch = new GameObject("LookPitch").transform;
        pitch.SetParent(yaw, false);
        var look = new GameObject("Look");
        look.transform.SetParent(pitch, false);
        look.AddComponent<sCameraRotate>();
        var outside = new GameObject("Outside");
        var cab = new GameObject("CabView");
        Make<FirstPersonCameraHack>("FirstPerson", h => { h.realCamera = cam; h.toDisable = new[] { outside }; h.toEnable = new[] { cab }; });
        car.carCamera = camera.GetComponent<Camera>();
        var shake = camera.gameObject.AddComponent<CameraShake>();
        // The large amplitude makes the shake offset clearly nonzero after the space press.
        shake.amplitude = 50f; shake.speed = 10f; shake.dampen = 1f;
        var follow = Make<CameraFollow>("Follower", f => { f.target = car.gameObject; f.followSpeed = 100f; });
        // The follower starts 20 m to the side with followSpeed 100, so within the 120 driving
        // steps it must turn to face the truck within 5°.
        follow.transform.position = new Vector3(20f, 5f, 0f);
        EngineLoop.Step(30);
        // The FOV after 30 idle steps is the baseline, and driving must widen it by more than 5°.
        float fovAtRest = camera.GetComponent<Camera>().fieldOfView;

        InputHost.Press("<Keyboard>/w");
        EngineLoop.Step(120);
        Vector3 behind = car.transform.position - camera.transform.position;
        Assert.True(behind.z > 3f && Mathf.Abs(behind.x) < 1f, "camera at " + camera.transform.position + ", truck at " + car.transform.position);
        Assert.True(Vector3.Dot(camera.transform.forward, Vector3.forward) > 0.9f);
        Assert.True(camera.GetComponent<Camera>().fieldOfView > fovAtRest + 5f, fovAtRest + " -> " + camera.GetComponent<Camera>().fieldOfView);
        Assert.True(Vector3.Angle(follow.transform.forward, car.transform.position - follow.transform.position) < 5f);

        InputHost.Release("<Keyboard>/w");
        InputHost.Press("<Keyboard>/space");
        EngineLoop.Step(10);
        // The shake offset is a private field read through reflection, and after 10 steps with
        // space held it must be nonzero.
        Assert.NotEqual(Vector3.zero, (Vector3)typeof(CameraShake).GetField("shake", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(shake));
        // A 5-unit horizontal mouse delta held for 20 steps must turn the yaw object by 1° to 50°,
        // and DeltaAngle maps the stored 0–360 value to ±180.
        InputHost.SetVector("<Mouse>/delta", new Vector2(5f, 0f));
        EngineLoop.Step(20);
        InputHost.SetVector("<Mouse>/delta", Vector2.zero);
        Assert.InRange(Mathf.DeltaAngle(0f, yaw.localEulerAngles.y), 1f, 50f);

        InputHost.Press("<Keyboard>/c");
        EngineLoop.Step(30);
        Assert.True(cam.firstPerson && cam.firstPersonMode);
        Assert.False(outside.activeSelf);
        Assert.True(cab.activeSelf);
        // In first person the camera must be within 0.5 m of firstPersonPivot, with a FOV of 80°
        // to 90°.
        Assert.True(Vector3.Distance(cam.transform.position, cam.firstPersonPivot.position) < 0.5f);
        Assert.InRange(camera.GetComponent<Camera>().fieldOfView, 80f, 90f);

        // Another view takes the camera; the chase camera's FOV requests then go unheard.
        var other = new GameObject("OtherView").transform;
        other.position = new Vector3(0f, 50f, 0f);
        sCameraSystem.SetPerspective(other);
        // This request names other as its source, and within 60 steps the camera must reach
        // other's position with a 30° FOV.
        sCameraSystem.RequestFOV(30f, other, 1000f);
        EngineLoop.Step(60);
        Assert.True(Vector3.Distance(camera.transform.position, other.position) < 1f);
        Assert.Equal(30f, camera.GetComponent<Camera>().fieldOfView, 1);
    }

    /// <summary>
    /// One second of mono audio, 44100 samples at 44100 Hz, used for every loop and one-shot here.
    /// </summary>
    static AudioClip Clip(string name) => AudioClip.Create(name, 44100, 1, 44100, false);

    [Fact]
    public void TruckSoundsFollowSpeedSurfaceSpringsAndImpacts()
    {
        Make<PauseSystem>("Pause", p => p.masterMix = UnityEngine.Audio.AudioMixer.Create("SFX", "Engine"));
        // The ground is at height 0 with the Ice surface, which is why the tyre loop must pick
        // tireClipIce.
        TruckRig.Ground(0f, "Ice");
        var car = TruckRig.Arcade();
        // The truck is raised 1 m so the first steps drop it onto its springs.
        car.transform.position += Vector3.up;
        var wall = new GameObject("Wall").AddComponent<BoxCollider>();
        wall.transform.position = new Vector3(0f, 1f, 40f);
        wall.size = new Vector3(10f, 2f, 1f);
        var sounds = new GameObject("Sounds");
        // The sounds object stays inactive until every clip and curve is assigned, so its
        // components wake only when it is activated.
        sounds.SetActive(false);
        sounds.transform.SetParent(car.transform, false);
        var engine = sounds.AddComponent<sEngineSFX>();
        engine.idleLoop = engine.idleLowFuelLoop = engine.driveLoop = engine.intenseLoop = Clip("engine");
        // The linear 0-to-1 curves pass each input straight through, and the constant wobble curve
        // is 0 everywhere.
        engine.blendCurve = engine.rpmCurve = engine.intensityCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        engine.wobbleCurve = AnimationCurve.Constant(0f, 1f, 0f);
        var tyres = sounds.AddComponent<sTruckSFX>();
        // Each named sTruckSFX field gets a clip named after it, so the clip chosen can be checked
        // by name.
        foreach (var f in new[] { "driveClip", "tireClip", "tireClipWood", "tireClipIce", "tireClipSnow", "slideClip", "slideClipIce", "slideClipSnow" }) Set(tyres, f, Clip(f));
        tyres.pitchOverAcceleration = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        var springs = sounds.AddComponent<sSuspensionSFX>();
        Set(springs, "squeakIn", new[] { Clip("squeakIn") });
        Set(springs, "squeakOut", new[] { Clip("squeakOut") });
        var impact = car.gameObject.AddComponent<ImpactSFX>();
        impact.impactSounds = new[] { Clip("crash") };
        impact.minVelocity = 2f;
        impact.maxVelocity = 20f;
        sounds.SetActive(true);

        // Dropped 1 m onto the springs with no drive power: they squeak as they compress, and the engine idles on.
        car.drivePowerScale = 0f;
        // 30 steps with drivePowerScale 0 let the truck land without driving, after which power is
        // restored.
        EngineLoop.Step(30);
        car.drivePowerScale = 1f;
        Assert.False(float.IsNaN(engine.rpmFloor));
        Assert.NotNull(springs.GetComponent<AudioSource>().lastOneShot);
        // The loops each part made: engine idle, low fuel, drive, intense; then tyre and slide.
        var loops = new AudioSource[6];
        // The six loop sources are the first six children of the sounds object, in the order the
        // parts created them.
        for (int i = 0; i < 6; i++) loops[i] = sounds.transform.GetChild(i).GetComponent<AudioSource>();
        float drivePitch = loops[2].pitch;

        InputHost.Press("<Keyboard>/w");
        EngineLoop.Step(90);
        // After 90 steps of throttle the drive loop's pitch must rise above its value from before.
        Assert.True(engine.speed > 0.1f && loops[2].pitch > drivePitch, engine.speed + " " + drivePitch + " -> " + loops[2].pitch);
        // The tyre loop: the ice clip, louder and higher with speed.
        var tyre = loops[4];
        Assert.Equal("tireClipIce", tyre.clip.name);
        Assert.True(tyre.isPlaying && tyre.volume > 0.1f && tyre.pitch > 1f, tyre.volume + " " + tyre.pitch);

        EngineLoop.Step(150);
        var crash = car.GetComponents<AudioSource>()[0];
        // Under the formula below, the 1 m landing at about 4.4 m/s gives about 0.97, and the wall
        // at 19 m/s gives about 1.19.
        Assert.Equal("crash", crash.lastOneShot.name);
        // Pitch 0.9 + 0.3 × v/20: only the wall, met at about 19 m/s, gives above 1.1 (the landing is slow).
        Assert.InRange(crash.pitch, 1.1f, 1.2f);
    }

    [Fact]
    public void DrivingIntoAResetVolumePutsTheTruckBackOnTheRoadAndLeavingTheBoundsBringsItBack()
    {
        var car = TruckRig.Arcade();
        var nav = TruckRig.Road(car);
        // The trigger box is 10 m deep and centred at z = 27, so it spans 22 to 32, and the truck
        // is caught near its near face, hence z 20 to 23.
        var volume = Make<ResetVolume>("ResetVolume", v =>
        {
            v.transform.position = new Vector3(0f, 0f, 27f);
            var box = v.gameObject.AddComponent<BoxCollider>();
            box.size = new Vector3(20f, 10f, 10f);
            box.isTrigger = true;
        });
        var spot = new GameObject("ResetPoint").transform;
        spot.position = new Vector3(0f, 1f, -20f);
        var bounds = Make<ResetContainer>("Bounds", b => { b.resetPoint = spot; b.distance = 150f; });

        InputHost.Press("<Keyboard>/w");
        // Steps one frame at a time, up to 300, and stops on the first frame carResetTriggered is
        // set, so the position is read at the moment of contact.
        for (int i = 0; i < 300 && !nav.carResetTriggered; i++) EngineLoop.Step();
        Assert.True(nav.carResetTriggered);
        Assert.InRange(car.transform.position.z, 20f, 23f);
        // The node the truck was nearest before the last change differs from the current one, and
        // after the reset it must become current again.
        var back = nav.previousClosestNode;
        Assert.NotEqual(back, nav.currentClosestNode);
        InputHost.Release("<Keyboard>/w");
        // 12 steps with the throttle released let the reset finish.
        EngineLoop.Step(12);
        // Back at the node it was nearest before the last change, upright and lifted clear.
        Assert.Equal(back, nav.currentClosestNode);
        Assert.Equal(back.transform.position.z, car.transform.position.z, 1);
        Assert.True(car.transform.position.y > 1.5f);
        Assert.Equal(1f, Vector3.Dot(car.transform.up, Vector3.up), 3);
        Assert.False(nav.carResetTriggered);

        // Transform and body are both moved, so the next step sees the truck at z = 160, 10 m past
        // the 150 m bound and moving at 10 m/s.
        car.transform.position = car.rb.position = new Vector3(0f, 0.45f, 160f);
        car.rb.linearVelocity = Vector3.forward * 10f;
        EngineLoop.Step(1);
        Assert.Equal(spot.position, car.transform.position);
        Assert.Equal(Vector3.zero, car.rb.linearVelocity);
    }

    [Fact]
    public void SavedUpgradesApplyAtStartABoughtOneIsSavedAndTheBumperSmashesTreesAndProps()
    {
        // Clears the static save instance so the slot made next is the one used, and it is cleared
        // again at the end.
        sSaveSystem.instance = null;
        Make<sSaveSystem>("Slot", s => s.saveName = "File1");
        // Bumper and GPS are saved as owned before any truck part exists, while tires are left
        // unsaved.
        sSaveSystem.SetBool("deliveryHasBumper", true);
        sSaveSystem.SetBool("deliveryHasGPS", true);
        Make<PauseSystem>("Pause", p => p.masterMix = UnityEngine.Audio.AudioMixer.Create("SFX"));
        var board = Make<jobBoard>("JobBoard", j => j.enabled = false);
        var car = TruckRig.Arcade();
        var tyres = car.gameObject.AddComponent<SnowTires>();
        tyres.noSnowTiresMaterial = new sCarController.Material { name = "NoSnowTires", frictionScale = 0.3f };
        tyres.newIceMaterial = new sCarController.Material { name = "Chains", frictionScale = 0.9f };
        // The original first material is kept so Assert.Same can confirm that buying tires puts it
        // back in place of NoSnowTires.
        var snowMaterial = car.materials[0];
        var bumper = Make<BumperBar>("Bumper", b =>
        {
            b.transform.SetParent(car.transform, false);
            // 1.9 m ahead of the truck's origin, the bumper meets the tree at z = 20 and then the
            // mailbox at z = 40.
            b.transform.localPosition = new Vector3(0f, 0f, 1.9f);
            b.view = new GameObject("BumperView");
            b.treeSounds = new[] { Clip("treeStart"), Clip("treeEnd") };
        });
        var observed = new[] { new GameObject("Tires"), new GameObject("BumperModel"), new GameObject("GPS"), new GameObject("Chains") };
        var upgrades = Make<TruckUpgrades>("Upgrades", u =>
        {
            u.observed = observed;
            u.upgradeSFX = new[] { Clip("gps"), Clip("tires"), Clip("bumper"), Clip("chains") };
            u.gameObject.AddComponent<AudioSource>();
        });
        var tree = new GameObject("Tree") { tag = "Tree" };
        tree.transform.position = new Vector3(0f, 1f, 20f);
        tree.AddComponent<CapsuleCollider>();
        var prop = Make<Crashable>("Mailbox", c => c.gameObject.AddComponent<BoxCollider>());
        prop.transform.position = new Vector3(0f, 0.6f, 40f);

        // After 70 steps the saved upgrades must have applied: bumper active and shown, GPS on the
        // job board, and, with no snow tires, NoSnowTires and a 0.8 wheel-view scale.
        EngineLoop.Step(70);
        Assert.True(bumper.active && bumper.view.activeSelf && board.GPSEnabled);
        Assert.False(tyres.hasSnowTires);
        Assert.Equal("NoSnowTires", car.materials[0].name);
        Assert.Equal(0.8f, car.wheels[0].view.localScale.x);

        // Buying tires at runtime must save deliveryHasTires, play the tires clip, restore the
        // original material and scale the wheel views to 1.3.
        upgrades.hasTires = true;
        EngineLoop.Step(2);
        Assert.True(sSaveSystem.GetBool("deliveryHasTires"));
        Assert.Equal("tires", upgrades.GetComponent<AudioSource>().lastOneShot.name);
        Assert.Same(snowMaterial, car.materials[0]);
        Assert.Equal(1.3f, car.wheels[0].view.localScale.x);

        InputHost.Press("<Keyboard>/w");
        // 240 driving steps must deactivate the tree and the mailbox, leave a hinged TreeFall
        // trunk turning, and throw a clone of the mailbox forward.
        EngineLoop.Step(240);
        Assert.False(tree.activeSelf);
        var fallen = Object.FindFirstObjectByType<TreeFall>();
        Assert.True(fallen.GetComponent<Rigidbody>().angularVelocity.magnitude > 0f && fallen.GetComponent<HingeJoint>() != null);
        Assert.False(prop.gameObject.activeSelf);
        // isClone tells the debris copy apart from the original Crashable.
        var debris = System.Array.Find(Object.FindObjectsByType<Crashable>(FindObjectsSortMode.None), c => c.isClone);
        Assert.True(debris.GetComponent<Rigidbody>().linearVelocity.z > 0f);
        sSaveSystem.instance = null;
    }

    [Fact]
    public void RallyHitsAddDamageThatChillsTheCabAndAWreckLoadsTheCrashSceneBrokenPartsFallOff()
    {
        sSaveSystem.instance = null;
        Make<sSaveSystem>("Slot", s => s.saveName = "File1");
        // This saved damage of 0.2 must be loaded into CarDamage at start.
        sSaveSystem.SetFloat("EasyRallyDamage", 0.2f);
        // Build index 11 is registered as CarCrash so that loading it can be observed.
        SceneManager.RegisterScene(11, "CarCrash", () => { });
        var rally = TruckRig.Rally();
        RallyHolds(rally);
        var hud = Object.FindFirstObjectByType<sHUD>(FindObjectsInactive.Include);
        // The HUD is active but its own updates are off, so temperature stays at the 100 set here
        // until damage changes it.
        hud.enabled = false;
        hud.gameObject.SetActive(true);
        hud.temperature = 100f;
        var truck = Object.FindFirstObjectByType<sCarController>();
        // The scene wires the rally truck's controller, so it is the current car from the first frame.
        rally.car = truck;
        var damage = truck.gameObject.AddComponent<CarDamage>();
        // Each hit adds 0.3: from 0.2 the first gives 0.5, the second 0.8, and the third leaves
        // the truck wrecked.
        var real = Make<sRealDamage>("RealDamage", d => { d.damagePerHit = 0.3f; d.temperaturePenaltyScale = 100f; });
        var wall = new GameObject("Wall").AddComponent<BoxCollider>();
        wall.transform.position = new Vector3(0f, 1f, 25f);
        wall.size = new Vector3(10f, 2f, 1f);
        // A bumper hung on a spring; SetSpringConnection ties it to the truck's body.
        var bumper = new GameObject("Bumper");
        bumper.SetActive(false);
        bumper.transform.SetParent(truck.transform, false);
        bumper.transform.localPosition = new Vector3(0f, 0f, 2f);
        var spring = bumper.AddComponent<SpringJoint>();
        bumper.AddComponent<SetSpringConnection>();
        bumper.SetActive(true);

        EngineLoop.Step(30);
        Assert.Equal(0.2f, damage.damage, 3);
        Assert.Same(truck.rb, spring.connectedBody);
        InputHost.Press("<Keyboard>/w");
        // Steps until the first hit lands, capped at 600.
        for (int i = 0; i < 600 && damage.damage < 0.5f; i++) EngineLoop.Step();
        // Held against the wall for 4 s more, the truck keeps its one contact: one hit.
        EngineLoop.Step(240);
        Assert.Equal(0.5f, damage.damage, 3);
        // 100 less 0.3 × 100 leaves 70, and the new damage is also saved under EasyRallyDamage.
        Assert.Equal(70f, hud.temperature, 1);
        Assert.Equal(0.5f, hud.truckInsideWarmingScale, 3);
        Assert.Equal(0.5f, sSaveSystem.GetFloat("EasyRallyDamage"), 3);
        // Knocked below the body, the bumper's spring breaks; 3 m off it drops away and is gone 2 s later.
        bumper.transform.localPosition = new Vector3(0f, -4f, 2f);
        EngineLoop.Step(2);
        Assert.True(spring == null);
        Assert.Null(bumper.transform.parent);
        EngineLoop.Step(121);
        Assert.True(bumper == null);

        // Backed off (S brakes, then reverses) and driven in again twice: 0.8, then wrecked.
        for (int hit = 0; hit < 2; hit++)
        {
            InputHost.Release("<Keyboard>/w");
            InputHost.Press("<Keyboard>/s");
            // 60 steps on S brake and then reverse the truck away from the wall before the next
            // run.
            EngineLoop.Step(60);
            InputHost.Release("<Keyboard>/s");
            InputHost.Press("<Keyboard>/w");
            float before = damage.damage;
            for (int i = 0; i < 600 && damage.damage == before; i++) EngineLoop.Step();
        }
        Assert.True(damage.destroyed);
        // 130 steps give the wreck time to load build index 11, and the saved damage must then
        // read 0, not the −1 default.
        EngineLoop.Step(130);
        Assert.Equal(11, SceneManager.GetActiveScene().buildIndex);
        Assert.Equal(0f, sSaveSystem.GetFloat("EasyRallyDamage", -1f));
        sSaveSystem.instance = null;
    }
}

public class TruckRepairTests : OnFootTest
{
    [Fact]
    public void TheWrenchAtTheTruckRepairsItsDamageOverTimeThenStops()
    {
        // The car, hud, items and guy used below come from OnFootTest, not from this class.
        OnFoot();
        car.payloadPivot = car.transform.Find("PayloadPivot");
        var damage = car.gameObject.AddComponent<CarDamage>();
        damage.damage = 0.3f;
        // Full energy lets the first repair run, and energy 0 later makes the second one stop.
        hud.energy = hud.energyCapacity;
        var R = Get<MiniRenderer>(hud, "R");
        R.spriteSheet = TruckRig.Sheet();
        var celebration = new GameObject("Celebration");
        var repair = Make<sEasyRepair>("Repair", r =>
        {
            r.gameObject.AddComponent<AudioSource>();
            r.sfx = new[] { AudioClip.Create("clank", 4410, 1, 44100, false) };
            r.celebration = celebration;
            Child(r.transform, "Spot").localPosition = new Vector3(1f, 0f, -1f);
        });
        items.EquipItem(19);
        // The player stands 1.5 m behind the payload pivot, facing it.
        Stand(car.payloadPivot.position + new Vector3(0f, 0f, -1.5f), Vector3.forward);
        Vector3 standing = guy.transform.position;

        Press();
        Assert.False(guy.GetComponent<sCharacterController>().enabled);
        EngineLoop.Step(30);
        // DPS 0.25: half a second of work takes off about 0.125.
        Assert.InRange(damage.damage, 0.3f - 0.25f * 0.6f, 0.3f - 0.25f * 0.45f);
        // The player sits at the Spot child's (1, 0, −1), taken in the payload pivot's space.
        Assert.Equal(car.payloadPivot.TransformPoint(new Vector3(1f, 0f, -1f)), guy.transform.position);
        // The HUD shows a segment per tenth repaired (here 8).
        Assert.Equal(8, (int)((1f - damage.damage) * 10));
        TruckRig.AssertFixingBar(R, damage.damage);

        // The remaining 0.175 at 0.25 per second takes 0.7 s, within the 60 further steps, and
        // damage must stop at exactly 0.
        EngineLoop.Step(60);
        Assert.Equal(0f, damage.damage);
        Assert.True(guy.GetComponent<sCharacterController>().enabled);
        // Put back where the work started (then it settles to the ground), with a celebration left behind.
        Assert.Equal(new Vector2(standing.x, standing.z), new Vector2(guy.transform.position.x, guy.transform.position.z));
        // The count is two: the Celebration made above plus one more left when the repair
        // finished.
        Assert.Equal(2, System.Array.FindAll(Object.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name.StartsWith("Celebration")).Length);

        // Too tired, on a truck with nothing to fix: the work ends at once and stays ended.
        hud.energy = 0f;
        Press();
        EngineLoop.Step(10);
        Assert.True(guy.GetComponent<sCharacterController>().enabled);
    }
}
