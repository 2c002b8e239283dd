/*
 * Plays a two-second dip to black and locks the first player's input. Half a second in, it enables
 * toEnable; after two more seconds it restores the earlier lock state, optionally continues the
 * HUD dialog, and destroys itself.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GiveUpgrade : MonoBehaviour
{
    public GameObject toEnable;
    public bool continueDialog = true;
    
    IEnumerator Start()
    {
        sHUD hud = FindObjectOfType<sHUD>();
        hud.DipToBlack(2f);
        bool locked = sInputManager.players[0].lockInput;
        sInputManager.players[0].lockInput = true;
        yield return new WaitForSeconds(0.5f);

        toEnable.SetActive(true);

        yield return new WaitForSeconds(2.0f);
        // Restoring the saved value keeps input locked if it was already locked before.
        sInputManager.players[0].lockInput = locked;
        if (continueDialog)
        {
            hud.dialog.Continue();
        }
        Destroy(gameObject);
    }
}
