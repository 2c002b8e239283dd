using UnityEngine;
using Xunit;

public class FinaleTests : EngineTest
{
    [Fact]
    public void EndButtonPlaysTheIntroOnceNearItsTriggerThenLoops()
    {
        var sky = WorldRig.Sky();
        WorldRig.Endings();
        var camGo = new GameObject("Cam"); camGo.SetActive(false);
        var guy = Make<sCharacterInteraction>("Guy", g => { g.enabled = false; g.cam = camGo.AddComponent<sCameraController>(); });
        guy.transform.position = new Vector3(0, 0, 50);   // 50 m from the button, by its music trigger
        var button = Make<EndButton>("EndButton", b =>
        {
            b.gameObject.AddComponent<AudioSource>();
            b.introMusic = AudioClip.Create("intro", 2000, 1, 1000, false);   // 2 s
            b.musicLoop = AudioClip.Create("loop", 4000, 1, 1000, false);
            b.musicTrigger = WorldRig.Child(null, "Trigger", new Vector3(0, 0, 52));
        });
        var source = button.GetComponent<AudioSource>();
        EngineLoop.Step(61);
        Assert.True(guy.cam.onePointPerspective);
        Assert.Equal("intro", source.clip.name);
        Assert.Equal(1f, source.time, 1);   // a second in, not restarted each frame
        EngineLoop.Step(90);
        Assert.Equal("loop", source.clip.name);
        Assert.True(source.loop && source.isPlaying);
        Assert.Equal(2f, sky.temperatureBuff);
    }
}

/// <summary>The shutdown ending read by the radios and the job board of the delivery scene.</summary>
public class ShutdownEndingTests : DeliveryTest
{
    [Fact]
    public void TheShutdownEndingSilencesTheRadiosAndLeavesTheJobBoardEmpty()
    {
        SaveSlot();
        sSaveSystem.SetString("gameState", "shutdown");
        World();
        var board = Board();   // its EndingManager reads the shutdown at Start
        var radio = WorldRig.Radio(car, WorldRig.Channel(99.1f, 60f));
        var shopRadio = WorldRig.RadioBody("ShopRadio");
        var player = shopRadio.AddComponent<sRadioPlayer>();
        shopRadio.SetActive(true);
        Make<RadioSignalManager>("Signals", s => { s.signalActivators = new GameObject[1]; s.deadZones = new Transform[0]; });
        EngineLoop.Step(70);
        board.screenSystem.SetMenu(0);
        board.screenSystem.OpenMenu();
        EngineLoop.Step(60);   // long enough for a job to come in (DeliveryTests)

        Assert.Empty(board.jobs);
        Assert.Equal(0f, radio.channels[0].signal);
        Assert.Equal("99.1-0", radio.source.clip.name);
        Assert.Equal(0f, radio.source.volume);          // music faded out by the zero signal
        Assert.False(player.source.enabled);
        Assert.False(shopRadio.transform.GetChild(0).GetComponent<AudioSource>().enabled);
    }
}
