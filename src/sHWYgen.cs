/*
 * Builds a highway at start by chaining segment prefabs. Each instruction spawns segments[index]
 * repeat times, with zero treated as one. Each copy is placed at the previous copy's first
 * connection point, starting from this object, and then reparented under this object.
 */
using System.Collections.Generic;
using UnityEngine;

public class sHWYgen : MonoBehaviour
{
    public GameObject[] segments;
    public List<Instruction> instructions;
    [System.Serializable]
    public struct Instruction
    {
        public int index;
        public int repeat;
        public float angle;
    }

    void Start()
    {
        GenerateHWY();
    }



    void Update()
    {

    }

    private void GenerateHWY()
    {
        Transform created = transform;

        for (int i = 0; i < instructions.Count; i++)
        {
            Instruction inst = instructions[i];
            if (inst.repeat == 0) inst.repeat = 1;
            for (int j = 0; j < inst.repeat; j++)
            {
                sHWYinfo info = Instantiate(segments[inst.index], created).GetComponent<sHWYinfo>();
                // Spawning under the connection point sets the pose, and reparenting afterwards
                // keeps that world pose while keeping the hierarchy flat.
                info.transform.parent = transform;
                created = info.connectionPoints[0];
            }
        }
    }
}
