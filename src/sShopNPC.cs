/*
 * Runs a talk scene with a shop NPC that takes no payment. Start builds a "talk" interaction
 * point, loads the NPC's current delivery line and voice from sNPCInformation, and starts
 * DoDialog, which waits until ButtonPressed sets dialogStarted. DoDialog shows the line and
 * animates the NPC while it is written, then loads the sign-off and restarts itself, so later
 * talks repeat the sign-off. shopKeeperPresent is updated each frame from the player's distance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/*This script runs a 1st person dialog scene when the player gets close to it.
 * It will start when the player presses a trigger button */
public class sShopNPC : MonoBehaviour
{
    public GameObject camTarget;
    private sCharacterInteraction guy;
    private sCarController car;
    private sHUD hud;

    private Animator anim;
    private AudioSource source;
    public AudioClip talkSound;
    public int npcDataIndex;

    [Header("Dialog")]
    [TextArea(2, 10)]
    public string dialog;

    private bool dialogStarted = false;

    private InteractionPoint actionPoint;


    /// <summary>
    /// Static, so it is shared by every instance; true while the player is within 20 units, and
    /// reset when this object is destroyed.
    /// </summary>
    public static bool shopKeeperPresent = false;


    // Start is called before the first frame update
    void Start()
    {
        //Get Player Controllers
        guy = FindFirstObjectByType<sCharacterInteraction>();
        car = FindFirstObjectByType<sCarController>();
        hud = FindFirstObjectByType<sHUD>();
        
        anim = GetComponent<Animator>();
        source = GetComponent<AudioSource>();

        StartCoroutine(DoDialog());

        actionPoint = new GameObject("talk").AddComponent<InteractionPoint>();
        actionPoint.transform.parent = transform;
        actionPoint.transform.position = transform.position + Vector3.up * 0.5f;
        actionPoint.callback = "ButtonPressed";
        actionPoint.listener = gameObject;


        sNPCInformation information = FindFirstObjectByType<sNPCInformation>();

        // GetLineDelivery adds the greeting and flags the NPC so StepLines will move its line on.
        dialog = information.GetLineDelivery(npcDataIndex);
        talkSound = information.GetVoice(npcDataIndex);
    }

    private void OnDestroy()
    {
        shopKeeperPresent = false;
    }
    private void Update()
    {
        if (Vector3.Distance(guy.transform.position, transform.position) < 20)
            shopKeeperPresent = true;
        else
            shopKeeperPresent = false;

        // The ray turns red when something is within 2 units above the head, the space the sphere
        // cast in DoDialog checks.
        if(Physics.Raycast(transform.position + Vector3.up, Vector3.up, 2))
            Debug.DrawRay(transform.position + Vector3.up, Vector3.up, Color.red);
        else
            Debug.DrawRay(transform.position + Vector3.up, Vector3.up);
    }

    void DrawMarkers()
    {
        // No marker shows during a talk or while the talk point is hidden; otherwise one shows
        // when the car is more than 2 and less than 40 units away.
        if (dialogStarted || !actionPoint.gameObject.activeSelf)
            return;

        Vector3 carPos = car.transform.position; 
        Vector3 guyPos = guy.transform.position;

        if (car.GuyActive)
        {
            guyPos = guy.transform.position;
        }

        
        float carDist = Vector3.Distance(transform.position, car.transform.position);

        //shop markers
        if (carDist > 2 && carDist < 40)
        {
            hud.DrawWorldPointMarker(transform.position + Vector3.up * 2);
        }
        
    }

    //SHOPPING RELATED CODE BEGINS HERE*******************************************************************************SHOPPING RELATED CODE BEGINS HERE
    //SHOPPING RELATED CODE BEGINS HERE*******************************************************************************SHOPPING RELATED CODE BEGINS HERE
    //SHOPPING RELATED CODE BEGINS HERE*******************************************************************************SHOPPING RELATED CODE BEGINS HERE

    IEnumerator DoDialog()
    {
        yield return new WaitUntil(() => dialogStarted);


        yield return null;

        // On a hit within 2 units above the head, the NPC only says "Do you mind?" and its talk
        // point stays hidden afterwards.
        bool hasHit = Physics.SphereCast(transform.position + Vector3.up, 0.5f, Vector3.up, out RaycastHit hit, 2);

        if (hasHit)
        {
            dialog = LocalizationDictionary.Translate("Do you mind?");
        }

        hud.dialog.DoDialog(dialog, talkSound);

        sCharacterController cc = guy.GetComponent<sCharacterController>();
        // Calls MoveTo with a point 1.5 units in front of the NPC and turns the player to face
        // directly away from it.
        cc.MoveTo(transform.position + transform.forward * 1.5f);

        cc.transform.LookAt(cc.transform.position + (cc.transform.position - transform.position));

        cc.enabled = false;
        anim.SetBool("Talking", true);

        while(hud.dialog.dialogStarted)
        {
            anim.SetBool("Talking", !hud.dialog.lineComplete);

            yield return null;
        }

        anim.SetBool("Talking", false);

        cc.enabled = true;
        camTarget.SetActive(false);

        sNPCInformation information = FindFirstObjectByType<sNPCInformation>();

        // From now on this NPC says its sign-off instead of the delivery line.
        dialog = information.GetSignOff(npcDataIndex);
        dialogStarted = false;

        yield return new WaitForSeconds(1);

        if(!hasHit)
            actionPoint.gameObject.SetActive(true);

        // A fresh coroutine waits for the next ButtonPressed; the one-second wait above keeps the
        // talk point hidden briefly.
        StartCoroutine(DoDialog());
    }

    void SpeakWords(string s)
    {
        // One word sound per lowercase vowel plus one, each starting one clip length after the
        // last: "hello" plays three sounds.
        int words = CountVowels(s) + 1;

        for (int i = 0; i < words; i++)
        {
            Invoke("PlayWordSFX", i * talkSound.length);
        }

    }

    void PlayWordSFX()
    {
        source.pitch = Random.Range(0.8f, 1.2f);
        source.PlayOneShot(talkSound);
    }

    int CountVowels(string t)
    {
        // Only lowercase a, e, i, o and u count, so "Apple" gives 1.
        List<char> c = new char[] { 'a', 'e', 'i', 'o', 'u' }.ToList();
        int vowels = 0;

        for (int i = 0; i < t.Length; i++)
        {
            if (c.Contains(t[i]))
            {
                vowels++;
            }
        }

        return vowels;
    }
 

    //SHOPPING RELATED CODE ENDS HERE*********************************************************************************SHOPPING RELATED CODE ENDS HERE
    //SHOPPING RELATED CODE ENDS HERE*********************************************************************************SHOPPING RELATED CODE ENDS HERE
    //SHOPPING RELATED CODE ENDS HERE*********************************************************************************SHOPPING RELATED CODE ENDS HERE

    public void ButtonPressed()
    {
        dialogStarted = true;
        // The point stays hidden until DoDialog shows it again, so the talk cannot be restarted
        // while it runs.
        actionPoint.gameObject.SetActive(false);
    }

}
