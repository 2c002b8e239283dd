/*
 * Draws on-screen control hints every frame during a delivery. It picks them from the job board's
 * progress, whether the character is out of the car, and the car's distance to the destination. It
 * only draws and changes no state.
 */
using UnityEngine;

public class FirstDeliveryTutorial : MonoBehaviour
{
    public float getOutDistance = 10f;
    sHUD hud;
    MiniRenderer R;
    jobBoard jobs;
    sCharacterInteraction guy;

    sControlsDisplay controls;
    void Start()
    {
        hud = FindObjectOfType<sHUD>();
        jobs = FindObjectOfType<jobBoard>();
        controls = FindObjectOfType<sControlsDisplay>();
        guy = FindObjectOfType<sCharacterInteraction>();
        R = hud.GetComponent<MiniRenderer>();
    }

    void Update()
    {
        //This is just a way to show key info throughout the first delivery
        if(jobs.progress == 0)
        {
            return;
        }

        // Hint positions use the HUD renderer's size, centred and 12 units above its bottom edge.
        Vector2 textPoint = new Vector2(R.width / 2, R.height - 12);

        // On foot, the hint is "place" while holding a package and "interact" otherwise.
        if(hud.navigation.car.GuyActive)
        {
            if(guy.holdingPackage)
            {
                controls.DrawControl(R, 0, "place", textPoint.x, textPoint.y);
            }
            else
            {
                controls.DrawControl(R, 0, "interact", textPoint.x, textPoint.y);
            }
        }
        else
        {
            // Progress 1 and 2 draw the same hints; any other progress draws nothing while
            // driving.
            if(jobs.progress == 1)
            {
                // Within getOutDistance of the destination, only the get-out hint shows.
                if(Vector3.Distance(hud.navigation.car.transform.position, hud.navigation.dest.transform.position) < getOutDistance)
                {
                    controls.DrawControl(R, 0, "get out", textPoint.x, textPoint.y);
                }
                else
                {
                    controls.DrawControl(R, 5, "drive", textPoint.x, textPoint.y);
                    // The second hint sits 14 units above the first, so the two lines do not
                    // overlap.
                    controls.DrawControl(R, 2, "check info", textPoint.x, textPoint.y - 14);
                }
            }
            else if(jobs.progress == 2)
            {
                if(Vector3.Distance(hud.navigation.car.transform.position, hud.navigation.dest.transform.position) < getOutDistance)
                {
                    controls.DrawControl(R, 0, "get out", textPoint.x, textPoint.y);
                }
                else
                {
                    controls.DrawControl(R, 5, "drive", textPoint.x, textPoint.y);
                    controls.DrawControl(R, 2, "check info", textPoint.x, textPoint.y - 14);
                }
            }   
        }
    }
}
