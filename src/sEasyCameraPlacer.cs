/*
 * Lets the player place a fixed camera. Start turns on the free camera. When player one presses
 * free-cam select, it creates a trigger object at the cone's pose with a child camera at the free
 * camera's pose. It then toggles pause, stops free movement, unlocks input and removes itself.
 * Pressing pause removes it without placing anything.
 */
using UnityEngine;
public class sEasyCameraPlacer : MonoBehaviour
{
    CamDotExe camDotExe;
    sFreeCam freeCam;

    sCone cone;

    void Start()
    {
        camDotExe = FindFirstObjectByType<CamDotExe>();
        freeCam = FindFirstObjectByType<sFreeCam>();
        camDotExe.ActivateFreeCam(true);
        cone = GetComponent<sCone>();
        Debug.Log("Placing Camera...");
    }

    void Update()
    {
        if (sInputManager.players[0].freeCamSelectPressed)
        {
            Debug.Log("Camera Placed!");
            PlaceCamera();
            PauseSystem.pauseSystem.TogglePaused();
            freeCam.freeMove = false;
            sInputManager.players[0].lockInput = false;
            Destroy(this);
        }
        if (sInputManager.players[0].pausePressed)
        {
            Destroy(this);
        }
    }

    void PlaceCamera()
    {
        Transform cameraTrigger = new GameObject("cameraTrigger").transform;
        cameraTrigger.SetPositionAndRotation(cone.transform.position, cone.transform.rotation);
        Transform easyCamera = new GameObject("EasyCamera").transform;
        easyCamera.SetPositionAndRotation(freeCam.cam.transform.position, freeCam.cam.transform.rotation);
        // The camera becomes a child of the trigger, so moving the trigger carries the saved view
        // with it.
        easyCamera.parent = cameraTrigger;
        cameraTrigger.gameObject.AddComponent<sEasyCamera>().camera = easyCamera;
    }
}
