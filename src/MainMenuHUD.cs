/*
 * Text overlay drawn through the MiniRenderer passed to Init: each FrameUpdate puts a title and a
 * start prompt at the left edge, then calls Display.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class MainMenuHUD : MonoBehaviour, IMiniRenderable
{
    MiniRenderer R;

    public void Init(MiniRenderer R)
    {
        this.R = R;
    }

    public void FrameUpdate()
    {
        Vector2 pos = new Vector2(0,R.height-32);
        R.put("delivery game\nv0.1",pos.x,pos.y-128);
        R.put("hold any button to start",pos.x,pos.y);
        
        
        R.Display();
    }
}
