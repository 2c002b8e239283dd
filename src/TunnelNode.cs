/*
 * When generate is set, computes the graph distance from this object's position to every
 * destination node of the scene's pathfinder, stored in that list's order; otherwise the
 * serialized distances are kept. It also caches the attached map node.
 */
using UnityEngine;

public class TunnelNode : MonoBehaviour
{
    [Header("insert other town's distances")]
    public float distanceToOtherTown = 10;
    public float distanceCutoff = 10000;
    public float[] distances;

    [Header("disable after use")]
    public bool generate;

    sPathFinder navigation;
    [HideInInspector]
    public sMapNode node;
    // Start is called before the first frame update
    void Start()
    {
        navigation = FindObjectOfType<sPathFinder>();
        if (generate)
        {
            distances = new float[navigation.allDestinationNodes.Count];

            for (int i = 0; i < distances.Length; i++)
            {
                distances[i] = navigation.DistanceOnGraph(transform.position, navigation.allDestinationNodes[i].transform.position);
            }
        }
        node = GetComponent<sMapNode>();
    }
}
