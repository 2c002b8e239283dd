/*
 * Runs a delivery NPC whose completion is stored in save data under "deliveryDog" plus id. Each
 * frame ConditionsMet combines up to three optional checks: having talked far enough through the
 * dialog, holding requiredItem, and the areEnabled/areDisabled objects being in the wanted state.
 * The first frame they hold, the flag is saved and Toggle swaps the scene objects; afterwards the
 * NPC is destroyed once the player is past disableDistance or the HUD radio is inactive. On a
 * later load, Start sees the saved flag, reapplies Toggle and removes itself before any other
 * setup.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public class DogGuy : MonoBehaviour
{
    public float lookSpeed = 2.0f;
    [Space]
    public float disableDistance = 150;
    public bool talkRequired = true;
    /// <summary>
    /// A negative value makes the item check pass; the check counts only when itemRequired is set.
    /// </summary>
    public int requiredItem = -1;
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
    public int dialogIndex;

    [Space, TextArea(2, 10)]
    public string successDialog;

    [Space]
    public GameObject[] inlineEnable;
    /// <summary>
    /// A talk that starts at this dialogIndex or later satisfies the talk condition.
    /// </summary>
    public int lastRequiredDialog;

    public bool itemRequired;

    public GameObject[] areEnabled;
    public GameObject[] areDisabled;
    public bool conditionsRequired;

    [Space]
    public GameObject[] toEnable;

    public GameObject[] toDisable;

    private InteractionPoint actionPoint;
    private Animator anim;

    private AudioSource humming;

    /// <summary>
    /// Guards the one-time save and Toggle in Update.
    /// </summary>
    private bool finished;

    private bool hasTalked;

    // Start is called before the first frame update
    void Start()
    {
        // On a save where the delivery is done, Toggle also enables the inline objects because
        // hasTalked is still false; they are destroyed one second later, and this NPC at the end
        // of the frame.
        if (IsFinished())
        {
            Toggle();
            for(int i = 0; i < inlineEnable.Length; i++)
            {
                GameObject.Destroy(inlineEnable[i], 1.0f);
            }
            Destroy(gameObject);
            return;
        }
        hud = FindObjectOfType<sHUD>();
        guy = FindObjectOfType<sCharacterInteraction>();
        inventory = FindObjectOfType<sItemManager>();
        actionPoint = new GameObject("talk").AddComponent<InteractionPoint>();
        actionPoint.transform.parent = transform.GetChild(0);
        actionPoint.transform.localPosition = Vector3.up;
        actionPoint.listener = gameObject;
        actionPoint.callback = "Talk";
        actionPoint.ignoreItems = true;
        anim = GetComponentInChildren<Animator>();
        humming = GetComponentInChildren<AudioSource>();
        // Objects revealed on completion start hidden, so they appear only when Toggle runs.
        for (int i = 0; i < toEnable.Length; i++)
        {
            toEnable[i].SetActive(false);
        }
    }

    // Update is called once per frame
    void Update()
    {
        DogLook();
        if(ConditionsMet())
        {
            if(!finished)
            {
                finished = true;
                SetFinished(true);
                Toggle();
            }
            Vector3 playerPos = guy.car.transform.position;
            if (guy.car.GuyActive)
            {
                playerPos = guy.transform.position;
            }
            // The player position is the character when on foot and the car otherwise; with the
            // default of 150, the NPC stays until that position is over 150 units away or the
            // radio is hidden.
            if(Vector3.Distance(transform.position, playerPos) > disableDistance || !hud.radio.gameObject.activeInHierarchy)
            {
                Destroy(gameObject);
            }
        }
    }

    bool ConditionsMet()
    {
        bool successTalk = hasTalked;
        // Example: with requiredItem 4, the check passes only while item 4 is in
        // inventory.inventory.
        bool successItem = (requiredItem < 0) || (inventory.inventory.Contains(requiredItem));
        bool successConditions = true;
        for (int i = 0; i < areEnabled.Length; i++)
        {
            successConditions &= areEnabled[i].activeInHierarchy;
        }
        for (int i = 0; i < areDisabled.Length; i++)
        {
            successConditions &= !areDisabled[i].activeInHierarchy;
        }

        // Only the checks whose Required flag is set are ANDed; with all three flags off, the
        // result is always true.
        bool success = true;

        if(talkRequired)
        {
            success &= successTalk;
        }
        if(itemRequired)
        {
            success &= successItem;
        }
        if(conditionsRequired)
        {
            success &= successConditions;
        }

        return success;
    }
    void Toggle()
    {
        for (int i = 0; i < toEnable.Length; i++)
        {
            toEnable[i].SetActive(true);
        }

        for (int i = 0; i < toDisable.Length; i++)
        {
            toDisable[i].SetActive(false);
        }


        // If the player never talked, the inline objects that the dialog would have enabled are
        // switched on here instead.
        if (!hasTalked)
        {
            for (int i = 0; i < inlineEnable.Length; i++)
            {
                if (inlineEnable[i])
                {
                    inlineEnable[i].SetActive(true);
                }
            }
        }
    }

    bool IsFinished()
    {
        // Any stored value other than 1, or no value at all, reads as not finished.
        return (sSaveSystem.GetInt("deliveryDog" + id, 0) == 1);
    }
    void SetFinished(bool finished)
    {
        sSaveSystem.SetInt("deliveryDog" + id, finished ? 1 : 0);
    }
    void ResetSaveData()
    {
        // Deleting the key makes IsFinished read false again.
        sSaveSystem.DeleteKey("deliveryDog" + id);
    }

    void Talk()
    {
        StopAllCoroutines();
        StartCoroutine(DoDialog());
        // The check uses dialogIndex before the coroutine advances it, so with lastRequiredDialog
        // 2 the third talk (index 2) sets hasTalked.
        if(dialogIndex >= lastRequiredDialog)
        {
            hasTalked = true;
        }
    }

    IEnumerator DoDialog()
    {
        lookingAtGuy = true;
        actionPoint.gameObject.SetActive(false);
        sCharacterController cc = guy.GetComponent<sCharacterController>();
        cc.enabled = false;
        humming.gameObject.SetActive(false);
        yield return new WaitForSeconds(1.0f);
        yield return null;
        string tag = "@doInline";
        string text = dialog[dialogIndex];
        // This runs after the one-second wait, when hasTalked from this talk is already set, so
        // the talk that completes the conditions can already play successDialog; an empty
        // successDialog keeps the normal entry.
        if ((ConditionsMet() && successDialog != ""))
        {
            text = successDialog;
        }
        // Segments split on "@doInline" play in turn, and after each one except the last, the
        // matching inlineEnable entry is activated.
        string[] lines = text.Split(tag);
        
        for(int i = 0; i < lines.Length; i++)
        {
            hud.dialog.DoDialog(lines[i], talkSound);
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
        
        // Clamped at the last entry, so further talks repeat it.
        dialogIndex = Mathf.Min(dialog.Length - 1, dialogIndex + 1);

        
        lookingAtGuy = false;
        yield return new WaitForSeconds(1.0f);
        actionPoint.gameObject.SetActive(true);
        yield return new WaitForSeconds(4.0f);

        humming.gameObject.SetActive(true);
    }

    void DogLook()
    {
        if(lookingAtGuy)
        {
            if(guy.car.GuyActive)
            {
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

        // LookAt gives the full target rotation, and the lerp moves only deltaTime * lookSpeed of
        // the way from the saved rotation.
        Quaternion lastRot = dogHead.transform.rotation;
        dogHead.transform.LookAt(lookTarget);
        dogHead.transform.rotation = Quaternion.Lerp(lastRot, dogHead.transform.rotation, Time.deltaTime * lookSpeed);
    }
}
