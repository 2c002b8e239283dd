/*
 * Rewrites the dialog of the transaction NPC on the same object. Start puts greeting and goodbye
 * into the first and last lines, and turns each "$noPay " line into "$noPay " plus goodbye.
 * InjectDialog builds a message from GetDialog and writes it to line lineIndex. It also rewrites
 * "$price" lines with pay and replaces the checkout's theft dialog. GetDialog walks two parallel
 * tables, one entry per call, to fetch and reformat lines from sNPCInformation.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class sNPCCorrupt : MonoBehaviour
{
    // Start is called before the first frame update

    sTransactionNPC transaction;
    GenericItemCheckout checkout;
    sNPCInformation info;

    void Start()
    {
        transaction = GetComponent<sTransactionNPC>();
        checkout = GetComponent<GenericItemCheckout>();
        info = FindFirstObjectByType<sNPCInformation>();

        // Needs at least one dialog line; with exactly one, both writes hit index 0 and goodbye
        // wins.
        transaction.dialog[0].text = greeting;
        transaction.dialog[transaction.dialog.Length - 1].text = goodbye;

        for (int i = 0; i < transaction.dialog.Length; i++)
        {
            if (transaction.dialog[i].text.Contains("$noPay "))
            {
                transaction.dialog[i].text = "$noPay " + goodbye;
            }
        }
    }

    void OnEnable()
    {
       
    }



    string dialog;

    void InjectDialog()
    {
        string message = ":) ?";

        message = GetDialog() + "\n" + message;
    

        dialog = message + " " + suffix;

        transaction.dialog[lineIndex].text = dialog;

        // Each line containing "$price" becomes pay followed by the "$price" token, including the
        // injected line if it contains one.
        for (int i = 0; i < transaction.dialog.Length; i++)
        {
            if (transaction.dialog[i].text.Contains("$price"))
            {
                transaction.dialog[i].text = pay + " " + "$price"; 
            }
        }


        checkout.theftDialog = new sTransactionNPC.Dialog[1];
        checkout.theftDialog[0] = new sTransactionNPC.Dialog { text = theft };

    }


    public int lineIndex;
    public string suffix;
    public string pay;
    public string theft;

    public string greeting;
    public string goodbye;

    /// <summary>
    /// Position in the two tables. It advances once per GetDialog call and goes back to 0 after the
    /// error string.
    /// </summary>
    public int currentLine;

    string GetDialog()
    {
        int[] npcList =
        {
            10, 6, 10, 5, 0, 6, 8, 0, 3, 11, 1, 3, 0, 2, 2, 10, 9, 0, 10, 0, 8, 1, 3, 5, 0, 3, 5, 11
        };


        // Parallel to npcList, with entries offset by 7. Entry 0 reads NPC 10, dialog index 19 - 7
        // = 12.
        int[] lineList =
        {
            19, 22, 8, 21, 21, 18, 19, 28, 23, 27, 22, 17, 28, 10, 21, 11, 18, 9, 8, 19, 9, 26, 23, 21, 28, 9, 21, 27
        };

        string returnString = "";

        if (currentLine < npcList.Length)
        {
            int actualNPC = npcList[currentLine];
            int actualLine = lineList[currentLine] - 7;

            returnString = LocalizationDictionary.Translate(info.npcData[actualNPC].dialog[actualLine]);

            // Sentence ends followed by a space become line breaks, and full-width 。 and ！ get a
            // break after them.
            returnString = returnString.Replace("…", "...");
            returnString = returnString.Replace("’", "'");
            returnString = returnString.Replace(". ", ".\n");
            returnString = returnString.Replace("? ", "?\n");
            returnString = returnString.Replace("! ", "!\n");
            returnString = returnString.Replace("。", "。\n");
            returnString = returnString.Replace("！", "！\n");

            if (returnString[returnString.Length - 1] == '\n') //avoid overflow
            {
                returnString = returnString.Substring(0, returnString.Length - 1);
            }

            // Renaming the token keeps InjectDialog's "$price" rewrite from matching the injected
            // line.
            returnString = returnString.Replace("$price", "$$$");


            currentLine++;
        }
        else
        {
            // Past the last entry, a fixed string is returned and the counter resets, so the next
            // call starts over.
            returnString = "SD00_error_state: [63 68 61 72 61 63 74 65 72 31 62 75 66 66 65 72 69 6e 64 65 78 32 38 0a]";

            currentLine = 0;
        }

        return returnString;
    }
}
