/*
 * Runs a priced conversation. Awake builds a "talk" and a "buy" interaction point, and both lead
 * to ButtonPressed, which starts DoDialog. DoDialog sends UpdatePrice, rewrites marker lines with
 * TranslateDialog and sends InjectDialog, so sibling components can set the price and text before
 * the lines are read. It then plays each line, hiding or filling it by its $noPay, $cantPay,
 * $partial or $price marker, and ends by sending MakePayment with the amount or PutItemsAway.
 * DoAltDialog plays a given set of lines without any of this logic.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/*This script runs a 1st person dialog scene when the player gets close to it.
 * It uses an array of strings as its dialog and will start when the player presses a trigger button */
public class sTransactionNPC : MonoBehaviour
{
    public bool skipInfo = false;

    private sCharacterInteraction guy;
    private sHUD hud;
    private sItemManager itemManager;
    private sDayNightCycle sky;

    private Animator anim;
    private AudioSource source;
    public AudioClip talkSound;
    public float price;
    public string callback;
    /// <summary>
    /// When true, a player short of money pays what they have if it is above zero. No cash is taken
    /// during the lines, so payment is left to a MakePayment receiver.
    /// </summary>
    public bool partialPayments;

    [Header("Dialog")]
    public Dialog[] dialog;

    public bool dialogStarted = false;

    public InteractionPoint actionPoint;
    public InteractionPoint itemActionPoint;

    public string talkLabel = "talk";
    sNPCInformation info;

    // Start is called before the first frame update
    void Awake()
    {
        //Get Player Controllers
        guy = FindFirstObjectByType<sCharacterInteraction>();
        hud = FindFirstObjectByType<sHUD>();
        itemManager = FindFirstObjectByType<sItemManager>();
        sky = FindFirstObjectByType<sDayNightCycle>();

        anim = GetComponent<Animator>();
        source = GetComponent<AudioSource>();

        actionPoint = new GameObject(talkLabel).AddComponent<InteractionPoint>();
        actionPoint.transform.parent = transform;
        actionPoint.transform.position = transform.position + Vector3.up * 0.5f + Vector3.forward * 0.5f;
        actionPoint.callback = "ButtonPressed";
        actionPoint.listener = gameObject;

        itemActionPoint = new GameObject("buy").AddComponent<InteractionPoint>();
        itemActionPoint.transform.parent = transform;
        // Shares the talk point's position but accepts item interaction value -1 and calls
        // ButtonPressedWithItem.
        itemActionPoint.transform.position = transform.position + Vector3.up * 0.5f + Vector3.forward * 0.5f;
        itemActionPoint.validItemInteractions = new List<int>() { -1 };
        itemActionPoint.callback = "ButtonPressedWithItem";
        itemActionPoint.listener = gameObject;

        info = FindFirstObjectByType<sNPCInformation>();
    }

    // Update is called once per frame
    void Update()
    {
        if(EndingManager.instance.currentEnding == EndingManager.Ending.shutdown)
        {
            // In the shutdown ending the InteractionPoint components are destroyed, not their
            // objects, and the temperature call below is skipped.
            if(actionPoint)
                Destroy(actionPoint);

            if (itemActionPoint)
                Destroy(itemActionPoint);

            return;

        }

        sky.SetTemperatureBuff(2);
    }

    public IEnumerator DoAltDialog(Dialog[] dialog)
    {

        sCharacterController cc = guy.GetComponent<sCharacterController>();

        cc.enabled = false;
        actionPoint.gameObject.SetActive(false);
        anim.SetBool("Talking", true);

        // skipInfo keeps the clip set in the Inspector instead of asking sNPCInformation.
        if (!skipInfo)
            talkSound = info.GetVoice(GetComponent<sNPCAppearence>().npcIndex);

        for (int i = 0; i < dialog.Length; i++)
        {
            string s = dialog[i].text;

            hud.dialog.DoDialog(s, talkSound);

            while (hud.dialog.dialogStarted)
            {
                anim.SetBool("Talking", !hud.dialog.lineComplete);
                yield return null;
            }
        }


        cc.enabled = true;
        actionPoint.gameObject.SetActive(true);
        // Ends the same way as DoDialog but sends no payment or put-away message.
        dialogStarted = false;
    }

    //SHOPPING RELATED CODE BEGINS HERE*******************************************************************************SHOPPING RELATED CODE BEGINS HERE
    //SHOPPING RELATED CODE BEGINS HERE*******************************************************************************SHOPPING RELATED CODE BEGINS HERE
    //SHOPPING RELATED CODE BEGINS HERE*******************************************************************************SHOPPING RELATED CODE BEGINS HERE

    IEnumerator DoDialog()
    {
        yield return null;

        sCharacterController cc = guy.GetComponent<sCharacterController>();

        cc.enabled = false;
        actionPoint.gameObject.SetActive(false);
        

        bool canPay = true;

        // The price set by an UpdatePrice receiver is read below, so this must come before
        // currentCost is taken.
        SendMessage("UpdatePrice", this, SendMessageOptions.DontRequireReceiver);

        TranslateDialog();

        SendMessage("InjectDialog", SendMessageOptions.DontRequireReceiver);

        if (!skipInfo)
            talkSound = info.GetVoice(GetComponent<sNPCAppearence>().npcIndex);

        // For example, a price of 30 with 20 money and partialPayments gives canPay true and a
        // payment of 20; without partialPayments canPay is false and the $cantPay line shows.
        float currentCost = price;
        float payment = currentCost;
        if (currentCost > hud.money)
        {
            canPay = partialPayments && hud.money > 0;
            payment = hud.money;
        }

        for(int i = 0; i < dialog.Length; i++)
        {
            string s = dialog[i].text;
            bool noPay = false;

            // $noPay lines show only for a price of zero or less. Showing one ends the talk with
            // canPay false, so PutItemsAway is sent instead of MakePayment.
            if (currentCost > 0 && s.Contains("$noPay "))
            {
                continue;
            }

            if (s.Contains("$noPay "))
                noPay = true;

            if (canPay && s.Contains("$cantPay "))
            {
                continue;
            }
            // $partial lines show only when a payment below the cost is allowed, and the marker
            // becomes the amount paid.
            if (!(canPay && currentCost != payment) && s.Contains("$partial"))
            {
                continue;
            }

            s = s.Replace("$itemDescription", "");
            s = s.Replace("$cantPay ", "");
            s = s.Replace("$noPay ", "");
            s = s.Replace("$partial", ToMoney(payment));

            bool payNow = false;
            // Without partial payments, the cash is taken one second after the $price line starts,
            // and only if the player can pay.
            if (s.Contains("$price"))
            {
                s = s.Replace("$price", ToMoney(currentCost));

                if (!partialPayments)
                {
                    payNow = true;
                }

            }

            yield return null;

            // An emptied line is not shown, but a $noPay on it still ends the talk below.
            if(s != "")
            {
                s = s.Replace(". ", ".\n");
                s = s.Replace("? ", "?\n");
                s = s.Replace("! ", "!\n");

                hud.dialog.DoDialog(s, talkSound);

                if (payNow)
                {
                    yield return new WaitForSeconds(1);

                    if(canPay)
                        hud.CashPay(payment, transform.position + Vector3.up);
                }

                while (hud.dialog.dialogStarted)
                {
                    anim.SetBool("Talking", !hud.dialog.lineComplete);
                    yield return null;
                }
            }


            if (noPay)
            {
                canPay = false;
                break;
            }
        }

        cc.enabled = true;
        actionPoint.gameObject.SetActive(true);
        dialogStarted = false; 

        if (canPay)
        {
            // Sent after the talk point is shown again and dialogStarted is cleared, so a receiver
            // can hide the point or start more dialog.
            SendMessage("MakePayment", payment, SendMessageOptions.DontRequireReceiver);
        }
            
        
        if (!canPay)
            SendMessage("PutItemsAway", SendMessageOptions.DontRequireReceiver);
    }

    void TranslateDialog()
    {
        for(int i = 0; i < dialog.Length; i++)
        {
            string s = dialog[i].text;

            // Each marker line is replaced by a translated fixed sentence that keeps its marker,
            // so its own wording is dropped; $noPay lines change only if they contain "tank".
            if (s.Contains("$noPay") && s.Contains("tank"))
                dialog[i].text = "$noPay " + LocalizationDictionary.Translate("Your tank is already full.");

            if (s.Contains("$price"))
                dialog[i].text = LocalizationDictionary.Translate("That will cost [price]").Replace("[price]", "$price");

            if(s.Contains("$cantPay"))
                dialog[i].text = "$cantPay " + LocalizationDictionary.Translate("Sorry, you don't have enough funds.");

            if (s.Contains("$partial"))
            {
                s = LocalizationDictionary.Translate("You don't have enough funds. Your tank will be partially filled for [partial price]");

                dialog[i].text = s.Replace("[partial price]", "$partial");
            }
                
        }
    }

    string ToMoney(float n)
    {
        // Rounds to the cent, and always pads to two decimals: 12.5 gives "$12.50" and 4 gives
        // "$4.00".
        float dollars = Mathf.RoundToInt(n * 100) / 100;
        // Abs keeps a minus sign out of the cents part.
        int cents = Mathf.Abs(Mathf.RoundToInt(n * 100) % 100);

        string centsText = cents.ToString();
        if (centsText.Length < 2)
            centsText = "0" + centsText;

        return "$" + dollars.ToString() + "." + centsText;
    }

    void SpeakWords(string s)
    {
        // One word sound per lowercase vowel plus one, each one clip length apart.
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
        List<char> c = new char[] { 'a', 'e', 'i', 'o', 'u' }.ToList();
        int vowels = 0;

        for(int i = 0; i < t.Length; i++)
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

        StartCoroutine(DoDialog());
    }

    public void ButtonPressedWithItem(int index)
    {
        // The item index is not used; the "buy" point starts the same conversation as "talk".
        ButtonPressed();
    }

    [System.Serializable]
    public class Dialog
    {
        [TextArea(2, 10)]
        public string text;

        public float duration;
    }
}
