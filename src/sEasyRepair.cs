/*
 * Runs a wrench repair on the car's CarDamage. The repair spot follows the car's payloadPivot
 * every frame. Start builds a child InteractionPoint that calls DoAction, which toggles fixing,
 * freezes the character controller and saves or restores its pose. While fixing, Update drains
 * damage, draws a progress bar and hops the character between child spots with sound and dust.
 * Repair ends when damage reaches zero, when player 0 presses select, or on low energy.
 */
using System.Collections.Generic;
using UnityEngine;

public class sEasyRepair : MonoBehaviour {

    private CarDamage carDamage;
    private sCarController car;
    private InteractionPoint action;
    private sItemManager inventory;
    private sCharacterController cc;
    private sHUD hud;
    private AudioSource audioSource;
    public float DPS = 0.25f;
    private bool canDoAction = true;
    private bool fixing;
    public GameObject celebration;
    public GameObject dust;
    public AudioClip[] sfx;
    private Vector3 savedPosition;
    private Quaternion savedRotation;
    private int frameCount;
    private float spotTimer = 0;

    void Start() {
        carDamage = FindFirstObjectByType<CarDamage>();
        car = FindFirstObjectByType<sCarController>();
        inventory = FindFirstObjectByType<sItemManager>();
        cc = FindFirstObjectByType<sCharacterController>();
        action = MakeInteractionPoint();
        hud = FindFirstObjectByType<sHUD>();
        audioSource = GetComponent<AudioSource>();
    }

    void Update() {
        // Follows payloadPivot so the repair spots and the restored pose travel with the car.
        transform.position = car.payloadPivot.position;
        transform.rotation = car.payloadPivot.rotation;

        if (fixing) DoRepair();
    }

    void DoRepair() {
        sHUD.DebugDraw(DrawFixingUI, 0, 0);
        // DPS is damage per second: at 0.25, damage of 1 takes four seconds.
        carDamage.damage -= (DPS * Time.deltaTime);
        frameCount++;

        if (carDamage.damage <= 0) {
            carDamage.damage = 0;
            // Forces the lockout open so finishing always ends the repair.
            canDoAction = true;

            // frameCount is reset by each toggle, so a repair that ends within two frames, such as
            // on an already repaired car, spawns no celebration.
            if (frameCount > 2) Instantiate(celebration, transform).transform.parent = null;

            DoAction(sItemManager.WRENCH);
        }

        // Select can stop the repair only after the 0.1 second lockout that started it, so a start
        // is not undone at once.
        if (canDoAction && sInputManager.players[0].selectPressed) {
            DoAction(sItemManager.WRENCH);
        }

        // Checking fixing first stops low energy from restarting a repair that finished this
        // frame.
        if (fixing && hud.LowEnergy()) {
            hud.DisplayText(LocalizationDictionary.Translate("low energy"), 1);
            // Opens the lockout so low energy always ends a repair still running.
            canDoAction = true;
            DoAction(sItemManager.WRENCH);
        }

        // Skips animation if the repair ended earlier in this call.
        if (fixing) Animate();
    }

    void Animate() {
        spotTimer += Time.deltaTime;
        // The character moves to a new spot at most every 0.25 seconds.
        if (spotTimer <= 0.25f) return;
        spotTimer = 0;
        // Rerolls while the pick is the interaction point, so at least one other child is needed.
        Transform spot = transform.GetChild(Random.Range(0, transform.childCount));
        while (spot == action.transform) spot = transform.GetChild(Random.Range(0, transform.childCount));
        cc.transform.position = spot.position;
        cc.transform.rotation = spot.rotation;
        AudioClip clip = sfx[Random.Range(0, sfx.Length)];
        if (clip) audioSource.PlayOneShot(clip);
        if (dust) Instantiate(dust, transform).transform.parent = null;
    }

    
    void DrawFixingUI(MiniRenderer R, float x, float y) {
        x = R.width / 2;
        y = R.height / 2 - 32;
		// Damage 0.6 gives 4 segments 7 px apart, and the last one blinks every half second.
		var progress = (int)((1f - carDamage.damage) * 10);
		for (var i = 0; i < progress; i++) {
			if (i == progress - 1 && Time.time % 1 > 0.5f) continue;
			R.spr(160, 48, x - 35 + i * 7, y - 8, 6, 5);
		}
	}

    #region INTERACTION

    void PreventAction() {
        canDoAction = false;
        // AllowAction reopens actions after 0.1 seconds; Invoke finds it by name.
        Invoke("AllowAction", 0.1f);
    }

    void AllowAction() {
        canDoAction = true;
    }
    
    void DoAction(int item) {
        if (!canDoAction) return;
        fixing = !fixing;
        // Resetting here makes frameCount count frames since the latest toggle.
        frameCount = 0;
        PreventAction();
        if (fixing) {
            inventory.SetItemBusy(true);
            cc.enabled = false;
            // The pose is saved on entry and restored on exit, undoing Animate's moves.
            savedPosition = cc.transform.position;
            savedRotation = cc.transform.rotation;
        } else {
            inventory.SetItemBusy(false);
			cc.transform.SetPositionAndRotation(savedPosition, savedRotation);
            cc.enabled = true;
        }
    }

    #endregion

    #region SETUP

    InteractionPoint MakeInteractionPoint() {
        InteractionPoint point = new GameObject("fix").AddComponent<InteractionPoint>();
        point.transform.parent = transform;
        point.transform.localPosition = Vector3.zero;
        point.listener = gameObject;
        point.callback = "DoAction";
        point.icon = new Rect(176, 16, 16, 16);
        point.useIcon = true;
        point.validItemInteractions = new List<int> { sItemManager.WRENCH }; // Only allow actions when holding the wrench
        return point;
    }

    #endregion
}
