// Stand-in for Unity's Renderer, MeshRenderer and SpriteRenderer (UnityEngine rendering): keep values, draw nothing.
namespace UnityEngine
{
    /// <summary>Draws nothing; keeps its on/off switch and its material, instanced on first read as Unity does.</summary>
    public class Renderer : Component
    {
        Material materialValue;
        public bool enabled = true;

        public Material sharedMaterial
        {
            get => materialValue;
            set => materialValue = value;
        }

        /// <summary>This renderer's own copy of its material (a blank one when none is set), made on first read.</summary>
        public Material material
        {
            get
            {
                if (materialValue == null || !ReferenceEquals(materialValue.owner, this))
                {
                    materialValue = materialValue == null ? new Material((Shader)null) : new Material(materialValue) { name = materialValue.name + " (Instance)" };
                    materialValue.owner = this;
                }
                return materialValue;
            }
            set => materialValue = value;
        }
    }

    /// <summary>A renderer for a MeshFilter's mesh.</summary>
    public class MeshRenderer : Renderer
    {
    }

    /// <summary>A renderer for a sprite, with a tint.</summary>
    public class SpriteRenderer : Renderer
    {
        public Color color = Color.white;
    }
}
