/*
 * Each frame, once the car is farther than distance from this object, it is moved to resetPoint
 * with zero linear velocity, and an active character is un-ragdolled and placed 2 units to the
 * car's right.
 */
using UnityEngine;

public class ResetContainer : MonoBehaviour
{
    public Transform resetPoint;
    public float distance;
    sCarController car;
    sCharacterRagdoll ragdoll;
    sCharacterController cc;

    void Start()
    {
        car = FindObjectOfType<sCarController>();
        cc = FindObjectOfType<sCharacterController>();
        ragdoll = FindObjectOfType<sCharacterRagdoll>();
    }

    // Update is called once per frame
    void Update()
    {
        if (Vector3.Distance(car.transform.position, transform.position) > distance)
        {
            car.transform.position = resetPoint.position;
            car.rb.transform.position = resetPoint.position;
            car.rb.linearVelocity = Vector3.zero;
            if (car.GuyActive)
            {
                if (ragdoll.ragdoll)
                {
                    // CancelInvoke drops pending delayed calls on the ragdoll before UndoRagdoll.
                    ragdoll.CancelInvoke();
                    ragdoll.UndoRagdoll();
                }
                cc.MoveTo(car.transform.position + car.transform.right * 2f);
            }

        }
    }
}
