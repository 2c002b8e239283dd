/*
 * Shows a sign's text as a world-space HUD label that types itself out while the car camera is
 * within 30 units and not facing away. Start waits one frame and then localizes the enter and exit
 * labels once through FormatString. Update picks the enter or exit text by which side of the sign
 * the camera is on and grows the visible prefix.
 */
using System.Collections;
using UnityEngine;

public class RoadSign : MonoBehaviour
{
    [TextArea(2, 10)]
    public string enterLabel;
    [TextArea(2, 10)]
    public string exitLabel;

    sHUD hud;
    Camera cam;
    sCarController car;

    float labelLength = 0f;

    IEnumerator Start()
    {
        hud = FindFirstObjectByType<sHUD>();
        car = FindFirstObjectByType<sCarController>();
        cam = car.carCamera;

        yield return null;

        if (enterLabel.Contains("welcome to", System.StringComparison.OrdinalIgnoreCase) ||
            enterLabel.Contains("radio tower", System.StringComparison.OrdinalIgnoreCase) ||
            enterLabel.Contains("tunnel to", System.StringComparison.OrdinalIgnoreCase))
        {
            // Removing the line break joins a two-line sign such as "Welcome to\nOakdale" into
            // "Welcome toOakdale". FormatString then lowercases it, and removing "welcome to"
            // leaves "oakdale".
            enterLabel = enterLabel.Replace("\n", "");
        }

        if (exitLabel.Contains("welcome to", System.StringComparison.OrdinalIgnoreCase) ||
            exitLabel.Contains("radio tower", System.StringComparison.OrdinalIgnoreCase) ||
            exitLabel.Contains("tunnel to", System.StringComparison.OrdinalIgnoreCase))
        {
            exitLabel = exitLabel.Replace("\n", "");
        }

        // Only the first two lines are localized; any further lines are kept unchanged.
        string[] enterLines = enterLabel.Split("\n");
        enterLines[0] = FormatString(enterLines[0]);
        if (enterLines.Length > 1)
            enterLines[1] = FormatString(enterLines[1]);

        enterLabel = string.Join("\n", enterLines);

        string[] exitLines = exitLabel.Split("\n");
        exitLines[0] = FormatString(exitLines[0]);
        if (exitLines.Length > 1)
            exitLines[1] = FormatString(exitLines[1]);

        exitLabel = string.Join("\n", exitLines);
    }

    string FormatString(string label)
    {
        label = label.ToLower();
        string town = label;
        string format = "";
        // Order matters: "tunnel to" and "welcome to" both contain "to ", so they must be matched
        // before the generic "to " case. Replace removes every occurrence, and the leftover town
        // keeps its spaces, so "leaving oakdale" gives " oakdale". Lines with no known phrase are
        // translated whole.
        if (label.Contains("tunnel to"))
        {
            town = label.Replace("tunnel to", "");
            format = "tunnel to [town]";
        }
        else if (label.Contains("welcome to"))
        {
            town = label.Replace("welcome to", "");
            format = "welcome to [town]";
        }
        else if (label.Contains("radio tower"))
        {
            town = label.Replace("radio tower", "");
            format = "[town] radio tower";
        }
        else if (label.Contains("to "))
        {
            town = label.Replace("to ", "");
            format = "to [town]";
        }
        else if (label.Contains("leaving"))
        {
            town = label.Replace("leaving", "");
            format = "leaving [town]";
        }
        else if (label.Contains("upper"))
        {
            town = label.Replace("upper", "");
            format = "upper [town]";
        }
        else if (label.Contains("lower"))
        {
            town = label.Replace("lower", "");
            format = "lower [town]";
        }

        if (format.Length > 0)
            return LocalizationDictionary.Translate(format).Replace("[town]", LocalizationDictionary.Translate(town));

        return LocalizationDictionary.Translate(town);
    }

    // Update is called once per frame
    void Update()
    {
        float shownLength = labelLength;
        // Zeroing first means any early return below restarts the typing from nothing the next
        // time the sign is visible; only the visible path restores the saved length.
        labelLength = 0f;

        Vector3 dir = cam.transform.position - transform.position;

        if (dir.magnitude > 30f)
        {
            return;
        }

        // dir points from the sign to the camera, so a positive dot product means the camera faces
        // away from the sign.
        if (Vector3.Dot(cam.transform.forward, dir.normalized) > 0f)
        {
            return;
        }

        string label = enterLabel;

        if (Vector3.Dot(transform.forward, dir.normalized) < 0f)
        {
            label = exitLabel;
        }

        labelLength = shownLength;

        // Grows by 10 characters per second, capped at the current label's length, so after 0.5 s
        // of visibility the first 5 characters show.
        labelLength = Mathf.Min(labelLength + Time.deltaTime * 10f, label.Length);

        label = label.Substring(0, (int)(Mathf.Max(labelLength, 0f)));

        hud.DrawWorldPointLabel(transform.position + Vector3.up, label);
    }
}
