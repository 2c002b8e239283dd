/*
 * A bare mini-renderer HUD that draws only the scene's first sDialog each frame and then presents
 * the frame.
 */
using UnityEngine;
using Sprite = UnityEngine.Sprite;
public class DummyHud : MonoBehaviour, IMiniRenderable
{
    MiniRenderer R;

    sDialog dialog;
    public void FrameUpdate()
    {
        dialog.FrameUpdate();

        R.Display();
    }

    public void Init(MiniRenderer R)
    {
        this.R = R;
        dialog = FindFirstObjectByType<sDialog>();
    }

    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
