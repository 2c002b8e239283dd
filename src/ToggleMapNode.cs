/*
 * Cuts a map node out of the navigation graph or restores it. The change is driven by nodeActive
 * or, with matchState, by another object's active state, and sPathFinder then rebuilds the
 * reachable network.
 */
using System.Collections.Generic;
using UnityEngine;

public class ToggleMapNode : MonoBehaviour
{
    List<sMapNode> connections;
    sPathFinder navigation;
    public sMapNode nodeToToggle;

    [Space]
    public bool matchState;
    public GameObject match;
    public bool invert;

    public bool nodeActive = true;
    private bool wasActive;

    void Start()
    {
        // The neighbour list is snapshotted once, and every later enable restores exactly this
        // set.
        connections = new List<sMapNode>(nodeToToggle.connections);
        navigation = FindObjectOfType<sPathFinder>();
        // Starting from true means a node set inactive in the inspector is cut on the first
        // Update.
        wasActive = true;
    }

    void Update()
    {
        if (matchState && match)
        {
            nodeActive = invert ? !match.activeInHierarchy : match.activeInHierarchy;
        }

        if (nodeActive != wasActive)
        {
            SetState(nodeActive);

            wasActive = nodeActive;
        }
    }

    void SetState(bool state)
    {
        if (!state)
        {
            nodeToToggle.connections.Clear();

            for (int i = 0; i < connections.Count; i++)
            {
                // Links are removed from both sides, including the snapshot neighbours' own lists.
                connections[i].connections.Remove(nodeToToggle);
            }
        }
        else
        {
            nodeToToggle.connections = new List<sMapNode>(connections);

            for (int i = 0; i < connections.Count; i++)
            {
                connections[i].connections.Add(nodeToToggle);
            }
        }
        navigation.RefactorNetwork();
    }
}
