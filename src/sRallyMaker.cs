/*
 * Turns the chain of linked cones that starts at the cone it is added to into a free, deletable
 * sEasyRacing race with one checkpoint per cone. When deleteCones is set, the cones are destroyed
 * afterwards.
 */
using System.Collections.Generic;
using UnityEngine;

public class sRallyMaker : MonoBehaviour
{
    private sRallyDriving car;
    private sCharacterInteraction guy;
    private sEasyRacing race;
    private sCone starterCone;
    public bool deleteCones;
    void Start()
    {
        car = FindFirstObjectByType<sRallyDriving>();
        guy = FindFirstObjectByType<sCharacterInteraction>();
        starterCone = GetComponent<sCone>();
        if (starterCone) MakeRaceFromCones(starterCone);
    }

    void MakeRaceFromCones(sCone cone)
    {
        List<sCone> sConeSequence = new List<sCone>();
        FindStraightPath(sConeSequence, cone);

        Transform[] checkpoints = new Transform[sConeSequence.Count];
        Transform raceObject = new GameObject("EasyRace").transform;
        // The race origin sits 13 units behind the first cone, so the race's start zone, measured
        // to the first checkpoint, is 13 units.
        raceObject.SetPositionAndRotation(cone.transform.position - cone.transform.forward * 13, cone.transform.rotation);


        for (int i = 0; i < sConeSequence.Count; i++)
        {
            Transform checkpoint = new GameObject("Checkpoint_" + i.ToString()).transform;
            checkpoint.SetPositionAndRotation(sConeSequence[i].transform.position, sConeSequence[i].transform.rotation);
            checkpoint.parent = raceObject;
            checkpoints[i] = checkpoint;
        }

        // free and canBeDeleted are set before the added component's Start reads them.
        race = raceObject.gameObject.AddComponent<sEasyRacing>();
        race.checkpoints = new Transform[raceObject.childCount];
        for (int i = 0; i < race.checkpoints.Length; i++) race.checkpoints[i] = raceObject.GetChild(i);
        race.free = true;
        race.canBeDeleted = true;
        if (deleteCones)
            for (int i = 0; i < sConeSequence.Count; i++)
            {
                Destroy(sConeSequence[i].gameObject);
            }
    }

    /// <summary>
    /// At each cone only the first unvisited neighbour is followed, so branches are ignored and the
    /// walk ends at a dead end; destroyed links are pruned along the way. Example: links A–B, B–C
    /// and B–D, starting at A, give A, B, C.
    /// </summary>
    void FindStraightPath(List<sCone> cones, sCone cone)
    {
        cones.Add(cone);
        for (int i = cone.connections.Count - 1; i >= 0; i--)
        {
            if (!cone.connections[i]) cone.connections.RemoveAt(i);
        }
        for (int i = 0; i < cone.connections.Count; i++)
        {
            if (!cones.Contains(cone.connections[i]))
            {
                FindStraightPath(cones,cone.connections[i]);
                return;
            }
        }
    }
}
