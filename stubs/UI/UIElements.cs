// Stand-in for Unity's UIElements namespace (UnityEngine.UIElements): src only names it in a `using` line.
namespace UnityEngine.UIElements
{
    /// <summary>
    /// Keeps the namespace present for `using UnityEngine.UIElements;`; declares no UIElements types,
    /// so names such as Image, Button or Cursor stay unambiguous next to `using UnityEngine;`.
    /// </summary>
    internal static class UIElementsNamespace
    {
    }
}
