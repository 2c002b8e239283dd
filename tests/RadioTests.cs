using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class RadioTests : EngineTest
{
    static void Tap(string key) { InputHost.Press(key); EngineLoop.Step(); InputHost.Release(key); EngineLoop.Step(); }

    [Fact]
    public void RadioSharesTheTimelineSeeksScansTogglesAndIsTakenOver()
    {
        TruckRig.Player();
        WorldRig.Endings();
        var car = WorldRig.StandInCar(Vector3.zero);
        var radio = WorldRig.Radio(car, WorldRig.Channel(99.1f, 2f, 3f), WorldRig.Channel(101.1f, 4f));
        var world = WorldRig.RadioBody("ShopRadio");
        world.transform.position = new Vector3(0, 0, 10);
        var player = world.AddComponent<sRadioPlayer>();
        world.SetActive(true);
        EngineLoop.Step(180);   // 3 s into the 5 s timeline of 99.1: the second track, 1 s in
        Assert.Equal(0, radio.currentChannelIndex);
        Assert.Equal("99.1-1", radio.source.clip.name);
        Assert.Equal(1f, radio.source.time, 1);
        Assert.Equal(radio.source.clip, player.source.clip);   // the world radio is at the same point
        Assert.Equal(radio.source.time, player.source.time, 1);
        Assert.Equal(0f, radio.source.spatialBlend);            // heard inside the cab
        Assert.Equal(1f, player.source.spatialBlend);

        Tap("<Keyboard>/rightArrow"); EngineLoop.Step(30);     // seek up stops on the next station
        Assert.Equal("101.1", radio.Frequency());
        Assert.Equal("101.1-0", radio.source.clip.name);
        Assert.False(radio.IsScanning());
        Tap("<Keyboard>/upArrow"); EngineLoop.Step(200);       // scan wraps round to 99.1 and pauses there
        Assert.Equal("99.1", radio.Frequency());
        Assert.True(radio.IsScanning());
        EngineLoop.Step(200);                                   // 3 s later it moves on to 101.1
        Assert.Equal("101.1", radio.Frequency());
        Tap("<Keyboard>/upArrow");
        Assert.False(radio.IsScanning());
        Tap("<Keyboard>/downArrow");
        Assert.False(radio.source.enabled);
        Tap("<Keyboard>/downArrow");
        Assert.True(radio.source.enabled);

        // A station's activator 50 m away takes the radio over; a dead zone gives it back.
        var activator = new GameObject("Tower"); activator.SetActive(false);
        activator.transform.position = new Vector3(0, 0, 50);
        radio.SetFrequency(0, 0);
        var deadZone = WorldRig.Child(null, "Tunnel"); deadZone.gameObject.SetActive(false);
        var signals = Make<RadioSignalManager>("Signals", s => { s.signalActivators = new GameObject[] { null, activator }; s.deadZones = new[] { deadZone }; });
        car.GuyActive = true;   // not while the driver is out
        EngineLoop.Step(2);
        Assert.Equal(0, radio.currentChannelIndex);
        car.GuyActive = false;
        EngineLoop.Step(2);
        Assert.Equal(1, radio.currentChannelIndex);
        Assert.True(radio.forcedRadio);
        Assert.Equal(Mathf.Lerp(0.2f, 0.5f, 1f - 50f / 150f), radio.channels[1].signal, 3);
        Assert.Equal(0.1f, radio.channels[0].signal);
        deadZone.gameObject.SetActive(true);
        EngineLoop.Step();
        Assert.Equal(0, radio.currentChannelIndex);
        Assert.Equal(0.1f, radio.channels[1].signal);

        // A scene adds its own station and tunes to it.
        var extra = WorldRig.Channel(104.5f, 6f);
        extra.queue = extra.GetRandomizedClone();   // as the asset holds it
        Make<sAddRadioChannel>("AddStation", a => { a.channel = extra; a.defaultChannel = 2; });
        EngineLoop.Step(4);
        Assert.Equal(3, signals.signalActivators.Length);
        Assert.Equal(2, radio.currentChannelIndex);
        Assert.Equal("104.5-0", radio.source.clip.name);
    }

    [Fact]
    public void ARadioWithNoCarTakesInputAndASeekOrASetChannelInAScanPauseEndsTheScan()
    {
        TruckRig.Player();
        var radio = WorldRig.Radio(null, WorldRig.Channel(99.1f, 2f), WorldRig.Channel(101.1f, 4f));
        EngineLoop.Step();
        Tap("<Keyboard>/upArrow"); EngineLoop.Step(30);       // the scan pauses on 101.1
        Assert.Equal("101.1", radio.Frequency());
        Tap("<Keyboard>/leftArrow"); EngineLoop.Step(200);    // seeks down to 99.1 and stays
        Assert.Equal("99.1", radio.Frequency());
        Assert.False(radio.IsScanning());
        Tap("<Keyboard>/upArrow"); EngineLoop.Step(30);       // paused on 101.1 again
        radio.SetFrequency(0, 0); EngineLoop.Step(200);       // a set channel ends the pause for good
        Assert.Equal("99.1", radio.Frequency());
        Assert.False(radio.IsScanning());
    }
}
