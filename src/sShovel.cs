/*
 * Works as a shovel item. It looks for a collider tagged Shovelable in a 1-unit sphere centred one
 * unit along the character's negative forward axis, ignoring the Car layer. ButtonPressed starts
 * the Shovel animation, marks the inventory busy and freezes the character controller. DoShovel
 * shrinks the found object's parent, and FinishShoveling releases the hand, the inventory and the
 * controller. While equipped, a HUD sprite marks a shovelable spot each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class sShovel : MonoBehaviour
{
	private Animator anim;
	private AudioSource source;
	private sItemManager inventory;
	private sCharacterInteraction guy;
	public AudioClip[] sounds;
	private sPlayerHands hands;
	public Transform leftHandPoint;
	public AnimationCurve shovelableScale;
	private sHUD hud;
	private bool equipped = false;
	private void Awake()
	{
		anim = GetComponent<Animator>();
		source = GetComponent<AudioSource>();
		hands = FindObjectOfType<sPlayerHands>();
		hud = FindObjectOfType<sHUD>();
	}

	private void Update()
	{
		if(!equipped)
			return;

		DoInteractionIndicator();
	}

	private void DoInteractionIndicator()
	{
		Vector3 interactPoint = Vector3.zero;
		// Same sphere as GetObjectInFront; when several colliders match, the last one's closest
		// point is used.
		Collider[] hits = Physics.OverlapSphere(guy.transform.position + guy.transform.forward * -1f, 1f, ~(LayerMask.GetMask("Car")), QueryTriggerInteraction.Ignore);
        for (int i = 0; i < hits.Length; i++)
        {
        	if(hits[i].CompareTag("Shovelable"))
        	{
	            interactPoint = hits[i].ClosestPoint(guy.transform.position);
	        }
        }

        // Vector3.zero doubles as nothing found.
        if (interactPoint.magnitude<=0)
        {
        	return;
        }
        hud.DrawWorldPointSprite(interactPoint, 96, 32, 16, 16);
	}

	void PlaySound()
	{
		source.pitch = Random.Range(.8f, 1.2f);
		source.Play();
	}

	void Equip()
	{
		equipped = true;
        // guy has to be set here before Update starts drawing the indicator.
        guy = FindObjectOfType<sCharacterInteraction>();
	}

	public void ButtonPressed(sItemManager inventory)
	{
		guy = inventory.guy;

		if(!GetObjectInFront())
			return;

		anim.SetTrigger("Shovel");
		this.inventory = inventory;
		// FinishShoveling relies on the inventory stored just above.
		inventory.SetItemBusy(true);
		guy.GetComponent<sCharacterController>().enabled = false;
	}

	public void FinishShoveling()
	{
		inventory.SetItemBusy(false);
		hands.DisableLeftHand();
		inventory.guy.GetComponent<sCharacterController>().enabled = true;
	}

	public void PlaySoundWithIndex(int sound)
	{
		source.clip = sounds[sound];
		PlaySound();
	}

	public void SpawnParticles()
	{
		GetComponentInChildren<ParticleSystem>().Play();
	}

	public void DoShovel()
	{
		hands.SetLeftHand(leftHandPoint);
		GameObject o = GetObjectInFront();
		if(!o)
			return;

		StartCoroutine(ShovelObject(o));
	}

	GameObject GetObjectInFront()
	{
		Collider[] hits = Physics.OverlapSphere(guy.transform.position + guy.transform.forward * -1f, 1f, ~(LayerMask.GetMask("Car")), QueryTriggerInteraction.Ignore);
        for (int i = 0; i < hits.Length; i++)
        {
        	if(hits[i].CompareTag("Shovelable"))
        	{
	            // The first match is returned, which can differ from the spot the indicator marks.
	            return hits[i].gameObject;
	        }
        }
        return null;
	}

	IEnumerator ShovelObject(GameObject o)
	{
		float duration= .1f;
		float t = 0f;
		// The parent is scaled, not the tagged object itself.
		Vector3 scale = o.transform.parent.localScale;
		while(t < duration)
		{
			t += Time.deltaTime;
			Vector3 target = scale*.8f;
			// LerpUnclamped lets the curve overshoot. If the curve ends at 1, each shovel leaves
			// the parent at 80% of its scale, for example 1, 0.8, 0.64.
			o.transform.parent.localScale = Vector3.LerpUnclamped(scale, target, shovelableScale.Evaluate(t / duration));
			yield return null;

			// Stops if the object was destroyed during the frame.
			if(!o)
				break;
		}
	}
}
