/*
 * A graph vertex; previous, explored and distance are scratch fields that sPathFinder.FindPath
 * resets and fills on each search.
 */
using System.Collections.Generic;
using UnityEngine;

public class sMapNode : MonoBehaviour {
	public List<sMapNode> connections;
	public bool destination;
	[HideInInspector] public Transform town;

	[HideInInspector] public sMapNode previous;
	[HideInInspector] public bool explored;
	[HideInInspector] public float distance;
}
