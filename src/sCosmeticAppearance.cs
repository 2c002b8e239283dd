/*
 * Applies cosmetic choices to a model. A head or body index spawns that cosmetic's prefab under
 * its pivot, and a paint index swaps a texture on the listed renderers. Start finds sCosmeticInfo,
 * waits one frame, optionally joins its playerEquipedListeners, saves the first surface's original
 * paint texture, then calls SetAppearance. SetAppearance can first replace the indices with the
 * player's equipped items or random picks. A negative index clears that slot, or restores the
 * original paint.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class sCosmeticAppearance : MonoBehaviour
{
    sCosmeticInfo info;
    [Space]
    public int headIndex;
    public Transform headPivot;
    [Space]
    public int bodyIndex;
    public Transform bodyPivot;
    [Space]
    public int paintIndex;
    public MeshRenderer[] paintSurfaces;
    public string paintMapName;
    
    [Space]
    public bool applyRandom = false;
    public bool usePlayerEquiped = false;

    Texture paintBackup;

    IEnumerator Start()
    {
        info = FindObjectOfType<sCosmeticInfo>();
        yield return null;

        if(usePlayerEquiped)
            info.playerEquipedListeners.Add(gameObject);
        
        if(paintSurfaces.Length > 0)
            paintBackup = paintSurfaces[0].material.GetTexture(paintMapName);

        SetAppearance();
    }

    public void SetAppearance()
    {
        if(usePlayerEquiped)
        {
            headIndex = info.playerEquipedHead;
            bodyIndex = info.playerEquipedBody;
            paintIndex = info.playerEquipedPaint;
        }

        if(applyRandom)
        {
            // This runs after the equipped-item copy, so random picks win when both flags are set.
            headIndex = info.GetRandomOfType(sCosmeticInfo.Type.head);
            bodyIndex = info.GetRandomOfType(sCosmeticInfo.Type.body);
            paintIndex = info.GetRandomOfType(sCosmeticInfo.Type.paint);
        }

        if(headPivot != null && headIndex >= 0)
        {
            // Old attachments are cleared first so the pivot holds one cosmetic at a time. Destroy
            // is deferred, so the old children still exist until the end of this frame.
            KillChildren(headPivot);

            GameObject attachment = Instantiate(info.cosmetics[headIndex].prefab, headPivot);
            if(info.cosmetics[headIndex].texture != null)
            {
                // The head's texture goes to the first MeshRenderer found anywhere in the
                // attachment. The body uses only the renderer on the attachment's root.
                var mr = attachment.GetComponentInChildren<MeshRenderer>();
                mr.material.SetTexture("_BaseMap", info.cosmetics[headIndex].texture);
            }
        }
        else if(headPivot != null)
        {
            KillChildren(headPivot);
        }

        if(bodyPivot != null && bodyIndex >= 0)
        {
            KillChildren(bodyPivot);

            GameObject attachment = Instantiate(info.cosmetics[bodyIndex].prefab, bodyPivot);
            if(info.cosmetics[bodyIndex].texture != null)
            {
                var mr = attachment.GetComponent<MeshRenderer>();
                mr.material.SetTexture("_BaseMap", info.cosmetics[bodyIndex].texture);
            }
        }
        else if(bodyPivot != null)
        {
            KillChildren(bodyPivot);
        }

        if(paintSurfaces.Length > 0 && paintIndex >= 0)
        {
            foreach (var item in paintSurfaces)
            {
                // Every surface receives the same cosmetic texture under the material property
                // named by paintMapName.
                item.material.SetTexture(paintMapName, info.cosmetics[paintIndex].texture);
            }
        }
        else if(paintSurfaces.Length > 0 && paintBackup != null)
        {
            foreach (var item in paintSurfaces)
            {
                item.material.SetTexture(paintMapName, paintBackup);
            }
        }
    }

    void KillChildren(Transform parent)
    {
        // Children are walked from the last index down to the first.
        for (int i = parent.childCount-1; i >= 0; i--)
        {
            Destroy(parent.GetChild(i).gameObject);
        }
    }
}
