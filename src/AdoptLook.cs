using UnityEngine;


/*Applies a mesh and texture to a particle system from the parent*/
public class AdoptLook : MonoBehaviour
{
    public ParticleSystem particles;

    public bool deParent;
    // Start is called before the first frame update
    void Awake()
    {
        // Takes the first renderer and filter under the parent, the parent included.
        MeshRenderer mr = transform.parent.GetComponentInChildren<MeshRenderer>();
        Material mat = mr != null ? mr.material : null;
        MeshFilter mf = transform.parent.GetComponentInChildren<MeshFilter>();
        Mesh mesh = mf != null ? mf.mesh : null;

        // Unparenting happens even when no look is adopted.
        if (deParent)
            transform.parent = null;

        if (!mesh || !mat)
            return;

        var shape = particles.shape;

        shape.mesh = mesh;
        shape.texture = (Texture2D)mat.GetTexture("_BaseMap");

        // Hides the source so only the particles show its look.
        mr.enabled = false;
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
