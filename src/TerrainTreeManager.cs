/*
 * Pairs every terrain tree instance with a spawned copy of treeTemplatePrefab at its world
 * position and watches those copies. When a copy is deactivated, its entry waits ten seconds. It
 * then writes the stored TreeInstance back to the terrain and reactivates the copy. On destroy,
 * every instance is written back with its original height scale.
 */
using UnityEngine;

public class TerrainTreeManager : MonoBehaviour
{
    private Terrain terrain;
    private TerrainData data;

    public GameObject treeTemplatePrefab;
    private Tree[] trees;

    private void Start()
    {
        terrain = sTerrainHeightSampler.instance.terrain;
        data = terrain.terrainData;

        trees = new Tree[data.treeInstanceCount];
        GetTrees();
    }

    private void OnDestroy()
    {
        for (var i = 0; i < trees.Length; i++)
        {
            // Restores each tree's saved height before writing it back. In the editor,
            // TerrainData changes outlast play mode.
            trees[i].tree.heightScale = trees[i].height;
            data.SetTreeInstance(i, trees[i].tree);
        }
    }

    private void Update()
    {
        UpdateTrees();

    }

    // hide and restore trees when moving them works
    private void UpdateTrees()
    {
        for (var i = 0; i < trees.Length; i++)
        {
            // Tree is a class, so changes to t's timeout persist in the array.
            var t = trees[i];

            // snap back
            if (t.timeout > 0f)
            {
                t.timeout -= Time.deltaTime;
            }
            // initial snap
            else if (t.timeout < 0)
            {
                // The restore runs on the frame after the countdown drops below zero; writing the
                // stored instance back overwrites any change made to that terrain tree meanwhile.
                t.timeout = 0;

                data.SetTreeInstance(i, t.tree);
                t.collider.SetActive(true);
            }
            else if (!t.collider.activeSelf)
            {
                Debug.Log("Disabling Tree " + i.ToString() + "height: " + t.tree.heightScale.ToString() + " width: " + t.tree.widthScale.ToString());
                // An inactive copy with no timer running starts the ten second wait.
                t.timeout = 10f;
            }
        }
    }
    private void GetTrees()
    {
        for (var i = 0; i < trees.Length; i++)
        {
            var t = data.GetTreeInstance(i);

            var col = GameObject.Instantiate(treeTemplatePrefab, TreeToWorldPoint(t.position), Quaternion.identity);
            col.transform.parent = this.transform;  // just for sorting in the editor

            // TreeInstance is a struct, so the stored copy and its saved heightScale stay as they
            // were read here.
            trees[i] = new Tree(t, col);
        }
    }
    public Vector3 TreeToWorldPoint(Vector3 treePos)
    {
        // Tree positions are normalized to the terrain size: (0.5, 0, 0.25) on a 1000 by 600 by
        // 1000 terrain gives local (500, 0, 250) before the terrain transform applies.
        var pos = new Vector3(treePos.x * data.size.x, treePos.y * data.size.y, treePos.z * data.size.z);
        return terrain.transform.TransformPoint(pos);
    }
    public Vector3 WorldToTreePoint(Vector3 worldPos)
    {
        var pos = terrain.transform.InverseTransformPoint(worldPos);
        // This is the inverse of TreeToWorldPoint and returns normalized terrain coordinates.
        return new Vector3(pos.x / data.size.x, pos.y / data.size.y, pos.z / data.size.z);
    }
    private class Tree
    {
        public TreeInstance tree;
        public GameObject collider;

        public float height;
        public float timeout;

        public Tree(TreeInstance t, GameObject c)
        {
            tree = t;
            collider = c;

            height = tree.heightScale;
        }
    }
}
