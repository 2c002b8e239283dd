/// <summary>
/// Cheats named by what they do, as indices into sCheatManager's cheatKeys for HasCheat(int).
/// </summary>
public static class CheatCode
{
    /// <summary>
    /// "retry": the running race is called off and the car goes back to its start.
    /// </summary>
    public const int INPUT_CHECKERED_FLAG = 6;
}
