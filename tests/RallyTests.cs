using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class RallyTests : RallyRig
{
    const int ConeItem = 18, Wrench = 19, Radio = 17;

    [Fact]
    public void ConesOnTheRadioMakeATimeTrialThatTimesSplitsFinishesAndIsCancelledByTheFlagAndDeletedByTheWrench()
    {
        TrialScene(17.5f);
        var items = Items();
        // Placed in a row along +z; the cone item selects A, so B links to it; the wrench moves the selection on to B, so C links to B.
        var a = Cone(20, items);
        UseOn(a, ConeItem);
        var b = Cone(40, items);
        UseOn(b, Wrench);
        var c = Cone(60, items);
        Assert.Equal(new[] { b }, a.connections);
        Assert.Equal(new[] { a, c }, b.connections);

        // The radio on channel 0 turns the chain from A into a free race 13 behind A.
        HandheldRadio.channel = 0;
        UseOn(a, Radio);
        var race = Object.FindFirstObjectByType<sEasyRacing>();
        Assert.Equal(new Vector3(0, 0, 7), race.transform.position);
        Assert.Equal(3, race.checkpoints.Length);
        Assert.Equal(13f, race.startingRange, 0.01f);

        // Standing still at the gate arms it: a 10 s countdown.
        EngineLoop.Step(3);
        Assert.True(race.raceStarted);
        Assert.True(sEasyRacing.IgnoreRaces);
        EngineLoop.Step(600);
        Assert.False(race.raceActuallyStarted);
        Place(20.5f);
        Assert.True(race.raceActuallyStarted);
        Assert.True(replay.recording);
        float atStart = race.raceTimer;
        Place(40.5f, 120);
        Place(60.5f, 1);
        Assert.False(race.raceStarted);
        Assert.False(replay.recording);
        Assert.Single(race.scores);
        // The clock runs from the countdown's end; B is crossed the frame after atStart is read, C 120 frames on.
        Assert.Equal(atStart + 121 / 60f, race.scores[0], 0.02f);
        Assert.Equal(0f, hud.money);
        // Five seconds after the finish the rally menu is asked for.
        EngineLoop.Step(295);
        Assert.False(sEasyRally.menuOpen);
        EngineLoop.Step(10);
        Assert.True(sEasyRally.menuOpen);

        // Armed again, the typed "retry" cheat calls the race off and puts the truck at the race object.
        Place(17.5f, 3);
        Assert.True(race.raceStarted);
        Cheat("retry");
        Assert.False(race.raceStarted);
        Assert.False(sEasyRacing.IgnoreRaces);
        Assert.Equal(7f, car.transform.position.z, 0.5f);

        // The cheat is used up: armed again once the dropped truck settles, the trial runs to its finish and its time is on the board.
        Place(17.5f, 660);
        Assert.True(race.raceStarted);
        Place(20.5f);
        Place(40.5f);
        Place(60.5f);
        Assert.False(race.raceStarted);
        Assert.Equal(2, race.scores.Count);

        // The wrench on the start deletes the race, armed too, and lets other races run.
        Place(17.5f, 3);
        Assert.True(sEasyRacing.IgnoreRaces);
        UseOn(race, Wrench);
        Assert.False(race);
        Assert.False(sEasyRacing.IgnoreRaces);
    }

    [Fact]
    public void APaidTrialTurnsAwayAShortWalletThenChargesTheFeeSavesTheTimeAndPaysByTheMargin()
    {
        SaveSlot();
        TrialScene(17.5f, 50);
        var race = Make<sEasyRacing>("Hill Climb", r =>
        {
            r.transform.position = new Vector3(0, 0, 7);
            r.checkpoints = new[] { new GameObject("Gate").transform };
            r.checkpoints[0].position = new Vector3(0, 0, 20);
            r.timeToBeat = 60;
            r.minimumTime = 40;
        });
        EngineLoop.Step(3);
        Assert.True(race.raceStarted);
        EngineLoop.Step(600);

        // $50 is short of the $100 fee: called off at the gate, nothing timed, saved or paid.
        Place(20.5f, 600);
        Assert.False(race.raceStarted);
        Assert.Equal(new[] { 40f, 60f }, race.scores);
        Assert.Equal(2, sSaveSystem.GetInt("Hill Climb_times"));
        Assert.Equal(50f, hud.money);

        // With $150 the fee is taken and the one gate is also the finish.
        hud.money = 150;
        Place(17.5f, 603);
        Place(20.5f);
        Assert.False(race.raceStarted);
        Assert.Equal(50f, hud.money);
        float time = race.raceTimer;
        Assert.Equal(new[] { time, 40f, 60f }, race.scores);
        Assert.Equal(3, sSaveSystem.GetInt("Hill Climb_times"));
        Assert.Equal(time, sSaveSystem.GetFloat("Hill Climb_times_0"));
        EngineLoop.Step(900);
        // $150 less the fee, then paid 100 × (1 + (60 − time) / 20).
        Assert.Equal(50 + 100 * (1 + (60 - time) / 20), hud.money, 0.01f);
    }

    [Fact]
    public void ARaceIsRecordedFromTheGateToTheFinishAndPlayedBackOnTheTruckAsAGhost()
    {
        TrialScene(17.5f);
        var race = Make<sEasyRacing>("Sprint", r =>
        {
            r.transform.position = new Vector3(0, 0, 7);
            r.checkpoints = new[] { new GameObject("A").transform, new GameObject("B").transform };
            r.checkpoints[0].position = new Vector3(0, 0, 20);
            r.checkpoints[1].position = new Vector3(0, 0, 40);
            r.free = true;
        });
        EngineLoop.Step(603);
        Place(20.5f, 1);
        Assert.True(replay.recording);
        Place(30, 60);
        Place(40.5f, 1);
        Assert.False(replay.recording);
        // One state per physics step: the gate's, then 60 at 30; the finish ends the take in its frame.
        int n = replay.record.length;
        Assert.Equal(61, n);
        Assert.Equal(20.5f, replay.record.pos[0].z, 0.01f);
        Assert.Equal(30f, replay.record.pos[n - 1].z, 0.01f);

        // Played back from a stop at 100: input detached, the truck retraces the take step by step.
        Place(100, 1);
        replay.Playback();
        Assert.True(sEasyRacing.IgnoreRaces);
        Assert.Equal(-1, rally.playerNumber);
        EngineLoop.Step();
        Assert.Equal(20.5f, car.transform.position.z, 0.3f);
        EngineLoop.Step(n);
        Assert.False(replay.playing);
        Assert.Equal(0, rally.playerNumber);
        Assert.Equal(30f, car.transform.position.z, 0.3f);
        Assert.False(sEasyRacing.IgnoreRaces);
    }

    [Fact]
    public void ACameraPlacedFromAConeOnChannelOneTakesTheFreeCamAsTheTruckPassesAndTheCinemaPicksTheNearestCamera()
    {
        TrialScene(0);
        Pause();
        var free = Make<sFreeCam>("FreeCam", f =>
        {
            f.cam = f.gameObject.AddComponent<Camera>();
            f.target = new GameObject("Target").transform;
            f.target.SetPositionAndRotation(new Vector3(8, 4, 30), Quaternion.Euler(0, 200, 0));
            f.hudDisplay = hud.gameObject;
        });
        Make<CamDotExe>("Cam");
        var cone = Cone(20, Items());
        HandheldRadio.channel = 1;
        UseOn(cone, Radio);
        Assert.True(free.freeCamEnabled && free.freeMove);

        // Select places the camera at the free cam's pose, on a trigger at the cone.
        InputHost.Press("<Keyboard>/enter");
        EngineLoop.Step();
        InputHost.Release("<Keyboard>/enter");
        EngineLoop.Step(2);
        var trigger = Object.FindFirstObjectByType<sEasyCamera>();
        Assert.Equal(new Vector3(0, 0, 20), trigger.transform.position);
        Assert.Equal(new Vector3(8, 4, 30), trigger.camera.position);
        Assert.Null(cone.GetComponent<sEasyCameraPlacer>());
        Assert.False(free.freeCamEnabled || free.freeMove || PauseSystem.paused);

        // The truck heading +z past the cone snaps the free cam there.
        Place(22);
        Assert.Equal(new Vector3(8, 4, 30), free.transform.position);
        Object.Destroy(trigger.gameObject);

        // The cinema: the camera with the truck in range and view and the nearest sensor.
        var cinema = new GameObject("Cinema");
        cinema.SetActive(false);
        var near = WorldRig.Child(cinema.transform, "Near", new Vector3(0, 5, 0));
        var far = WorldRig.Child(cinema.transform, "Far", new Vector3(0, 5, 100));
        far.rotation = Quaternion.Euler(0, 180, 0);
        cinema.AddComponent<sEasyCinema>();
        cinema.SetActive(true);
        Place(30, 20);
        Assert.Equal(near.position, free.transform.position);
        Assert.Equal("Near_0", near.name);
        Place(80, 20);
        Assert.Equal(far.position, free.transform.position);
        Assert.Equal(far.rotation, free.target.rotation);
    }

    [Fact]
    public void RallyModeOpensItsMenuStartsAtTheRaceAndCountsTheDistanceDriven()
    {
        var race = RallyMode(r => r.free = true);
        var toggle = sEasyRallyToggle.instance;
        Assert.True(sEasyRally.menuOpen);
        Assert.True(sInputManager.players[0].menuInput);

        // A on "start": the truck is set up at the race object, facing its gate, and the menu closes.
        InputHost.Press("<Keyboard>/enter");
        EngineLoop.Step();
        InputHost.Release("<Keyboard>/enter");
        EngineLoop.Step(2);
        Assert.False(sEasyRally.menuOpen);
        Assert.True(rally.gameObject.activeSelf);
        Assert.Equal(new Vector3(0, 1, 7), car.transform.position, new Vec(0.3f));
        Assert.Equal(0f, race.raceTimer);

        // Driving counts the odometer by speed.
        float before = easyRally.distanceTraveled;
        car.rb.linearVelocity = new Vector3(0, 0, 5);
        EngineLoop.Step(60);
        Assert.InRange(easyRally.distanceTraveled - before, 1, 6);

        // The toggle outlives a scene load, and the next scene's own toggle gives way.
        UnityEngine.SceneManagement.SceneManager.RegisterScene(3, "Next", () => Make<sEasyRallyToggle>("Toggle2"));
        UnityEngine.SceneManagement.SceneManager.LoadNow(3);
        EngineLoop.Step(2);
        Assert.True(toggle);
        Assert.Same(toggle, sEasyRallyToggle.instance);
        Assert.True(sEasyRallyToggle.active);
        Assert.Single(Object.FindObjectsByType<sEasyRallyToggle>(FindObjectsSortMode.None));
    }

    [Fact]
    public void WithNoRaceTheRallyMenuStartClosesItAndWatchPlaysTheTake()
    {
        RallyMode(r => r.free = true);
        easyRally.currentRace = null;
        replay.StartRecording();
        EngineLoop.Step(10);
        replay.EndRecording();
        // A on "start" of the opening menu closes it.
        Tap("<Keyboard>/enter", 2);
        Assert.False(sEasyRally.menuOpen);

        // Opened again, as after a finish: right picks "watch" and A plays the take.
        sEasyRally.menuOpen = true;
        EngineLoop.Step(2);
        Tap("<Keyboard>/rightArrow", 2);
        Tap("<Keyboard>/enter");
        Assert.True(replay.playing);
    }

    class Vec : System.Collections.Generic.IEqualityComparer<Vector3>
    {
        readonly float tolerance;
        public Vec(float tolerance) { this.tolerance = tolerance; }
        public bool Equals(Vector3 a, Vector3 b) => Vector3.Distance(a, b) <= tolerance;
        public int GetHashCode(Vector3 v) => 0;
    }
}
