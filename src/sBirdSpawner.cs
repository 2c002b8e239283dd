/*
 * At start, creates child containers, gathers points of interest from map nodes and spawns
 * numberOfBirds ordinary birds. Each physics step it adds a seed bird while there are fewer than
 * one bird per seedsPerBird free seeds. Each claimed seed moves from seeds to takenSeeds. A seed
 * bird whose seed is gone gets another free seed, or Dies and leaves birdList when none remain.
 */
using System.Collections.Generic;
using UnityEngine;

public class sBirdSpawner : MonoBehaviour
{
    public GameObject bird;

    [Space]
    public Terrain terrain;
    public sPathFinder navigation;
    public Transform seeds;
    public Transform takenSeeds;
    public Transform birds;
    public Transform seedBirds;
    public List<sBird> birdList;
    private List<Transform> pois;
    public sMapNode[] nodes;

    public sHUD hud;

    [Space]
    public int numberOfBirds = 50;
    [Space]
    public int seedsPerBird = 5;


    private void Start()
    {
        seeds = new GameObject("seeds").transform;
        seeds.parent = transform;
        takenSeeds = new GameObject("takenSeeds").transform;
        takenSeeds.parent = transform;
        
        birds = new GameObject("birds").transform;
        birds.parent = transform;

        seedBirds = new GameObject("seedBirds").transform;
        seedBirds.parent = transform;

        hud = FindObjectOfType<sHUD>();

        sMapNode[] mapNodes = FindObjectsOfType<sMapNode>();
        pois = new List<Transform>();

        if (pois.Count == 0 && navigation != null)
        {
            for (int i = 0; i < mapNodes.Length; i++)
            {
                // Takes every third node index that has two or more connections and is not a
                // destination.
                if (mapNodes[i].connections.Count >= 2 && i % 3 == 0 && !mapNodes[i].destination)
                {
                    pois.Add(mapNodes[i].transform);
                }
            }
        }

        // All birds share this single pois list.
        for (int i = 0; i < numberOfBirds; i++)
        {
            SpawnBird();
        }

        // birdList holds only seed birds, so it is created after the ordinary birds spawn.
        birdList = new List<sBird>();
    }

    private void FixedUpdate()
    {
        float seedCount = seeds.childCount;
        // Counts only free seeds: 12 free seeds at 5 per bird gives 2.4, so a third seed bird
        // spawns while there are 2.
        if (seedCount > 0 && seedBirds.childCount < seedCount / seedsPerBird) 
        {
            Transform randomSeed = seeds.GetChild(UnityEngine.Random.Range(0, seeds.childCount));

            sBird bird = SpawnBird();
            bird.transform.parent = seedBirds;
            
            // Starts the bird 20 units out in a random horizontal direction at height 8, so it
            // flies in.
            Vector2 offsetDir = UnityEngine.Random.insideUnitCircle.normalized * 20;
            Vector3 flyInPoint = randomSeed.position + new Vector3(offsetDir.x, 0, offsetDir.y);
            
            bird.transform.position = sTerrainHeightSampler.PointOnTerrain(flyInPoint);
            bird.seedBird = true;
            bird.height = 8; 
            birdList.Add(bird);
            bird.targetSeed = randomSeed.gameObject;
            // Reparenting marks the seed as claimed, so no other bird can pick it.
            randomSeed.parent = takenSeeds;
        }

        // Iterates backwards, so removing an entry does not skip the next one.
        for (int i = birdList.Count - 1; i >= 0; i--)
        {
            if(birdList[i].targetSeed == null)
            {
                if(seeds.childCount == 0)
                {
                    birdList[i].Die();
                    birdList.Remove(birdList[i]);

                    continue;
                }
                Transform randomSeed = seeds.GetChild(UnityEngine.Random.Range(0, seeds.childCount));
                birdList[i].targetSeed = randomSeed.gameObject;
                randomSeed.parent = takenSeeds;
            }
        }
    }

    private sBird SpawnBird()
    {
        sBird b = Instantiate(bird).GetComponent<sBird>();
        b.navigation = navigation;
        b.terrain = terrain;
        b.transform.parent = birds;
        b.seedBird = false;
        b.hud = hud;
        b.pois = pois;

        return b;
    }
}
