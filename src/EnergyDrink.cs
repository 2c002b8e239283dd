/*
 * Refuses to be drunk until the truck has its GPS upgrade, showing teasing messages in turn
 * instead. Once the upgrade is there, drinking takes 2.8 s, swaps the can for the crushed can and
 * restores half the energy capacity.
 */
using UnityEngine;

public class EnergyDrink : MonoBehaviour {

    Animator anim;
    AudioSource source;
    sItemManager inventory;

    public AudioClip drink;
    public int crushedCanIndex = 1;
    string[] messages = { "can't drink yet", "can't drink me yet", "try driving around first", "try driving around :)", "maybe talk to the dog first", "hey, try talking to the dog", 
        "...", "now you're just pulling my leg...", "i don't have legs", "you can enjoy me after the tutorial", "...", ""};

    TruckUpgrades upgrades;
    float drinkTimer;
    /// <summary>
    /// Static, so message progress is shared by every can and carries over when a can is replaced.
    /// </summary>
    static int drinkTryCount;

    void Awake() {

        anim = GetComponent<Animator>();
        source = GetComponent<AudioSource>();
        upgrades = FindObjectOfType<TruckUpgrades>();

    }

    void Update() {

        if(drinkTimer > 0f) {
            drinkTimer -= Time.deltaTime;
        }

    }

    void PlaySound() {

        source.pitch = Random.Range(0.8f, 1.2f);
        source.Play();
    }

    public void ButtonPressed(sItemManager inventory) {

        if (upgrades.hasGPS == false) {

            // The 2 s cooldown advances one message per window. The count is capped at the last
            // index, so the final entry repeats.
            if(drinkTimer <= 0f) {
                FindObjectOfType<sHUD>().DisplayText(messages[Mathf.Min(messages.Length-1, drinkTryCount)], 2f);
                drinkTimer = 2f;
                drinkTryCount = Mathf.Min(messages.Length - 1, drinkTryCount + 1);
            }

            return;
        }

        if(inventory.inventoryBackup != null) {
            return;
        }

        anim.Play("OpenAndDrink");

        source.clip = drink;
        source.pitch = 1f;
        source.Play();

        this.inventory = inventory;

        inventory.SetItemBusy(true);

        Invoke("FinishDrinking", 2.8f);

    }

    void FinishDrinking() {

        inventory.SetItemBusy(false);

        inventory.RemoveItem();

        // The crushed can is equipped right after the drink is removed, so the hand holds item
        // crushedCanIndex next.
        inventory.EquipItem(crushedCanIndex);

        sHUD hud = FindObjectOfType<sHUD>();
        hud.IncreaseEnergy(hud.energyCapacity / 2f);

    }

}
