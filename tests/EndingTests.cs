/*
 * Builds a paused terminal program through Terminal. Terminal registers the title scene at build
 * index 0 and the restored scene at 10, and seeds the save with a recovery disc count. It also
 * clears EndingManager's static instance before making a new one, so each test gets its own. The
 * tests then click through the menu by screen coordinates. They check the chosen ending, what was
 * saved, which activator is on, and which scene is loaded 250 steps later.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The ending terminal: boot, menu, and each choice setting its ending and loading its scene.</summary>
public class EndingTests : ScreenRig
{
    static ChooseExe Terminal(int recoveryDiscs)
    {
        SceneManager.RegisterScene(0, "Title", () => { });
        SceneManager.RegisterScene(10, "Restored", () => { });
        Make<sSaveSystem>("Save", s => s.saveName = "File1");
        // The disc count controls the restore choice: with 0 the first test shuts down, and with 1
        // the second test can pick restore.
        sSaveSystem.SetInt("deliveryItemCountRecovery Disc", recoveryDiscs);
        // The static instance is cleared so the EndingManager made below becomes the instance, not
        // one left over from an earlier test.
        EndingManager.instance = null;
        // The shutdown ending turns on activator 0, as the first test checks.
        Make<EndingManager>("Endings", e => e.endingActivators = new[] { new GameObject("Off"), new GameObject("Reset"), new GameObject("Restored") });
        return Program<ChooseExe>(c =>
        {
            c.gameObject.AddComponent<AudioLowPassFilter>();
            c.hudObject = new GameObject("HUD");
            c.HydroDamScreenText = "The dam\nfeeds the units";
            c.RecoveryScreenText = "Disc found";
            c.introNonsenseText = "boot\nok";
        });
    }

    [Fact]
    public void TerminalBootsStaysPausedAndShutdownSetsItsEndingAndLoadsTheTitle()
    {
        var terminal = Terminal(0);
        EngineLoop.Step(70);
        Assert.True(PauseSystem.paused);
        Assert.Equal(1, terminal.screenSystem.programIndex);
        Assert.False(terminal.hudObject.activeSelf);
        // The pointer is parked over the screen while the 630-step boot plays out. By the end the
        // sound runs at half pitch and the low-pass filter is off.
        Point(300, 230);
        EngineLoop.Step(630);
        Assert.Equal(0.5f, terminal.GetComponent<AudioSource>().pitch);
        Assert.False(terminal.GetComponent<AudioLowPassFilter>().enabled);

        Click(100, 193);
        EngineLoop.Step(40);
        Click(100, 213);
        Click(100, 226);
        EngineLoop.Step();
        Assert.Equal(EndingManager.Ending.shutdown, EndingManager.instance.currentEnding);
        Assert.Equal("shutdown", sSaveSystem.GetString("gameState", ""));
        EngineLoop.Step();
        Assert.True(EndingManager.instance.endingActivators[0].activeSelf);
        EngineLoop.Step(250);
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        Assert.False(PauseSystem.paused);
        Assert.Equal(6, sSaveSystem.GetInt("deliveryCurrentLastMapBuildIndex"));
    }

    [Fact]
    public void RecoveryDiscOffersTheRestoreEnding()
    {
        var terminal = Terminal(1);
        // Past the boot, which the test above runs.
        Set(terminal, "introDone", true);
        Set(terminal, "drawTitle", true);
        Set(terminal, "status", "startup complete");
        EngineLoop.Step(70);
        Click(100, 181);
        EngineLoop.Step(20);
        Click(100, 213);
        EngineLoop.Step();
        Assert.Equal(EndingManager.Ending.restore, EndingManager.instance.currentEnding);
        // Choosing restore also records a finished game in PlayerPrefs, outside the per-file save.
        Assert.Equal(1, PlayerPrefs.GetInt("player_finished_game_again"));
        EngineLoop.Step(250);
        Assert.Equal(10, SceneManager.GetActiveScene().buildIndex);
    }
}
