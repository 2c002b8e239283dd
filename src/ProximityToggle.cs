using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// When target comes within range of this object, toEnable are shown and toDisable hidden; when it
/// leaves, the reverse. It acts only on coming and going, so several toggles can share objects.
/// </summary>
public class ProximityToggle : MonoBehaviour
{
    public Transform target;
    public float range = 10f;
    public List<GameObject> toDisable;
    public List<GameObject> toEnable;

    bool near;

    void Update()
    {
        bool nowNear = Vector3.Distance(target.position, transform.position) < range;
        if (nowNear == near)
            return;
        near = nowNear;

        foreach (var g in toEnable)
            g.SetActive(near);
        foreach (var g in toDisable)
            g.SetActive(!near);
    }
}
