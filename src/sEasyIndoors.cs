/*
 * Holds the target, disable list and inside-player object that sEasyInside copies.
 */
using System.Collections.Generic;
using UnityEngine;


public class sEasyIndoors : MonoBehaviour
{
    public Transform target;
    public List<GameObject> toDisable;
    public GameObject playerInside;
}
