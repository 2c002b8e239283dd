/*
 * Holds each delivery NPC's greeting, sign-off and lines, read from the dialog asset, and tracks
 * the line each NPC is on under save keys made from "deliveryNPC" plus the NPC name. Awake fills
 * the text; Start loads saved progress and, one frame later, clamps it for the current ending.
 * GetLine flags an NPC, and the next StepLines call moves every flagged NPC on by one line. An NPC
 * on an ending line counts as dead, which changes its greeting, sign-off and voice.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class sNPCInformation : MonoBehaviour
{
    public TextAsset dialogAsset;
    string[][] dialogData;
    [System.Serializable]
    public class NPC
    {
        public string name;
        public Texture texture;
        public AudioClip voice;
        public List<string> dialog;
        [HideInInspector]
        public string greeting;
        [HideInInspector]
        public string signOff;
        public bool stepDialog;

        public int dialogLine;

    }
    [Header("NPC Data")]
    public List<NPC> npcData;
    public int endingLineIndex = 9;
    public int endingLineIndexStop = 11;

    public AudioClip normalVoice;
    public AudioClip brokenVoice;

    sDialog dialog;


    private void Awake()
    {
        dialogData = sSpreadsheet.GetData(dialogAsset);
        AssignDialog();
    }

    private IEnumerator Start()
    {
        for(int i = 0; i < npcData.Count; i++)
        {
            NPC npc = npcData[i];

            // Keys use the NPC name, so each NPC needs a unique name to keep separate progress.
            npc.dialogLine = sSaveSystem.GetInt("deliveryNPC" + npc.name);
            npc.stepDialog = sSaveSystem.GetBool("deliveryNPC" + npc.name + "_stepDialog");
        }

        yield return null;

        for(int i = 0; i < npcData.Count; i++)
        {
            NPC npc = npcData[i];

            // Outside the restore ending a saved line of 12 is capped to 11; in it a saved 10
            // becomes 13, skipping the ending lines.
            if(EndingManager.instance.currentEnding != EndingManager.Ending.restore)
            {
                if (npc.dialogLine >= endingLineIndexStop)
                    npc.dialogLine = endingLineIndexStop;
            }
            else
            {
                if (npc.dialogLine <= endingLineIndexStop && npc.dialogLine >= endingLineIndex)
                    npc.dialogLine = endingLineIndexStop + 2;
            }
        }

        dialog = FindFirstObjectByType<sDialog>();

        if (EndingManager.instance.currentEnding == EndingManager.Ending.restore)
            RestoreDialogIndex();
    }

    private void Update()
    {
        
    }

    public bool IsDead(int index)
    {
        return npcData[index].dialogLine > endingLineIndex && npcData[index].dialogLine <= endingLineIndexStop;
    }

    public string GetGreeting(int index)
    {
        string s = LocalizationDictionary.Translate(npcData[index].greeting);

        if (IsDead(index))
            s = "...";

        return s;
    }

    public string GetSignOff(int index)
    {
        string s = LocalizationDictionary.Translate(npcData[index].signOff);

        if(IsDead(index))
            s = LocalizationDictionary.Translate("Have an Easy Day");

        return s;
    }

    public void StepLines()
    {
        for(int i = 0; i < npcData.Count; i++)
        {
            // Only NPCs whose line was fetched since the last call move on; every flag is then
            // cleared in memory and in the save.
            if (npcData[i].stepDialog)
            {
                StepLine(i);
            }

            npcData[i].stepDialog = false;

            sSaveSystem.SetBool("deliveryNPC" + npcData[i].name + "_stepDialog", false);
        }
    }

    public void UndoLine(int index)
    {
        NPC npc = npcData[index];
        npc.dialogLine--;

        sSaveSystem.SetInt("deliveryNPC" + npc.name, npc.dialogLine);
    }

    public void StepLine(int index)
    {
        NPC npc = npcData[index];

        npc.dialogLine++;

        // Clamps to the last line first, then applies the ending rules: with 15 lines, 14 stays
        // 14; outside restore, 11 stays 11; in restore, stepping from 8 to 9 lands on 13.
        if(npc.dialogLine >= npc.dialog.Count - 1)
        {
            npc.dialogLine = npc.dialog.Count-1;
        }
        if (EndingManager.instance.currentEnding != EndingManager.Ending.restore)
        {
            if (npc.dialogLine >= endingLineIndexStop)
                npc.dialogLine = endingLineIndexStop;
        }
        else
        {
            if (npc.dialogLine <= endingLineIndexStop && npc.dialogLine >= endingLineIndex)
                npc.dialogLine = endingLineIndexStop + 2;
        }

        sSaveSystem.SetInt("deliveryNPC" + npc.name, npc.dialogLine);
    }

    public string GetLine(int index, bool hasGreeting)
    {
        NPC npc = npcData[index];
        string s = LocalizationDictionary.Translate(npc.dialog[npc.dialogLine]);

        if(hasGreeting)
            s = GetGreeting(index) + "\n" + s;


        // For example, "Hi. How are you? " becomes "Hi.\nHow are you?\n", and the trailing newline
        // is then cut.
        s = s.Replace("…", "...");
        s = s.Replace("’", "'");
        s = s.Replace(". ", ".\n");
        s = s.Replace("? ", "?\n");
        s = s.Replace("! ", "!\n");
        s = s.Replace("。", "。\n");
        s = s.Replace("！", "！\n");

        if (s.EndsWith('\n'))
            s = s.Substring(0, s.Length - 1);

        Debug.Log(s);

        // Fetching a line is what marks it as heard, so the next StepLines moves this NPC on.
        npc.stepDialog = true;
        sSaveSystem.SetBool("deliveryNPC" + npc.name + "_stepDialog", true);

        return s;
    }

    public string GetLineDelivery(int index)
    {
        return GetLine(index, true);
    }

    public AudioClip GetVoice(int index)
    {
        if (IsDead(index))
        {
            npcData[index].voice = brokenVoice;

            dialog.vowelsOnly = false;
        }
        else
        {
            npcData[index].voice = normalVoice;
        }

        return npcData[index].voice;
    }

    public void ResetSaveData()
    {
        for(int i = 0; i < npcData.Count; i++)
        {
            sSaveSystem.DeleteKey("deliveryNPC" + npcData[i].name);
        }
    }

    public void BackupDialogIndex()
    {
        for (int i = 0; i < npcData.Count; i++)
        {
            sSaveSystem.SetInt("deliveryNPC" + npcData[i].name + "_restore", npcData[i].dialogLine);
            // Only the saved value becomes 0; the in-memory line is left as is.
            sSaveSystem.SetInt("deliveryNPC" + npcData[i].name, 0);
        }
    }

    public void ResetDialogIndex()
    {
        for (int i = 0; i < npcData.Count; i++)
        {
            sSaveSystem.SetInt("deliveryNPC" + npcData[i].name, 0);
        }
    }

    public void RestoreDialogIndex()
    {
        for (int i = 0; i < npcData.Count; i++)
        {
            // Falls back to the current line when there is no backup, and a backup is applied only
            // when it is not behind the current line; the backup key is removed either way.
            int restore = sSaveSystem.GetInt("deliveryNPC" + npcData[i].name + "_restore", npcData[i].dialogLine);

            if(restore >= npcData[i].dialogLine)
            {
                npcData[i].dialogLine = restore;

                // Ending lines jump to endingLineIndexStop + 2, as in Start and StepLine.
                if (npcData[i].dialogLine <= endingLineIndexStop && npcData[i].dialogLine >= endingLineIndex)
                    npcData[i].dialogLine = endingLineIndexStop + 2;


                sSaveSystem.SetInt("deliveryNPC" + npcData[i].name, npcData[i].dialogLine);
            }

            sSaveSystem.DeleteKey("deliveryNPC" + npcData[i].name + "_restore");
        }
    }

    void AssignDialog()
    {
        for (int i = 0; i < npcData.Count; i++)
        {
            NPC npc = npcData[i];

            // Column 0 is not read. NPC i uses column i + 1, with row 3 as the greeting, row 4 as
            // the sign-off and rows 5 onward as its lines, in order.
            int column = i + 1;

            npc.greeting = dialogData[3][column];
            npc.signOff = dialogData[4][column];

            for(int j = 5; j < dialogData.Length; j++)
            {
                // The probe read logs the row and column of a cell that cannot be read.
                try
                {
                    string s = dialogData[j][column];
                }
                catch(System.Exception e)
                {
                    Debug.LogError("[" + j + " - " + column + "]_error:" + e);
                }

                string line = dialogData[j][column];
                npc.dialog.Add(line);
            }
        }
        
    }
}
