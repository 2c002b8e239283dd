/*
 * Logs each destination node's graph distance from node. At Start it discards the inspector
 * distances, refills the array with sPathFinder.DistanceOnGraph results, and prints one name -
 * index - distance line per entry.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MeasureDists : MonoBehaviour
{
    [Header("insert other town's distances")]
    public float[] distances;
    sPathFinder navigation;
    public sMapNode node;

    // Start is called before the first frame update
    void Start()
    {
        navigation = FindObjectOfType<sPathFinder>();
        List<float> measuredTownDists = distances.ToList();
        // match town list
        distances = new float[navigation.allDestinationNodes.Count];

        // Indices follow allDestinationNodes, which sPathFinder fills in its Awake before this
        // Start runs.
        for (int i = 0; i < distances.Length; i++)
        {
            distances[i] = navigation.DistanceOnGraph(node.transform.position, navigation.allDestinationNodes[i].transform.position);
        }
        for (int i = 0; i < measuredTownDists.Count && i < distances.Length; i++)
        {
            int inserted = (int)measuredTownDists[i];
            int measured = (int)distances[i];
        }
        string calc = "Dest node List";
        for (int i = 0; i < distances.Length; i++)
        {
            calc += "\n" + navigation.allDestinationNodes[i].name + " - " + i + " - " + distances[i];
        }
        Debug.Log(calc);
    }
}
