/*
 * A press plays the drink animation and sound and marks the item busy. The liquid is hidden at 1.5
 * s, and at 2.16 s the item is consumed, adding energy and a warming buff through the HUD.
 */
using UnityEngine;

public class Drink : MonoBehaviour {

    Animator anim;
    AudioSource source;
    sItemManager inventory;

    public AudioClip drink;
    public float energyDrinkIncrease = 3f;
    public float energyDrinkOverflow = 2f;
    public GameObject liquid;

    public float temperatureBuffTime;

    void Awake () {

        anim = GetComponent<Animator>();
        source = GetComponent<AudioSource>();

    }

    void Update () {
        
    }

    void PlaySound() {

        source.pitch = Random.Range(0.8f, 1.2f);
        source.Play();
    }

	public void ButtonPressed(sItemManager inventory) {

        // Presses are ignored while the inventory has a backup set.
        if (inventory.inventoryBackup != null) {
            return;
        }

        anim.Play("Drink");

        source.clip = drink;
        source.pitch = 1f;
        source.Play();

        this.inventory = inventory;

        inventory.SetItemBusy(true);

        Invoke("ClearLiquid", 1.5f);
        Invoke("FinishDrinking", 2.16f);

    }

    void ClearLiquid() {
        liquid.SetActive(false);
    }

    void FinishDrinking() {

        inventory.SetItemBusy(false);

        inventory.RemoveItem();

        sHUD hud = FindObjectOfType<sHUD>();

        // Adds energyDrinkIncrease bars' worth: capacity 100 over 10 bars with an increase of 3
        // gives 30, passed along with energyDrinkOverflow.
        float amount = (hud.energyCapacity / hud.energyBars) * energyDrinkIncrease;

        hud.IncreaseEnergy(amount, energyDrinkOverflow);

        hud.increaseWarming(temperatureBuffTime);

    }

}
