/*
 * Drives a fishing rod item. The first button press plays the cast animation, marks the inventory
 * item busy and disables the character controller; 0.5 seconds later, the bobber is unparented and
 * launched. While cast, PhysicsStep integrates the bobber with gravity, drag and sphere-cast
 * bounces, and once a FishingHole is hit it floats the bobber toward the hole's centre and height.
 * Select then reels in: the hole is told the hook left the water, and 0.5 seconds later the bobber
 * eases back along reelCurve and control returns. Equip must run before the first cast, because it
 * supplies the character controller.
 */
using UnityEngine;

public class FishingRod : MonoBehaviour
{
    public GameObject bobber;
    Transform bobberTransform;
    Transform bobberParent;
    public AnimationCurve reelCurve;

    public float throwForce = 5;
    public float gravity = 0.1f;
    public float bounce = 0.5f;

    Animator anim;
    bool hasCast;
    bool cast;

    sCharacterController cc;
    sItemManager inventory;
    public FishingHole fishingHole;

    /// <summary>
    /// Set by ButtonPressed and consumed by the next Update, which then skips the reel-in check for
    /// that frame.
    /// </summary>
    bool buttonPressedFromInventory;

    Vector3 bobberPosition;
    public Vector3 velocity;
    public float reelDuration = 1;
    float reelTimeLeft;

    // Start is called before the first frame update
    void Start()
    {
        anim = GetComponent<Animator>();
        bobberTransform = bobber.transform;
        bobberParent = bobberTransform.parent;
    }

    // Update is called once per frame
    void Update()
    {
        MoveBobber();

        if(buttonPressedFromInventory)
        {
            buttonPressedFromInventory = false;
            return;
        }

        //ReelIn buttonpress
        if(hasCast && sInputManager.players[0].selectPressed)
        {
            // Clearing hookInWater lets the hole choose between resetting and spawning a caught
            // fish.
            hasCast = false;
            if (fishingHole != null)
                fishingHole.hookInWater = false;
            Invoke("ReelIn", 0.5f);
            anim.Play("Reel");
        }
    }

    void Equip()
    {
        cc = FindObjectOfType<sCharacterController>();
    }

    void PlaySound()
    {
        AudioSource source = GetComponent<AudioSource>();
        source.pitch = Random.Range(0.8f, 1.2f);
        source.Play();
    }

    void ButtonPressed(sItemManager inventory)
    {
        this.inventory = inventory;

        // A press while the line is already cast only sets the skip flag; reeling in goes through
        // select in Update.
        if (!hasCast)
        {
            //Cast buttonpress
            hasCast = true;
            anim.Play("Cast");
            Invoke("Cast", 0.5f);

            inventory.SetItemBusy(true);
            cc.enabled = false;
        }

        buttonPressedFromInventory = true;
    }

    void Cast()
    {
        cast = true;
        StartBobber();
    }

    void ReelIn()
    {
        cast = false;
        EndBobber();
        GiveControl();
    }

    void GiveControl()
    {
        inventory.SetItemBusy(false);
        cc.enabled = true;
    }

    void StartBobber()
    {
        // The bobber launches along the rod's up axis at throwForce. Unparenting it lets it move
        // in world space.
        velocity = transform.up * throwForce;
        bobberTransform.parent = null;
    }

    void EndBobber()
    {
        velocity = Vector3.zero;
        // reelTimeLeft counts down from reelDuration, so the curve is sampled from 0 to 1 over the
        // reel.
        reelTimeLeft = reelDuration;
        // This position is where the reel's ease-back starts.
        bobberPosition = bobberTransform.position;
        bobberTransform.parent = bobberParent;
        // Forgetting the hole makes the next cast collide and search again.
        fishingHole = null;
    }
    
    void MoveBobber()
    {
        if (cast)
        {
            PhysicsStep();
            return;
        }

        if(reelTimeLeft > 0)
            reelTimeLeft = Mathf.Max(0, reelTimeLeft - Time.deltaTime);

        // While the line is not cast, this runs every frame. Once reelTimeLeft hits 0 it pins the
        // bobber to its parent.
        bobberTransform.position = Vector3.Lerp(bobberPosition, bobberParent.position, reelCurve.Evaluate(1 - reelTimeLeft / reelDuration));
    }

    void PhysicsStep()
    {
        float g = gravity;
        Vector3 grav = Vector3.zero;

        // Drag is 0.5 in flight and 2 once on a hole, so the bobber settles.
        float drag = 0.5f;
        // Colliders are checked only until a hole is found; after that, the bobber ignores
        // collisions.
        if (!fishingHole)
            //v = distance / t
            PhysicsHit(velocity.magnitude * Time.deltaTime);
        else
        {
            drag = 2;
            // Below the hole's origin, gravity flips to push upward, so the bobber bobs around
            // that height. The horizontal pull toward the centre grows with distance. While the
            // fish is hooked, gravity is doubled and points down regardless.
            if (bobberTransform.position.y < fishingHole.transform.position.y)
                g *= -1;

            Vector3 dif = fishingHole.transform.position - bobberTransform.position;
            dif.y = 0;
            grav += dif;
            if (fishingHole.hooked)
                g = gravity * 2;
        }

        grav += g * -Vector3.up;
        // The velocity update is split into two half-steps around the position step, then drag is
        // applied by lerping toward zero.
        velocity += 0.5f * Time.deltaTime * grav;
        bobberTransform.position += velocity * Time.deltaTime;
        velocity += 0.5f * Time.deltaTime * grav;
        velocity = Vector3.Lerp(velocity, Vector3.zero, Time.deltaTime * drag);
    }

    void PhysicsHit(float delta)
    {
        Vector3 direction = velocity.normalized;

        RaycastHit hit;
        // The cast starts one frame-distance behind and spans two, covering both this frame's
        // movement and the next. With no names, LayerMask.GetMask() is 0, so its complement
        // selects every layer.
        if (Physics.SphereCast(bobberTransform.position - direction * delta, 0.325f, direction, 
            out hit, delta * 2, ~LayerMask.GetMask(), QueryTriggerInteraction.Ignore))
        {
            // A FishingHole-tagged hit hands the bobber to that hole and marks the hook as in the
            // water, with no bounce.
            if(hit.transform.CompareTag("FishingHole"))
            {
                fishingHole = hit.transform.GetComponent<FishingHole>();
                fishingHole.hookInWater = true;
                return;
            }
            // The normal component of velocity is reflected and scaled by bounce. With bounce 0.5,
            // a normal speed of −4 becomes +2, and tangential speed is kept. The sphere is then
            // placed one radius off the surface.
            velocity -= Vector3.Project(velocity, hit.normal) * (1 + bounce);
            bobberTransform.position = hit.point + hit.normal * 0.325f;
        }
    }
}
