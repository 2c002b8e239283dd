/*
 * Moves a room and its door onto one of the scene's tagged anchor objects. Each frame it snaps
 * them to the current target, falling back to this object when none is set. Every searchDelay
 * seconds it drops a target missing from the known list and calls FindTargets, which adds newly
 * found anchors and, after enough checks, may randomly switch to one.
 */
using System.Collections.Generic;
using UnityEngine;

public class sEndlessRoomRelocator : MonoBehaviour
{
    public GameObject room;
    public GameObject roomDoor;
    public string tag;

    public List<GameObject> targets;
    public GameObject currentTarget;

    public bool canSpawnRightAway;

    float searchTimer;
    /// <summary>
    /// Starts at 4 unless canSpawnRightAway is set, and drops by one per search; new anchors can be
    /// picked only once it reaches 0.
    /// </summary>
    int checksNeeded;
    public float searchDelay = 1;

    public float newSpawnChance = 0.5f;
    // Start is called before the first frame update
    void Start()
    {
        targets = new List<GameObject>();
        if (!canSpawnRightAway)
        {
            checksNeeded = 4;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (!currentTarget)
        {
            // Picks a random known anchor only after a spawn has been allowed; otherwise it falls
            // back to this object.
            if (canSpawnRightAway && targets.Count > 0)
            {
                currentTarget = targets[Random.Range(0, targets.Count)];
            }
            else
            {
                // This object is normally not in targets, so the next search clears it and the
                // pick is retried.
                currentTarget = gameObject;
            }
        }

        if (currentTarget)
        {
            room.transform.position = currentTarget.transform.position;
            roomDoor.transform.position = currentTarget.transform.position;
            roomDoor.transform.rotation = currentTarget.transform.rotation;
        }

        searchTimer += Time.deltaTime;
        if (searchTimer < searchDelay)
        {
            return;
        }
        checksNeeded--;
        if (!targets.Contains(currentTarget))
        {
            currentTarget = null;
        }
        searchTimer = 0;

        FindTargets();
        
    }

    void FindTargets()
    {

        // Destroyed anchors are removed from the list first.
        for (int i = targets.Count - 1; i >= 0; i--)
        {
            if (!targets[i])
            {
                targets.RemoveAt(i);
            }
        }

        List<GameObject> found = new List<GameObject>();
        GameObject.FindGameObjectsWithTag(tag, found);

        for (int i = found.Count - 1; i >= 0; i--)
        {
            if (targets.Contains(found[i]))
            {
                found.RemoveAt(i);
            }
            else if (Vector3.Dot(found[i].transform.forward, Vector3.back) > 0.5f)
            {
                found.RemoveAt(i);
            }
        }

        for (int i = found.Count - 1; i >= 0; i--)
        {
            targets.Add(found[i]);
            // Each new anchor may become the target with chance newSpawnChance; a later pick in
            // the loop replaces an earlier one, and canSpawnRightAway lets later empty frames pick
            // at random.
            if (checksNeeded <= 0 && Random.value < newSpawnChance)
            {
                canSpawnRightAway = true;
                currentTarget = found[i];
            }
        }
    }
}
