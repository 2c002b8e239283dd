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
}
