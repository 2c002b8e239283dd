/*
 * Runs a vending machine through one interaction point it creates as a child; the point's name and
 * position show the current action: buy, take or kick. ButtonPressed starts the Purchase
 * coroutine. Purchase charges the player, may reject the cash, and may jam the item until it is
 * kicked. It then either spawns the prefab at the dispenser or waits for the player to take the
 * item into the inventory. The dispensing flag blocks new purchases for the whole sequence, and
 * buyLabel carries the result text to the point for a few seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class VendingMachine : MonoBehaviour
{
    public GameObject prefab;
    public int itemIndex;
    public float cost = 5f;
    string buyLabel = "buy";
    public AudioClip insertCashSFX;
    public AudioClip rejectCashSFX;
    public AudioClip dispenseSFX;
    public AudioClip dropSFX;
    public AudioClip hitSFX;
    public Transform buttonPosition;
    private sHUD hud;
    private sItemManager itemManager;
    private AudioSource source;
    private Animator animator;
    bool dispensing;
    bool itemDispensed;
    bool itemStuck;
    public Transform dispensorPosition;
    InteractionPoint interactionPoint;
    
    private void Awake()
    {
        hud = FindObjectOfType<sHUD>();
        itemManager = FindObjectOfType<sItemManager>();
        source = GetComponent<AudioSource>();
        animator = GetComponent<Animator>();
        // The point is set to call ButtonPressed on this object.
        interactionPoint = new GameObject("buy").AddComponent<InteractionPoint>();
        interactionPoint.transform.SetParent(transform);
        interactionPoint.transform.localPosition = Vector3.zero;
        interactionPoint.listener = gameObject;
        interactionPoint.callback = "ButtonPressed";
    }

    private void Update()
    {
        UpdateInteractionPoint();
    }

    private void UpdateInteractionPoint()
    {
        // Later blocks can override this and each other, so kick wins over take and take wins over
        // buy.
        if(hud.money <= 0f)
        {
            interactionPoint.gameObject.SetActive(false);
        }

        // Buy shows only while idle with money left.
        if(CanBuy())
        {
            interactionPoint.gameObject.SetActive(true);
            interactionPoint.transform.localPosition = buttonPosition.localPosition;
            interactionPoint.gameObject.name = buyLabel;
        }

        if(itemDispensed)
        {
            interactionPoint.gameObject.SetActive(true);
            interactionPoint.transform.localPosition = dispensorPosition.localPosition;
            interactionPoint.gameObject.name = "take";
        }

        if(itemStuck)
        {
            interactionPoint.gameObject.SetActive(true);
            interactionPoint.transform.localPosition = dispensorPosition.localPosition;
            interactionPoint.gameObject.name = "kick";
        }
    }

    void SpawnPrefab()
    {
        Instantiate(prefab, dispensorPosition.position, dispensorPosition.rotation);
    }

    void TakeItem()
    {
        itemDispensed = false;
        itemManager.EquipItem(itemIndex);
    }

    void Kick()
    {
        itemStuck = false;
    }

    IEnumerator Purchase()
    {
        dispensing = true;
        source.PlayOneShot(insertCashSFX);
        // Takes at most what the player holds; for example, 3 against a cost of 5 charges 3, which
        // fails below and is refunded.
        float cash = Mathf.Min(hud.money, cost);
        hud.CashPay(cash, interactionPoint.transform.position);

        yield return new WaitForSeconds(2f);
        
        // Even with enough cash, about one purchase in a hundred is rejected.
        if (cash >= cost && Random.Range(0f,1f) > 0.01f)
        {
            source.PlayOneShot(dispenseSFX);
            animator.Play("Dispense");
            yield return new WaitForSeconds(0.7f);

            // Each pass has a one-in-three chance to jam, so jams can repeat; each one waits until
            // Kick clears itemStuck.
            while (Random.Range(0f,1f) < 0.33f)
            {
                itemStuck = true;
                yield return new WaitUntil(() => itemStuck == false);

                animator.Play("Shake");
                source.PlayOneShot(hitSFX);
                yield return new WaitForSeconds(0.4f);
            }
            

            animator.Play("Fall");
            yield return new WaitForSeconds(0.9f);
            // Without a prefab, the item is handed over later by TakeItem through
            // EquipItem(itemIndex).
            if(prefab)
            {
                SpawnPrefab();
            }
            else
            {
                itemDispensed = true;
            }
        }
        else
        {
            source.PlayOneShot(rejectCashSFX);
            if(cash < cost)
            {
                buyLabel = "not enough";
            }
            else
            {
                buyLabel = "try again";
            }
            yield return new WaitForSeconds(.5f);
            hud.CashEarn(cash, interactionPoint.transform.position);
        }

        // Continues at once unless an item is waiting to be taken.
        yield return new WaitUntil(() => !this.itemDispensed);
        yield return new WaitForSeconds(1f);
        // Purchases reopen 1 second after the item leaves, and the label resets 2 seconds after
        // that.
        dispensing = false;

        yield return new WaitForSeconds(2f);
        buyLabel = "buy";
    }

    public void PlayDropSFX()
    {
        source.PlayOneShot(dropSFX);
    }

    bool CanBuy()
    {
        return (!dispensing && hud.money > 0);
    }
    
    void ButtonPressed()
    {
        if(itemDispensed)
        {
            // The flag is cleared now so Purchase can continue; equipping follows 0.1 seconds
            // later.
            Invoke("TakeItem", .1f);
            itemDispensed = false;
            interactionPoint.gameObject.SetActive(false);
        }

        if(itemStuck)
        {
            Kick();
            interactionPoint.gameObject.SetActive(false);
        }

        // dispensing is still set during a purchase, so a take or kick press never starts a new
        // purchase as well.
        if(CanBuy())
        {
            interactionPoint.gameObject.SetActive(false);
            dispensing = true;
            StartCoroutine(Purchase());
        }
    }
}
