// Stand-in for the Universal Render Pipeline's namespace: the game's scripts only name it in `using` lines.
namespace UnityEngine.Rendering.Universal
{
    /// <summary>Keeps the namespace declared; nothing in it is used.</summary>
    internal static class NamespaceMarker { }
}
