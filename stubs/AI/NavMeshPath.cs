// Stand-in for Unity's NavMeshPath (UnityEngine.AI): src only declares a field of this type.
namespace UnityEngine.AI
{
    /// <summary>
    /// A navigation path; src declares a field of this type and never uses it, so it has no members.
    /// </summary>
    public class NavMeshPath
    {
    }
}
