/*
 * Moves the right hand toward a target picked each frame by priority (carried package, held item,
 * walking, interaction, rest pose) and mirrors it onto the left hand unless a left-hand target is
 * set. startPivot records the right hand's initial local rest position.
 */
using UnityEngine;

public class sPlayerHands : MonoBehaviour
{
    public GameObject leftHand;
    public GameObject rightHand;
    Vector3 target; //same for both hands

    Transform leftHandTarget;

    sItemManager inventory;
    sCharacterController cc;
    sCharacterInteraction guy;
    Transform startPivot;

    void Start()
    {
        inventory = GetComponentInChildren<sItemManager>();
        guy = GetComponent<sCharacterInteraction>();
        cc = GetComponent<sCharacterController>();

        startPivot = new GameObject("handRestTarget").transform;
        startPivot.parent = rightHand.transform.parent;
        startPivot.localPosition = rightHand.transform.localPosition;
    }

    void Update()
    {
        if (guy.holdingPackage)
        {
            target = guy.packagePoint.position + transform.right * -0.4f - transform.up * 0.2f;
        }
        else if (inventory.holdingItem)
        {
            target = inventory.heldItem.transform.position + transform.right * -0.15f + transform.forward * 0.1f;
        }
        else if (cc.animator.GetBool("Move"))
        {
            target = startPivot.position + transform.right * -0.1f + transform.up * 0.2f;
        }
        else if (inventory.interacted)
        {
            target = inventory.hands.transform.position + transform.right * -0.2f + transform.up * 0.1f + transform.forward * -1;
        }
        else
        {
            target = startPivot.position;
        }



        // Each frame the Lerp covers deltaTime times speed of the gap: at 60 fps a speed of 4
        // closes about 7% and 40 about 67%, so held items are tracked tightly.
        float speed = 4;

        if (inventory.holdingItem)
        {
            speed = 40;
        }


        rightHand.transform.position = Vector3.Lerp(rightHand.transform.position, target, Time.deltaTime * speed);
        Vector3 l = rightHand.transform.localPosition;
        // Negating local x mirrors the right hand's local position across the local x axis for the
        // left hand.
        l.x *= -1;

        if (leftHandTarget)
        {
            leftHand.transform.position = leftHandTarget.position;
        }
        else
        {
            leftHand.transform.localPosition = l;
        }
    }

    public void DisableLeftHand()
    {
        leftHandTarget = null;
    }
    public void SetLeftHand(Transform point)
    {
        leftHandTarget = point;
    }
}
