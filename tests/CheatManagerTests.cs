using UnityEngine;
using Xunit;

public class CheatManagerTests : ScreenRig
{
    [Fact]
    public void CheatsAreUsedUpWhenClearedAndWordsMatchTheTypedText()
    {
        Make<sCheatManager>("Cheats");
        PauseSystem.paused = true;
        EngineLoop.Step(61);
        Assert.True(sCheatManager.HasCheat(2));

        Type("realtime");
        // Any typed text counts by word, even part of a cheat; a cheat name not typed goes by its flag.
        Assert.True(sCheatManager.HasCheat("realtime") && sCheatManager.HasCheat("altim"));
        Assert.False(sCheatManager.HasCheat("catenergy"));
        Assert.True(sCheatManager.HasCheat(4, true));
        Assert.False(sCheatManager.HasCheat(4));
        Assert.Equal("easycoexe", sCheatManager.cheats.typingBuffer);

        // Typed while playing, nothing registers.
        PauseSystem.paused = false;
        Type("catenergy");
        Assert.False(sCheatManager.HasCheat(5));
    }
}
