/*
 * Checks three kinds of lasting state: save slots chosen through IntroDotExe, values carried by
 * InterSceneData across a scene load, and the pause system's effect on scaled time, the screen
 * program and mixer volumes. Each test first nulls the static singletons it relies on, so an
 * instance left by an earlier test is not reused. Scenes are registered with SceneManager as
 * builder callbacks and loaded by build index. EngineLoop.Step advances frames so that destruction
 * and deferred work take effect before the assertions read them.
 */
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

public class SaveTests : EngineTest
{
    [Fact]
    public void SaveSlotKeepsProgressApartFromOtherSlotsUntilReset()
    {
        sSaveSystem.instance = null;
        InterSceneData.instance = null;
        var intro = Make<IntroDotExe>("Intro", i => i.saveFiles = new[] { SlotPrefab("File1"), SlotPrefab("File2") });

        // Slot 0 starts empty. The values written next cover every typed setter, so reading them
        // back later shows each type is kept per slot.
        intro.SendMessage("SelectSaveFile", 0);
        Assert.False(sSaveSystem.HasKey("deliveryMoney"));
        sSaveSystem.SetFloat("deliveryMoney", 42.5f);
        sSaveSystem.SetFloat("deliveryFuel", 12f);
        sSaveSystem.SetInt("deliveryItemCountRecovery Disc", 2);
        sSaveSystem.SetBool("deliveryHasTires", true);
        sSaveSystem.SetVector3("deliveryCurrentCheckpointPosition", new Vector3(1, 2, 3));
        // Backing out drops the save-system instance after one step, yet reselecting slot 0 gets
        // every value back.
        intro.SendMessage("DeleteSaveAndGoBack");
        EngineLoop.Step();
        Assert.False(sSaveSystem.instance);

        intro.SendMessage("SelectSaveFile", 0);
        Assert.Equal(42.5f, sSaveSystem.GetFloat("deliveryMoney"));
        Assert.Equal(12f, sSaveSystem.GetFloat("deliveryFuel"));
        Assert.Equal(2, sSaveSystem.GetInt("deliveryItemCountRecovery Disc", 0));
        Assert.True(sSaveSystem.GetBool("deliveryHasTires", false));
        Assert.Equal(new Vector3(1, 2, 3), sSaveSystem.GetVector3("deliveryCurrentCheckpointPosition", Vector3.zero));

        // Slot 1 sees none of slot 0's keys, and the missing bool reads as the default passed in.
        intro.SendMessage("SelectSaveFile", 1);
        Assert.False(sSaveSystem.HasKey("deliveryMoney"));
        Assert.False(sSaveSystem.GetBool("deliveryHasTires", false));

        // "yes" on the delete confirmation: the slot is emptied, marked as a new game and dropped.
        intro.SendMessage("SelectSaveFile", 0);
        intro.SendMessage("NewGame");
        EngineLoop.Step();
        intro.SendMessage("SelectSaveFile", 0);
        Assert.False(sSaveSystem.HasKey("deliveryMoney"));
        Assert.Equal(0, sSaveSystem.GetInt("deliveryItemCountRecovery Disc", 0));
        // After NewGame, the slot is empty except for deliveryStartGame at 1, which marks it as a
        // new game.
        Assert.Equal(1, sSaveSystem.GetInt("deliveryStartGame", 0));
    }

    [Fact]
    public void SceneDataCrossesASceneLoadUntilDestroyed()
    {
        InterSceneData.instance = null;
        GameObject road = null;
        // The callback keeps the Road object in a local, so the test can check it is gone once
        // scene 3 replaces scene 1.
        SceneManager.RegisterScene(1, "Delivery", () => road = new GameObject("Road"));
        SceneManager.RegisterScene(3, "Hallway", () => new GameObject("Hallway"));
        SceneManager.LoadNow(1);

        InterSceneData.SetBool("fromElevator", true);
        InterSceneData.SetInt("IntercityDeliveryState", 2);
        InterSceneData.SetFloat("deliveryMass", 3.5f);
        InterSceneData.SetString("SceneConnection", "north gate");
        InterSceneData.SetVector3("IntercityPackage", new Vector3(4, 5, 6));
        SceneTransition.LoadScene(3);
        EngineLoop.Step();

        Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);
        // A destroyed Unity object compares as false, so this checks that the Road was torn down
        // with scene 1.
        Assert.False(road);
        Assert.True(InterSceneData.GetBool("fromElevator", false));
        Assert.Equal(2, InterSceneData.GetInt("IntercityDeliveryState", -1));
        Assert.Equal(3.5f, InterSceneData.GetFloat("deliveryMass", 2f));
        Assert.Equal("north gate", InterSceneData.GetString("SceneConnection", "none"));
        Assert.Equal(new Vector3(4, 5, 6), InterSceneData.GetVector3("IntercityPackage", Vector3.zero));

        Object.Destroy(InterSceneData.instance.gameObject);
        EngineLoop.Step();
        // With its holder destroyed, every getter falls back to the default it is given, such as
        // -1 for the delivery state.
        Assert.False(InterSceneData.GetBool("fromElevator", false));
        Assert.Equal(-1, InterSceneData.GetInt("IntercityDeliveryState", -1));
    }

    [Fact]
    public void PauseButtonStopsScaledTimeAndOpensTheScreenUntilPressedAgain()
    {
        PauseSystem.pauseSystem = null;
        sInputManager.players = null;
        sHUD hud = null;
        PauseSystem pause = null;
        ScreenSystem screen = null;
        // Build index 8: the HUD saves no checkpoint there, so it needs no map when it is disabled.
        SceneManager.RegisterScene(8, "Delivery", () =>
        {
            // The game's own Controls.inputactions asset is loaded, so escape reaches the pause
            // system through the real bindings.
            Make<PlayerInput>("Input", p => p.actions = InputActionAsset.FromJson(File.ReadAllText(Src("Controls.inputactions"))))
                .gameObject.AddComponent<sInputManager>();
            // The mixer is created with the Master, SFX, Engine and Music groups that the volume
            // sliders write to.
            pause = Make<PauseSystem>("Pause", p => p.masterMix = AudioMixer.Create("Master", "Master/SFX", "Master/Engine", "Master/Music"));
            hud = Make<sHUD>("HUD");
            screen = Make<ScreenSystem>("Screen", s =>
            {
                s.gameObject.AddComponent<MiniRenderer>();
                var jobs = s.gameObject.AddComponent<ScreenProgram>();
                var desktop = s.gameObject.AddComponent<ScreenProgram>();
                // Both programs share one 256x256 sprite sheet.
                jobs.spriteSheet = desktop.spriteSheet = new Texture2D(256, 256);
                s.programs = new[] { jobs, desktop };
            });
        });
        SceneManager.LoadNow(8);
        EngineLoop.Step(10);

        PressPause();
        Assert.True(PauseSystem.paused);
        Assert.Equal(0f, Time.timeScale);
        // Pausing switches the screen to program 1, the second entry in its programs array.
        Assert.Equal(1, screen.programIndex);
        double timePlayed = hud.timePlayed;
        EngineLoop.Step(30);
        // timePlayed is a double and must not move at all while scaled time is 0.
        Assert.Equal(timePlayed, hud.timePlayed);

        PressPause();
        Assert.False(PauseSystem.paused);
        EngineLoop.Step(30);
        // Thirty unpaused steps must add more than 0.4 to timePlayed.
        Assert.True(hud.timePlayed > timePlayed + 0.4);

        // What the options window's sliders call.
        pause.UpdateMasterVolume(1f);
        pause.UpdateSfxVolume(0.5f);
        pause.UpdateMusicVolume(0f);
        Assert.Equal(0.5f, PauseSystem.sfxVol);
        Assert.True(pause.masterMix.GetFloat("MasterVolume", out float master) && master == 0f);
        // The mixer values are in decibels. Slider 1 maps to 0, 0.5 maps to about -6.02 (which is
        // 20·log10(0.5)), and 0 maps to a floor of -80 rather than minus infinity.
        Assert.True(pause.masterMix.GetFloat("SFXVolume", out float sfx) && Mathf.Abs(sfx + 6.02f) < 0.01f);
        Assert.True(pause.masterMix.GetFloat("MusicVolume", out float music) && music == -80f);
    }

    static void PressPause()
    {
        // The key is held across two steps and then released, with one more step after the
        // release, so both edges are processed before the caller asserts.
        InputHost.Press("<Keyboard>/escape");
        EngineLoop.Step(2);
        InputHost.Release("<Keyboard>/escape");
        EngineLoop.Step();
    }

    /// <summary>A save-slot prefab: inactive, so only its clones claim the save system.</summary>
    static GameObject SlotPrefab(string saveName)
    {
        var slot = new GameObject(saveName);
        slot.SetActive(false);
        slot.AddComponent<sSaveSystem>().saveName = saveName;
        return slot;
    }

    static string Src(string file, [CallerFilePath] string here = "")
    {
        // CallerFilePath fills in the path of this source file at compile time. The asset
        // therefore resolves to the src folder beside the tests folder, whatever the working
        // directory.
        return Path.Combine(Path.GetDirectoryName(here), "..", "src", file);
    }
}
