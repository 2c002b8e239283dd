/*
 * Runs a campfire as a state machine held in state, with 0 no fire, 1 dry, 2 lit and 3 burnt.
 * Interaction points built in Awake call back into it by method name, and each handler moves state
 * forward or back. Update turns state and the lifeTime counter into flame intensity, the normal
 * and burnt views, and a warmth buff for a player within 6 units. A placed CookingPot is linked
 * through pot, and item 7 goes back to the inventory if the fire is destroyed while pot is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Campfire : MonoBehaviour {

    //0 no fire
    //1 dry
    //2 lit
    //3 burnt
    public FireIntensity fire;

    /// <summary>
    /// Current stage, numbered as in the comment above; CookingPot reads it to show its cook point
    /// only in state 2.
    /// </summary>
    public int state;

    /// <summary>
    /// Seconds burned so far, capped at lifeSpan while lit; wood on a lit fire subtracts
    /// lifeSpan/3, so it can drop below zero.
    /// </summary>
    public float lifeTime;

    public GameObject log;
    public GameObject normalView;

    public GameObject burntView;

    InteractionPoint addWood;
    InteractionPoint lightFire;
    InteractionPoint breakDown;
    InteractionPoint addPot;

    sCharacterController guy;
    sItemManager inventory;
    sDayNightCycle sky;

    public AudioClip fireWoosh;
    public AudioClip woodSound;
    public AudioClip extinguish;
    AudioSource source;

    public float lifeSpan = 360f;
    [Space]
    public bool canBurnOut = true;

    [HideInInspector]
    public CookingPot pot;

    [Space]
    public bool permanent;
    [Space]
    public Transform potPlacement;

    /// <summary>
    /// Set only by a successful Ignite; Breakdown reads it to decide whether item 4 is equipped a
    /// second time.
    /// </summary>
    bool hasBeenLit;

    void Awake () {

        log.SetActive(false);

        // Permanent fires get no interaction points, so addWood, lightFire, breakDown and addPot
        // stay null for them.
        if (!permanent) {

            addWood = MakeInteractionPoint("add wood", "AddWood", "UpdateWoodLabel", 4); 
            lightFire = MakeInteractionPoint("", "Ignite", "UpdateIgniteLabel", 3);
            breakDown = MakeInteractionPoint("", "Breakdown", "UpdateBreakLabel", -1);
            // A fire that cannot burn out hides its dismantle point from the start.
            if (!canBurnOut) {
                breakDown.gameObject.SetActive(false);
            }
            addPot = MakeInteractionPoint("place pot", "AddPot", "UpdatePotLabel", 7);
        }

        inventory = FindFirstObjectByType<sItemManager>();

        sky = FindFirstObjectByType<sDayNightCycle>();

        guy = FindFirstObjectByType<sCharacterController>();

        source = GetComponent<AudioSource>();

        fire.intensity = 0f;

    }

    /// <summary>
    /// Creates a child interaction point one unit above the fire, with its callback and label
    /// method given as method names on this GameObject, the listener. The label methods rewrite the
    /// point's GameObject name. A validItem of -1 leaves validItemInteractions unset, and any other
    /// value makes it a one-item list.
    /// </summary>
    InteractionPoint MakeInteractionPoint(string name, string callback, string updateCallback, int validItem = -1) {

        InteractionPoint potential = new GameObject(name).AddComponent<InteractionPoint>();
        potential.transform.parent = transform;
        potential.transform.position = transform.position + Vector3.up;
        potential.callback = callback;
        potential.displayUpdateCallback = updateCallback;
        potential.listener = gameObject;
        if(validItem >= 0) {
            potential.validItemInteractions = new List<int>() { validItem };
        }

        return potential;

    }

	void Update () {

        if (state == 2) {

            //// Lit //////////////////////////////////////////////////

            if (!permanent) {
                // Permanent fires never advance lifeTime, so they never reach the burn-out check.
                // The intensity target is the remaining fraction: lifeSpan 360 and lifeTime 90
                // give 0.75, and after extra wood drives lifeTime to -60 it gives about 1.17.
                lifeTime = Mathf.Min(lifeTime + Time.deltaTime, lifeSpan);
            }

            // Fire intensity
            fire.intensity = Mathf.Lerp(fire.intensity, Mathf.Abs(lifeSpan-lifeTime)/lifeSpan, Time.deltaTime * 2f);

            // At lifeSpan a fire that can burn out becomes burnt; otherwise it falls back to no
            // fire, and AddWood resets lifeTime for it.
            if(lifeTime >= lifeSpan) {
                if (canBurnOut) {
                    state = 3;
                } else {
                    state = 0;
                }
            }

            
        }else if(state < 2){

            //// No fire or dry /////////////////////////////////////

            if (state == 0) {
                // No fire snaps intensity to zero, while a dry fire fades it at rate 3, so a
                // doused fire dims gradually.
                fire.intensity = 0f;
            } else {
                fire.intensity = Mathf.Lerp(fire.intensity, 0f, Time.deltaTime * 3f);
            }

        } else if(state == 3) {

            //// Burnt ///////////////////////////////////////////////

            fire.intensity = 0f;
            // Pinning lifeTime to lifeSpan hides normalView and gives the burnt view full scale
            // below.
            lifeTime = lifeSpan;

        }

        normalView.SetActive(state > 0 && lifeTime < lifeSpan);
        // The burnt view grows as the fire ages: lifeSpan 360 with lifeTime 270 gives burntT 0.25
        // and scale 0.75, and lifeTime 0 gives scale 0.
        float burntT = Mathf.Clamp01(Mathf.Abs(lifeSpan - lifeTime) / lifeSpan);
        if (canBurnOut) {
            burntView.transform.localScale = Vector3.one * (1f - burntT);
        }
        

        // Without a player found in Awake there is no warmth buff.
        if (!guy) return;

        float dist = Vector3.Distance(transform.position, guy.transform.position);

        if(state == 2 && dist < 6) {
            // Warmth falls linearly to zero at 6 units; at distance 3 the buff is (1 - 0.5) * 3 =
            // 1.5.
            float intensity = 1f - dist / 6f;
            sky.SetTemperatureBuff(intensity * 3f);
        }

    }

    /// <summary>
    /// If a pot is still linked, one item 7 is added back, the same id CookingPot gives its own
    /// pickup point.
    /// </summary>
    private void OnDestroy() {

        if (pot) {

            inventory.AddToInventory(7, 1);

            pot = null;

            Debug.Log("Storing CookPot");
        }

    }

    /// <summary>
    /// Keeps the held item's CookingPot and sends that item Place with this fire, which moves the
    /// pot onto potPlacement.
    /// </summary>
    void AddPot() {

        pot = inventory.heldItem.GetComponentInChildren<CookingPot>();

        inventory.heldItem.SendMessage("Place", this);

        if (canBurnOut) {
            StartCoroutine(CheckFlame());
        }

    }

    /// <summary>
    /// Flames and the dismantle point stay hidden until pot is null; the dismantle point then
    /// returns only if canBurnOut is set.
    /// </summary>
    IEnumerator CheckFlame() {

        fire.flames.gameObject.SetActive(false);
        breakDown.gameObject.SetActive(false);

        yield return new WaitUntil(() => {
            return pot == null;
        });

        breakDown.gameObject.SetActive(canBurnOut);
        fire.flames.gameObject.SetActive(true);
    }

    void UpdatePotLabel() {

        
    }

    /// <summary>
    /// Matches the state check in AddWood(int): wood only on no fire or a lit fire.
    /// </summary>
    void UpdateWoodLabel() {

        if(state == 0 || state == 2) {
            addWood.name = "add wood";
        } else {
            addWood.name = "";
        }

    }

    void UpdateIgniteLabel() {

        // Needs a dry fire and a held Lighter in its state 2, the same condition Ignite checks.
        if (state == 1) {

            Lighter lighter = inventory.heldItem.GetComponent<Lighter>();

            if (!lighter) {
                lightFire.name = "";
                return;
            }

            if (lighter.state == 2) {
                lightFire.name = "light";
            } else {
                lightFire.name = "";
            }

        } else {

            lightFire.name = "";

        }

    }

    void UpdateBreakLabel() {

        if(state == 0 || state == 1) {
            breakDown.name = "dismantle";
        } else if(state == 3) {
            breakDown.name = "clean up";
        }else if(state == 2) {
            breakDown.name = "";
        }

    }

	/// <summary>
	/// Destroys the held wood after 0.2 s and schedules the parameterless AddWood after the same
	/// delay, so the state change lands as the item disappears. The held item is also sent
	/// AllowThrow (receiver optional) and ButtonPressed.
	/// </summary>
	void AddWood (int itemIndex) {

        if(!(state == 0 || state == 2)) {
            return;
        }

        Destroy(inventory.heldItem.gameObject, 0.2f);
        Invoke("AddWood", 0.2f);

        inventory.heldItem.SendMessage("AllowThrow", SendMessageOptions.DontRequireReceiver);
        inventory.heldItem.SendMessage("ButtonPressed", inventory);

    }

    /// <summary>
    /// First wood turns no fire into dry, and on a fire that cannot burn out also restarts
    /// lifeTime. Wood on a lit fire takes lifeSpan/3 off lifeTime, which is 120 s of a 360 s span.
    /// </summary>
    void AddWood() {

        if (state == 0) {
            state = 1;
            if (!canBurnOut) {
                lifeTime = 0f;
            }

        }else if (state == 2) {

            // Pitch rises only once intensity passes 1: intensity 1.17 gives pitch 1.034.
            source.pitch = 1f + Mathf.Clamp01(fire.intensity - 1f) * 0.2f;
            source.PlayOneShot(source.clip, 1f);

            lifeTime -= lifeSpan/3;
        }

        source.pitch = Random.Range(0.9f, 1.1f);
        source.PlayOneShot(woodSound, 1f);

    }

    /// <summary>
    /// Lights only a dry fire with a held Lighter in state 2; any other case forwards the press to
    /// the held item.
    /// </summary>
    void Ignite (int itemIndex) {

        if(state == 1 && inventory.heldItem.GetComponent<Lighter>().state == 2) {

            state = 2;

            source.PlayOneShot(fireWoosh, 1f);

            hasBeenLit = true;

        } else {

            inventory.heldItem.SendMessage("ButtonPressed", inventory);

        }

    }

    /// <summary>
    /// A dry fire is folded into no fire first, so both are dismantled by the branch below.
    /// </summary>
    void Breakdown () {

        if (state == 1) {
            state = 0;
        }

        // Dismantling equips item 4, unparents it, sets it 0.1 above the fire facing up and sends
        // it ButtonPressed. It equips item 4 again if the fire was never lit, then destroys the
        // fire.
        if(state == 0) {

            inventory.EquipItem(4);

            inventory.heldItem.transform.parent = null;
            inventory.heldItem.transform.localScale = Vector3.one;
            inventory.heldItem.transform.position = transform.position + Vector3.up * 0.1f;
            inventory.heldItem.transform.LookAt(inventory.heldItem.transform.position + Vector3.up);

            inventory.heldItem.SendMessage("ButtonPressed", inventory);

            if (!hasBeenLit) {
                inventory.EquipItem(4);
            }

            Destroy(gameObject);

        } else if(state == 1) {

            inventory.EquipItem(4);

            state = 0;

            log.SetActive(false);

        } else if(state == 2) {

            // Dousing returns a lit fire to dry without touching lifeTime, so relighting continues
            // where it stopped.
            state = 1;

            source.PlayOneShot(extinguish, 1f);

        }else if(state == 3) {

            Destroy(gameObject);

        }

    }

}
