/*
 * Shows a text dialog when the player uses this object. Start adds an InteractionPoint whose
 * callback is ButtonPressed. The coroutine holds the character controller off until the HUD dialog
 * reports it has ended.
 */
using System.Collections;
using UnityEngine;

public class sInfoDialog : MonoBehaviour
{
    [TextArea(2, 10)] public string text;

    public AudioClip sound;

    private InteractionPoint action;
    private sHUD hud;
    private sCharacterController cc;

    private void Start()
    {
        action = gameObject.AddComponent<InteractionPoint>();

        action.listener = this.gameObject;
        action.callback = "ButtonPressed";

        hud = FindFirstObjectByType<sHUD>();
    }

    private void ButtonPressed()
    {
        // A press while any dialog is running is ignored.
        if (!hud.dialog.dialogStarted)
            StartCoroutine(DoDialog());
    }

    private IEnumerator DoDialog()
    {
        // The dialog starts one frame after the press.
        yield return null;

        cc = FindFirstObjectByType<sCharacterController>();
        cc.enabled = false;

        hud.dialog.vowelsOnly = false;
        // Text is translated at display time, then broken into one sentence a line.
        hud.dialog.DoDialog(LocalizationDictionary.Translate(this.text).Replace("! ", "!\n").Replace(". ", ".\n").Replace("? ", "?\n"), sound);
        // The controller comes back only once dialogStarted turns false.
        yield return new WaitUntil(() => !hud.dialog.dialogStarted);

        cc.enabled = true;
    }
}
