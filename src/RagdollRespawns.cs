/*
 * Teleports the player's ragdoll to the spawn point nearest to it, once per ragdoll instance.
 * Update watches sCharacterRagdoll's ragdoll object each frame; the respawned flag blocks further
 * moves until that field becomes null, which re-arms the move for the next ragdoll.
 */
using UnityEngine;

public class RagdollRespawns : MonoBehaviour
{

    public Transform[] spawnPoints;
    sCharacterRagdoll ragdoll;

    bool respawned;

    void Start()
    {
        ragdoll = FindObjectOfType<sCharacterRagdoll>();
    }

    // Update is called once per frame
    void Update()
    {
        if (ragdoll.ragdoll)
        {
            Transform closest = FindClosest();
            if (closest && !respawned)
            {
                ragdoll.ragdoll.transform.position = closest.position;
                ragdoll.ragdollRb.position = closest.position;
                respawned = true;
            }
        }
        else
        {
            respawned = false;
        }
    }

    /// <summary>
    /// Linear scan: the first point seeds the result and each later one replaces it only when
    /// strictly closer. An empty array returns null, which makes Update skip the move and leave
    /// respawned unset.
    /// </summary>
    Transform FindClosest()
    {

        Transform closest = null;
        for (int i = 0; i < spawnPoints.Length; i++)
        {
            if (closest == null)
            {
                closest = spawnPoints[i];
            }
            else
            {
                float dist = Vector3.Distance(ragdoll.ragdoll.transform.position, spawnPoints[i].position);
                float closestDist = Vector3.Distance(ragdoll.ragdoll.transform.position, closest.position);

                if (dist < closestDist)
                {
                    closest = spawnPoints[i];
                }
            }
        }

        return closest;

    }
}
