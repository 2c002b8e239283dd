/*
 * Spawns one treePrefab under this object for each terrain tree instance, skipping a random share.
 * Each copy's position, scale and yaw are matched to its tree.
 */
using UnityEngine;

public class TreeColliders : MonoBehaviour
{
    public GameObject treePrefab;

    private Terrain terrain;
    private TerrainData data;

    public float cullPercent;

    private void Start()
    {
        terrain = sTerrainHeightSampler.instance.terrain;
        data = terrain.terrainData;

        SpawnTreeColliders();
    }

    private void SpawnTreeColliders()
    {
        for (var i = 0; i < data.treeInstanceCount; i++)
        {
            // Random.value lies in 0..1, so cullPercent 0.25 skips about a quarter of the trees
            // and 0 skips none.
            if (Random.value < cullPercent) continue;

            var tree = data.GetTreeInstance(i);

            var tc = GameObject.Instantiate(treePrefab, this.transform);
            tc.transform.position = TreeToWorldPoint(tree.position);
            // Only widthScale is applied, uniformly on all axes; the tree's rotation is stored in
            // radians.
            tc.transform.localScale *= tree.widthScale;
            tc.transform.localEulerAngles = new Vector3(0, tree.rotation * Mathf.Rad2Deg, 0);
        }
    }

    public Vector3 TreeToWorldPoint(Vector3 treePos)
    {
        var pos = new Vector3(treePos.x * data.size.x, treePos.y * data.size.y, treePos.z * data.size.z);
        return terrain.transform.TransformPoint(pos);
    }
}
