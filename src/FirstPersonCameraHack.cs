/*
 * Swaps between first- and third-person object sets to follow the camera controller's state. The
 * camera-toggle input flips realCamera.firstPerson. Update notices when the camera's effective
 * mode (first person and not fixed) changes, and 0.25 s later Toggle turns one set on and the
 * other off.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class FirstPersonCameraHack : MonoBehaviour
{
    public sCameraController realCamera;

    sHUD hud;

    public GameObject[] toDisable;
    public GameObject[] toEnable;

    bool isFirstPerson;
    bool setToFirstPerson;

    // Start is called before the first frame update
    void Start()
    {
        hud = FindObjectOfType<sHUD>();
        // Seeded from the camera so the first press switches away from the starting mode.
        setToFirstPerson = realCamera.firstPerson;
    }

    // Update is called once per frame
    void Update()
    {
        if (!PauseSystem.paused)
        {
            if (sInputManager.players[0].cameraPressed)
            {
                ChangePerspective();
            }
        }

        if (isFirstPerson)
        {
            if (realCamera.fixedPerspective == true || realCamera.firstPerson == false)
            {
                isFirstPerson = false;
                // Toggle reads isFirstPerson when it runs, so a mode that flips back within the
                // delay still leaves the objects matching the latest state.
                Invoke("Toggle", 0.25f);
            }
        }

        if (!isFirstPerson)
        {
            if (realCamera.fixedPerspective == false && realCamera.firstPerson)
            {
                isFirstPerson = true;
                Invoke("Toggle", 0.25f);
            }
        }
    }

    public void ChangePerspective(InputAction.CallbackContext context)
    {
        if (context.performed) ChangePerspective();
    }

    void ChangePerspective()
    {
        setToFirstPerson = !setToFirstPerson;

        realCamera.firstPerson = setToFirstPerson;
        // firstPersonMode is set too, so the camera restores this choice after it briefly leaves
        // first person.
        realCamera.firstPersonMode = realCamera.firstPerson;
    }

    void Toggle()
    {
        for (int i = 0; i < toDisable.Length; i++)
        {
            toDisable[i].SetActive(!isFirstPerson);
        }

        for (int i = 0; i < toEnable.Length; i++)
        {
            toEnable[i].SetActive(isFirstPerson);
        }
    }

}
