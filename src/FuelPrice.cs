/*
 * Prices a refuel as whole missing liters times costPerLiter, and turns a payment back into fuel.
 */
using UnityEngine;

public class FuelPrice : MonoBehaviour
{

    public float costPerLiter = 1.5f;

    private sHUD hud;

    // Start is called before the first frame update
    void Start()
    {
        hud = FindFirstObjectByType<sHUD>();
    }

    void UpdatePrice(sTransactionNPC npc)
    {
        // Example: capacity 50 and fuel 12.7 floor to 37 liters, priced at 55.5 with 1.5 per
        // liter.
        npc.price = Mathf.Floor(hud.fuelCapacity - hud.fuel) * costPerLiter;
    }

    public void MakePayment(float cost)
    {
        hud.fuel += cost / costPerLiter;
        hud.CashPay(cost, transform.position + Vector3.up);
    }
}
