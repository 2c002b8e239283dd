/*
 * One frame after start, overwrites chosen NPC dialog entries in sNPCInformation with copies of
 * other entries of the same NPC.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class sRedactSDLines : MonoBehaviour
{
    public Vector3Int[] lines;
    sNPCInformation info;
    

    IEnumerator Start()
    {
        yield return null;

        info = FindFirstObjectByType<sNPCInformation>();

        RedactLines();
    }

    void RedactLines()
    {
        for (int i = 0; i < lines.Length; i++)
        {
            //x =  npc
            // y = line replace
            // z = line copy

            int npc = lines[i].x;
            int replace = lines[i].y;
            int copy = lines[i].z;

            info.npcData[npc].dialog[replace] = info.npcData[npc].dialog[copy];
        }
    }

}
