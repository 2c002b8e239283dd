// Stand-in for Unity's Mesh and MeshFilter (UnityEngine rendering): a mesh reference, no geometry.
namespace UnityEngine
{
    /// <summary>A mesh asset; the game only passes it around.</summary>
    public class Mesh : Object
    {
    }

    /// <summary>Holds the mesh a MeshRenderer draws.</summary>
    public class MeshFilter : Component
    {
        public Mesh mesh;
    }
}
