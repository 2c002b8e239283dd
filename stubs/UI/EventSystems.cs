// Stand-in for Unity's EventSystems namespace (UnityEngine.EventSystems): src only names it in `using` lines.
namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Keeps the namespace present for `using UnityEngine.EventSystems;`; src uses none of its types.
    /// </summary>
    internal static class EventSystemsNamespace
    {
    }
}
