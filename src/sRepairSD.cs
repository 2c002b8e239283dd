/*
 * Keeps the repair interaction of an sEasyGuyRepair hidden until the NPC at SDindex is dead, then
 * shows it. Repair clears that NPC's delivery save key and dialogue line and reloads its delivery
 * dialogue and voice.
 */
using UnityEngine;

public class sRepairSD : MonoBehaviour {
    public int SDindex;
    private sNPCInformation info;
    private sEasyGuyRepair repair;
    private sShopNPC npc;

    void Start() {
        info = FindFirstObjectByType<sNPCInformation>();
        repair = GetComponent<sEasyGuyRepair>();
        sNPCAppearence appearence = GetComponentInParent<sNPCAppearence>();
        // An sNPCAppearence on a parent overrides the inspector's SDindex.
        if (appearence) SDindex = appearence.npcIndex;
        npc = GetComponentInParent<sShopNPC>();
        repair.action.gameObject.SetActive(false);
    }

    void Update() {
        // This is checked only while the point is hidden, so once shown it stays shown.
        if(!repair.action.gameObject.activeSelf && info.IsDead(SDindex)) repair.action.gameObject.SetActive(true);
    }

    void Repair(){
        // The save key is built from the NPC's name, so each NPC keeps its own delivery state.
        sSaveSystem.SetInt("deliveryNPC" + info.npcData[SDindex].name, 0);
        info.npcData[SDindex].dialogLine = 0;
        npc.dialog = info.GetLineDelivery(SDindex);
        npc.talkSound = info.GetVoice(SDindex);
    }
}
