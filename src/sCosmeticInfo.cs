/*
 * Holds the cosmetic catalogue with unlock flags, along with the equipped head, body and paint
 * indices, and loads both from sSaveSystem in Start. Unlocking or equipping saves the change at
 * once. It then sends UpdateCosmetics to the objects in unlockListeners, or SetAppearance to those
 * in playerEquipedListeners.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class sCosmeticInfo : MonoBehaviour {

    public enum Type { head, body, paint};

    [System.Serializable]
    public class Info {
        public string name;
        public GameObject prefab;
        public Texture texture;
        [Space]
        public Type type;
        public bool unlocked;
    }

    public Info[] cosmetics;

    [HideInInspector]
    public List<GameObject> playerEquipedListeners;
    public List<GameObject> unlockListeners;

    public int playerEquipedHead = -1;
    public int playerEquipedBody = -1;
    public int playerEquipedPaint = -1;

    void Awake() {

        // Both lists are replaced with empty ones here, so listeners have to be added after Awake
        // runs.
        playerEquipedListeners = new List<GameObject>();
        unlockListeners = new List<GameObject>();

    }

	IEnumerator Start () {

        SetupCosmetics();
        SetupPlayerEquiped();
        yield return new WaitForSeconds(1f);

    }

    /// <summary>
    /// Picks uniformly among unlocked cosmetics of the type and returns the catalogue index, or -1
    /// when none qualify.
    /// </summary>
    public int GetRandomOfType(Type type) {

        List<int> valid = new List<int>();

        for (int i = 0; i < cosmetics.Length; i++) {
            if(cosmetics[i].type == type && cosmetics[i].unlocked) {
                valid.Add(i);
            }
        }

        if (valid.Count == 0) {
            return -1;
        }

        return valid[Random.Range(0, valid.Count)];
    }

    void SetupCosmetics() {

        for(int i = 0; i < cosmetics.Length; i++) {

            // The key is built from the name, so cosmetics sharing a name share one saved flag;
            // the inspector's unlocked value is the default when nothing is saved.
            bool unlocked = sSaveSystem.GetBool("costmeticUnlocked_" + cosmetics[i].name , cosmetics[i].unlocked);
            cosmetics[i].unlocked = unlocked;

        }

    }

    public bool HasCosmetic(int index) {

        return cosmetics[index].unlocked;

    }

    public void UnlockCosmetic(int index) {

        cosmetics[index].unlocked = true;

        sSaveSystem.SetBool("costmeticUnlocked_" + cosmetics[index].name, true);

        SendMessageOptions options = SendMessageOptions.DontRequireReceiver;

        foreach (GameObject go in unlockListeners) {
            go.SendMessage("UpdateCosmetics", options);
        }

    }

    void SetupPlayerEquiped() {

        // -1 is the default for a slot with nothing saved.
        playerEquipedHead = sSaveSystem.GetInt("playerEquipedHead", -1);
        playerEquipedBody = sSaveSystem.GetInt("playerEquipedBody", -1);
        playerEquipedPaint = sSaveSystem.GetInt("playerEquipedPaint", -1);

    }

    /// <summary>
    /// The index is stored with no range check; a type outside the three values changes no slot but
    /// still saves and notifies.
    /// </summary>
    public void SetPlayerEquiped(int index, Type type) {

        if (type == Type.head) {
            playerEquipedHead = index;
        } else if (type == Type.body) {
            playerEquipedBody = index;
        } else if (type == Type.paint) {
            playerEquipedPaint = index;
        }

        // All three slots are written on every change, not only the one that was set.
        sSaveSystem.SetInt("playerEquipedHead", playerEquipedHead);
        sSaveSystem.SetInt("playerEquipedBody", playerEquipedBody);
        sSaveSystem.SetInt("playerEquipedPaint", playerEquipedPaint);

        SendMessageOptions options = SendMessageOptions.DontRequireReceiver;

        foreach (GameObject go in playerEquipedListeners){
            go.SendMessage("SetAppearance", options);
        }

    }

}
