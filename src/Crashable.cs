/*
 * Breaks scenery on impact. A qualifying collision spawns a physics copy flagged isClone that
 * flies off while the original is hidden, and any partners break with it. The copy runs Respawn,
 * which shows the original again after 8 s and removes the copy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Crashable : MonoBehaviour {

    public bool requireBumper = true;
    public bool requireSpeed = true;
    public bool respawn = true;
    [HideInInspector]
    public bool isClone;
    bool canCollide;
    public bool destroyChildren;
    public bool maintainSpeed;
    public Crashable[] partners;

    TruckUpgrades upgrades;

    void Awake() {

        ImpactSFX s = GetComponent<ImpactSFX>();
        if(s != null) {
            s.enabled = true;
        }

    }

    void Start() {

        upgrades = FindObjectOfType<TruckUpgrades>();

    }

    void LateUpdate() {

        // Re-armed every frame after MakeRigidbody disarms it, so a second collision in the same
        // frame spawns no extra copy.
        canCollide = true;
        
    }

    void OnCollisionEnter(Collision collision) {

        if(requireBumper && upgrades.hasBumper == false) {
            return;
        }

        // Copies never break further.
        if(isClone == false && canCollide) {
            MakeRigidbody(collision, false);
        }

    }

    public void MakeRigidbody(Collision collision, bool fromPartner) {

        if (requireSpeed) {
            // With requireSpeed, a relative speed below 5 leaves the object intact.
            if (collision.relativeVelocity.magnitude < 5f) {
                return;
            }
        }

        // Partners get fromPartner true, so they break without calling back into their own
        // partners.
        if (fromPartner == false) {
            for (int i = 0; i < partners.Length; i++) {
                partners[i].MakeRigidbody(collision, true);
            }
        }

        if(maintainSpeed && fromPartner == false && upgrades.hasBumper) {
            collision.rigidbody.AddForce(collision.relativeVelocity * 0.5f, ForceMode.Acceleration);
        }

        canCollide = false;

        GameObject debris = Instantiate(gameObject
            , transform.position
            , transform.rotation
            );

        Crashable copy = debris.GetComponent<Crashable>();
        copy.isClone = true;

        // The copy starts as a full duplicate, so its pending invokes and animator are stopped.
        copy.CancelInvoke();
        Animator anim = copy.GetComponent<Animator>();
        if (anim) {
            anim.enabled = false;
        }

        if (destroyChildren) {
            for(int i = 0; i < copy.transform.childCount; i++) {
                Destroy(copy.transform.GetChild(i).gameObject);
            }
        }

        Rigidbody rb = debris.AddComponent<Rigidbody>();
        rb.mass = 0.1f;
        rb.AddForceAtPosition(collision.relativeVelocity * 0.5f, collision.GetContact(0).point, ForceMode.Acceleration);

        // The coroutine runs on the copy because Respawn deactivates the original, which would
        // stop a coroutine running there.
        copy.StartCoroutine(copy.Respawn(gameObject));

    }

    IEnumerator Respawn(GameObject og) {

        og.SetActive(false);

        // Without respawn the original stays hidden and the copy stays in the scene.
        if (respawn == false) {
            yield break;
        }

        yield return new WaitForSeconds(8f);

        og.SetActive(true);

        Destroy(gameObject);

    }

}
