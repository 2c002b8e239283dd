/*
 * Flips the shared mirrored flag when the MIRROR cheat is reported or toggle is set, then applies
 * the flag each frame. The screen is flipped on x and, if makeSkyDark is on, sky darkness is set
 * to mirroredSkyDarkness or back to the value read at Start.
 */
using UnityEngine;

public class MirrorMode : MonoBehaviour
{
    public Transform screen;

    public static bool mirrored;

    // Colors.
    public bool makeSkyDark = true;
    public float mirroredSkyDarkness = 1f;
    public sDayNightCycle sky;
    float startingDarkness;

    public bool toggle;

    private void Start()
    {
        sky = FindFirstObjectByType<sDayNightCycle>();

        if (sky)
            startingDarkness = sky.darkness;
    }

    void Update()
    {
        if (sCheatManager.HasCheat(sCheatManager.CheatCode.MIRROR, true))
            toggle = true;

        if (toggle)
        {
            mirrored = !mirrored;
            // Cleared so that one request flips the flag only once.
            toggle = false;
        }

        if (mirrored)
        {
            screen.transform.localScale = new Vector3(-1, 1, 1);

            if (sky && makeSkyDark)
            {
                sky.darkness = mirroredSkyDarkness;
            }
        }
        else
        {
            screen.transform.localScale = new Vector3(1, 1, 1);

            if (sky && makeSkyDark)
            {
                sky.darkness = startingDarkness;
            }
        }
    }
}
