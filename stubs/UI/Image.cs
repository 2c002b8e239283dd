// Stand-in for Unity's UI Image (UnityEngine.UI): only named by `using static UnityEngine.UI.Image;`.
namespace UnityEngine.UI
{
    /// <summary>
    /// A UI image component; src only imports it with `using static`, so it has no members.
    /// </summary>
    public class Image : MonoBehaviour
    {
    }
}
