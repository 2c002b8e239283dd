/*
 * Puts the player on foot at this object's position: after waiting one frame, Start activates the
 * character, moves it and its camera here, and then turns on hiding. From then on, LateUpdate pins
 * the car below the world origin every frame. The static carless flag tells other code the mode is
 * active until this object is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CarLessMode : MonoBehaviour
{
    private sCarController car;
    private sCharacterInteraction guy;
    private bool hideCar;
    /// <summary>
    /// Static, so every instance shares one value; it stays false during the first frame and is
    /// cleared in OnDestroy.
    /// </summary>
    public static bool carless;
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    IEnumerator Start()
    {
        car = FindObjectOfType<sCarController>();
        guy = FindObjectOfType<sCharacterInteraction>();

        yield return null;
        guy.SetActive(true);

        guy.GetComponent<sCharacterController>().MoveTo(transform.position);

        guy.cam.transform.position = transform.position;

        hideCar = true;
        carless = true;
    }

    private void OnDestroy()
    {
        carless = false;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        if(hideCar)
        {
            HideCar();
        }    
    }

    /// <summary>
    /// Runs in LateUpdate each frame, so the car is put back at (0, -10, 0) even if something moved
    /// it that frame; both the transform and the rigidbody position are set.
    /// </summary>
    void HideCar()
    {
        car.rb.freezeRotation = true;
        car.rb.constraints = RigidbodyConstraints.FreezePosition;
        car.rb.linearVelocity = Vector3.zero;
        car.transform.position = Vector3.zero - Vector3.up * 10f;
        car.rb.position = Vector3.zero - Vector3.up * 10f;
    }
}
