/*
 * Queues dialog when the activator comes within triggerDistance of a trigger point, with each
 * trigger firing once, and plays the queue one entry at a time whenever the shared sDialog is
 * idle. While an entry is playing or more are queued, forceItem stays set, which marks the
 * inventory item busy and makes sure forcedItem is the one held.
 */
using System.Collections.Generic;
using UnityEngine;

public class ScriptedDialog : MonoBehaviour
{
    public Transform activator;
    public float triggerDistance;
    public AudioClip voice;

    [System.Serializable]
    public class DialogTrigger
    {
        public Transform trigger;
        [TextArea(2,10)]
        public string dialog;
        [HideInInspector]
        public bool hasTriggered;
    }

    public AudioClip startDialogSound;

    public int forcedItem;

    public bool dialogStarted;

    public List<DialogTrigger> triggers;

    public List<string> dialogQueue;

    private bool forceItem;

    private sItemManager inventory;

    private sDialog dialog;
    // Start is called before the first frame update
    void Start()
    {
        dialogQueue = new List<string>();
        dialog = FindObjectOfType<sDialog>();
        inventory = FindObjectOfType<sItemManager>();
    }

    // Update is called once per frame
    void Update()
    {
        for(int i = 0; i < triggers.Count; i++)
        {
            CheckTrigger(triggers[i]);
        }

        // Starts the next entry only when the previous one has finished; the text is translated
        // line by line before display.
        if(dialogQueue.Count > 0 && !dialog.dialogStarted)
        {
            string text = dialogQueue[0];

            dialogQueue.RemoveAt(0);

            string[] split = text.Split("\n");
            for (int i = 0; i < split.Length; i++)
            {
                split[i] = LocalizationDictionary.Translate(split[i]);
            }
            text = string.Join("\n", split);

            dialog.vowelsOnly = false;
            dialog.DoDialog(text, voice);

            if (inventory && inventory.holdingItem)
            {
                inventory.heldItem.SendMessage("PlaySound");
            }
            // forceItem clears only once the queue is empty and the dialog has ended, so it stays
            // set across the gaps between queued entries.
            forceItem = true;
        }
        else if (dialogQueue.Count == 0 && !dialog.dialogStarted)
        {
            forceItem = false;
        }

        if (!inventory)
        {
            return;
        }

        // Called every frame, so the busy state follows forceItem as soon as it changes.
        inventory.SetItemBusy(forceItem);

        if (forceItem)
        {
            if(!inventory.heldItem)
            {
                inventory.EquipFromInventory(forcedItem);
            }
            else if(inventory.heldItemIndex != forcedItem)
            {
                // A different held item is put away before forcedItem is equipped.
                inventory.PutAway();
                inventory.EquipFromInventory(forcedItem);
            }
        }
    }

    void CheckTrigger(DialogTrigger t)
    {
        if (t.hasTriggered) return;

        // The comparison is strict, so standing exactly at triggerDistance does not fire.
        if(Vector3.Distance(t.trigger.position, activator.position) < triggerDistance)
        {
            t.hasTriggered = true;
            dialogQueue.Add(t.dialog);
        }
    }
}
