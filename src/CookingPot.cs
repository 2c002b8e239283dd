/*
 * Runs a cooking pot placed on a Campfire. Place, sent by Campfire.AddPot, parks the pot above the
 * fire and links it. Using a recipe ingredient on the cook point calls StartBrew, whose Brew
 * coroutine shrinks the ingredient and heats the water, then hands out servings one at a time. The
 * brewing flag keeps the cook point hidden until every serving is taken, after which a
 * non-permanent pot can be collected again as item 7.
 */
using System.Collections;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;

public class CookingPot : MonoBehaviour {

    AudioSource source;
    public AudioClip[] sounds; // 0 pickup, 1 putdown awaken, 2 pour

    sItemManager inventory;

    [System.Serializable]
    public class Recipe {

        public int ingredient;
        public int output;
        public int yield;

        public float brewTime = 10f;
    }

    public List<Recipe> recipes;

    ItemID pickupPoint;
    InteractionPoint brew;
    Campfire fire;

    BoilController water;
    ParticleSystem splash;

    bool brewing;
    public bool perminent;

	void Awake () {

        source = GetComponent<AudioSource>();
        inventory = FindFirstObjectByType<sItemManager>();

        // The cook point accepts exactly the ingredient ids listed in recipes when Awake runs.
        brew = new GameObject("cook").AddComponent<InteractionPoint>();
        brew.transform.parent = transform;
        brew.transform.localPosition = Vector3.zero;
        brew.callback = "StartBrew";
        brew.name = "cook";
        brew.listener = gameObject;

        brew.validItemInteractions = new List<int>();

        for (int i = 0; i < recipes.Count; i++) {
            brew.validItemInteractions.Add(recipes[i].ingredient);
        }

        brew.gameObject.SetActive(false);

        water = GetComponentInChildren<BoilController>();

        splash = GetComponentInChildren<ParticleSystem>();

    }

    private void Update() {

        // Visibility is decided again every frame, so it overrides the SetActive in Place. It
        // shows while perminent is set or the fire is lit (state 2), and nothing is brewing.
        if ((perminent || (fire && fire.state == 2)) && brewing == false) {
            brew.gameObject.SetActive(true);
        } else {
            brew.gameObject.SetActive(false);
        }

    }

    void PlaySound() {

        source.pitch = Random.Range(0.8f, 1.2f);
        source.PlayOneShot(sounds[0]);

    }

    void ButtonPressed(sItemManager inventory) {

        PlaySound();

    }

    /// <summary>
    /// Detaches from the inventory, sits 0.2 above potPlacement and keeps the child ItemID as
    /// pickupPoint so StartBrew can remove it.
    /// </summary>
    void Place(Campfire campfire) {

        source.pitch = 1f;
        source.PlayOneShot(sounds[1]);

        if(inventory != null) {
            inventory.DetachItem();
        }

        transform.position = campfire.potPlacement.position + Vector3.up * 0.2f;

        pickupPoint = GetComponentInChildren<ItemID>();

        brew.gameObject.SetActive(true);

        fire = campfire;

    }

	void StartBrew (int index) {

        Recipe r = null;

        // If several recipes share an ingredient the last one listed wins; an ingredient with no
        // recipe does nothing.
        for(int i = 0; i < recipes.Count; i++) {
            if(index == recipes[i].ingredient) {
                r = recipes[i];
            }
        }

        if(r == null) {
            return;
        }

        brewing = true;

        // Removing the pickup ItemID stops the pot from being taken mid-brew; Brew adds a new one
        // afterwards.
        Destroy(pickupPoint);
        inventory.RemoveItem();

        StartCoroutine(Brew(r));

        source.pitch = 1f;
        source.PlayOneShot(sounds[1]);

        splash.Emit(1);

    }

    IEnumerator Brew(Recipe recipe) {

        GameObject itemPrefab = inventory.itemInfo[recipe.ingredient].prefab;

        GameObject itemView = Instantiate(itemPrefab, transform);
        itemView.transform.LookAt(transform.position - Vector3.up);
        Vector3 itemScale = itemView.transform.localScale;

        water.fill = 1f;

        float timer = 0f;
        while(timer < recipe.brewTime) {

            timer += Time.deltaTime;

            water.intensity = Mathf.Clamp01(timer/recipe.brewTime);

            // Lerp clamps t, and t is twice the progress, so with brewTime 10 the ingredient
            // reaches zero scale at 5 s while water.intensity reaches 1 at 10 s.
            itemView.transform.localScale = Vector3.Lerp(itemScale, Vector3.zero, water.intensity * 2f);

            yield return null;

        }

        Destroy(itemView);

        if(recipe.output == 8) {
            CompleteGoal("Brew Coffee");
        }

        if(recipe.output == 14) {
            CompleteGoal("Fish Soup");
        }

        if(recipe.output == 10) {

            GameObject ach_Tea = GameObject.Find("ACH_TEA");

            if (ach_Tea) {
                ach_Tea.transform.GetChild(0).gameObject.SetActive(true);
            }

        }

        // Each "take" ItemID is awaited until destroyed, then fill drops by 1/yield, so yield 4
        // gives 0.75, 0.5, 0.25, 0. A yield of 0 skips this loop.
        for (int i = 0; i < recipe.yield; i++) {
            ItemID item = new GameObject("take").AddComponent<ItemID>();
            item.id = recipe.output;
            item.transform.parent = transform;
            item.transform.localPosition = Vector3.up * 0.01f;

            yield return new WaitUntil(() => {
                return item == null;
            });

            source.pitch = 1f;
            source.PlayOneShot(sounds[2]);

            water.fill -= 1f / recipe.yield;

        }

        brewing = false;

        // Only a non-permanent pot gets a new pickup ItemID with id 7.
        if (perminent == false) {
            pickupPoint = gameObject.AddComponent<ItemID>();
            pickupPoint.id = 7;
        }

        water.fill = 0f;

    }

    /// <summary>
    /// Activates the first item of every side goal with a matching name; with no sGoals object
    /// nothing happens.
    /// </summary>
    void CompleteGoal(string goalName) {

        sGoals goals = FindFirstObjectByType<sGoals>();
        if (!goals) { return; }

        for(int i = 0; i < goals.sideGoals.Length; i++) {
            if(goals.sideGoals[i].name == goalName) {
                goals.sideGoals[i].items[0].gameObject.SetActive(true);
            }
        }

    }
}
