/*
 * Switches the player between first-person, bumper and normal camera views. Start creates a pivot
 * and a bumper anchor on the character's car, then moves this object under the character, one unit
 * up and turned 180 degrees. After two frames it loads the saved camera mode. Each frame the
 * camera button cycles the mode and saves it. Modes 2 and 3 are active unless the inside-player
 * object is active, a menu is open or free camera is on. When active, the view goes to this object
 * while the character is active, to the first-person pivot in mode 2, or to the bumper anchor in
 * mode 3. When inactive, the view returns once to the normal pivot.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class sFirstPersonController : MonoBehaviour
{
    sCameraController gameCam;
    sCharacterController cc;
    sCharacterInteraction guy;
    sCharacterRagdoll ragdoll;
    sItemManager inventory;
    sAltAppearance appearance;
    sFreeCam freecam;

    Transform cameraPivot;
    Transform truckBumper;

    public Vector3 bumperCamPosition;

    public bool working;
    public bool stopped;

    int cameraMode;

    IEnumerator Start()
    {
        gameCam = FindFirstObjectByType<sCameraController>();
        guy = FindFirstObjectByType<sCharacterInteraction>();
        cc = FindFirstObjectByType<sCharacterController>();
        ragdoll = FindFirstObjectByType<sCharacterRagdoll>();
        inventory = FindFirstObjectByType<sItemManager>();
        appearance = FindFirstObjectByType<sAltAppearance>();
        freecam = FindFirstObjectByType<sFreeCam>();

        cameraPivot = new GameObject("CameraPivot").transform;
        cameraPivot.parent = transform;
        cameraPivot.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);

        truckBumper = new GameObject("BumperCam").transform;
        truckBumper.parent = guy.car.transform;
        truckBumper.SetLocalPositionAndRotation(bumperCamPosition, Quaternion.identity);

        transform.parent = guy.transform;
        transform.localPosition = Vector3.up;
        transform.localEulerAngles = new Vector3(0, 180, 0);

        yield return null;
        yield return null;

        cameraMode = InterSceneData.GetInt("cameraMode", cameraMode);
    }

    public float mouseSensitivity = 4f;
    public GameObject playerInside;

    void Update()
    {
        if (sInputManager.players[0].cameraPressed)
        {
            // The mode wraps from 3 to 0, and only values above 1 enable first person, so pressing
            // in mode 1 gives mode 2 and switches it on.
            cameraMode = (cameraMode + 1) % 4;
            InterSceneData.SetInt("cameraMode", cameraMode);
        }

        if (cameraMode > 1)
            working = true;
        else
            working = false;

        if (playerInside && playerInside.activeInHierarchy) working = false;
        if (sEasyRally.menuOpen || freecam.freeCamEnabled) working = false;

        if (!working)
        {
            // stopped makes the return to the normal view run once per deactivation, and tells the
            // active branches to snap on their first frame instead of blending.
            if (!stopped)
            {
                stopped = true;
                cc.firstPerson = false;
                sCameraSystem.SetPerspectiveImmediately(gameCam.camPivot.transform);
                appearance.guyHead.gameObject.SetActive(true);
            }
            return;
        }

        // Reapplied every frame, so changes to bumperCamPosition take effect while running.
        truckBumper.SetLocalPositionAndRotation(bumperCamPosition, Quaternion.identity);
        appearance.guyHead.gameObject.SetActive(false);
        cc.firstPerson = true;
        gameCam.firstPerson = true;
        gameCam.firstPersonMode = true;
        cc.sensitivity = mouseSensitivity;

        if (guy.car.GuyActive)
        {
            if (stopped)
            {
                sCameraSystem.SetPerspectiveImmediately(transform);
                sCameraSystem.RequestFOV(90f, transform, 20);
                stopped = false;
            }
            else
            {
                sCameraSystem.SetPerspective(transform);
                sCameraSystem.RequestFOV(90f, transform, 20);
            }

        }
        else
        {
            if (cameraMode == 2)
            {
                if (stopped)
                {
                    sCameraSystem.SetPerspectiveImmediately(gameCam.firstPersonPivot);
                    sCameraSystem.RequestFOV(100f, gameCam.firstPersonPivot, 20);
                    stopped = false;
                }
                else
                {
                    sCameraSystem.SetPerspective(gameCam.firstPersonPivot);
                    sCameraSystem.RequestFOV(100f, gameCam.firstPersonPivot, 20);
                }
            }
            else
            {
                sCameraSystem.SetPerspective(truckBumper);
                sCameraSystem.RequestFOV(100f, truckBumper, 20);
                stopped = false;
            }
        }

        // Overrides the choice above when the active character is ragdolled, sending the view back
        // to the normal camera pivot.
        if (guy.car.GuyActive && ragdoll.ragdoll)
        {
            sCameraSystem.SetPerspective(gameCam.camPivot.transform);
        }
    }

    private void OnDisable()
    {
        cc.firstPerson = false;
        if (gameCam)
            sCameraSystem.SetPerspective(gameCam.camPivot.transform);
    }
}
