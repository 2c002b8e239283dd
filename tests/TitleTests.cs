/*
 * Boots the title scene through TitleScene.Start and clicks through its menus by canvas pixel. It
 * checks IntroDotExe's private phase, the active build index, the paused state and the saved
 * settings. Boot clears the static singletons and runs 1200 steps before any click. A second Boot
 * in the same test acts as a restart while the save data stays.
 */
using System.Reflection;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The title scene as the start builds it, driven by the pointer on the screen's 320x240 canvas.</summary>
public class TitleTests : EngineTest
{
    IntroDotExe intro;

    void Boot()
    {
        LocalizationDictionary.localization = null;
        sSaveSystem.instance = null;
        sCheatManager.cheats = null;
        sInputManager.players = null;
        PauseSystem.paused = false;
        TitleScene.Start();
        intro = Object.FindFirstObjectByType<IntroDotExe>();
        EngineLoop.Step(1200);
    }

    /// <summary>
    /// Reads IntroDotExe's private phase by reflection. The tests see 0 at the title, 1 at file
    /// select and 2 once a slot is chosen.
    /// </summary>
    int Phase => (int)typeof(IntroDotExe).GetField("phase", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(intro);

    /// <summary>Moves the pointer to a canvas pixel and clicks there.</summary>
    static void Click(float x, float y)
    {
        // Canvas y runs down from the top while screen y runs up, so y is flipped, and the 0.5
        // aims at the pixel's centre. Pixel (100, 134) lands at 100.5/320 of the width and at 1 -
        // 134.5/240 of the height, about 0.44.
        InputHost.MovePointer(new Vector2((x + 0.5f) * Screen.width / 320f, (1 - (y + 0.5f) / 240f) * Screen.height));
        EngineLoop.Step(2);
        InputHost.Press("<Mouse>/leftButton");
        EngineLoop.Step(2);
        InputHost.Release("<Mouse>/leftButton");
        EngineLoop.Step(3);
    }

    static void ClickPlay() => Click(100, 134);
    /// <summary>
    /// File rows are 24 pixels apart, starting at y 96.
    /// </summary>
    static void ClickFile(int index) => Click(120, 96 + 24 * index);
    static void ClickStart() => Click(100, 160);

    [Fact]
    public void BootsToTheTitleAndAClickGoesToFileSelect()
    {
        Boot();
        Assert.True(PauseSystem.paused);
        Assert.Equal(1, Object.FindFirstObjectByType<ScreenSystem>().programIndex);
        Assert.Equal(0, Phase);
        ClickPlay();
        Assert.Equal(1, Phase);
    }

    [Fact]
    public void AnEmptySlotStartsANewGameInTheIntroSceneAndItsSaveOutlivesARestart()
    {
        Boot();
        ClickPlay();
        ClickFile(0);
        Assert.Equal(2, Phase);
        ClickStart();
        EngineLoop.Step(150);
        Assert.Equal(4, SceneManager.GetActiveScene().buildIndex);
        Assert.False(PauseSystem.paused);
        Assert.Equal(1, sSaveSystem.GetInt("deliveryStartGame"));

        sSaveSystem.SetFloat("deliveryMoney", 12.5f);
        sSaveSystem.SetInt("deliveryCurrentLastMapBuildIndex", 2);
        // Booting again stands in for a restart. The slot still holds its money and its last map.
        Boot();
        ClickPlay();
        ClickFile(0);
        Assert.Equal(12.5f, sSaveSystem.GetFloat("deliveryMoney"));
        Click(100, 70);
        EngineLoop.Step();
        // The button at y 70 loads the saved last map, build index 2.
        Assert.Equal(2, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void DeletingAUsedSlotAsksFirstThenEmptiesIt()
    {
        Boot();
        ClickPlay();
        ClickFile(1);
        sSaveSystem.SetFloat("deliveryMoney", 5);
        Click(100, 148);
        // The first delete click only asks. The key stays until the confirmation at (110, 162).
        Assert.True(sSaveSystem.HasKey("deliveryMoney"));
        Click(110, 162);
        Assert.Equal(1, Phase);
        ClickFile(1);
        Assert.False(sSaveSystem.HasKey("deliveryMoney"));
    }

    [Fact]
    public void TitleOptionsCycleTheLanguageSwitchTheFontAndQuit()
    {
        Boot();
        Click(100, 212);
        Assert.Equal(1, PlayerPrefs.GetInt("selectedLanguage"));
        Click(100, 212);
        Click(100, 212);
        Assert.Equal(3, LocalizationDictionary.localization.selectedLanguage);
        // Thirteen clicks in all bring the language back to 0, so the list wraps after 13 entries.
        for (int i = 3; i < 13; i++) Click(100, 212);
        Assert.Equal(0, PlayerPrefs.GetInt("selectedLanguage"));
        Click(100, 200);
        Assert.Equal(0, PlayerPrefs.GetInt("oldFontUsage"));
        Click(100, 158);
        Assert.True(Application.quitRequested);
    }

    [Fact]
    public void ThePauseButtonCannotLeaveTheTitleUnpaused()
    {
        Boot();
        InputHost.Press("<Keyboard>/escape");
        EngineLoop.Step(2);
        InputHost.Release("<Keyboard>/escape");
        Assert.False(PauseSystem.paused);
        EngineLoop.Step(10);
        // Escape unpauses the title only briefly: it is paused again within ten steps.
        Assert.True(PauseSystem.paused);
    }

    [Fact]
    public void TheHiddenRallySignStartsRallyModeInScene11()
    {
        Boot();
        ClickPlay();
        ClickFile(2);
        sSaveSystem.SetFloat("deliveryMoney", 1);
        EngineLoop.Step();
        // The sign's x comes from the frame count Time.time * 60, wrapped at 320 * 4 + 64 = 1344,
        // less 32, divided by 4, truncated and multiplied by 4 again. At Time.time 10 that gives
        // 600 - 32 = 568, and the click lands at 576.
        int sign = (int)((Time.time * 60 % (320 * 4 + 64) - 32) / 4) * 4;
        Click(sign + 8, 40);
        Click(110, 162);
        ClickFile(2);
        ClickStart();
        EngineLoop.Step(2);
        Assert.Equal(11, SceneManager.GetActiveScene().buildIndex);
        Assert.True(sSaveSystem.GetBool("easyRally"));
    }
}
