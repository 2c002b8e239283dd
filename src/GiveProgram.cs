/*
 * Makes a named desktop file visible, previews it for four seconds when a HUD dialog is running,
 * and destroys itself within a frame.
 */
using UnityEngine;

public class GiveProgram : MonoBehaviour
{
    public string programName;
    private sHUD hud;
    DesktopDotExe desktop;

    void OnEnable()
    {
        transform.parent = null;
    }

    private void Start()
    {
        hud = FindObjectOfType<sHUD>();
        desktop = FindObjectOfType<DesktopDotExe>();

        int index = -1;
        // The loop does not stop at a match, so with duplicate names the last file wins; with no
        // match, this object is removed without changes.
        for (int i = 0; i < desktop.files.Count; i++)
        {
            if(desktop.files[i].name == programName)
            {
                index = i;
            }
        }

        if(index < 0)
        {
            Destroy(gameObject);
            return;
        }
        
        desktop.files[index].visible = true;

        if (!hud || !hud.dialog || !hud.dialog.dialogStarted) return;

        desktop.Preview(programName, 4f);
        Destroy(gameObject);
    }

    private void Update()
    {
        Destroy(gameObject);
    }
}
