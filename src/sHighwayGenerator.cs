/*
 * Builds the highway once at startup by chaining totalSegments copies of the prefab. Each copy is
 * placed at the previous piece's Outgoing child, parented beside the seed, mirrored on x when the
 * noise says so and tilted slightly upward. The end cap is then moved onto the chain.
 */
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Splines;
using Random = UnityEngine.Random;

public class sHighwayGenerator : MonoBehaviour
{
    [Space]
    public int totalSegments = 10;
    public Transform seedHighway;
    public GameObject highwaySegmentPrefab;
    public float curveNoiseScale = 0.05f, heightNoiseScale = 0.05f;
    public List<Transform> highway;

    private float highwaySeed;
    [HideInInspector]
    public float clock = 0f;

    [Space]
    public Transform endCap;

    private void Start()
    {
        highway = new List<Transform> { seedHighway };
        highwaySeed = Random.Range(0f, 1000f);
        for (int i = 0; i < totalSegments; i++)
            AddSegment();
        
        if (endCap) // Add and align end cap 
            AddCap();
    }
    
    private void Update()
    {
        
    }

    private void AddSegment()
    {
        Transform prev = highway[highway.Count - 1].Find("Outgoing");

        clock += 10f;

        // This is the product of two uniform values, so tilts fall between 0 and heightNoiseScale
        // and lean toward small values.
        float height = Random.Range(0f, heightNoiseScale) * Random.Range(0f, 1f);

        Transform newSegment = Instantiate(highwaySegmentPrefab, prev.position, prev.rotation).transform;
        // Perlin noise is sampled along clock and rounded; a sample of 0.3 rounds to 0, which
        // mirrors the piece.
        if (Mathf.Round(Mathf.PerlinNoise(highwaySeed + clock * curveNoiseScale, highwaySeed * 3.141592f)) == 0f)
        {
            newSegment.localScale = new Vector3(-newSegment.localScale.x, newSegment.localScale.y, newSegment.localScale.z);
        }
        newSegment.parent = seedHighway.parent;
        
        // Align orientation
        newSegment.LookAt(newSegment.position + newSegment.forward + Vector3.up * height);

        highway.Add(newSegment);
    }

    private void AddCap()
    {
        // This is the third entry from the end, which needs totalSegments of at least two.
        Transform focus = highway[highway.Count-3];
        
        endCap.SetPositionAndRotation(focus.position, focus.rotation);
    }
}
