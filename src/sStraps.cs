/*
 * Lets the player tape down cargo parented under payloadPivot and draws a strap outline around it
 * with a LineRenderer. Start registers an interaction that accepts tape items. AddTape calls
 * Strap, which outlines the payload, locks its package-gravity components and records the taped
 * state in InterSceneData. Update watches the pivot and, when the cargo leaves, hides the strap
 * and clears the flag; CheckForWasTaped restores a recorded strap shortly after start.
 */
using System.Collections.Generic;
using UnityEngine;

public class sStraps : MonoBehaviour
{
    public Transform payloadPivot;
    public GameObject payload;
    public Transform[] nodes;
    public Transform[] teathers;

    public LineRenderer line;

    public AudioClip taped;
    public AudioClip removedTape;
    AudioSource source;

    void Start()
    {
        // Line points are given in this object's local space, matching the conversion GiftWrap
        // does.
        line.useWorldSpace = false;
        InteractionPoint interaction = gameObject.AddComponent<InteractionPoint>();
        interaction.listener = gameObject;
        // The interaction receives its callbacks as method names, so these strings must match
        // AddTape and UpdateLabel.
        interaction.callback = "AddTape";
        interaction.displayUpdateCallback = "UpdateLabel";
        interaction.validItemInteractions = new List<int>{(int)sItemManager.ItemTypes.Tape};

        source = GetComponent<AudioSource>();

        Invoke("CheckForWasTaped", 0.1f);
    }

    void CheckForWasTaped()
    {
        // Without an InterSceneData instance there is no stored state to restore.
        if(InterSceneData.instance == null){
            return;
        }


        if(InterSceneData.GetBool("WasTaped", false) == true)
        {
            LookForPayload();
            if(payload)
            {
                Strap();
            }
        }
    }

    void UpdateLabel()
    {
        // The label offers taping only while cargo is present and not yet strapped.
        if(payload && line.enabled == false)
        {
            name = "tape cargo";
        }else{
            name = "";
        }
    }

    void AddTape(int index)
    {
        // The index argument is not used.
        if(payload && line.enabled == false)
        {
            Strap();
            
            // Uses up the held tape item.
            GameObject.FindFirstObjectByType<sItemManager>().RemoveItem();

            GameObject tapeA = GameObject.Find("ACH_TAPE");
            
            if(tapeA)
            {
                tapeA.transform.GetChild(0).gameObject.SetActive(true);
            }

            source.PlayOneShot(taped);
        }
    }

    void Strap()
    {
        line.enabled = true;
        // The outline is computed once here and is not refreshed while strapped.
        UpdateLinePoints();

        sPackageGravity[] grav = payload.GetComponentsInChildren<sPackageGravity>();

        for(int i = 0; i < grav.Length; i ++)
        {
            grav[i].locked = true;
        }

        InterSceneData.SetBool("WasTaped", true);
   }

    // Update is called once per frame
    void Update()
    {
        LookForPayload();
        if(!payload && line.enabled == true)
        {
            line.enabled = false;
            source.PlayOneShot(removedTape);

            InterSceneData.SetBool("WasTaped", false);
        }
    }

    void LookForPayload()
    {
        // payload follows the pivot's first child, but an existing payload is kept as long as the
        // pivot has any child at all.
        if(payload != null && payloadPivot.childCount == 0)
        {
            payload = null;
        }
        if(payload == null && payloadPivot.childCount > 0)
        {
            payload = payloadPivot.GetChild(0).gameObject;
        }
    }

    void UpdateLinePoints()
    {
        List<Vector3> localPoints = GiftWrap(GetPoints());

        line.positionCount = localPoints.Count;
        line.SetPositions(localPoints.ToArray());
    }

    /// <summary>
    /// Builds a convex outline with a gift-wrapping (Jarvis march) walk: flatten the points, start
    /// at the leftmost one, then repeatedly step to the outermost next point.
    /// </summary>
    List<Vector3> GiftWrap(List<Vector3> points)
    {
        List<Vector3> newPoints = new List<Vector3>();

        for(int i = points.Count - 1; i >= 0; i --)
        {
            // Converts the caller's list in place to local space and flattens it onto z = 0.
            points[i] = transform.InverseTransformPoint(points[i]);
            if(Mathf.Abs(points[i].z) > 0.001)
            {
                points[i] = new Vector3(points[i].x, points[i].y, 0);
            }
        }

        int currentPointIndex = 0;
        for(int i = 0; i < points.Count; i ++)
        {
            // Using <= picks the last of several points that share the smallest x.
            if(points[i].x <= points[currentPointIndex].x)
            {
                currentPointIndex = i;
            }
        }
        newPoints.Add(points[currentPointIndex]);

        int nextPointIndex = FindNextPoint(currentPointIndex, points);
        
        // Takes at most points.Count steps and stops when the walk returns to the start, which is
        // not appended a second time.
        for(int i = 0; i < points.Count; i++)
        {
            newPoints.Add(points[nextPointIndex]);
            
            nextPointIndex = FindNextPoint(nextPointIndex, points);

            if (nextPointIndex == currentPointIndex)
            {
                break;
            }
        }

        return newPoints;
    }

    /// <summary>
    /// Returns the point that every other point lies clockwise of, seen from currentPoint with x
    /// right and y up: a test point replaces the candidate whenever the signed angle about +z is
    /// zero or positive. If index 0 is the current point, toNext is zero, the angle comes out 0 and
    /// the first other point takes over.
    /// </summary>
    int FindNextPoint(int currentPointIndex, List<Vector3> points)
    {
        Vector3 currentPoint = points[currentPointIndex];
        
        int nextPointIndex = 0;
        Vector3 nextPoint = points[nextPointIndex];

        for(int i = 0; i < points.Count; i ++)
        {
            if(i == currentPointIndex)
            {
                continue;
            }

            Vector3 toNext = nextPoint - currentPoint;
            Vector3 toTestPoint = points[i] - currentPoint;

            float angle = Vector3.SignedAngle(toNext, toTestPoint, Vector3.forward);

            if(angle >= 0)
            {
                nextPointIndex = i;
                nextPoint = points[nextPointIndex];
            }
        }
        return nextPointIndex;
    }

    List<Vector3> GetPoints(){
        List<Vector3> points = new List<Vector3>();

        // Example: 4 nodes, 2 colliders and 2 teathers give 4 × 2 + 2 = 10 points.
        Collider[] cols = payload.GetComponentsInChildren<Collider>();

        for(int i = 0; i < nodes.Length; i ++)
        {
            points.AddRange(GetClosestPoints(nodes[i].position, cols));
        }

        for(int i = 0; i < teathers.Length; i++)
        {
            points.Add(teathers[i].position);
        }

        return points;
    }

    List<Vector3> GetClosestPoints(Vector3 point, Collider[] colliders)
    {
        List<Vector3> points = new List<Vector3>();

        for(int i = 0; i < colliders.Length; i ++)
        {
            Vector3 closestPoint = colliders[i].ClosestPoint(point);
            points.Add(closestPoint);
            // Draws only in the Scene view.
            Debug.DrawLine(point, closestPoint);
        }

        return points;
    }
}
