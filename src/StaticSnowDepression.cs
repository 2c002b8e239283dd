/*
 * Reports its own position to a SnowTracks every frame; disables itself when none is found.
 */
using UnityEngine;

public class StaticSnowDepression : MonoBehaviour
{
	SnowTracks tracks;

	void Start ()
	{
		tracks = FindObjectOfType<SnowTracks>();
		if(tracks == null)
		{
			enabled = false;
		}
	}

	void Update()
	{
		tracks.AddDepression(transform.position, 0);
	}
}
