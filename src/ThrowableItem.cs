/*
 * Keeps an item's colliders off while it is held. When used, it detaches the item from the
 * inventory and turns it into a loose physics object. Items marked startWithPhysics take the same
 * path on load with no inventory, so they get an ItemID and drop without a push.
 */
using UnityEngine;

public class ThrowableItem : MonoBehaviour
{
    public int itemInfoIndex = 1;
    Collider[] colliders;
    public bool startWithPhysics;
    sAmbiance ambiance;
    public bool allowThrow;

    private void Awake()
    {
        colliders = GetComponentsInChildren<Collider>();
        ambiance = FindObjectOfType<sAmbiance>();
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = false;
        }
        
        if (startWithPhysics)
        {
            MakeRigidbody();
        }
    }

    void Update()
    {
        
    }

    void AllowThrow()
    {
        allowThrow = true;
    }

    void PlaySound()
    {
        AudioSource source = GetComponent<AudioSource>();
        source.pitch = Random.Range(.8f,1.2f);
        source.Play();
    }

    void ButtonPressed(sItemManager inventory)
    {
        // While the player is inside, a held item can be thrown only once allowThrow is set.
        if(inventory != null && ambiance.playerInside.activeInHierarchy)
        {
            if(!allowThrow)
            {
                return;
            }
        }
        if (inventory!=null)
            inventory.DetachItem();

        Rigidbody rb = gameObject.AddComponent<Rigidbody>();
        if (inventory!=null)
            rb.AddForce(-transform.forward*3f, ForceMode.VelocityChange);
        rb.mass = 0.2f;
        for (int i = 0; i < colliders.Length; i++)
        {
            colliders[i].enabled = true;
        }
    }

    void MakeRigidbody()
    {
        gameObject.AddComponent<ItemID>().id = itemInfoIndex;
        // A null inventory skips the indoor check, the detach and the push.
        ButtonPressed(null);
    }
}
