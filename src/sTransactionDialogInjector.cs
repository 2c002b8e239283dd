/*
 * Fills a transaction NPC's lines from sNPCInformation. Start sets the greeting, sign-off and
 * $noPay lines, and InjectDialog, sent by sTransactionNPC before each talk, writes the NPC's
 * current line plus suffix at lineIndex.
 */
using System.Linq;
using UnityEngine;

public class sTransactionDialogInjector : MonoBehaviour
{
    sNPCAppearence appearence;
    sTransactionNPC transaction;
    sNPCInformation info;

    string dialog;

    public int lineIndex;
    public string suffix;

    // Start is called before the first frame update
    void Start()
    {
        appearence = GetComponent<sNPCAppearence>();
        transaction = GetComponent<sTransactionNPC>();

        info = FindObjectOfType<sNPCInformation>();

        transaction.dialog[0].text = info.GetGreeting(appearence.npcIndex);
        transaction.dialog[transaction.dialog.Length - 1].text = info.GetSignOff(appearence.npcIndex);

        for(int i = 0; i < transaction.dialog.Length; i++)
        {
            // The marker is put back at the front so sTransactionNPC still treats the line as
            // $noPay.
            if (transaction.dialog[i].text.Contains("$noPay "))
                transaction.dialog[i].text = "$noPay " + info.GetSignOff(appearence.npcIndex);
        }
    }

    private void OnEnable()
    {
    }

    void InjectDialog()
    {
        dialog = info.GetLine(appearence.npcIndex, false) + " " + suffix;

        transaction.dialog[lineIndex].text = dialog;
        
    }
}
