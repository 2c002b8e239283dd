/*
 * Types cheat words on the keyboard while the game is paused and checks that each reaches its
 * cheat: mirror flips MirrorMode and its screen, retry grants INPUT_CHECKERED_FLAG and devdotexe
 * grants CheatID.desktop.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class CheatTests : EngineTest
{
    /// <summary>Types the word key by key while paused, then waits past the once-a-second check.</summary>
    static void Type(string word)
    {
        foreach (char c in word)
        {
            InputHost.Press("<Keyboard>/" + c);
            EngineLoop.Step();
            InputHost.Release("<Keyboard>/" + c);
            EngineLoop.Step();
        }
        EngineLoop.Step(61);
    }

    [Fact]
    public void TypedCheatWordsReachTheCheatsNamedInCode()
    {
        // cheats is static, so it is cleared first; a value left by another test would make the
        // HasCheat checks below pass or fail early.
        sCheatManager.cheats = null;
        Make<sCheatManager>("Cheats");
        var mirror = Make<MirrorMode>("Mirror", m => m.screen = new GameObject("Screen").transform);
        PauseSystem.paused = true;
        EngineLoop.Step();

        Type("mirror");
        Assert.True(MirrorMode.mirrored);
        // Mirroring shows as a negative x scale on the screen transform.
        Assert.Equal(-1f, mirror.screen.localScale.x);

        Assert.False(sCheatManager.HasCheat(CheatCode.INPUT_CHECKERED_FLAG));
        Type("retry");
        Assert.True(sCheatManager.HasCheat(CheatCode.INPUT_CHECKERED_FLAG));
        // retry grants only its own cheat, so desktop stays off until devdotexe is typed.
        Assert.False(sCheatManager.HasCheat(CheatID.desktop));

        Type("devdotexe");
        Assert.True(sCheatManager.HasCheat(CheatID.desktop));
    }
}
