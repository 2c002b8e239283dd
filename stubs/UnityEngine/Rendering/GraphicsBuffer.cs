// Stand-in for Unity's GraphicsBuffer (UnityEngine rendering): present for a `using static` line only.
namespace UnityEngine
{
    /// <summary>Empty: the game names the type in a using line and uses nothing of it.</summary>
    public class GraphicsBuffer
    {
    }
}
