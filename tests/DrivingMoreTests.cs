using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class DrivingMoreTests : EngineTest
{
    /// <summary>A fresh scene: player, ground tagged tag, the arcade truck driven by other scripts (player -1).</summary>
    static sCarController Truck(string tag)
    {
        EngineLoop.Reset();
        TruckRig.Player();
        TruckRig.Ground(0f, tag);
        var car = TruckRig.Arcade();
        car.player = -1;
        EngineLoop.Step(2);
        return car;
    }

    static float Speed(string tag, float fuel)
    {
        var car = Truck(tag);
        car.fuelScale = fuel;
        car.SetInput(Vector2.up);
        EngineLoop.Step(120);
        return car.rb.linearVelocity.z;
    }

    [Fact]
    public void ArcadeSurfacesFuelCutAirControlAndInputFromOtherScripts()
    {
        float road = Speed("Untagged", 1f), snow = Speed("DeepSnow", 1f), empty = Speed("Untagged", 0f), iceEmpty = Speed("Ice", 0f);
        Assert.True(road > 10f, "road " + road);
        // Deep snow halves the drive and holds the truck near 30% of top speed; an empty tank keeps 90% of power and 70% of top speed, except on ice.
        Assert.True(snow < road - 2f, road + " vs snow " + snow);
        Assert.True(empty < road && empty > road * 0.6f, road + " vs empty " + empty);
        Assert.True(iceEmpty > empty, "ice empty " + iceEmpty + " vs " + empty);

        // Ice keeps a sideways slide that the road grips away.
        float Slide(string tag)
        {
            var car = Truck(tag);
            car.rb.linearVelocity = new Vector3(5f, 0f, 0f);
            EngineLoop.Step(20);
            return car.rb.linearVelocity.x;
        }
        float roadSlide = Slide("Untagged"), iceSlide = Slide("Ice");
        Assert.True(iceSlide > roadSlide + 1f, "road " + roadSlide + " ice " + iceSlide);

        // SetBreaking from another script lights the brakes and stops the truck.
        var truck = Truck("Untagged");
        truck.SetInput(Vector2.up);
        EngineLoop.Step(90);
        truck.SetInput(Vector2.zero);
        truck.SetBreaking(true);
        float before = truck.rb.linearVelocity.magnitude;
        EngineLoop.Step(30);
        Assert.True(truck.rb.linearVelocity.magnitude < before / 2, before + " -> " + truck.rb.linearVelocity.magnitude);
        Assert.Equal("Braking", truck.transform.Find("Model").GetComponent<MeshRenderer>().material.GetTexture("_EmissionMap").name);

        // In the air, throttle pitches the nose down and steering yaws right.
        truck.SetBreaking(false);
        truck.transform.position += Vector3.up * 30f;
        truck.rb.position = truck.transform.position;
        truck.rb.linearVelocity = truck.rb.angularVelocity = Vector3.zero;
        truck.SetInput(new Vector2(1f, 1f));
        EngineLoop.Step(20);
        Assert.True(truck.Airbourne(0.2f));
        Assert.True(truck.rb.angularVelocity.x < -0.1f && truck.rb.angularVelocity.y > 0.1f, "spin " + truck.rb.angularVelocity);
    }

    [Fact]
    public void UpgradesPickTheRallyVariantTheBrakingCheatDrivesItAndTheEngineSoundsFollowRpm()
    {
        Make<PauseSystem>("Pause", p => p.masterMix = UnityEngine.Audio.AudioMixer.Create("SFX", "Engine"));
        var slowRWD = TruckRig.Rally();
        var v = new sRallyDriving[3];
        for (int i = 0; i < 3; i++) v[i] = Object.Instantiate(slowRWD.gameObject).GetComponent<sRallyDriving>();
        var audio = Make<sEngineAudio>("EngineAudio", a =>
        {
            a.transform.SetParent(v[0].transform, false);
            foreach (var loop in new[] { "idleLoop", "idleLowFuelLoop", "driveLoop", "intenseLoop" })
                Set(a, loop, AudioClip.Create(loop, 44100, 1, 44100, false));
            a.blendCurve = a.intensityCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
            a.wobbleCurve = AnimationCurve.Constant(0f, 1f, 0f);
        });
        var upgrades = Make<TruckUpgrades>("Upgrades", u => { u.enabled = false; u.hasBumper = true; u.justUpgraded = true; });
        var sync = Make<sUpgradeSync>("UpgradeSync", s => { s.slowRWD = slowRWD; s.fastRWD = v[0]; s.slowAWD = v[1]; s.fastAWD = v[2]; });
        Make<sBreakingCheat>("BreakingCheat", b => { b.powerCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f); b.brakeCurve = AnimationCurve.Constant(0f, 1f, 1f); });
        EngineLoop.Step(1);
        upgrades.justUpgraded = false;
        EngineLoop.Step(30);
        // Bumper without tyres: the fast RWD variant alone runs.
        Assert.Same(v[0], sync.car);
        Assert.True(v[0].gameObject.activeSelf);
        Assert.False(slowRWD.gameObject.activeSelf || v[1].gameObject.activeSelf || v[2].gameObject.activeSelf);
        var sources = audio.GetComponentsInChildren<AudioSource>();
        float idlePitch = sources[0].pitch;
        Assert.Equal(1f + 0.1f * (v[0].engine.engineRPM / 7000f) / 0.2f, idlePitch, 3);

        // The cheat takes over the car's input: forward is sent as negative throttle, scaled by the power curve.
        Assert.Equal(-1, v[0].playerNumber);
        InputHost.Press("<Keyboard>/w");
        EngineLoop.Step(120);
        float forward = Vector3.Dot(v[0].rb.linearVelocity, v[0].forward);
        Assert.Equal(-(1f - Mathf.Abs(forward) / 33f), v[0].throttleInput, 3);

        // Pulling back at a standstill reverses at a quarter of the power curve, sent as positive throttle: the engine revs and the sound follows.
        InputHost.Release("<Keyboard>/w");
        InputHost.Press("<Keyboard>/s");
        EngineLoop.Step(60);
        float rpm = v[0].engine.engineRPM / 7000f;
        Assert.Equal(0.6f + 0.6f * Mathf.Clamp((rpm - 0.2f) / 0.8f, 0f, 1.1f), sources[2].pitch, 3);
        Assert.Equal(sources[2].pitch - 0.2f, sources[3].pitch, 3);
        // Throttle 0.25 crossfades a quarter of the drive layer into the intense one.
        Assert.Equal(sources[2].volume / 3f, sources[3].volume, 3);

        // Tyres as well: the fast AWD variant replaces it.
        upgrades.hasTires = true;
        upgrades.justUpgraded = true;
        EngineLoop.Step(1);
        Assert.Same(v[2], sync.car);
        Assert.False(v[0].gameObject.activeSelf);
    }

    [Fact]
    public void IceCrackFollowsTheTruckOnIceAndAFallThroughResetsItAndRagdollsRespawnAtTheNearestPoint()
    {
        var ice = TruckRig.Ground(0f, "Ice");
        var car = TruckRig.Arcade();
        var nav = TruckRig.Road(car);
        var guy = new GameObject("Guy");
        guy.AddComponent<CharacterController>();
        guy.AddComponent<Animator>();
        guy.AddComponent<sCharacterController>();
        var crack = Make<IceCrack>("IceCrack", c =>
        {
            c.transform.position = new Vector3(0f, 0f, -30f);
            c.speed = 5f; c.maxDistance = 10f; c.minDistance = 5f;
            c.iceCollider = ice;
            c.gameObject.AddComponent<AudioSource>().volume = 0f;
            c.fallInSFX = new GameObject("FallIn").AddComponent<AudioSource>();
            c.fallInSFX.clip = AudioClip.Create("splash", 44100, 1, 44100, false);
            new GameObject("Cracks").AddComponent<ParticleSystem>().transform.SetParent(c.transform, false);
        });
        EngineLoop.Step(2);
        // All four wheels on ice: the crack jumps to 10 m behind the truck and closes in, growing louder.
        float jumped = Vector3.Distance(crack.transform.position, car.transform.position);
        Assert.InRange(jumped, 9f, 10.1f);
        EngineLoop.Step(120);
        Assert.True(Vector3.Distance(crack.transform.position, car.transform.position) < 5f);
        Assert.False(ice.enabled);
        Assert.True(crack.GetComponent<AudioSource>().volume > 0.9f);
        Assert.Equal(0f, crack.transform.position.y);

        // Sinking below the crack: the fall sound plays and the truck is put back where it started.
        car.transform.position = car.rb.position = new Vector3(0f, -3f, 20f);
        EngineLoop.Step(20);
        Assert.True(crack.fallInSFX.isPlaying);
        Assert.Equal(new Vector3(0f, 0.45f, 0f), car.lastPositionOnGround);
        Assert.True(car.transform.position.z < 1f, "reset to " + car.transform.position);

        // A ragdoll appearing is moved once to the nearest spawn point, and again for the next one.
        var body = new GameObject("Ragdoll");
        body.transform.position = new Vector3(0f, 0f, -40f);
        var falls = Make<sCharacterRagdoll>("Ragdolls", r => { r.enabled = false; r.ragdoll = body; r.ragdollRb = body.AddComponent<Rigidbody>(); });
        var spots = new[] { new GameObject("SpawnNorth").transform, new GameObject("SpawnSouth").transform };
        spots[0].position = new Vector3(0f, 0f, 50f);
        spots[1].position = new Vector3(0f, 0f, -50f);
        Make<RagdollRespawns>("Respawns", r => r.spawnPoints = spots);
        EngineLoop.Step(1);
        Assert.Equal(-50f, body.transform.position.z);
        body.transform.position = new Vector3(0f, 0f, 45f);
        EngineLoop.Step(1);
        Assert.Equal(45f, body.transform.position.z);
        falls.ragdoll = null;
        EngineLoop.Step(1);
        falls.ragdoll = body;
        EngineLoop.Step(1);
        Assert.Equal(50f, body.transform.position.z);
    }

    [Fact]
    public void CarCameraTrailsTheTruckLeadsItsTargetWithSpeedAndSwitchesSettingsOnNumberKeys()
    {
        var car = TruckRig.Arcade();
        var target = new GameObject("CamTarget").transform;
        target.SetParent(car.transform, false);
        target.localPosition = new Vector3(0f, 1f, 0f);
        var rig = Make<sCarCamera>("CarCameraRig", c =>
        {
            c.transform.SetParent(car.transform, false);
            var cam = new GameObject("Camera").AddComponent<Camera>();
            cam.transform.SetParent(c.transform, false);
            cam.transform.localPosition = new Vector3(0f, 3f, -4f);
            c.cameraSettings = new System.Collections.Generic.List<sCarCamera.Settings>
            {
                new sCarCamera.Settings { name = "Chase", target = target },
                new sCarCamera.Settings { name = "Still", target = target, rotationDampening = 0f },
                new sCarCamera.Settings { name = "Side", target = target, velocityContribution = 0f },
            };
        });
        var camera = rig.GetComponentInChildren<Camera>().transform;
        InputHost.Press("<Keyboard>/w");
        EngineLoop.Step(120);
        // The rig, now free of the truck, follows its target; the camera backs out to 5 + 3 and the target leads by speed / 12.
        Assert.Null(rig.transform.parent);
        Assert.True(Vector3.Distance(rig.transform.position, target.position) < 3f, rig.transform.position + " vs " + target.position);
        Assert.Equal(8f, camera.localPosition.magnitude, 0);
        Assert.InRange(target.localPosition.z, 1f, car.rb.linearVelocity.magnitude / 12f);
        Assert.True(Vector3.Dot(camera.forward, (target.position - camera.position).normalized) > 0.95f);

        // Key 2: no rotation dampening, the rig eases back to its starting rotation while following the body.
        car.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        InputHost.Press("<Keyboard>/2");
        EngineLoop.Step(60);
        Assert.Equal(1, rig.settingsIndex);
        Assert.True(Quaternion.Angle(rig.transform.rotation, Quaternion.identity) < 5f);
    }

    [Fact]
    public void ResetHintShowsTheResetKeyAfterThreeSecondsStuckUnderThrottle()
    {
        var car = TruckRig.Arcade();
        car.player = -1;
        var R = TruckRig.Hud();
        var hud = R.gameObject.AddComponent<sHUD>();
        hud.enabled = false;
        var reset = new sControlsDisplay.Mapping { label = "", keyboard = "R", frames = new System.Collections.Generic.List<Rect>() };
        hud.controls = Make<sControlsDisplay>("Controls", c => c.mappings = new[] { null, null, null, null, null, null, null, null, reset });
        Make<ResetHint>("ResetHint");
        EngineLoop.Step(2);
        // Full throttle against a wall (held in place): stuck.
        car.rb.isKinematic = true;
        car.SetInput(Vector2.up);
        int x = R.width / 2 - 16, y = R.height - 12;
        EngineLoop.Step(170);
        Assert.NotEqual("R", TruckRig.TextAt(R, x, y));
        EngineLoop.Step(20);
        Assert.Equal("R", TruckRig.TextAt(R, x, y));
    }

    [Fact]
    public void OffRoadTerrainTakesGripAndPowerFromTheSplatLayerUnderTheWheels()
    {
        (float grip, float speed, float sink) Drive(float x)
        {
            EngineLoop.Reset();
            TruckRig.Player();
            TruckRig.OffRoad();
            var car = TruckRig.Arcade(x);
            car.player = -1;
            EngineLoop.Step(60);
            float grip = car.wheels[2].currentFriction;
            car.SetInput(Vector2.up);
            EngineLoop.Step(120);
            return (grip, car.rb.linearVelocity.z, car.wheels[0].suspention.transform.localPosition.y);
        }
        // West of x = 0 the splat's road layer gives road grip; east, the off-road layer takes 0.8 of grip and drive.
        var road = Drive(-100f);
        var rough = Drive(100f);
        Assert.Equal(0.8f, rough.grip / road.grip, 2);
        Assert.True(rough.speed < road.speed - 1f, road.speed + " vs " + rough.speed);
        // On "offRoad" ground the wheels sit snowSink (0.05) up from home.
        Assert.Equal(-0.6f + 0.05f, road.sink, 3);
    }

    [Fact]
    public void HoldingResetInRallyModePutsTheTruckBackAndChargesTheResetCostASecondLater()
    {
        var rally = TruckRig.Rally();
        var truck = Object.FindFirstObjectByType<sCarController>();
        var nav = TruckRig.Road(truck);
        // The scene's PlayerInput sends the Reset action's events to the path finder.
        sInputManager.players[0].GetComponent<PlayerInput>().actions["Reset"].performed += nav.InvokeResetCar;
        sEasyRallyToggle.active = true;
        Make<sEasyRally>("EasyRally", e => { e.enabled = false; e.currentCar = rally; });
        sEasyRallyToggle.active = false;
        var hud = Object.FindFirstObjectByType<sHUD>(FindObjectsInactive.Include);
        hud.enabled = false;
        hud.audioSource = hud.gameObject.AddComponent<AudioSource>();
        hud.results = hud.gameObject.AddComponent<DeliveryResults>();
        hud.navigation = nav;
        truck.carCamera = Object.FindFirstObjectByType<Camera>();
        hud.money = 100f;
        hud.gameObject.SetActive(true);
        Make<sRealDamage>("RealDamage", d => d.resetCost = 30f);
        EngineLoop.Step(30);
        truck.transform.position = truck.rb.position = new Vector3(30f, 3f, 55f);

        // Held 0.4 s, Reset fires: the truck goes back to the road, and the charge comes a second later.
        InputHost.Press("<Keyboard>/r");
        EngineLoop.Step(30);
        InputHost.Release("<Keyboard>/r");
        Assert.Equal(100f, hud.money);
        EngineLoop.Step(60);
        Assert.Equal(70f, hud.money);
        Assert.True(Mathf.Abs(truck.transform.position.x) < 1f, "reset to " + truck.transform.position);

        // With less money than the cost, all of it is taken.
        hud.money = 10f;
        InputHost.Press("<Keyboard>/r");
        EngineLoop.Step(90);
        InputHost.Release("<Keyboard>/r");
        Assert.Equal(0f, hud.money);
    }

    [Fact]
    public void TruckSoundFiltersLowPassAndEqualizeEachChannelOfABuffer()
    {
        // Left channel a step to 1, right silent.
        float[] Step(int frames) { var d = new float[frames * 2]; for (int i = 0; i < d.Length; i += 2) d[i] = 1f; return d; }
        var low = Make<SEF_lowpass>("LowPass", f => f.cutoffFrequency = 1000f);
        var data = Step(400);
        AudioListener.FilterRead(low.gameObject, data, 2);
        float a = 1f - Mathf.Exp(-2f * Mathf.PI * 1000f / 48000f);
        Assert.Equal(a, data[0], 5);
        Assert.Equal(1f - (1f - a) * (1f - a), data[2], 5);
        Assert.Equal(1f, data[798], 3);
        Assert.All(System.Linq.Enumerable.Range(0, 400), i => Assert.Equal(0f, data[2 * i + 1]));

        // The equalizer at unit gains gives the input back; with only the high band kept, the step fades out.
        var eq = Make<SEF_Equalizer>("Equalizer");
        data = Step(400);
        AudioListener.FilterRead(eq.gameObject, data, 2);
        Assert.All(data, v => Assert.True(v == 0f || Mathf.Abs(v - 1f) < 1e-5f));
        var highOnly = Make<SEF_Equalizer>("HighOnly", e => e.lowGain = e.midGain = 0f);
        data = Step(400);
        AudioListener.FilterRead(highOnly.gameObject, data, 2);
        Assert.Equal(Mathf.Exp(-2f * Mathf.PI * 4000f / 48000f), data[0], 5);
        Assert.True(data[798] < 1e-3f, "tail " + data[798]);
    }
}

public class TruckFlipOnFootTests : OnFootTest
{
    [Fact]
    public void OnFootTheFlipPointOfAnOverturnedTruckRightsIt()
    {
        OnFoot();
        // The points are sorted by the truck's tilt only when it has its tailgate.
        var tailgate = new GameObject("Tailgate");
        tailgate.transform.SetParent(car.transform, false);
        guy.tailgate = tailgate;
        guy.tailgateJoint = tailgate.AddComponent<HingeJoint>();
        Set(guy, "tailgateRb", tailgate.AddComponent<Rigidbody>());
        string[] Offered() => System.Array.ConvertAll(Object.FindObjectsByType<InteractionPoint>(FindObjectsSortMode.None), p => p.name);
        EngineLoop.Step(2);
        Assert.DoesNotContain("flip", Offered());

        car.transform.rotation = Quaternion.Euler(0f, 0f, 180f);
        Stand(new Vector3(0f, 0f, 2.5f), Vector3.back);
        // Upside down, only the two flip points are offered.
        Assert.Equal(new[] { "flip", "flip" }, Offered());
        Press();
        Assert.Equal(1f, Vector3.Dot(car.transform.up, Vector3.up), 3);
        Assert.Equal(3f, car.transform.position.y, 3);
        EngineLoop.Step(2);
        Assert.DoesNotContain("flip", Offered());
    }

    [Fact]
    public void FirstPersonViewTakesTheCameraOnTheSecondCameraPressAndTheLookStickTurnsTheGuy()
    {
        OnFoot();
        InterSceneData.instance = null;
        var head = Child(guy.transform, "Head");
        Make<sAltAppearance>("Appearance", a => a.guyHead = head);
        Make<sFreeCam>("FreeCam");
        Make<sCharacterRagdoll>("Ragdoll", r => r.enabled = false);
        var view = Make<sFirstPersonController>("FirstPerson");
        EngineLoop.Step(3);
        // It rides on the guy, 1 m up; modes 0 and 1 leave the camera to the third-person pivot.
        Assert.Same(guy.transform, view.transform.parent);
        Press("<Keyboard>/c");
        Assert.False(view.working);
        Assert.Same(guy.cam.camPivot.transform, sCameraSystem.instance.currentTarget);
        Press("<Keyboard>/c");
        Assert.True(view.working);
        Assert.Same(view.transform, sCameraSystem.instance.currentTarget);
        Assert.False(head.gameObject.activeSelf);
        Assert.Equal(2, InterSceneData.GetInt("cameraMode", -1));

        var walk = guy.GetComponent<sCharacterController>();
        float yaw = guy.transform.eulerAngles.y;
        InputHost.SetVector("<Gamepad>/rightStick", new Vector2(1f, 0f));
        EngineLoop.Step(30);
        InputHost.SetVector("<Gamepad>/rightStick", Vector2.zero);
        Assert.True(walk.firstPerson);
        // Each frame turns sensitivity (4°) per unit of look, eased by a quarter (15 × 1/60): 1° a frame.
        Assert.Equal(0f, Mathf.DeltaAngle(yaw + 30f * walk.sensitivity / 4f, guy.transform.eulerAngles.y), 1);
        // Two more presses wrap to mode 0: the head shows again and the pivot has the camera.
        Press("<Keyboard>/c");
        Press("<Keyboard>/c");
        Assert.False(walk.firstPerson);
        Assert.True(head.gameObject.activeSelf);
        Assert.Same(guy.cam.camPivot.transform, sCameraSystem.instance.currentTarget);

        // In the truck mode 3 is the bumper view; after a menu opened and closed there, mode 0 still hands the camera back.
        Stand(new Vector3(1.2f, 0f, 0.5f), Vector3.left);
        Press();
        for (int i = 0; i < 3; i++) Press("<Keyboard>/c");
        Assert.Equal("BumperCam", sCameraSystem.instance.currentTarget.name);
        sEasyRally.menuOpen = true;
        EngineLoop.Step();
        sEasyRally.menuOpen = false;
        EngineLoop.Step();
        Press("<Keyboard>/c");
        Assert.Same(guy.cam.camPivot.transform, sCameraSystem.instance.currentTarget);
    }
}
