// Stand-in for the Input System's UI and EnhancedTouch namespaces: the game's scripts only name them in `using` lines.
namespace UnityEngine.InputSystem.UI
{
    /// <summary>Keeps the namespace declared; nothing in it is used.</summary>
    internal static class NamespaceMarker { }
}

namespace UnityEngine.InputSystem.EnhancedTouch
{
    /// <summary>Keeps the namespace declared; nothing in it is used.</summary>
    internal static class NamespaceMarker { }
}
