/*
 * Precomputes a race route from an ordered list of checkpoint nodes. Start pathfinds between each
 * consecutive pair, stores each leg's length, sums the total in kilometres and joins the legs into
 * one link list that PointOnPath walks. It also reads spawn points from this object's children and
 * sums the payload's rigidbody masses. It loads the best time from PlayerPrefs under a key built
 * from the object name, and OnDestroy writes it back.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Race : MonoBehaviour
{
    public GameObject payload;
    public sMapNode[] checkpoints;
    public float[] checkpointDistances;
    public float distance;
    public float mass;
    public List<List<sPathFinder.Link>> paths;
    public List<sPathFinder.Link> racePath;
    public float bestTime = 0;
    [HideInInspector]
    public Transform[] startLocations;
    // Start is called before the first frame update
    void Start()
    {
        startLocations = new Transform[transform.childCount];
        for (int i = 0; i < transform.childCount; i++)
        {
            startLocations[i] = transform.GetChild(i);
        }

        paths = new List<List<sPathFinder.Link>>();
        checkpointDistances = new float[checkpoints.Length];
        distance = 0;
        // Legs run from checkpoint i to i + 1, so the last slot of checkpointDistances is never
        // filled and stays 0; distance holds kilometres, the link lengths divided by 1000.
        for (int i = 0; i < checkpoints.Length - 1; i++)
        {

            List<sPathFinder.Link> path = sPathFinder.FindPath(checkpoints[i], checkpoints[i + 1], new List<int>());
            checkpointDistances[i] = sPathFinder.PathLength(path);
            distance += checkpointDistances[i] / 1000;
            Debug.Log(checkpointDistances[i]);
            paths.Add(path);
        }

        racePath = new List<sPathFinder.Link>();
        foreach (List<sPathFinder.Link> l in paths)
        {
            racePath.AddRange(l);
        }

        Rigidbody[] rbs = payload.GetComponentsInChildren<Rigidbody>();
        foreach (Rigidbody rb in rbs)
        {
            mass += rb.mass;
        }
        bestTime = PlayerPrefs.GetFloat("raceBestTime" + name, 0);
    }
    public void OnDestroy()
    {
        PlayerPrefs.SetFloat("raceBestTime" + name, bestTime);
    }
    //Warning: Not even close to accurate. but it suits our needs here
    public Vector3 PointOnPath(float t)
    {
        // t is a fraction of the whole route, capped at 0.99. The first link whose running sum
        // passes the target is used: with links of 100 and 200 and a target of 150, the sum
        // reaches 300 on the second link, and the lerp factor (300 - 150) / 200 = 0.75 puts the
        // point 50 past that link's from end.
        if (t > 0.99f)
        {
            t = 0.99f;
        }
        float meters = t * distance * 1000;
        sPathFinder.Link finalLink = null;

        float sum = 0;
        for (int i = 0; i < racePath.Count; i++)
        {
            sPathFinder.Link link = racePath[i];
            sum += link.distance;
            if (sum > meters)
            {
                finalLink = link;

                return Vector3.Lerp(finalLink.to.transform.position, finalLink.from.transform.position, (sum - meters) / finalLink.distance);
            }
        }
        // Reached only when the target lies past every link or racePath is empty, giving the zero
        // vector.
        return default;
    }
}
