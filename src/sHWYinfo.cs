/*
 * Holds a highway segment's connection points, used by sHWYgen, and render distance.
 */
using UnityEngine;

public class sHWYinfo : MonoBehaviour
{
    public Transform[] connectionPoints;
    public float renderDistance = 100;


    void Start()
    {

    }

    void Update()
    {
    }
}
