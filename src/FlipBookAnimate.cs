/*
 * Shows one cell of a horizontal sprite strip by scaling the texture to 1/frames; with 12 frames,
 * frame 3 gives offset 0.25.
 */
using UnityEngine;

public class FlipBookAnimate : MonoBehaviour
{
    public int frames = 1;
    private MeshRenderer mr;
    private Material mat;
    public int frame;

    private void Start()
    {
        mr = GetComponent<MeshRenderer>();
        mat = mr.material;
        mat.mainTextureScale = new Vector2(1f / frames, 1);
    }

    private void Update()
    {
        mat.mainTextureOffset = new Vector2(frame * (1f / frames), 0);
    }
}
