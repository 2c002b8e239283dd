/*
 * Names the attached Pickup's object after label, and can format a float as a dollar string.
 */
using UnityEngine;

public class PurchaseUpgrade : MonoBehaviour
{
    Pickup pickup;
    public string label;
    public string description;
    public GameObject upgradeToggle;
    [Header("Cost")]
    public float price;
    private void Start()
    {
        pickup = GetComponent<Pickup>();
        pickup.pickup.name = label;
    }

    string ToMoney(float n)
    {
        float dollar = (int)n;
        
        // For example, 12.5 gives dollar 12 and 1250 mod 100 = 50, so "$12.50"; a single-digit
        // cent value gets a leading zero.
        string cent = (Mathf.Abs((int)(n*100)%100)).ToString();
        if (cent.Length<2)
        {
            cent = "0" + cent;
        }
        return "$" + dollar+"."+cent;
    }
}
