/*
 * Builds a hallway as the player walks: when the player comes near a spawn point, it adds a random
 * segment from the prefab's children, joined at a random spawn point of that segment, after
 * clearing other hallway pieces from the area ahead. The parent and child links make each point
 * spawn once and keep a new segment from spawning back onto the point that made it.
 */
using UnityEngine;
using UnityEngine.UIElements;

public class HallwaySpawn : MonoBehaviour
{
    public GameObject hallwayPrefab;
    public float activeDistance;

    sCharacterInteraction guy;

    HallwaySpawn[] spawnPoints;
    public HallwaySpawn parent, child;

    private void Start()
    {
        guy = FindObjectOfType<sCharacterInteraction>();
    }
    private void Update()
    {
        // Distance is measured from a point 2 units behind the player.
        if(Vector3.Distance(guy.transform.position - guy.transform.forward * 2, gameObject.transform.position) < activeDistance)
        {
            SpawnHallwaySegment(this);
        }
    }

    void SpawnHallwaySegment(HallwaySpawn spawnPoint)
    {
        // A point that has already spawned a segment never spawns again.
        if (child != null) return;

        // The joining point of a new segment sits exactly on its parent, so it does not grow a
        // segment back into the parent.
        if (parent && transform.position == parent.transform.position) return;
        CheckForwards(spawnPoint.transform, -1, 1); //left side
        CheckForwards(spawnPoint.transform, 0, 1); //forwards
        CheckForwards(spawnPoint.transform, 1, 1); //right side
        // Probes go along the point's -forward axis in units of the prefab's x scale; with scale
        // 10, (-1, 1) checks 10 back and 10 left, and (0, 2) checks 20 back.
        CheckForwards(spawnPoint.transform, 0, 2); //further forwards


        GameObject hallway = Instantiate(hallwayPrefab);
        // Only one randomly chosen child segment is kept; the rest of the instance is destroyed
        // with its root.
        Transform segment = hallway.transform.GetChild(Random.Range(0, hallway.transform.childCount));

        segment.gameObject.SetActive(true);
        segment.parent = null;

        Destroy(hallway);
        HallwaySpawn[] points = segment.GetComponentsInChildren<HallwaySpawn>();
        int pointIndex = Random.Range(0, points.Length);

        Transform spawnPointSpawned = points[pointIndex].transform;
        // Makes the chosen joining point the segment's parent, so snapping that point onto this
        // spawn point, turned 180 degrees to face it, moves the whole segment along with it.
        spawnPointSpawned.parent = null;
        segment.parent = spawnPointSpawned;

        spawnPointSpawned.parent = spawnPoint.transform;
        spawnPointSpawned.localPosition = Vector3.zero;
        spawnPointSpawned.localEulerAngles = new Vector3(0, 180, 0);

        // Swaps the parenting back so the segment is a root again, with its joining point as a
        // child.
        segment.parent = null;
        spawnPointSpawned.parent = segment;

        child = points[pointIndex];
        points[pointIndex].parent = this;
    }

    void CheckForwards(Transform spawnPoint, float direction, float scale)
    {
        Vector3 cast = spawnPoint.position - spawnPoint.forward * hallwayPrefab.transform.localScale.x * scale + (direction * hallwayPrefab.transform.localScale.x) * spawnPoint.right;
        
        Collider[] things = Physics.OverlapSphere(cast, 4); //search for colliders

        // Temporary -- visualize collider position / size
        Debug.DrawLine(cast, cast + Vector3.forward * 7, Color.red);
        Debug.DrawLine(cast, cast - Vector3.forward * 7, Color.red);
        Debug.DrawLine(cast, cast + Vector3.left * 7, Color.red);
        Debug.DrawLine(cast, cast - Vector3.left * 7, Color.red);

        for (int i = 0; i < things.Length; i++) {
            //dont allow prefabs to spawn on top of other prefabs
            if (things[i] && things[i].transform.parent != transform.parent && things[i].CompareTag("Hallway")) {
                Destroy(things[i].transform.parent.gameObject);
            }
        }
    }
}
