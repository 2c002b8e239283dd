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
}
