/*
 * A window handler that, when its view updates, turns on the free camera with freeMove off and
 * closes the window, except during the tutorial, when it only plays an error sound and closes.
 * Update turns the free camera back off whenever the game gets paused, unpausing it instead of
 * showing the pause menu. It also restores first-person view if ActivateFreeCam had turned it off.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using static DesktopDotExe;

public class CamDotExe : MonoBehaviour
{
    MiniRenderer R;
    DesktopDotExe M;

    public Texture spriteSheet;

    sFreeCam freecam;
    sCameraController cam;

    private void Start()
    {
        freecam = FindFirstObjectByType<sFreeCam>();
        cam = FindFirstObjectByType<sCameraController>();
    }

    bool wasFirstPerson;

    public void FrameUpdate(WindowView view)
    {
        M = view.M;
        R = view.R;
        
        Rect rect = new Rect((view.position * 8), (view.size * 8));
        
        if (M.tutorial)
        {
            // The sound plays only while the view is not yet marked killed.
            if (!view.kill)
                M.PlaySound(M.error);

            view.Kill();
            return;
        }

        ActivateFreeCam(false);
        view.Kill();
    }

    public void ActivateFreeCam(bool freeMove)
    {
        if (!freecam.freeCamEnabled)
            freecam.ToggleFreeCam();

        if (PauseSystem.paused)
            PauseSystem.pauseSystem.TogglePaused();
        
        freecam.freeMove = freeMove;

        if (cam.firstPerson)
        {
            // Remembered so that Update can restore first-person view when the free camera is
            // dropped.
            wasFirstPerson = true;
            cam.firstPerson = false;
            cam.firstPersonMode = false;
        }
    }

    void Update()
    {
        // Bypass player pause menu and deactivate freecam if game gets paused.
        if (PauseSystem.paused && freecam.freeCamEnabled)
        {
            freecam.ToggleFreeCam();
            freecam.freeMove = false;

            sInputManager.players[0].lockInput = false;
            PauseSystem.pauseSystem.TogglePaused();
            
            if (wasFirstPerson)
            {
                wasFirstPerson = false;
                cam.firstPerson = true;
                cam.firstPersonMode = true;
            }
        }
        
        sInputManager.players[0].freeCamMode = freecam.freeCamEnabled;
    }
}
