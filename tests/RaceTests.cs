/*
 * Plays the race mode through its menu and through a full run. The menu test joins a keyboard, a
 * gamepad and a computer player and changes the race settings. It checks the text drawn on the
 * menu canvas, then starts and cancels the race and expects every player and path finder to be
 * gone. The run tests check each joined device's control scheme, autopilot, split-screen camera
 * and audio listener. They then drive every truck through the checkpoints for two laps and read
 * the placings, finish times, results screen and saved best time.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class RaceTests : RaceRig
{
    [Fact]
    public void RaceMenuJoinsPlayersPicksARaceSetsItUpStartsAndCancels()
    {
        RaceScene();
        // The race menu opens with the game paused.
        Assert.True(PauseSystem.paused);
        // Enter joins the keyboard and the gamepad's south button joins the gamepad, which become
        // p1 and p2 in that order.
        Tap("<Keyboard>/enter");
        Tap("<Gamepad>/buttonSouth");
        Click(176, 120);
        // The pointer is parked at the top-left corner before each read of the canvas.
        Point(0, 0);
        EngineLoop.Step();
        // Seats 32 px apart from x 112, names 10 px under the icons.
        Assert.Equal(("p1", "p2", "COM"), (TextAt(screenR, 104, 130), TextAt(screenR, 136, 130), TextAt(screenR, 164, 130)));

        Click(160, 216);
        Click(40, 40);
        Point(0, 0);
        EngineLoop.Step();
        Assert.Equal("0.24km", TextAt(screenR, 24, 40));
        Assert.Equal("700kg", TextAt(screenR, 24, 48));
        Assert.Equal("not set", TextAt(screenR, 112, 56).TrimEnd());

        Click(160, 216);
        Click(180, 68);   // time of day: day
        Click(180, 108);  // race balancing: on
        Click(180, 124);  // laps: 2
        Point(0, 0);
        EngineLoop.Step();
        // Choosing day sets the sky time to 0.6.
        Assert.Equal(0.6f, sky.time);
        Assert.Equal("[ 2 ]", TextAt(screenR, 168, 120));

        Click(160, 216);
        EngineLoop.Step();
        // The errors are joined into the failure message so that a failure shows every logged
        // error.
        Assert.True(errors.Count == 0, string.Join("\n---\n", errors));
        Assert.False(PauseSystem.paused);
        Assert.Equal(3, manager.players.Count);
        Assert.Equal((2, true), (manager.totalLaps, manager.hasCatchUp));

        Tap("<Keyboard>/escape");
        Assert.True(PauseSystem.paused);
        Click(52, 216);
        EngineLoop.Step();
        // Cancelling removes every player, destroys their path finders and returns to the settings
        // screen.
        Assert.Empty(manager.players);
        Assert.Empty(Object.FindObjectsByType<sPathFinder>(FindObjectsSortMode.None));
        Assert.Equal("Race Settings", TextAt(screenR, 108, 32));
    }
}

public class RaceRunTests : RaceRig
{
    [Fact]
    public void JoinedDevicesGetTheirTrucksInputsAndSplitScreenCameras()
    {
        RaceScene();
        JoinAndPickRace();
        Click(160, 216);
        EngineLoop.Step();
        var objects = playerManager.players;
        Assert.Equal(3, objects.Count);
        // Only the first two objects have human devices; the third is the computer driver, which
        // is the only one with autopilot on.
        Assert.Equal(new[] { "Keyboard", "Gamepad" }, objects.GetRange(0, 2).ConvertAll(o => o.GetComponentInChildren<PlayerInput>().currentControlScheme));
        Assert.Equal(new[] { false, false, true }, objects.ConvertAll(o => o.GetComponentInChildren<sAutopilot>().autoPilotEnabled));
        // Player 1 shows the start sweep full screen, then goes back to its quarter.
        Assert.Equal(new[] { new Rect(0, 0, 1, 1), new Rect(0.5f, 0.5f, 0.5f, 0.5f), new Rect(0, 0, 0.5f, 0.5f) },
            objects.ConvertAll(o => o.GetComponentInChildren<Camera>().rect));
        Assert.Equal(new[] { true, false, false }, objects.ConvertAll(o => o.GetComponentInChildren<AudioListener>().enabled));
        // At 60 frames a second this is 7 s plus 5 frames, past the sweep and the return to the
        // split view.
        EngineLoop.Step(7 * 60 + 5);
        Assert.Equal(new Rect(0, 0.5f, 0.5f, 0.5f), objects[0].GetComponentInChildren<Camera>().rect);
        // Each truck starts on the race child of its index: start spot 1 is at x 2.
        Assert.Equal(new Vector3(2, 0, 0), manager.players[1].car.transform.position - Vector3.up * manager.players[1].car.transform.position.y);
    }

    [Fact]
    public void TwoLapRaceRunsCheckpointsInOrderAndKeepsFinishTimesAndRecords()
    {
        RaceScene();
        JoinAndPickRace();
        Click(180, 124);  // laps: 2
        Click(160, 216);
        EngineLoop.Step(60 * 10 + 5);  // 6 s sweep, 1 s back to the split view, three 1 s ticks
        Assert.True(errors.Count == 0, string.Join("\n---\n", errors));
        // Player 1's quarter: placing bottom left, laps bottom right.
        Assert.Matches("^[123](st|nd|rd)$", TextAt(hudR, 4, 110));
        Assert.Equal("1/2", TextAt(hudR, 132, 110));

        var cars = manager.players.ConvertAll(p => p.car);
        // Each lap visits node 2 and then node 0, and the cars move in list order, so player 1
        // reaches every checkpoint first and finishes first.
        for (int lap = 0; lap < 2; lap++)
            foreach (var spot in new[] { nodes[2].transform.position, nodes[0].transform.position })
                foreach (var car in cars)
                    DriveTo(car, spot, 20);
        Assert.True(manager.players.TrueForAll(p => p.finished));
        Assert.Equal(new[] { 0, 1, 2 }, manager.players.ConvertAll(p => p.placment));
        float[] times = manager.players.ConvertAll(p => p.finishTime).ToArray();
        Assert.True(times[0] < times[1] && times[1] < times[2]);

        EngineLoop.Step(130);  // 2 s after the last finish the race ends and pauses
        Assert.True(PauseSystem.paused);
        Point(0, 0);
        EngineLoop.Step(120);  // result rows show one by one
        Assert.True(errors.Count == 0, string.Join("\n---\n", errors));
        Assert.Equal("Race Results", TextAt(screenR, 112, 32));
        // The result rows use GetTime's formatting of each finish time.
        Assert.Equal("p1 - " + manager.GetTime(times[0]), TextAt(screenR, 96, 96));
        Assert.Equal("com - " + manager.GetTime(times[2]), TextAt(screenR, 88, 128));
        Assert.Equal(times[0], race.bestTime);

        // Destroying the race is expected to store its best time under raceBestTime plus the
        // race's name.
        Object.Destroy(race.gameObject);
        EngineLoop.Step();
        Assert.Equal(times[0], PlayerPrefs.GetFloat("raceBestTimeRace 1"));
    }
}
