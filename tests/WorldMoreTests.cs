/*
 * Covers small scene helpers one test at a time: motion followers, audio and rumble, the
 * bitcrusher filter, indoor and proximity toggles, the big door, the intro train and its scene
 * load, hallway growth, the endless room, and logic helpers. WorldDeathTests then reuses
 * ShopTest's truck, HUD and player for death, the reunion, car-less mode and road signs. Each test
 * wires components with Make or WorldRig.Child, steps EngineLoop a set number of frames at 60 a
 * second, and reads back transforms, flags, the scene index or private fields by reflection.
 * Static singletons are cleared first wherever a test depends on fresh state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>More of the world's scene helpers.</summary>
public class WorldMoreTests : EngineTest
{
    [Fact]
    public void MotionHelpersFollowHoldMatchAndBounce()
    {
        var target = new GameObject("Target").transform;
        var follow = Make<Follow>("Cam", f => { f.target = target; f.speed = 60f; f.transform.position = new Vector3(0, 5, -10); });
        var parent = new GameObject("Cab").transform;
        var locked = WorldRig.Child(parent, "Needle");
        locked.gameObject.AddComponent<LockRotation>();
        var copy = Make<MatchLocalRotation>("Copy", m => m.target = parent);
        var body = new GameObject("Body").transform;
        var bounce = Make<sBounce>("Bounce", b => { b.target = body; b.intensity = 0.2f; b.curve = WorldRig.Line(0f, 1f); });
        EngineLoop.Step();
        target.position = new Vector3(10, 3, 0);
        parent.rotation = Quaternion.Euler(0, 90, 0);
        EngineLoop.Step(70);
        // The camera keeps its height of 5 although the target rose to 3. Its x follows the target
        // from 0 to 10, and z keeps its -10.
        Assert.Equal(new Vector3(10, 5, -10), follow.transform.position);
        // LockRotation holds the needle at world yaw 0 while its parent turns to 90.
        // MatchLocalRotation copies the parent's 90.
        Assert.Equal(0f, locked.eulerAngles.y, 2);
        Assert.Equal(90f, copy.transform.eulerAngles.y, 2);
        // 0.8 and 1.2 are 1 minus and 1 plus the 0.2 intensity: the body narrows by what it gains
        // in height.
        Assert.Equal(0.8f, body.localScale.x, 3);
        Assert.Equal(1.2f, body.localScale.y, 3);
    }

    [Fact]
    public void AudioSourcesGo2DAndTheGamepadRumblesOnAJolt()
    {
        var speaker = new GameObject("Speaker");
        speaker.SetActive(false);
        WorldRig.Child(speaker.transform, "Left").gameObject.AddComponent<AudioSource>().spatialBlend = 1f;
        // SetAudio2D is added while the speaker is inactive, so it runs on activation, after the
        // child source exists.
        var half = speaker.AddComponent<SetAudio2D>();
        speaker.SetActive(true);

        var car = TruckRig.Arcade();
        car.carCamera = WorldRig.Child(car.transform, "Camera").gameObject.AddComponent<Camera>();
        var rumble = Make<ReactiveRumble>("Rumble", r => r.doRumble = true);
        EngineLoop.Step(60);
        Assert.Equal(0f, speaker.GetComponentInChildren<AudioSource>().spatialBlend);
        // The helper removes itself once its sources are 2D, so the reference compares equal to
        // null.
        Assert.True(half == null);
        car.rb.linearVelocity = new Vector3(0, 0, 5);
        EngineLoop.Step();
        // A 5 m/s jolt from rest drives the low motor to between 0.4 and 0.55. Destroying the
        // rumble component returns it to 0 in one frame.
        Assert.InRange(Motor(), 0.4f, 0.55f);
        Object.Destroy(rumble);
        EngineLoop.Step();
        Assert.Equal(0f, Motor());

        // The bitcrusher on the audio thread: 2^4 - 1 = 15 levels a unit, each frame held 48000 / 2048 = 23 frames.
        var crusher = Make<Bitcrusher>("Crusher");
        var buffer = new float[96];
        // Frame k's left sample sits at 2k and its right sample at 2k+1. Left climbs from 0.01 to
        // 0.48 in steps of 0.01, and right is a constant -0.62.
        for (int k = 0; k < 48; k++) { buffer[2 * k] = 0.01f + 0.01f * k; buffer[2 * k + 1] = -0.62f; }
        // FilterRead hands the buffer and its channel count to the crusher, which rewrites the
        // samples in place. The checks read the same array.
        AudioListener.FilterRead(crusher.gameObject, buffer, 2);
        Assert.Equal(0f, buffer[0], 5);          // 1.01 * 15 rounds to 15
        Assert.Equal(0f, buffer[44], 5);         // frame 22 still holds frame 0
        Assert.Equal(4f / 15f, buffer[46], 5);   // frame 23: 1.24 * 15 rounds to 19
        Assert.Equal(7f / 15f, buffer[92], 5);   // frame 46: 1.47 * 15 rounds to 22
        Assert.Equal(-0.6f, buffer[95], 5);      // right: 0.38 * 15 rounds to 6
        crusher.BitDepth = 0;                    // raised to 1 bit: one step a unit, no division by 0
        AudioListener.FilterRead(crusher.gameObject, buffer, 2);
        Assert.Equal(0f, buffer[0], 5);
    }

    [Fact]
    public void AHouseShowsItsInsideAndHidesTheOutsideWhileThePlayerIsNear()
    {
        var player = new GameObject("Player").transform;
        player.position = new Vector3(50, 0, 0);
        var outside = new GameObject("Outside");
        var inside = new GameObject("PlayerInside"); inside.SetActive(false);
        Make<sEasyIndoors>("Indoors", e => { e.target = player; e.toDisable = new List<GameObject> { outside }; e.playerInside = inside; });
        var room = new GameObject("Room"); room.SetActive(false);
        var house = new GameObject("House"); house.SetActive(false);
        var toggle = house.AddComponent<ProximityToggle>();
        // The null entry in toEnable has to be tolerated when the room is toggled.
        toggle.toEnable = new List<GameObject> { room, null };
        house.AddComponent<sEasyInside>();
        house.SetActive(true);
        EngineLoop.Step();
        // The player is far at 50 m, near at 3 m and far again at 12 m, so the near radius lies
        // between 3 and 12 m.
        Assert.Equal((false, true, false), (room.activeSelf, outside.activeSelf, inside.activeSelf));
        player.position = new Vector3(3, 0, 0);
        EngineLoop.Step();
        Assert.Equal((true, false, true), (room.activeSelf, outside.activeSelf, inside.activeSelf));
        player.position = new Vector3(12, 0, 0);
        EngineLoop.Step();
        Assert.Equal((false, true, false), (room.activeSelf, outside.activeSelf, inside.activeSelf));
    }

    [Fact]
    public void TheBigDoorOpensWhenItsActivatorShowsHoldsClosesAndRearms()
    {
        var door = new GameObject("Door").transform;
        var activator = new GameObject("Activator");
        Make<BigDoor>("BigDoor", d =>
        {
            d.gameObject.AddComponent<AudioSource>();
            d.activator = activator; d.door = door; d.doorTargetPosition = WorldRig.Child(null, "Open", new Vector3(0, 5, 0));
            d.doorOpenDuration = 1f; d.doorHoldDuration = 1f;
        });
        EngineLoop.Step(30);
        // The activator was created active and is now hidden, so the door hides it itself until it
        // is shown.
        Assert.False(activator.activeSelf);
        Assert.Equal(Vector3.zero, door.position);
        activator.SetActive(true);
        EngineLoop.Step(31);
        // With 1 s to open, 31 frames put the door about halfway up its 5 m. At 91 frames it is
        // fully open. After the 1 s hold and 125 more frames it is shut again, with the activator
        // hidden for the next round.
        Assert.InRange(door.position.y, 2.4f, 2.7f);
        EngineLoop.Step(60);
        Assert.Equal(5f, door.position.y, 3);
        EngineLoop.Step(125);
        Assert.Equal(Vector3.zero, door.position);
        Assert.False(activator.activeSelf);
    }

    [Fact]
    public void TheIntroTrainPassesShakingAndLoadsTheNextSceneOnAFreshSave()
    {
        // Both singletons are cleared so the checks below see only this test's save slot and
        // inter-scene data.
        sSaveSystem.instance = null; InterSceneData.instance = null;
        SceneManager.RegisterScene(4, "Delivery", () => { });
        Make<sSaveSystem>("Slot", s => s.saveName = "File1");
        sSaveSystem.SetInt("money", 99);
        InterSceneData.SetInt("sceneIndex", 2);
        var train = Make<TrainPass>("Train", t => { t.start = -1000f; t.end = 2000f; t.speed = -600f; });
        var car = WorldRig.Child(train.transform, "Car");
        var shake = car.gameObject.AddComponent<TrainShake>();
        shake.amplitude = 1f; shake.frequency = 1f; shake.direction = Vector3.up;
        Make<TrainIntro>("Intro", i => i.nextSceneIndex = 4);
        EngineLoop.Step(3);
        // A speed of 600 over 60 frames is 10 m a frame, so 3 frames from -1000 give -970.
        Assert.Equal(-1000f + 3 * 10f, train.transform.position.x, 1);
        // On a fresh save the intro clears the earlier money of 99, sets deliveryStartGame to 1
        // and removes InterSceneData.
        Assert.Equal((0, 1), (sSaveSystem.GetInt("money", 0), sSaveSystem.GetInt("deliveryStartGame", 0)));
        Assert.True(InterSceneData.instance == null);
        // The shake runs along up with amplitude 1, so only y moves, staying within 0..1, while x
        // stays 0.
        Assert.InRange(car.localPosition.y, 0f, 1f);
        Assert.Equal(0f, car.localPosition.x);
        EngineLoop.Step(290);
        Assert.NotEqual(4, SceneManager.GetActiveScene().buildIndex);
        EngineLoop.Step(6);   // 1970 m right of its anchor, 2970 m and 4.95 s in
        Assert.Equal(4, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void AHallwaySegmentGrowsOnceFromTheSpawnPointThePlayerNearsAndClearsTheOneInItsWay()
    {
        // The character is disabled, so it serves only as the position the hallway spawn measures
        // from.
        var guy = Make<sCharacterInteraction>("Guy", g => g.enabled = false);
        guy.transform.position = new Vector3(0, 0, 50);
        // The templates sit under an inactive holder and the Straight variant is itself inactive,
        // so their HallwaySpawn stays idle until a copy is placed.
        var templates = new GameObject("Templates"); templates.SetActive(false);
        var prefab = WorldRig.Child(templates.transform, "Hallways");
        var variant = WorldRig.Child(prefab, "Straight"); variant.gameObject.SetActive(false);
        WorldRig.Child(variant, "Joint", new Vector3(0, 0, -5)).gameObject.AddComponent<HallwaySpawn>();
        var first = new GameObject("First").transform;
        var wall = WorldRig.Child(first, "Wall"); wall.tag = "Hallway"; wall.gameObject.AddComponent<BoxCollider>();
        var old = new GameObject("Old").transform;
        // The Old wall at z = -1 is in the new segment's way. The later old == null check shows
        // its whole root object is destroyed, not just the wall.
        var oldWall = WorldRig.Child(old, "Wall", new Vector3(0, 0, -1)); oldWall.tag = "Hallway"; oldWall.gameObject.AddComponent<BoxCollider>();
        var point = WorldRig.Child(first, "End").gameObject;
        point.SetActive(false);
        var spawn = point.AddComponent<HallwaySpawn>();
        spawn.hallwayPrefab = prefab.gameObject; spawn.activeDistance = 10f;
        point.SetActive(true);
        EngineLoop.Step(2);
        Assert.Null(spawn.child);
        guy.transform.position = new Vector3(0, 0, 3);   // 1 m from the point, measured 2 m behind him
        EngineLoop.Step(2);
        Assert.True(old == null);
        // The link runs both ways: the child's parent field points back at the spawn that grew it.
        Assert.Equal(spawn, spawn.child.parent);
        Assert.Equal(Vector3.zero, spawn.child.transform.position);
        var segment = spawn.child.transform.parent;
        Assert.True(segment.gameObject.activeInHierarchy);
        // The segment is placed so its Joint lands on the spawn point at the origin. That puts the
        // segment's root 5 m back at z = -5, the Joint's offset reversed.
        Assert.Equal(-5f, segment.position.z, 3);
        EngineLoop.Step(5);
        // Five more frames grow nothing further: exactly one HallwaySpawn has a child, though the
        // new Joint also sits near the character.
        Assert.Single(Object.FindObjectsByType<HallwaySpawn>(FindObjectsSortMode.None), h => h.child != null);
    }

    [Fact]
    public void TheEndlessRoomMovesOntoANewlyFoundForwardFacingTarget()
    {
        var room = new GameObject("Room");
        var door = new GameObject("Door");
        // canSpawnRightAway and a newSpawnChance of 1 make the first search relocate for certain.
        var relocator = Make<sEndlessRoomRelocator>("Relocator", r => { r.room = room; r.roomDoor = door; r.tag = "RoomSpot"; r.canSpawnRightAway = true; r.newSpawnChance = 1f; });
        var spot = new GameObject("Spot") { tag = "RoomSpot" };
        spot.transform.position = new Vector3(30, 0, 0);
        var backward = new GameObject("Backward") { tag = "RoomSpot" };
        backward.transform.SetPositionAndRotation(new Vector3(60, 0, 0), Quaternion.Euler(0, 180, 0));
        EngineLoop.Step(30);
        // At 30 frames no search has run yet, so the room has not moved.
        Assert.Equal(Vector3.zero, room.transform.position);
        EngineLoop.Step(35);   // one search after a second
        Assert.Equal(new[] { spot }, relocator.targets);
        // Backward is turned 180°, so it is left out of targets, and the room and door both move
        // to the forward-facing spot.
        Assert.Equal(new Vector3(30, 0, 0), room.transform.position);
        Assert.Equal(new Vector3(30, 0, 0), door.transform.position);
    }

    /// <summary>
    /// lowFrequencyMotorSpeed is private on Gamepad, so it is read by reflection from
    /// Gamepad.current, which must exist.
    /// </summary>
    static float Motor() => (float)typeof(Gamepad).GetField("lowFrequencyMotorSpeed", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Gamepad.current);

    [Fact]
    public void LogicHelpersMatchPauseKillUnparentAndLimit()
    {
        var a = new GameObject("A"); var b = new GameObject("B"); b.SetActive(false);
        var shown = new GameObject("Shown");
        // With and, Shown is active only while both A and B are: false at first, then true once B
        // is shown.
        Make<MatchActive>("Match", m => { m.observed = new[] { a, b }; m.targets = new[] { shown }; m.type = MatchActive.Type.and; });
        var menu = new GameObject("Menu");
        Make<DisableOnPause>("Pause", d => d.toDisable = new[] { menu });
        var empty = Make<NoChildrenKiller>("Empty");
        var holder = new GameObject("Holder"); holder.SetActive(false);
        var kid = WorldRig.Child(holder.transform, "Kid");
        // deParent is added while Holder is inactive and runs on activation, detaching Kid.
        holder.AddComponent<deParent>();
        holder.SetActive(true);
        Make<LimitFrameRate>("Limit", l => l.fps = 30);
        // While paused, DisableOnPause hides the menu. Clearing the flag shows the menu again.
        PauseSystem.paused = true;
        EngineLoop.Step();
        Assert.False(shown.activeSelf);
        Assert.False(menu.activeSelf);
        // NoChildrenKiller has no children, so it destroys its own object within one frame.
        Assert.True(empty == null);
        Assert.Null(kid.parent);
        // LimitFrameRate writes its fps to Application.targetFrameRate.
        Assert.Equal(30, Application.targetFrameRate);
        b.SetActive(true);
        PauseSystem.paused = false;
        EngineLoop.Step();
        Assert.True(shown.activeSelf);
        Assert.True(menu.activeSelf);
    }
}

/// <summary>Death and the reunion, with ShopTest's world (truck, HUD, player).</summary>
public class WorldDeathTests : ShopTest
{
    [Fact]
    public void FreezingKillsThePlayerThenAMemoryPlaysAndTheDeathSceneComesBack()
    {
        InterSceneData.instance = null;
        DeathManager memory = null;
        SceneManager.RegisterScene(3, "Road", () => { });
        // Scene 7's loader builds the memory scene's save slot and DeathManager, keeping a
        // reference so the checks can reach that new component.
        SceneManager.RegisterScene(7, "Memory", () =>
        {
            Make<sSaveSystem>("Slot", s => s.saveName = "File1");
            memory = Make<DeathManager>("Memory", d =>
            {
                d.dying = true;
                d.gameObject.AddComponent<AudioSource>();
                d.bufferMemories = new[] { AudioClip.Create("memory", 2000, 1, 1000, false) };   // 2 s
            });
        });
        SceneManager.LoadNow(3);
        World(100);
        car.rb.isKinematic = true; car.transform.position = new Vector3(0, 1, 0);   // parked where the door exits clear the ground
        hud.temperatureLimit = 10f; hud.temperatureRate = 1000f;   // freezes in the first frame
        var death = Make<DeathManager>("Death", d => d.nextScene = 7);
        EngineLoop.Step(2);
        // Within two frames the player is out of the truck and dying, with the Dead animation set
        // and the controller off.
        Assert.True(death.dying && car.GuyActive);   // got out to die
        Assert.True(guy.GetComponent<Animator>().GetBool("Dead"));
        Assert.False(guy.GetComponent<sCharacterController>().enabled);
        EngineLoop.Step(240);
        // 240 frames later scene 7 is active. Its DeathManager takes scene 3 as next, and its
        // death time equals the 2 s clip: 2000 samples at 1000 Hz.
        Assert.Equal(7, SceneManager.GetActiveScene().buildIndex);
        Assert.Equal(3, memory.nextScene);
        Assert.Equal(2f, memory.deathTime, 1);
        Assert.Equal("memory", memory.GetComponent<AudioSource>().clip.name);
        EngineLoop.Step(125);
        // After the memory plays, scene 3 returns, and the save marks it as loaded from the menu.
        Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);
        Assert.True(sSaveSystem.GetBool("deliveryLoadedFromMenu"));
    }

    [Fact]
    public void TheReunionWarmsAndPosesThePlayerCutsTheCamerasAndEndsOnTheItemsScene()
    {
        SceneManager.RegisterScene(9, "Together", () => { });
        World(100);
        car.rb.isKinematic = true; car.transform.position = new Vector3(0, 1, 0);
        // The reunion warms the player to this limit, as the 50 checked below shows.
        hud.temperatureLimit = 50f;
        items.inventory.Add(16);
        car.carCamera.gameObject.AddComponent<sCameraSystem>();
        // Each appearance slot gets a MeshRenderer so it can be shown or hidden.
        Transform Part(string name) { var t = new GameObject(name).transform; t.gameObject.AddComponent<MeshRenderer>(); return t; }
        var alt = Make<sAltAppearance>("Alt", a =>
        {
            a.guyHandLeft = Part("HL"); a.guyHandRight = Part("HR"); a.guyHead = Part("H"); a.guyTorso = Part("T");
            a.steeringLeftHand = Part("SL"); a.steeringRightHand = Part("SR");
            a.altHandLeft = Part("AHL"); a.altHandRight = Part("AHR"); a.altHead = Part("AH"); a.altTorso = Part("AT");
            a.altSteeringLeftHand = Part("ASL"); a.altSteeringRightHand = Part("ASR");
            WorldRig.Child(a.guyTorso, "Scarf");
        });
        var mk = new GameObject("Mk"); mk.SetActive(false);
        var reunion = Make<sReunion>("Reunion", r =>
        {
            r.mk = mk; r.sebRagdoll = new GameObject("Ragdoll");
            r.sebPosition = WorldRig.Child(null, "SebSpot", new Vector3(5, 0, 5));
            r.wideShot = WorldRig.Child(null, "Wide"); r.sebCam = WorldRig.Child(null, "SebCam"); r.mkCam = WorldRig.Child(null, "MkCam");
            r.cutToBlack = WorldRig.Child(null, "Black");
            r.ts = new[] { 1f, 0.5f, 0.5f, 0.5f, 0.5f }; r.fovs = new[] { 30f, 40f, 50f }; r.nextScene = 9;
        });
        EngineLoop.Step(90);
        Assert.True(sInputManager.players[0].lockInput);
        Assert.Equal(50f, hud.temperature);
        Assert.Equal(new[] { 16 }, items.inventory);   // woken with empty hands
        Assert.Equal((true, false, true), (mk.activeSelf, reunion.sebRagdoll.activeSelf, car.GuyActive));
        Assert.Equal(new Vector3(5, 0, 5), guy.transform.position);
        // Both the scarf under guyTorso and the alt torso end hidden.
        Assert.False(alt.guyTorso.GetChild(0).gameObject.activeSelf || alt.altTorso.gameObject.activeSelf);
        EngineLoop.Step(330);   // 1 + 4 × 0.5 + 0.5 + 0.5 s of cuts, then the held item
        Assert.Equal(sCameraSystem.instance.currentTarget, reunion.sebCam);
        Assert.Equal(8, items.heldItemIndex);
        EngineLoop.Step(180);
        // 180 frames after the held item appears, the reunion loads nextScene 9.
        Assert.Equal(9, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void CarLessModeGetsThePlayerOutAtItsSpotAndPinsTheTruckBelowTheWorld()
    {
        World(100);
        car.rb.isKinematic = true; car.transform.position = new Vector3(0, 1, 0);
        // The mode's own position, (20, 0, 20), is where the player is put out.
        var mode = Make<CarLessMode>("CarLess", c => c.transform.position = new Vector3(20, 0, 20));
        EngineLoop.Step(5);
        Assert.True(car.GuyActive && CarLessMode.carless);
        Assert.True(Vector3.Distance(new Vector3(20, 0, 20), guy.transform.position) < 0.01f);
        // The truck is pinned at (0, -10, 0), below the world. carless clears once the mode's
        // object is destroyed.
        Assert.Equal(new Vector3(0, -10, 0), car.transform.position);
        Object.Destroy(mode.gameObject);
        EngineLoop.Step();
        Assert.False(CarLessMode.carless);
    }

    [Fact]
    public void ARoadSignTranslatesItsTownLabelAndTypesItOutToTheCameraInFront()
    {
        World(100);
        // Language 1 picks the translation that follows the English text in each row. localization
        // is reset so the new dictionary takes its place.
        PlayerPrefs.SetInt("selectedLanguage", 1);
        LocalizationDictionary.localization = null;
        Make<LocalizationDictionary>("Spanish", l =>
        {
            // [town] is filled with the translated town name, so "Welcome to\nOak" becomes
            // "bienvenido a roble" even though the sign's newline and capitals differ from the
            // table's text.
            l.simpleTables = new[] { new TextAsset("a,welcome to [town],bienvenido a [town]\nb,oak,roble\nc,leaving [town],saliendo de [town]\n") };
            l.multiTables = new TextAsset[0];
        });
        car.carCamera = new GameObject("SignCam").AddComponent<Camera>();
        car.carCamera.transform.position = new Vector3(0, 1, 0);
        var sign = Make<RoadSign>("Sign", r => { r.enterLabel = "Welcome to\nOak"; r.exitLabel = "Leaving Oak"; });
        sign.transform.SetPositionAndRotation(new Vector3(0, 0, 10), Quaternion.Euler(0, 180, 0));   // facing the camera
        EngineLoop.Step(61);
        Assert.Equal("bienvenido a roble", sign.enterLabel);
        Assert.Equal("saliendo de roble", sign.exitLabel);
        // Get reads hud's private markers list, and the sign's marker is the last entry.
        var markers = Get<System.Collections.Generic.List<sHUD.Marker>>(hud, "markers");
        Assert.Equal("bienvenido", Get<string>(markers[^1], "label"));   // 10 characters a second
        EngineLoop.Step(120);
        Assert.Equal("bienvenido a roble", Get<string>(markers[^1], "label"));
    }
}
