/*
 * Drives a talking dog NPC that idles facing a campfire, speaks its next dialog entry when the
 * player uses its talk point, and switches a set of scene objects the first time a conversation
 * finishes. Start builds the talk InteractionPoint, which names Talk as its callback. Talk
 * restarts the DoDialog coroutine, which freezes the player controller, plays the entry segment by
 * segment through the HUD dialog box, then advances dialogIndex. The lookingAtGuy flag is set only
 * for the length of a conversation and steers DogLook each frame. Once toggled, and with disable
 * set, the object destroys itself when the car camera gets far enough away.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public class BasicDogGuy : MonoBehaviour
{
    public float lookSpeed = 2.0f;
    public float disableDistance = 100;
    public string id;
    public GameObject dog;
    public GameObject dogHead;
    [Space]
    public GameObject campfire;
    public GameObject camTarget;
    private sCharacterInteraction guy;
    private sHUD hud;
    private sItemManager inventory;

    public bool lookingAtGuy;
    private Vector3 lookTarget;

    public AudioClip talkSound;

    [Space, TextArea(2, 10)]
    public string[] dialog;
    /// <summary>
    /// Index of the entry spoken on the next talk; DoDialog advances it and clamps it at the last
    /// entry, so with three entries successive talks play 0, 1, 2, 2.
    /// </summary>
    public int dialogIndex;

    [Space]
    public bool disable;
    public bool doFadeToBlack = true;

    [Space]
    public GameObject[] inlineEnable;

    [Space]
    public GameObject[] toEnable;

    public GameObject[] toDisable;

    private InteractionPoint actionPoint;
    private Animator anim;

    private AudioSource humming;

    /// <summary>
    /// Set after the first finished conversation so Toggle runs only once per instance.
    /// </summary>
    private bool toggled;

    // Start is called before the first frame update
    void Start()
    {
        hud = FindFirstObjectByType<sHUD>();
        guy = FindFirstObjectByType<sCharacterInteraction>();
        inventory = FindFirstObjectByType<sItemManager>();
        // The talk point is parented to the first child and raised one unit above it; the callback
        // is stored as the string "Talk", so a renamed Talk method would no longer match it.
        actionPoint = new GameObject("talk").AddComponent<InteractionPoint>();
        actionPoint.transform.parent = transform.GetChild(0);
        actionPoint.transform.localPosition = Vector3.up;
        actionPoint.listener = gameObject;
        actionPoint.callback = "Talk";
        actionPoint.ignoreItems = true;
        anim = GetComponentInChildren<Animator>();
        humming = GetComponentInChildren<AudioSource>();
    }

    // Update is called once per frame
    void Update()
    {
        DogLook();
        if(toggled && disable)
        {
            Vector3 diff = (transform.position - guy.car.carCamera.transform.position);
            float camDot = Vector3.Dot(guy.car.carCamera.transform.forward, diff.normalized);
            // The check uses the car camera position; beyond disableDistance (100 by default) the
            // dog is removed.
            if(diff.magnitude > disableDistance)
            {
                Destroy(gameObject);
            }
        }
    }

    void Toggle()
    {
        for(int i = 0; i < toEnable.Length; i++)
        {
            toEnable[i].SetActive(true);
        }

        for(int i = 0; i < toDisable.Length; i++)
        {
            toDisable[i].SetActive(false);
        }
    }

    void Talk()
    {
        // Stopping first means a second talk restarts the conversation from the top instead of
        // running two dialogs at once.
        StopAllCoroutines();
        StartCoroutine(DoDialog());
    }

    IEnumerator DoDialog()
    {
        lookingAtGuy = true;
        // Hiding the talk point during the conversation prevents re-triggering; it returns one
        // second after the dog looks away again.
        actionPoint.gameObject.SetActive(false);
        sCharacterController cc = guy.GetComponent<sCharacterController>();
        cc.enabled = false;
        humming.gameObject.SetActive(false);
        // Delays the text by one second plus one frame while the head turns toward the player.
        yield return new WaitForSeconds(1.0f);
        yield return null;
        string tag = "@doInline";
        // Each "@doInline" marker splits the translated entry into segments:
        // "A@doInlineB@doInlineC" gives three, with inlineEnable[0] activated after A and
        // inlineEnable[1] after B.
        string[] lines = Translate(dialog[dialogIndex]).Split(tag);
        for (int i = 0; i < lines.Length; i++)
        {
            hud.dialog.vowelsOnly = false;
            if(i != 0)
            {
                // Later segments start with a space and line break so they begin on a fresh line.
                hud.dialog.DoDialog(" \n" + lines[i], talkSound);
            }
            else
            {
                hud.dialog.DoDialog(lines[i], talkSound);
            }
            // Waits until the HUD dialog reports it has ended, setting Talking only while the
            // current line is still being written out.
            while (hud.dialog.dialogStarted)
            {
                if (anim)
                {
                    anim.SetBool("Talking", !hud.dialog.lineComplete);
                }
                yield return null;
            }

            if(i != lines.Length-1)
            {
                if (inlineEnable[i])
                {
                    inlineEnable[i].SetActive(true);
                }   
            }
        }
        
        cc.enabled = true;

        dialogIndex = Mathf.Min(dialog.Length - 1, dialogIndex + 1);

        // The first finished conversation applies Toggle; with doFadeToBlack the swap happens half
        // a second into the one-second DipToBlack.
        if(!toggled)
        {
            toggled = true;
            if (doFadeToBlack)
            {
                hud.DipToBlack(1f);
                yield return new WaitForSeconds(0.5f);
                Toggle();
                yield return new WaitForSeconds(0.5f);
            }
            else
            {
                Toggle();
            }
        }
        
        lookingAtGuy = false;
        yield return new WaitForSeconds(1.0f);
        actionPoint.gameObject.SetActive(true);
        // Humming resumes five seconds after the dialog ends, four seconds after the talk point
        // returns.
        yield return new WaitForSeconds(4.0f);

        humming.gameObject.SetActive(true);
    }

    string Translate(string text)
    {
        // Each line is passed to LocalizationDictionary.Translate on its own, and the lines are
        // rejoined with the same newline separator.
        string[] split = text.Split("\n");
        for (int i = 0; i < split.Length; i++)
        {
            split[i] = LocalizationDictionary.Translate(split[i]);
        }
        return string.Join("\n", split);
    }

    void DogLook()
    {
        if(lookingAtGuy)
        {
            if(guy.car.GuyActive)
            {
                // On foot the dog looks one unit above the character's position; in the car it
                // looks at the car's origin.
                lookTarget =guy.transform.position + Vector3.up;
            }
            else
            {
                lookTarget = guy.car.transform.position;
            }
        }
        else
        {
            lookTarget = campfire.transform.position + Vector3.up * 0.5f;
        }

        // LookAt snaps to the full target rotation; lerping from the saved rotation by deltaTime *
        // lookSpeed turns only part of the way each frame (about 0.033 of the gap at 60 fps with
        // lookSpeed 2), which gives an easing turn.
        Quaternion lastRot = dogHead.transform.rotation;
        dogHead.transform.LookAt(lookTarget);
        dogHead.transform.rotation = Quaternion.Lerp(lastRot, dogHead.transform.rotation, Time.deltaTime * lookSpeed);
    }
}
