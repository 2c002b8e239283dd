/*
 * Reveals and selects one goal when spawned, previews the goals program for four seconds if a HUD
 * dialog is running, and destroys itself within a frame either way.
 */
using UnityEngine;

public class GiveGoal : MonoBehaviour
{
    public int goalIndex;
    public int goalProgramIndex;
    private sHUD hud;
    private sGoals goals;
    DesktopDotExe desktop;

    void OnEnable()
    {
        // Detaching to the scene root keeps this object independent of its former parent's
        // activation.
        transform.parent = null;
    }

    private void Start()
    {
        hud = FindObjectOfType<sHUD>();
        goals = FindObjectOfType<sGoals>();
        desktop = FindObjectOfType<DesktopDotExe>();

        Debug.Log(name);

        goals.goals[goalIndex].visible = true;
        goals.selectedGoal = goals.goals[goalIndex];

        if (!hud || !hud.dialog || !hud.dialog.dialogStarted) return;

        desktop.Preview("goals", 4f);
        Destroy(gameObject);
    }

    private void Update()
    {
        Destroy(gameObject);
    }
}
