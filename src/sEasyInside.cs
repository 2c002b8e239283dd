/*
 * On awake, copies the shared sEasyIndoors settings into this object's ProximityToggle. The toggle
 * gets its own new toDisable list, and playerInside goes into toEnable slot 1, which needs at
 * least two entries. It stops without changes if either component cannot be found.
 */
using System.Collections.Generic;
using UnityEngine;


public class sEasyInside : MonoBehaviour
{
    public sEasyIndoors easyIndoors;
    public ProximityToggle toggle;
    void Awake()
    {
        if (!easyIndoors) easyIndoors = FindFirstObjectByType<sEasyIndoors>();
        if (!easyIndoors) return;
        if (!toggle) toggle = GetComponent<ProximityToggle>();
        if (!toggle) return;

        toggle.target = easyIndoors.target;

        toggle.toDisable = new List<GameObject>();
        // Copy
        for (int i = 0; i < easyIndoors.toDisable.Count; i++)
        {
            toggle.toDisable.Add(easyIndoors.toDisable[i]);
        }
        toggle.toEnable[1] = easyIndoors.playerInside;

    }
}
