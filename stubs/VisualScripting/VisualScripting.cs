// Stand-in for Unity's Visual Scripting namespace (Unity.VisualScripting): src only names it in `using` lines.
namespace Unity.VisualScripting
{
    /// <summary>
    /// Keeps the namespace present for `using Unity.VisualScripting;`; declares no public types, so
    /// nothing it holds can make a name in src ambiguous.
    /// </summary>
    internal static class VisualScriptingNamespace
    {
    }
}
