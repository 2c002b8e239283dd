using UnityEngine;

/// <summary>
/// Damage of the truck from 0 (sound) to 1 (wrecked): every collision adds damagePerHit.
/// </summary>
public class CarDamage : MonoBehaviour
{
    public float damage;
    public float damagePerHit = 0.1f;

    public bool destroyed => damage >= 1f;

    void OnCollisionEnter(Collision collision)
    {
        damage = Mathf.Min(1f, damage + damagePerHit);
    }
}
