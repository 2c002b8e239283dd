/*
 * Replaces terrain-drawn trees with real objects. Start sets the terrain's tree draw distance to
 * zero, then instantiates each instance's prototype prefab under this object with matching
 * position, scale and yaw.
 */
using UnityEngine;

public class TreeReplace : MonoBehaviour
{
    private Terrain terrain;
    private TerrainData data;

    public float cullPercent;

    private void Start()
    {
        terrain = sTerrainHeightSampler.instance.terrain;
        data = terrain.terrainData;


        terrain.treeDistance = 0;
        SpawnTrees();
    }

    private void SpawnTrees()
    {
        for (var i = 0; i < data.treeInstanceCount; i++)
        {
            // A random cullPercent share is skipped; skipped trees do not show at all, since the
            // terrain no longer draws trees.
            if (Random.value < cullPercent) continue;

            var tree = data.GetTreeInstance(i);

            // Only prototypes 0 and 1 get objects.
            if (tree.prototypeIndex > 1)
            {
                continue;
            }

            var t = GameObject.Instantiate(data.treePrototypes[tree.prototypeIndex].prefab, this.transform);
            t.transform.position = TreeToWorldPoint(tree.position);
            t.transform.localScale *= tree.widthScale;
            t.transform.localEulerAngles = new Vector3(0, tree.rotation * Mathf.Rad2Deg, 0);
        }
    }

    public Vector3 TreeToWorldPoint(Vector3 treePos)
    {
        var pos = new Vector3(treePos.x * data.size.x, treePos.y * data.size.y, treePos.z * data.size.z);
        return terrain.transform.TransformPoint(pos);
    }
}
