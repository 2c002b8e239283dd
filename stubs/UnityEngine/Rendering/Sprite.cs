// Stand-in for Unity's Sprite (UnityEngine rendering): named in a using alias only.
namespace UnityEngine
{
    /// <summary>A sprite asset; nothing in the game reads one.</summary>
    public class Sprite : Object
    {
    }
}
