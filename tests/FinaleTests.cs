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
