/*
 * Builds small scenes by hand to test travel and its side effects: the mirror cheat, scene
 * connections, the elevator ride, teleport and reflect triggers, and the shutdown ending. Scenes
 * are registered as builder callbacks and loaded by build index. InterSceneData carries flags such
 * as fromElevator and SceneConnection across loads. Most tests clear a static instance first, so a
 * singleton from another test is not reused. The second class runs the elevator arrival with
 * ShopTest's full on-foot player, because it checks the player leaving the truck.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>Mirror mode and travel between scenes, run from the objects a scene holds.</summary>
public class TravelTests : ScreenRig
{
    [Fact]
    public void MirrorCheatFlipsTheScreenTheSkyAndTheListenerOnce()
    {
        sCheatManager.cheats = null;
        Make<sCheatManager>("Cheats");
        var sky = WorldRig.Sky();
        sky.darkness = 0.2f;
        var screen = new GameObject("Screen").transform;
        // The sky's starting darkness of 0.2 is the value expected back once mirroring ends.
        Make<MirrorMode>("Mirror", m => { m.screen = screen; m.mirroredSkyDarkness = 0.9f; });
        var ears = Make<MirrorAudio>("Ears");
        EngineLoop.Step();

        PauseSystem.paused = true;
        Type("mirror");   // typed while paused, checked once a second
        PauseSystem.paused = false;
        EngineLoop.Step(3);

        Assert.True(MirrorMode.mirrored);
        // Mirroring flips the screen's x scale, sets the mirrored sky darkness and rolls the
        // listener 180 degrees.
        Assert.Equal(-1f, screen.localScale.x);
        Assert.Equal(0.9f, sky.darkness);
        Assert.Equal(180f, ears.transform.localEulerAngles.z, 3);
        Assert.False(sCheatManager.HasCheat(sCheatManager.CheatCode.MIRROR));   // used up: it flips once

        MirrorMode.mirrored = false;
        EngineLoop.Step();
        // Clearing the static flag restores the scale, the earlier darkness of 0.2 and the
        // listener's roll.
        Assert.Equal(1f, screen.localScale.x);
        Assert.Equal(0.2f, sky.darkness);
        Assert.Equal(0f, ears.transform.localEulerAngles.z, 3);
    }

    [Fact]
    public void DrivingIntoASceneConnectionArrivesAtTheSameNamedConnectionOfTheNextScene()
    {
        InterSceneData.instance = null;
        sCarController car = null;
        // Every scene gets a car and a connection named North, so arrival is matched by that name.
        // Only the positions and the next index differ.
        System.Action<Vector3, Vector3, int> scene = (at, carAt, next) =>
        {
            car = WorldRig.StandInCar(carAt);
            var link = new GameObject("North");
            link.transform.position = at;
            link.AddComponent<sSceneConnection>().nextScene = next;
        };
        // Scene 1's connection at the origin leads to scene 2, and scene 2's connection at (100,
        // 0, 0) leads back to scene 1.
        SceneManager.RegisterScene(1, "Town", () => scene(Vector3.zero, new Vector3(0, 0, 10), 2));
        SceneManager.RegisterScene(2, "Pass", () => scene(new Vector3(100, 0, 0), Vector3.zero, 1));
        SceneManager.LoadNow(1);
        EngineLoop.Step(2);   // the car starts outside the 4 m ring, so the connection arms

        // Moving the car to within a metre of the connection triggers the load.
        car.transform.position = new Vector3(0, 0, 1);
        EngineLoop.Step(3);

        Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
        Assert.Equal(new Vector3(100, 2, 6), car.transform.position);   // 2 up, 6 ahead of the connection
        // The stored connection name is reset to "none" once it has been used.
        Assert.Equal("none", InterSceneData.GetString("SceneConnection", "?"));
        Assert.True(sEasyRally.dontStartOpen);
        // The arrival point is about 6.3 m from scene 2's connection, outside its 4 m ring.
        EngineLoop.Step(10);
        Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);   // arriving does not send it back
    }

    [Fact]
    public void ElevatorRideFadesOutAndLoadsTheHijackedSceneAsAnElevatorArrival()
    {
        InterSceneData.instance = null;
        SceneManager.RegisterScene(1, "Shaft", () => { });
        SceneManager.RegisterScene(5, "Below", () => new GameObject("Below"));
        SceneManager.LoadNow(1);
        var car = WorldRig.StandInCar(Vector3.zero);
        Make<sCharacterInteraction>("Guy", g => { g.car = car; g.enabled = false; });
        Make<AudioSource>("Ambiance").gameObject.AddComponent<sAmbiance>();
        // The link names scene 3, but the hijack's scene 5 is the one expected to load.
        var link = Make<ElevatorConnection>("Link", c => { c.nextScene = 3; c.carSpawnpoint = c.transform; });
        Make<sElevatorHijack>("Hijack", h => { h.elevator = link; h.nextScene = 5; });
        var shake = Make<TrainShake>("Shake");
        var radio = new GameObject("Radio").AddComponent<sRadioPlayer>();
        radio.gameObject.SetActive(false);
        var exit = new GameObject("Exit");
        var elevator = Make<Elevator>("Elevator", e =>
        {
            e.elevator = link;
            e.gameObject.AddComponent<AudioSource>().clip = AudioClip.Create("ride", 1000, 1, 1000, false);   // a 1 s ride
            WorldRig.Child(e.transform, "Inside").gameObject.SetActive(false);
            e.pointLight = new GameObject("Lamp").AddComponent<Light>();
            // The lamp's intensity curve runs from 1 down to 0.
            e.lightIntensity = WorldRig.Line(1f, 0f);
            e.backdrop = new GameObject("Backdrop").AddComponent<MeshRenderer>();
            e.fog = new GameObject("Fog").AddComponent<MeshRenderer>();
            e.shake = shake; e.radioPlayer = radio; e.exit = exit;
        });
        EngineLoop.Step(3);

        elevator.GetComponentInChildren<InteractionPoint>().DoAction();   // the "down" point, used
        EngineLoop.Step(31);
        Assert.True(elevator.transform.GetChild(0).gameObject.activeSelf && !exit.activeSelf);
        // After 31 steps the ride is expected about halfway down, with the inside shown and the
        // exit hidden.
        Assert.InRange(elevator.depth, 0.45f, 0.55f);
        Assert.Equal(1f - elevator.depth, radio.signalStrength, 3);
        Assert.Equal(0.05f, shake.amplitude);
        // Radio signal and ambiance volume both track 1 - depth, while the shake amplitude is set
        // to 0.05.
        Assert.Equal(1f - elevator.depth, Object.FindObjectOfType<sAmbiance>().volume, 3);

        EngineLoop.Step(40);
        Assert.Equal(5, SceneManager.GetActiveScene().buildIndex);
        // Forty more steps finish the ride. Scene 5 loads, and the arrival flag is set for it.
        Assert.True(InterSceneData.GetBool("fromElevator", false));
    }

    [Fact]
    public void TeleportCarCarriesTheCarsPoseAndVelocityToTheTurnedExitAndDisarmsIt()
    {
        var car = WorldRig.StandInCar(new Vector3(0, 0, -5));
        var cam = Make<sCameraController>("Cam", c => c.enabled = false);
        cam.facing = Vector3.forward;
        TeleportCar a = null, b = null;
        a = Make<TeleportCar>("A", t => t.alignWithTerrain = false);
        // B sits at (200, 0, 0) turned 90 degrees, so its forward is +x.
        b = Make<TeleportCar>("B", t => { t.alignWithTerrain = false; t.transform.SetPositionAndRotation(new Vector3(200, 0, 0), Quaternion.Euler(0, 90, 0)); });
        a.teleportTarget = b.transform;
        b.teleportTarget = a.transform;
        // The car starts 5 m behind A and moves toward it at 10 along +z.
        car.rb.linearVelocity = new Vector3(0, 0, 10);
        EngineLoop.Step();

        Assert.InRange(car.transform.position.x, 195f, 195.2f);   // 5 m behind the exit, which faces +x, then one step at 10 m/s
        Assert.Equal(0f, car.transform.position.z, 1);
        // The velocity is turned with the exit, so 10 along z becomes 10 along x. The yaw and the
        // camera's facing turn the same way.
        Assert.Equal(10f, car.rb.linearVelocity.x, 2);
        Assert.Equal(90f, car.transform.eulerAngles.y, 1);
        Assert.Equal(1f, cam.facing.x, 3);
        // B is disarmed with A recorded as its previous teleporter, so the car arriving at B is
        // not sent straight back.
        Assert.True(b.disableTeleport && b.previousTeleporet == a);
    }

    [Fact]
    public void ReflectCarTurnsTheCarBackAcrossThePlaneAndFlipsMirrorModeOnce()
    {
        // The car starts 1.3 m from the centre of the plane's 1 m thick trigger and moves into it
        // at 5 along z.
        var car = WorldRig.StandInCar(new Vector3(0, 0, -1.3f));
        car.rb.isKinematic = false;
        car.rb.useGravity = false;
        car.rb.linearVelocity = new Vector3(3, 0, 5);
        Make<sCameraController>("Cam", c => c.enabled = false);
        Make<BoxCollider>("Plane", b => { b.size = new Vector3(20, 20, 1); b.isTrigger = true; b.gameObject.AddComponent<ReflectCar>(); });
        EngineLoop.Step(2);

        // Only the z component is negated, so (3, 0, 5) becomes (3, 0, -5), and the car is turned
        // to yaw 180.
        Assert.Equal(new Vector3(3, 0, -5), car.rb.linearVelocity);
        Assert.Equal(180f, car.transform.eulerAngles.y, 1);
        Assert.True(MirrorMode.mirrored);
    }

    [Fact]
    public void ShutdownEndingIsSavedReadBackByTheNextManagerAndTurnsLightsAndAnimationOff()
    {
        Make<sSaveSystem>("Save", s => s.saveName = "File1");
        var first = WorldRig.Endings();
        first.SetEnding(EndingManager.Ending.shutdown);
        // The ending is saved by name under gameState in the File1 slot.
        Assert.Equal("shutdown", sSaveSystem.GetString("gameState", "?"));

        Object.Destroy(first.gameObject);
        // Stepping lets the first manager's destruction take effect before the next one is
        // created.
        EngineLoop.Step();
        var lamp = Make<Light>("Lamp", l => { l.intensity = 3f; l.gameObject.AddComponent<TurnLightOff>(); });
        var puppet = Make<Animator>("Puppet", a => a.gameObject.AddComponent<TurnAnimationOff>());
        // Clearing the static instance lets the new manager take its place.
        EndingManager.instance = null;
        var next = Make<EndingManager>("Endings", e => e.endingActivators = new[] { new GameObject("Off"), new GameObject("Reset"), new GameObject("Restore") });
        EngineLoop.Step(2);   // Start reads the saved ending

        Assert.Equal(EndingManager.Ending.shutdown, next.currentEnding);
        // For shutdown, the first activator is on and the second is off.
        Assert.True(next.endingActivators[0].activeSelf && !next.endingActivators[1].activeSelf);
        Assert.Equal(0f, lamp.intensity);
        // TurnAnimationOff removes the Animator component rather than just disabling it.
        Assert.Null(puppet.GetComponent<Animator>());
    }
}

/// <summary>The arrival side of travel, with the full on-foot player of ShopTest.</summary>
public class TravelArrivalTests : ShopTest
{
    [Fact]
    public void AnElevatorArrivalPutsTheTruckAtItsSpawnAndThePlayerOutAtTheElevator()
    {
        InterSceneData.instance = null;
        InterSceneData.SetBool("fromElevator", true);   // as the ride out of the last scene left it
        World(100);
        var spawn = Child(null, "CarSpawn");
        spawn.position = new Vector3(30, 1, 0);
        Make<ElevatorConnection>("Elevator", c => { c.carSpawnpoint = spawn; c.transform.position = new Vector3(0, 0, 20); });
        EngineLoop.Step();
        Assert.True(sEasyRally.dontStartOpen);
        Assert.False(car.GuyActive);                    // still in the truck for two frames
        EngineLoop.Step(2);

        // Two more steps put the truck at the spawn with zero velocity, and the player out and
        // walking at the elevator.
        Assert.Equal(new Vector3(30, 1, 0), car.transform.position);
        Assert.Equal(Vector3.zero, car.rb.linearVelocity);
        Assert.True(car.GuyActive && guy.GetComponent<CharacterController>().enabled);
        Assert.Equal(new Vector3(0, 0, 20), guy.transform.position);
        Assert.InRange(guy.cam.transform.position.z, 15f, 20f);   // carried there, then eased back to its follow distance
        // The flag is read with a default of true, so this checks that it was cleared to false
        // once used.
        Assert.False(InterSceneData.GetBool("fromElevator", true));
    }
}
