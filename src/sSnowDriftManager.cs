/*
 * Keeps up to count snow drifts on the road network during heavy weather. While weather intensity
 * exceeds 0.95, it spawns one at a random map node at most every 5 seconds, and it destroys any
 * drift that has been deactivated. Each removal also restarts the 5-second wait.
 */
using System.Collections.Generic;
using UnityEngine;

public class sSnowDriftManager : MonoBehaviour
{
    public GameObject snowDriftPrefab;
    public List<GameObject> snowDrifts;
    [Space]
    public int count;
    sPathFinder navigation;
    sCarController car;
    private sWeatherSystem weather;
    private float spawnTimer;

    void Start()
    {
        navigation = FindObjectOfType<sPathFinder>();
        car = FindObjectOfType<sCarController>();
        weather = FindObjectOfType<sWeatherSystem>();
        snowDrifts = new List<GameObject>();
    }

    private void Update()
    {
        // Walks backward so removing an entry does not skip the next one.
        for (int i = snowDrifts.Count-1; i >= 0; i--)
        {
            if(!snowDrifts[i].activeInHierarchy)
            {
                Destroy(snowDrifts[i]);
                snowDrifts.Remove(snowDrifts[i]);
                spawnTimer = Time.time;
            }
        }
        
        if(weather.intensity > .95f && snowDrifts.Count < count && Time.time - spawnTimer > 5f)
        {
            spawnTimer = Time.time;
            snowDrifts.Add(SpawnSnowDrift());
        }
    }

    GameObject SpawnSnowDrift()
    {
        sMapNode spawnPoint;
        do
        {
            // Keeps drawing until the node is not a destination and is at least 100 units from the
            // car.
            spawnPoint = navigation.nodes[Random.Range(0, navigation.nodes.Length)];    
        }
        while(navigation.destinationNodes.Contains(spawnPoint) || Vector3.Distance(spawnPoint.transform.position, car.transform.position) < 100f);

        // Placed at the node, then faced toward its first connection, so every chosen node needs
        // at least one connection. Reparenting to this manager keeps the drift's world pose.
        GameObject newObstacle = Instantiate(snowDriftPrefab, spawnPoint.transform);
        newObstacle.transform.LookAt(spawnPoint.connections[0].transform.position);
        newObstacle.transform.parent = transform;
        newObstacle.name = "obstruction";
        return newObstacle;
    }
}
