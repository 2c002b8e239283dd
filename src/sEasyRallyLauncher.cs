/*
 * Adds a "rally" program icon to the desktop one frame after start, and parents this object, named
 * to match the icon's data string, under the desktop. Opening the program calls FrameUpdate, which
 * opens the rally menu and closes the window at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class sEasyRallyLauncher : MonoBehaviour
{
    MiniRenderer R;
    DesktopDotExe desktop;
    ScreenProgram M;

    public void SetRenderer(MiniRenderer renderer)
    {
        R = renderer;
    } 

    public void SetProgram(ScreenProgram program)
    {
        M = program;
    }

    public AudioClip openSound;

    // Start is called before the first frame update
    IEnumerator Start()
    {
        desktop = FindFirstObjectByType<DesktopDotExe>();

        yield return null;

        gameObject.name = "EasyRallyLauncher";
        transform.parent = desktop.transform;

        DesktopDotExe.File file = new DesktopDotExe.File(desktop.R, desktop);
        file.name = "rally";
        file.position = new Vector2(1.75f, 0);
        file.data = "listener_EasyRallyLauncher";
        file.type = DesktopDotExe.FileType.exe;
        file.icon = 1;
        file.iconHover = 1;
        file.openSound = openSound;

        desktop.files.Add(file);
    }

    public void FrameUpdate(DesktopDotExe.WindowView view)
    {
        desktop = view.M;
        R = view.R;

        ActivateEasyRally(false);

        // The window is closed in the same frame it opened; only the menu remains.
        view.Kill();

    }

    /// <summary>
    /// Unpauses the regular pause system, then sets sEasyRally.menuOpen, which sEasyRally's Update
    /// acts on.
    /// </summary>
    public void ActivateEasyRally(bool freeMove)
    {
        if (PauseSystem.paused) PauseSystem.pauseSystem.TogglePaused(); 

        sEasyRally.menuOpen = true;
    }
}
