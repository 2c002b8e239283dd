/// <summary>
/// Cheats named by the program they change, as indices into sCheatManager's cheatKeys for
/// HasCheat(int).
/// </summary>
public static class CheatID
{
    /// <summary>
    /// "devdotexe": the desktop shows its trash folder.
    /// </summary>
    public const int desktop = 1;
}
