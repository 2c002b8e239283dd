/*
 * Runs as a desktop window program: on its first frame it caches the window's M, R and view, then
 * starts a coroutine that waits one frame and loads build index 11. The starting flag keeps later
 * frames from starting that coroutine again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class EasyCoDotExe : MonoBehaviour
{
    DesktopDotExe M;
    MiniRenderer R;
    DesktopDotExe.WindowView view;

    public int nextScene;

    public GameObject saveSystem;

    void Start()
    {
        
    }

    void Update()
    {
        
    }

    void FrameUpdate(DesktopDotExe.WindowView view)
    {
        M = view.M;
        R = view.R;
        this.view = view;

     
        Rect drawingRect = new Rect(view.position*8,view.size*8);
        drawingRect.position += new Vector2(8,8);

        if(!starting)
        {
            StartCoroutine(StartUpEasyCoDotExe());
        }
    }

    bool starting;
    IEnumerator StartUpEasyCoDotExe()
    {
        starting = true;
        yield return null;

        SceneTransition.LoadScene(11);
    }
}
