/*
 * Gives a flammable object 60 health; each TakeDamage call removes one frame's deltaTime, so one
 * fire calling it every frame burns the object out in about 60 seconds.
 */
using UnityEngine;

public class FireDamage : MonoBehaviour
{
    public Collider objectCollider;
    float health = 60f;
    float ratePerFire = 1f;
    void Start()
    {
        
    }

    void Update()
    {
        if(health <= 0f)
        {
            Destroy(gameObject);
        }
    }

    public void TakeDamage()
    {
        health -= ratePerFire * Time.deltaTime;
    }
}
