/*
 * Turns cones in the world into selectable nodes that can be linked into chains. Until
 * ButtonPressed has run, Update and ConeDisplay do nothing: ButtonPressed builds the two
 * interaction points and supplies the inventory. The static activeCone holds the one selection
 * shared by all cones. InteractedWith moves that selection and calls LinkCones, which records each
 * link in both cones' connections lists.
 */
using System.Collections.Generic;
using UnityEngine;

public class sCone : MonoBehaviour
{
    public static sCone activeCone;
    private InteractionPoint actionPoint;
    private InteractionPoint pickupPoint;
    private const int WRENCH = 19;
    private const int CONE = 18;
    private const int RADIO = 17;
    private sItemManager inventory;
    private sHUD hud;
    private sCameraController cam;
    private Vector3 floatingPosition;
    private bool rbRemoved;
    public List<sCone> connections;
    private void Start()
    {
        hud = FindFirstObjectByType<sHUD>();
        cam = FindFirstObjectByType<sCameraController>();
    }

    private void Update()
    {
        if (!inventory) return;

        floatingPosition = Vector3.Lerp(floatingPosition, transform.position, Time.deltaTime * 4);

        // Once the smoothed follower is within 0.001 of the cone, meaning the cone has stayed
        // still long enough, its Rigidbody and ItemID are removed, and rbRemoved makes this happen
        // only once.
        if (!rbRemoved && Vector3.Distance(floatingPosition, transform.position) < 0.001f) RemoveRB();

        // The label and link dots are drawn only within 20 units of the camera; the settling check
        // above still runs at any distance.
        if (Vector3.Distance(cam.transform.position, transform.position) > 20) return;

        if (activeCone == this)
        {
            hud.DrawWorldPointLabel(transform.position, "active");
        }

        for (int i = 0; i < connections.Count; i++)
        {
            if (connections[i] == null) continue;

            Vector3 currentPosition = transform.position;
            Vector3 destination = connections[i].transform.position;
            Vector3 direction = (destination - currentPosition).normalized;

            // Dots are spaced 2 units apart and their start offset cycles with Time.time % 2, so
            // they crawl toward the linked cone, and dots within 1 unit of either end are skipped.
            // Example: at distance 7 with offset 0.5, r = 0.5 is skipped, 2.5 and 4.5 are drawn,
            // and 6.5 fails r < 6.
            for (float r = Time.time % 2; r < Vector3.Distance(currentPosition, destination) - 1; r += 2)
            {
                if (r > 1) hud.DrawWorldPointMarker(currentPosition + direction * r);
            }
        }
    }

    /// <summary>
    /// Sets the labels of the interaction points. With empty hands the pickup point is named;
    /// otherwise the action point is named after what the held item would do, matching
    /// InteractedWith.
    /// </summary>
    void ConeDisplay()
    {
        if (!inventory) return;

        if (!inventory.holdingItem)
        {
            pickupPoint.name = "remove";
            return;
        }
        if (inventory.heldItemIndex == RADIO)
        {
            actionPoint.name = " " + HandheldRadio.channel.ToString();
        }
        if (inventory.heldItemIndex == CONE)
        {
            if (activeCone == this) actionPoint.name = "cancel";
            else actionPoint.name = "set";
            if (activeCone == null) actionPoint.name = "set";
        }
        if (inventory.heldItemIndex == WRENCH)
        {
            if (activeCone == this) actionPoint.name = "cancel";
            else actionPoint.name = "link";
            if (activeCone == null) actionPoint.name = "set";
        }
    }

    /// <summary>
    /// With the wrench, the first cone tapped becomes selected, tapping another links the two and
    /// moves the selection on so that taps build a chain, and tapping the selected cone clears it.
    /// The cone item only toggles the selection. Radio channel 0 makes a race from the chain
    /// starting here.
    /// </summary>
    void InteractedWith(int itemIndex)
    {
        if (itemIndex == WRENCH)
        {
            if (activeCone == null) activeCone = this;
            else if (activeCone != this)
            {
                LinkCones(activeCone, this);
                activeCone = this;
            }
            else activeCone = null;
        }
        if (itemIndex == CONE)
        {
            if (activeCone == null) activeCone = this;
            else if (activeCone == this) activeCone = null;
            else activeCone = this;
        }
        if (itemIndex == RADIO)
        {
            int c = HandheldRadio.channel;
            if (c == 0)
            {
                gameObject.AddComponent<sRallyMaker>();
            }
            else if (c == 1)
            {
                gameObject.AddComponent<sEasyCameraPlacer>();
            }
        }
    }
    /// <summary>
    /// Each neighbour drops this cone before this cone clears its own list, so no link to the
    /// destroyed cone is left behind.
    /// </summary>
    void Pickup()
    {
        for (int i = 0; i < connections.Count; i++)
        {
            connections[i].connections.Remove(this);
        }
        connections.Clear();
        inventory.EquipItem(CONE);
        Destroy(gameObject);
    }
    void RemoveRB()
    {
        Rigidbody rb = GetComponent<Rigidbody>();

        if (rb)
        {
            Destroy(rb);
        }
        rbRemoved = true;
        ItemID id = GetComponent<ItemID>();
        if (id)
        {
            Destroy(id);
        }
    }
    void ButtonPressed(sItemManager inventory)
    {
        MakeInteractionPoints();
        // A cone set up while another is selected is linked to it at once; the selection is left
        // where it was.
        if (activeCone != null) LinkCones(activeCone, this);
        this.inventory = inventory;
    }
    void MakeInteractionPoints()
    {
        actionPoint = new GameObject("").AddComponent<InteractionPoint>();
        actionPoint.transform.parent = transform;
        actionPoint.transform.position = transform.position + Vector3.up;
        actionPoint.callback = "InteractedWith";
        actionPoint.listener = gameObject;
        actionPoint.validItemInteractions = new List<int>
        {
            WRENCH, CONE,RADIO
        };
        actionPoint.displayUpdateCallback = "ConeDisplay";

        pickupPoint = new GameObject("").AddComponent<InteractionPoint>();
        pickupPoint.transform.parent = transform;
        pickupPoint.transform.position = transform.position + Vector3.up;
        pickupPoint.callback = "Pickup";
        pickupPoint.listener = gameObject;
        pickupPoint.displayUpdateCallback = "ConeDisplay";
    }
    void LinkCones(sCone a, sCone b)
    {
        if (a == b) return;

        if (!a.connections.Contains(b))
        {
            a.connections.Add(b);
        }
        if (!b.connections.Contains(a))
        {
            b.connections.Add(a);
        }

    }
}
