/*
 * Exercises small scene helpers built by hand and stepped through EngineLoop: lights that follow
 * distance, flicker, turn or black out; a swinging ornament under a moving pivot; and the
 * destination-distance logger. The lights are judged by intensity, enabled state or rotation after
 * a fixed number of steps.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class SceneHelperTests : EngineTest
{
    [Fact]
    public void LightsDimWithDistanceFlickerTurnAndAllButTheCarsGoOut()
    {
        var car = WorldRig.StandInCar(Vector3.zero);
        var carLight = WorldRig.Child(car.transform, "Beam").gameObject.AddComponent<Light>();
        var lamp = Make<Light>("Lamp", l => { l.intensity = 2f; l.transform.position = new Vector3(0, 0, 5); });
        lamp.gameObject.AddComponent<LightByDistance>().maxDistance = 20f;
        lamp.GetComponent<LightByDistance>().target = car.transform;
        var fire = Make<Light>("Fire"); fire.gameObject.AddComponent<LightFlicker>();
        var beacon = Make<LightOscillate>("Beacon", o => o.frequency = 90f);
        EngineLoop.Step(60);
        // The car is 5 m from the lamp, whose range is 20 m. The expected factor of 0.75 matches 1
        // - 5/20, applied to the lamp's intensity of 2.
        Assert.Equal(0.75f * 2f, lamp.intensity, 3);
        Assert.InRange(fire.intensity, 1f, 1.5f);
        Assert.Equal(90f, beacon.transform.eulerAngles.y, 0);

        Make<DisableLights>("Blackout");
        EngineLoop.Step();
        Assert.False(lamp.enabled);
        Assert.False(fire.enabled);
        // The blackout turns off every light except the one on the car's Beam child.
        Assert.True(carLight.enabled);
    }

    [Fact]
    public void SwingHangsStraightUnderAPivotMovingSteadily()
    {
        var pivot = new GameObject("Cab").transform;
        pivot.position = new Vector3(0, 0, 100);
        var swing = WorldRig.Child(pivot, "AirFreshener");
        WorldRig.Child(swing, "Model");
        swing.gameObject.AddComponent<Swing>();
        var s = swing.GetComponent<Swing>(); s.spring = 20f; s.dampen = 0.95f;
        s.visual = new GameObject("Bob");
        EngineLoop.Step();
        Assert.True(Mathf.Abs((s.visual.transform.position - swing.position).z) < 0.05f);   // away from the origin it starts at rest
        for (int i = 0; i < 240; i++) { pivot.position += new Vector3(0, 0, 0.05f); EngineLoop.Step(); }   // 3 m/s, steadily
        var bob = s.visual.transform.position - swing.position;
        Assert.True(Mathf.Abs(bob.z) < 0.05f, "bob offset " + bob);
        // After the pivot has moved 12 m, the bob still hangs almost a full unit below it, with no
        // trailing offset along z.
        Assert.True(bob.y < -0.95f);
    }

    [Fact]
    public void MeasureDistsLogsEveryDestinationEvenWithMoreTypedInDistances()
    {
        var car = TruckRig.Arcade();
        var path = TruckRig.Road(car);
        var from = path.allDestinationNodes[0];
        // The array is made two entries longer than the destination list, so the test can check
        // that it is trimmed back to the list's length.
        var measure = Make<MeasureDists>("Measure", m => { m.node = from; m.distances = new float[path.allDestinationNodes.Count + 2]; });
        var logs = new List<string>();
        Application.LogCallback keep = (text, _, _) => logs.Add(text);
        // The handler collects messages for this one step only and is then removed, so later
        // logging does not feed this list.
        Application.logMessageReceived += keep;
        EngineLoop.Step();
        Application.logMessageReceived -= keep;
        Assert.Equal(path.allDestinationNodes.Count, measure.distances.Length);
        // Destination 1 is expected about 20 m from destination 0, to one decimal place.
        Assert.Equal(20f, measure.distances[1], 1);
        Assert.Contains(logs, l => l.StartsWith("Dest node List"));
    }
}
