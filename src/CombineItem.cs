/*
 * Lets a dropped item be combined with held item 4. Once it has no parent it gets a "build fire"
 * point, and using item 4 there consumes that item and replaces this object with outcomePrefab
 * after 0.2 s.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombineItem : MonoBehaviour {

    InteractionPoint actionPoint;

    public GameObject outcomePrefab;

    public AudioClip combineSFX;

    sItemManager inventory;

	void Start () {

        inventory = FindObjectOfType<sItemManager>();

        actionPoint = null;

    }

    void Update() {

        // The point is made once, on the first frame the item has no parent.
        if (!actionPoint && transform.parent == null) {

            actionPoint = new GameObject("build fire").AddComponent<InteractionPoint>();
            actionPoint.transform.parent = transform;
            actionPoint.transform.position = transform.position;
            actionPoint.callback = "Combine";
            actionPoint.listener = gameObject;
            actionPoint.validItemInteractions = new List<int>() { 4 };

        }

    }

    void Combine (int itemIndex) {

        Destroy(inventory.heldItem.gameObject, 0.2f);
        Invoke("SpawnOutcome", 0.2f);
        inventory.heldItem.SendMessage("ButtonPressed", inventory);

    }

    void SpawnOutcome () {

        // combineSFX plays on the spawned object's AudioSource, so it is still heard after this
        // object is destroyed.
        AudioSource outcome = Instantiate(outcomePrefab, transform.position, Quaternion.identity).GetComponent<AudioSource>();

        if (outcome) {
            outcome.PlayOneShot(combineSFX, 1f);
        }

        Destroy(gameObject);

    }

}
