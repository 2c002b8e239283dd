/*
 * Turns the character into a physics ragdoll and back. Ragdoll spawns the prefab, hides the
 * character and schedules a car reset; Update steers the ragdoll with input and points the camera
 * at it. After one second on foot the ragdoll stands up once it slows, which cancels the pending
 * reset, and a car reset raised through sPathFinder also undoes the ragdoll.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class sCharacterRagdoll : MonoBehaviour
{
    public GameObject playerInside;
    public GameObject ragdollPrefab;
    sCharacterController cc;
    sCharacterInteraction guy;
    public float ragdollDuration;

    public GameObject ragdoll;
    public Rigidbody ragdollRb;
    float activeTimer;
    bool resetting;
    bool standingUp;

    public float velocityThreashold = 3;

    sPathFinder navigation;

    void Start()
    {
        cc = GetComponent<sCharacterController>();
        guy = GetComponent<sCharacterInteraction>();
        navigation = FindObjectOfType<sPathFinder>();
    }

    void Update()
    {
        // Acts once per reset trigger: resetting stays latched until carResetTriggered clears, and
        // the ragdoll is undone after 0.1 s unless StandUp is already running.
        if (navigation.carResetTriggered)
        {
            if (resetting == false)
            {
                resetting = true;
                activeTimer = 0;

                if (ragdoll && !standingUp)
                {
                    CancelInvoke();
                    Invoke("UndoRagdoll", 0.1f);
                }
            }
        }
        else
        {
            resetting = false;
        }

        if (ragdoll)
        {
            guy.camOverrideTarget = ragdoll.transform;
            guy.camTarget = ragdoll.transform;
        }
        else
        {
            guy.camOverrideTarget = null;
        }

        // activeTimer counts time on foot and restarts on each ragdoll, so both checks below wait
        // one second.
        if (guy.car.GuyActive)
        {
            activeTimer += Time.deltaTime;
        }
        else
        {
            activeTimer = 0;
        }

        if (ragdoll)
        {
            MoveRagdoll();
        }

        if (activeTimer >= 1.0f)
        {
            if (resetting == false)
            {
                // Stand-up speed threshold: 0.5 when lying flat or face down, rising to 2.0 when
                // the ragdoll's up axis points straight up.
                float threashold = 0.5f;

                if (ragdoll)
                    threashold += Mathf.Max(0, Vector3.Dot(ragdoll.transform.up, Vector3.up) * 1.5f);

                if (ragdoll)
                {
                    // check if we should stand up
                    if (ragdollRb.linearVelocity.magnitude < threashold)
                    {
                        CancelInvoke();
                        if (!standingUp)
                        {
                            StartCoroutine(StandUp());
                        }
                        activeTimer = 0;
                    }
                }
            }

            // Auto-ragdoll when playerInside is inactive and vertical speed exceeds
            // velocityThreashold, 3 by default.
            if (!ragdoll && playerInside && !playerInside.activeInHierarchy && Mathf.Abs(cc.velocity.y) > velocityThreashold)
            {
                Ragdoll(cc.velocity);
            }
        }
    }

    public void MoveRagdoll()
    {
        Vector2 input = sInputManager.players[0].playerInput;
        // Input x maps to world x and input y to world -z, applied as a continuous force every
        // frame.
        Vector3 force = new Vector3(input.x, 0, -input.y);
        ragdollRb.AddForce(force);
    }

    public void Ragdoll(Vector3 force)
    {
        Ragdoll();
        ragdollRb.AddForce(force, ForceMode.VelocityChange);
    }

    public void Ragdoll()
    {
        activeTimer = 0;
        ragdoll = Instantiate(ragdollPrefab, transform.position, transform.rotation);
        ragdollRb = ragdoll.GetComponent<Rigidbody>();
        guy.HideGuy();
        cc.enabled = false;

        guy.camTarget = ragdoll.transform;
        // Stand-up's CancelInvoke removes this pending reset, so the car is reset only when the
        // ragdoll stays down for ragdollDuration.
        Invoke("ResetCar", ragdollDuration);
    }

    void ResetCar ()
    {
        navigation.ResetCar();
    }

    public void UndoRagdoll()
    {
        cc.enabled = true;
        cc.MoveTo(ragdoll.transform.position);
        // Keeps the ragdoll's horizontal velocity and drops the vertical part.
        cc.velocity = ragdollRb.linearVelocity;
        cc.velocity.y = 0;

        Destroy(ragdoll);
        ragdoll = null;
        guy.camTarget = null;

    }

    /// <summary>
    /// For 0.25 s the ragdoll is pinned in place with zero velocity while its rotation turns toward
    /// the character's, then UndoRagdoll swaps back. Meanwhile standingUp blocks a second coroutine
    /// and the undo on the reset path.
    /// </summary>
    IEnumerator StandUp()
    {
        standingUp = true;
        float timer = 0;
        float duration = 0.25f;
        Quaternion start = ragdoll.transform.rotation;
        Vector3 p = ragdoll.transform.position;

        while (timer < duration)
        {
            timer += Time.deltaTime;
            if (ragdoll)
            {
                if (ragdollRb)
                {
                    ragdollRb.linearVelocity = Vector3.zero;
                }
                ragdoll.transform.position = p;
                ragdoll.transform.rotation = Quaternion.Slerp(start, guy.transform.rotation, timer / duration);
            }
            yield return null;
        }
        UndoRagdoll();
        standingUp = false;
    }

}
