/*
 * Charges a price once and unlocks the listed objects. With enough money at start it pays at once;
 * otherwise a coroutine waits for the car to drive off, then for the money to suffice, then for
 * the car to return and settle nearby.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ProximityPay : MonoBehaviour
{
    public sHUD hud;
    public float price;
    public GameObject[] toEnable;
    // Start is called before the first frame update
    void Start()
    {
        if (hud.money >= price)
        {
            Pay();
            return;
        }
        StartCoroutine(WaitToPay());
    }

    // Update is called once per frame
    void Update()
    {

    }
    IEnumerator WaitToPay()
    {
        // Requiring a departure first means a car already parked here at start must leave and come
        // back before paying.
        yield return new WaitUntil(() => CarNotInRange(transform));
        yield return new WaitUntil(() => hud.money >= price);
        yield return WaitUntilCarInRange(transform, 0.5f);
        Pay();
    }
    IEnumerator WaitUntilCarInRange(Transform t, float delay)
    {
        float timer = 0;
        while (true)
        {
            // The timer grows only while the car is within 5 units and slower than 0.2; leaving
            // the range resets it.
            if (Vector3.Distance(hud.navigation.car.transform.position, t.position) < 5)
            {
                if (hud.navigation.car.rb.linearVelocity.magnitude < 0.2f)
                {
                    timer += Time.deltaTime;
                }
            }
            else
            {
                timer = 0;
            }
            if (timer > delay)
            {
                break;
            }
            yield return null;
        }
    }
    void Pay()
    {
        // The money is sent by method name one second later, while the town count and objects
        // change at once.
        Invoke("SendPayment", 1f);
        hud.navigation.nTowns += 1;
        EnableGameObjects(toEnable);
    }
    void SendPayment()
    {
        hud.SendPayment(price);
    }
    bool CarNotInRange(Transform t)
    {
        return Vector3.Distance(hud.navigation.car.transform.position, t.position) > 6;
    }
    void EnableGameObjects(GameObject[] gameObjects)
    {
        foreach (GameObject g in gameObjects)
        {
            g.SetActive(true);
        }
    }
}
