/*
 * Lets the player equip one cosmetic by interacting with this display object, and shows that
 * cosmetic on the object only once it is unlocked. Start waits two frames, then adds an
 * InteractionPoint that calls EquipCosemtic by name and runs a first UpdateCosmetics refresh. The
 * object also joins info.unlockListeners. UpdateCosmetics compares the stored unlocked flag with
 * the current unlock state, so it plays the poof effect once, when a locked item first becomes
 * visible.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CosmeticInteraction:MonoBehaviour
{
    public sCosmeticInfo.Type type;
    public int cosmeticIndex = -1; //-1 nothing
    [Space]
    public GameObject poofPrefab;
    sCosmeticAppearance appearance;
    sCosmeticInfo info;
    InteractionPoint action;
    AudioSource source;
    bool unlocked;

    IEnumerator Start()
    {
        appearance = GetComponent<sCosmeticAppearance>();
        info = FindObjectOfType<sCosmeticInfo>();
        // The two yields delay everything below by two frames. The two lookups above run at once.
        yield return null;
        yield return null;
        action = gameObject.AddComponent<InteractionPoint>();
        action.listener = gameObject;
        // The callback is a method name string, so it must match EquipCosemtic's spelling exactly.
        action.callback = "EquipCosemtic";
        // This is set true before the first refresh so the poof branch in UpdateCosmetics is
        // skipped at startup, when source is still unassigned.
        unlocked = true;
        UpdateCosmetics();
        if(cosmeticIndex == -1)
        {
            unlocked = true;
        }
        else
        {
            // Stores the real unlock state so a later UpdateCosmetics call can detect the change
            // from locked to unlocked.
            unlocked =info.cosmetics[cosmeticIndex].unlocked;
        }

        
        source = GetComponent<AudioSource>();
        info.unlockListeners.Add(gameObject);
    }
    void EquipCosemtic()
    {
        // Index -1 (the clear slot) always equips. Any other index equips only when that cosmetic
        // is unlocked.
        if(cosmeticIndex >= 0)
        if(!info.cosmetics[cosmeticIndex].unlocked)
            return;
        
        info.SetPlayerEquiped(cosmeticIndex, type);
        if(source)
            source.Play();
    }

    void UpdateCosmetics()
    {
        // shownIndex stays -1 for the clear slot or a locked cosmetic. The same index is written
        // to all three slots.
        int shownIndex = -1;
        if(cosmeticIndex >= 0)
        if(info.cosmetics[cosmeticIndex].unlocked)
            shownIndex = cosmeticIndex;
        appearance.headIndex = shownIndex;
        appearance.bodyIndex = shownIndex;
        appearance.paintIndex = shownIndex;
        
        if(cosmeticIndex < 0)
        {
            gameObject.name = "clear";
        }
        else
        {
            gameObject.name = info.cosmetics[cosmeticIndex].name;
        }
        // A locked cosmetic gets an empty name, so its name is hidden until it unlocks.
        if(cosmeticIndex >= 0 && shownIndex < 0)
            gameObject.name = "";

        if(shownIndex >= 0 && !unlocked)
        {
            unlocked = true;
            Instantiate(poofPrefab, transform);
            source.Play();
        }

        appearance.SetAppearance();
    }
}
