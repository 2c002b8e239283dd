/*
 * On start, finds the first sFreeCam in the scene and spawns a copy of its hudDisplay object; its
 * other hooks are empty.
 */
using UnityEngine;

public class CHUD : MonoBehaviour, IMiniRenderable
{
    MiniRenderer R;
    GameObject oldHud;
    GameObject hud;
    void Start()
    {
        oldHud = FindFirstObjectByType<sFreeCam>().hudDisplay;
        Instantiate(oldHud);
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    void IMiniRenderable.Init(MiniRenderer R)
    {

    }



    public void FrameUpdate()
    {
        
    }
}
