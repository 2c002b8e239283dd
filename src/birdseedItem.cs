/*
 * When allowed, a press freezes the character, puts the left hand on leftHandPoint and plays the
 * Throw animation. Finish then, 2 s later, releases the hand and movement, marks the birds
 * achievement and consumes the item. SpawnSeeds launches seedCount seeds into the bird spawner's
 * seeds container.
 */
using Unity.VisualScripting;
using UnityEngine;

public class birdseedItem : MonoBehaviour {

    Animator anim;
    AudioSource source;
    sItemManager inventory;
    sCharacterInteraction guy;
    sPlayerHands hands;
    public Transform leftHandPoint;
    public GameObject seedPrefab;
    sBirdSpawner birdSpawner;
    public int seedCount = 20;

    void Awake() {
        anim = GetComponent<Animator>();
        source = GetComponent<AudioSource>();
        hands = FindFirstObjectByType<sPlayerHands>();
        birdSpawner = FindFirstObjectByType<sBirdSpawner>();
    }

    void PlaySound() {

        source.pitch = Random.Range(0.8f, 1.2f);
        source.Play();
    }

    public void ButtonPressed(sItemManager inventory) {

        if (inventory.inventoryBackup != null) {
            return;
        }

        // Is above terrain?
        if (sTerrainHeightSampler.Sample(transform.position) > transform.position.y) {
            // A terrain height above the item means it is below ground, so the throw is refused.
            return;
        }

        guy = inventory.guy;
        this.inventory = inventory;

        inventory.SetItemBusy(true);

        // Movement stays off until Finish re-enables the controller 2 s later.
        guy.GetComponent<sCharacterController>().enabled = false;

        ThrowSeed();
    }

    public void Finish() {

        inventory.SetItemBusy(false);

        hands.DisableLeftHand();

        inventory.guy.GetComponent<sCharacterController>().enabled = true;

        GameObject ach_birds = GameObject.Find("ACH_BIRDS");

        if (ach_birds) {
            ach_birds.transform.GetChild(0).gameObject.SetActive(true);
        }

        inventory.RemoveItem();

    }

    public void ThrowSeed() {

        hands.SetLeftHand(leftHandPoint);

        anim.Play("Throw");

        Invoke("Finish", 2f);

    }

    public void SpawnSeeds() {

        for (int i = 0; i < seedCount; i++) {

            // Each seed moves back along -forward at 2, plus 1 up, plus a random offset inside the
            // unit sphere; sSimplePhysics then applies gravity and terrain bounce.
            Vector3 vel = -transform.forward * 2f + Vector3.up + Random.insideUnitSphere;
            
            // Spawned at the hand, then reparented under birdSpawner.seeds, outside the item's
            // hierarchy.
            GameObject seed = Instantiate(seedPrefab, leftHandPoint);
            seed.transform.parent = birdSpawner.seeds;
            seed.GetComponent<sSimplePhysics>().velocity = vel;
        }

    }

}
