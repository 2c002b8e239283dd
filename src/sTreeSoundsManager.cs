/*
 * At Start, picks the terrain trees near the navigation nodes, thins them to every third tree,
 * then drops trees that are too close together. It spawns the prefab 10 units above each remaining
 * tree, parented here, with the car as its distance target.
 */
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;
using UnityEngine.Splines;
using static UnityEngine.UI.Image;

public class sTreeSoundsManager : MonoBehaviour
{
    public Terrain terrain;
    TerrainData data;

    List<TreeInstance> relavantTrees;

    /// <summary>
    /// A tree is kept if it lies within this world distance of any navigation node.
    /// </summary>
    public float distanceThreashold = 30;

    public sPathFinder navigation;

    public GameObject testingPrefab;

    /// <summary>
    /// The minimum world spacing between the trees that are kept.
    /// </summary>
    public float proximityCull = 15;

    void Start()
    {
        data = terrain.terrainData;

        relavantTrees = new List<TreeInstance>();

        GetRelevantTrees();
        CullTrees();

        for (int i = 0; i < relavantTrees.Count; i++)
        {
            GameObject point = Instantiate(testingPrefab, TreeToWorldPoint(relavantTrees[i].position) + Vector3.up * 10, Quaternion.identity);
            point.transform.parent = transform;

            // The prefab must carry sTreeSounds.
            point.GetComponent<sTreeSounds>().target = navigation.car.transform;
    }
   }

    void Update()
    {

    }

    private void GetRelevantTrees()
    {
        for (int i = 0; i < data.treeInstanceCount; i++)
        {
            if (InRange(data.treeInstances[i]))
                relavantTrees.Add(data.treeInstances[i]);
        }
    }
    private void CullTrees()
    {
        List<TreeInstance> cullList = new List<TreeInstance>();

        // Keeps indexes 0, 3, 6 and so on.
        for (int i = 0; i < relavantTrees.Count; i++)
            if (i % 3 == 0)
                cullList.Add(relavantTrees[i]);

        List<TreeInstance> originalCullList = new List<TreeInstance>();

        originalCullList.AddRange(cullList);

        // Walks backward, and each tree still listed removes the others within proximityCull. With
        // A–B at 10, B–C at 20 and proximityCull 15, C removes nothing, B removes A, and A is
        // skipped, leaving B and C.
        for (int i = originalCullList.Count -1; i >=0; i--)
        {

            if (cullList.Contains(originalCullList[i]))
            {
                for (int j = cullList.Count -1; j >= 0; j--)
                {
                    if (!originalCullList[i].Equals(cullList[j]) && Vector3.Distance(TreeToWorldPoint(originalCullList[i].position), TreeToWorldPoint(cullList[j].position)) < proximityCull)
                        cullList.Remove(cullList[j]);
                }
            }
        }
        relavantTrees.Clear();
        relavantTrees.AddRange(cullList);
    }

    private bool InRange(TreeInstance instance)
    {
        // True as soon as any node is near enough. With no nodes, the tree is never kept.
        for (int i = 0; i < navigation.nodes.Length; i++)
        {
            Vector3 pos = TreeToWorldPoint(instance.position);

            if (Vector3.Distance(navigation.nodes[i].transform.position, pos) < distanceThreashold)
                return true;
        }

        return false;
    }

    private Vector3 TreeToWorldPoint(Vector3 treePos)
    {
        // Tree positions are fractions of the terrain size. An x of 0.5 on a 1000-unit terrain
        // becomes 500 local, which is then moved into world space.
        Vector3 terrainRelativePos = new Vector3(treePos.x * data.size.x, treePos.y * data.size.y, treePos.z * data.size.z);

        return terrain.transform.TransformPoint(terrainRelativePos);
    }

}
