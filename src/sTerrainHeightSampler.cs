/*
 * Static helpers for terrain height and texture lookups through one instance. PointOnTerrain and
 * Sample use the assigned terrain, SampleAll picks among every Terrain found in Awake, and
 * SampleMaterial reads the alphamap cached in Start.
 */
using UnityEngine;

public class sTerrainHeightSampler : MonoBehaviour
{
    public static sTerrainHeightSampler instance;
    public Terrain terrain;
    [HideInInspector] public Terrain[] terrains;

    float[,,] splatData;
    int splatHeight;

    private void Awake()
    {
        if (instance)
        {
            // Destroy here removes the previous sampler component, not its GameObject.
            Destroy(instance);
        }
        instance = this;

        terrains = FindObjectsOfType<Terrain>();
    }
    void Start()
    {
        splatHeight = terrain.terrainData.alphamapHeight;
        // The alphamap is read as a square, using alphamapHeight for both sides, and comes back
        // indexed [row, column, layer].
        splatData = terrain.terrainData.GetAlphamaps(0, 0, splatHeight, splatHeight);
    }


    public static Vector3 PointOnTerrain(Vector3 point)
    {
        if (instance == null)
            return point;

        return new Vector3(point.x, instance.terrain.SampleHeight(point), point.z);
    }
    public static Terrain FindClosestTerrain(Vector3 point)
    {
        Terrain closestTerrain = null;

        for (int i = 0; i < instance.terrains.Length; i++)
        {
            Vector2 terrainPos = new Vector2(instance.terrains[i].transform.position.x, instance.terrains[i].transform.position.z);
            // Each terrain counts as a 1000×1000 square starting at its position; if several
            // contain the point, the last one in the array wins.
            Rect r = new Rect(terrainPos, new Vector2(1000f, 1000f));
            Vector2 pos = new Vector2(point.x, point.z);
            

            if (r.Contains(pos))
            {
                closestTerrain = instance.terrains[i];
            }
        }
        return closestTerrain;
    }


    public static float Sample(Vector3 point)
    {
        if (instance == null)
            return point.y;

        return instance.terrain.SampleHeight(point);
    }
    public static float SampleAll(Vector3 point)
    {
        if (instance == null)
            return point.y;
        Terrain closestTerrain = FindClosestTerrain(point);
        Debug.Log(closestTerrain);
        if (closestTerrain == null)
            return point.y;
        return closestTerrain.SampleHeight(point);
    }

    public static int SampleMaterial(Vector3 point)
    {
        Vector3 pos = Vector3.zero;
        Vector3 terrPos = instance.terrain.transform.position;

        // Normalizes the position within the terrain, scales it to alphamap cells and clamps it to
        // the last cell. For example, a point 250 units into a 1000-unit terrain with a 512
        // alphamap lands on cell 128.
        pos.x = Mathf.Min(Mathf.Clamp01((point.x - terrPos.x) / instance.terrain.terrainData.size.x) * instance.splatHeight, instance.splatHeight - 1);
        pos.z = Mathf.Min(Mathf.Clamp01((point.z - terrPos.z) / instance.terrain.terrainData.size.z) * instance.splatHeight, instance.splatHeight - 1);

        int material = 0;
        float strength = 0f;
        // Only layers 0–2 are compared: the strongest weight wins, ties keep the lower layer, and
        // all-zero weights give 0.
        for (int i = 0; i < 3; i++)
        {
            if (strength < instance.splatData[(int)pos.z, (int)pos.x, i])
            {
                material = i;
                strength = instance.splatData[(int)pos.z, (int)pos.x, i];
            }
        }

        return material;
    }
}
