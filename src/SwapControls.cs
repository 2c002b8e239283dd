/*
 * Switches the player's action map whenever the swap flag changes, and exchanges the frames of the
 * first two control-display mappings to match; the flag loads from preferences, defaulting to
 * swapped.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UnityEngine.InputSystem;

public class SwapControls : MonoBehaviour
{
    public PlayerInput input;
    public bool swapAB;
    /// <summary>
    /// Starts false, so a stored true triggers the switch on the first update.
    /// </summary>
    bool oldSwapAB;
    sControlsDisplay display;
    void Start()
    {
        swapAB = (PlayerPrefs.GetInt("SwapAB", 1) == 1);
        display = FindObjectOfType<sControlsDisplay>();
    }

    void Update()
    {
        if (oldSwapAB != swapAB)
        {
            if (swapAB)
            {
                input.SwitchCurrentActionMap("PlayerABSwap");
            }
            else
            {
                input.SwitchCurrentActionMap("Player");
            }

            List<Rect> frames = display.mappings[0].frames.ToList();
            display.mappings[0].frames = display.mappings[1].frames.ToList();
            display.mappings[1].frames = frames;

            // The cached actions are fetched again after the switch.
            GetComponent<sInputManager>().AssignActions();
        }
        oldSwapAB = swapAB;
    }
}
