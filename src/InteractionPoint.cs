/*
 * Forwards a player interaction to the listener object by SendMessage, naming the method by string
 * and optionally passing the held item's number.
 */
using System.Collections.Generic;
using UnityEngine;

public class InteractionPoint : MonoBehaviour
{
    public GameObject listener;
    public string callback;
    public string displayUpdateCallback;
    public bool ignoreItems = false;
    /// <summary>
    /// While an item is held, that item must be in this list unless ignoreItems is set; with empty
    /// hands, a non-empty list hides this point.
    /// </summary>
    public List<int> validItemInteractions = null;
    public Rect icon;
    public bool useIcon = false;

    public void DoAction()
    {
        listener.SendMessage(callback);
    }

    public void DoAction(int itemInteraction)
    {
        listener.SendMessage(callback, itemInteraction);
    }

    public void UpdateDisplay()
    {
        if(!string.IsNullOrEmpty(displayUpdateCallback))
        {
            listener.SendMessage(displayUpdateCallback);
        }
    }
}
