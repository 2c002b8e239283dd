/*
 * Runs the character's on-foot and in-car cycle and package handling for a truck. Start spawns
 * InteractionPoint objects around the car whose callback strings name methods of this class, and
 * Update rewires the camera target and distance, locks the closed tailgate, swaps door and flip
 * points when the car is upside down, and creates a pickup point for the first payload. The select
 * button goes through ButtonPress, which tries placing a carried package, then getting out, then
 * raises OnButtonPressed. The active flag means on foot, and packagePoint's first child is the
 * package whether carried or stowed in the truck.
 */
using System.Linq;
using sweatersDrive.sMap.Scripts;
using UnityEngine;
using UnityEngine.InputSystem;

public class sCharacterInteraction : MonoBehaviour
{
    //info
    public sCarController car;
    public Transform payloadPivot;
    public GameObject tailgate;
    public HingeJoint tailgateJoint;
    /// <summary>
    /// Hinge lower limit read in Start; ToggleTailgate restores it when opening, after the
    /// closed-lock in Update has raised min to max.
    /// </summary>
    float tailgateStartAngle;
    Rigidbody tailgateRb;
    public sCameraController cam;
    public Transform packagePoint;
    public GameObject packagePlatform;
    public sHUD hud;

    sCharacterController cc;
    sItemManager itemManager;

    //camera
    float camDistance;
    public Transform camTarget; //target to look at
    public Transform camOverrideTarget; //target to look at

    /// <summary>
    /// Set by OnTriggerStay while on foot near a CamTarget and cleared every FixedUpdate, so it
    /// only holds while the trigger keeps reporting.
    /// </summary>
    bool targetChanged; //did target change
    public bool relocateCameraWithInventory = true;

    /// <summary>
    /// True while on foot; Start's SetActive(false) flips it to false, so play begins in the car.
    /// </summary>
    bool active = true;
    public bool holdingPackage;
    public bool tailgateOpen;

    InteractionPoint[] doorsInteraction;
    InteractionPoint truckBedInteraction;
    InteractionPoint payloadInteraction;
    InteractionPoint[] flipInteraction;
    public delegate void ButtonPressed();
    public event ButtonPressed OnButtonPressed;

    GameObject cameraPivot;

    /// <summary>
    /// Copied to car.handbreakOn each Update; set when getting out below speed 8 and cleared once
    /// back in the car.
    /// </summary>
    bool handBreakOn;

    void Awake()
    {
        // Pivot one unit above the character's origin, parented so it follows; FixedUpdate makes
        // it the default camera target.
        cameraPivot = new GameObject("camPivot");
        cameraPivot.transform.parent = transform;
        cameraPivot.transform.localPosition = Vector3.up * 1;
    }

    void Start()
    {
        cc = GetComponent<sCharacterController>();
        itemManager = GetComponentInChildren<sItemManager>();
        camDistance = cam.camDistance;
        // Must come after cc, itemManager and camDistance are assigned, because ToggleActive uses
        // all three; this call puts the character in the car.
        SetActive(false);
        camTarget = transform;

        doorsInteraction = new InteractionPoint[2];

        // Door points sit 0.7 units to each side and 0.9 forward of the car's origin, parented to
        // the car so they move with it.
        doorsInteraction[0] = MakeActionPoint("get in", "ToggleActive", car.transform.position + car.transform.right * 0.7f + car.transform.forward * 0.9f);
        doorsInteraction[1] = MakeActionPoint("get in", "ToggleActive", car.transform.position + car.transform.right * -0.7f + car.transform.forward * 0.9f);
        doorsInteraction[0].ignoreItems = true;
        doorsInteraction[1].ignoreItems = true;

        // Tailgate point a quarter unit behind payloadPivot along the car's forward axis.
        truckBedInteraction = MakeActionPoint("open", "ToggleTailgate", payloadPivot.position - car.transform.forward / 4);

        flipInteraction = new InteractionPoint[2];

        flipInteraction[0] = MakeActionPoint("flip", "FlipCar", car.transform.position + car.transform.forward * 1);
        flipInteraction[1] = MakeActionPoint("flip", "FlipCar", car.transform.position + car.transform.forward * -1);

        if (tailgate)
            tailgateJoint = tailgate.GetComponent<HingeJoint>();

        // Without a hinge the setup stops here and tailgateRb stays unset; Update and
        // ToggleTailgate check tailgateJoint before touching the tailgate.
        if (!tailgateJoint)
            return;

        tailgateRb = tailgate.GetComponent<Rigidbody>();
        tailgateStartAngle = tailgateJoint.limits.min;
    }

    void Update()
    {
        if (sInputManager.players[0].selectPressed)
        {
            ButtonPress();
        }

        if (camTarget == null)
        {
            camTarget = transform;
        }

        // An empty packagePoint means nothing is carried or stowed, so the platform is hidden and
        // an open tailgate's point offers close rather than pick up.
        if (packagePoint.childCount == 0)
        {
            packagePlatform.SetActive(false);

            if (truckBedInteraction && truckBedInteraction.name != "close" && tailgateOpen)
            {
                truckBedInteraction.name = "close";
                truckBedInteraction.useIcon = false;
                truckBedInteraction.callback = "ToggleTailgate";
            }
        }

        if (active)
        {
            cam.target = camTarget;
        }
        else
        {
            cam.target = cam.carTarget;
        }

        // Camera distance per state, with a base of 8 for example: on foot near a CamTarget 10, on
        // foot otherwise 16, in the car 8.
        if (targetChanged && active)
        {
            cam.camDistance = camDistance * 1.25f;
        }
        else if (active)
        {
            cam.camDistance = camDistance * 2;
        }
        else
        {
            cam.camDistance = camDistance;
        }

        if (!active && tailgateOpen)
        {
            hud.AddWarning("tailgate open");
        }

        if (tailgate)
        {
            DoUpsideDown();
        }

        DetectPayload();

        // Once the closed tailgate swings within 2 degrees of its upper limit, min is raised to
        // max to lock it there and the motor is turned off; ToggleTailgate undoes both when
        // opening.
        if (tailgateJoint && !tailgateOpen)
        {
            if (tailgateJoint.angle > tailgateJoint.limits.max - 2)
            {
                JointLimits l = tailgateJoint.limits;
                l.min = l.max;
                tailgateJoint.limits = l;
                tailgateJoint.useMotor = false;
            }
        }

        // The tailgate body switches to kinematic together with the car body so the two are never
        // simulated differently.
        if (tailgateJoint)
            tailgateRb.isKinematic = car.rb.isKinematic;

        // Copied before the clear below, so a handbrake set on getting out reaches the car; after
        // re-entry the car sees the cleared value one frame later.
        car.handbreakOn = handBreakOn;

        if (!active)
        {
            handBreakOn = false;
        }

        if (!active)
        {
            return;
        }

        // Everything from here runs only on foot.
        if (!cc.enabled)
            cc.animator.SetBool("Move", false);

        DrawMarkers();

        // holdingPackage is derived from the platform's visibility rather than stored separately;
        // sPlayerHands reads it.
        holdingPackage = packagePlatform.activeSelf;
    }

    /// <summary>
    /// Sets active to the opposite so the toggle lands on onFoot. If getting out fails, active
    /// stays at !onFoot.
    /// </summary>
    public void SetActive(bool onFoot)
    {
        active = !onFoot;
        ToggleActive();
    }

    /// <summary>
    /// Creates a bare GameObject carrying an InteractionPoint whose listener is this object and
    /// whose callback is a method name, so the string must match a method in this class. The
    /// position is in world space, set after parenting.
    /// </summary>
    InteractionPoint MakeActionPoint(string name, string callback, Vector3 position, Transform parent)
    {
        GameObject go = new GameObject(name);
        InteractionPoint ip = go.AddComponent<InteractionPoint>();

        ip.transform.parent = parent;
        ip.transform.position = position;
        ip.listener = gameObject;
        ip.callback = callback;

        return ip;
    }

    /// <summary>
    /// Default overload parents the point to the car so it rides with the vehicle.
    /// </summary>
    InteractionPoint MakeActionPoint(string name, string callback, Vector3 position)
    {
        return MakeActionPoint(name, callback, position, car.transform);
    }

    /// <summary>
    /// Resets the camera target to the pivot, or to camOverrideTarget, which sCharacterRagdoll sets
    /// while ragdolled, every physics step; OnTriggerStay runs after this within the step and may
    /// replace it again.
    /// </summary>
    void FixedUpdate()
    {
        targetChanged = false;
        camTarget = cameraPivot.transform;

        if (camOverrideTarget)
        {
            camTarget = camOverrideTarget;
        }
    }

    void DoUpsideDown()
    {
        // A dot below 0.1 means the car's up axis is tilted more than about 84 degrees from world
        // up; then only the flip points are offered, otherwise only doors and tailgate.
        if (Vector3.Dot(car.transform.up, Vector3.up) < 0.1f)
        {
            flipInteraction[0].gameObject.SetActive(true);
            flipInteraction[1].gameObject.SetActive(true);

            doorsInteraction[0].gameObject.SetActive(false);
            doorsInteraction[1].gameObject.SetActive(false);
            truckBedInteraction.gameObject.SetActive(false);
        }
        else
        {
            flipInteraction[0].gameObject.SetActive(false);
            flipInteraction[1].gameObject.SetActive(false);

            doorsInteraction[0].gameObject.SetActive(true);
            doorsInteraction[1].gameObject.SetActive(true);
            truckBedInteraction.gameObject.SetActive(true);
        }
    }

    void FlipCar()
    {
        car.FlipCar();
    }

    /// <summary>
    /// When opening, the motor is released, a unit impulse at the top edge pushes the tailgate
    /// along its -forward, and the lower limit returns to its start value. The tailgate point then
    /// offers pick up if a package is stowed or close if the bed is empty, and offers open after
    /// closing. The Tailgate message carries the new state.
    /// </summary>
    public void ToggleTailgate()
    {
        if (tailgateJoint == null) return;
        car.ResetFreeze();

        tailgateOpen = !tailgateOpen;
        tailgateJoint.useMotor = !tailgateOpen;

        if (tailgateOpen)
        {
            tailgate.GetComponent<Rigidbody>().AddForceAtPosition(-tailgate.transform.forward, tailgate.transform.position + tailgate.transform.up, ForceMode.Impulse);

            JointLimits l = tailgateJoint.limits;
            l.min = tailgateStartAngle;
            tailgateJoint.limits = l;
        }

        gameObject.SendMessage("Tailgate", tailgateOpen);

        if (tailgateOpen)
        {

            if (packagePoint.childCount > 0)
            {
                truckBedInteraction.name = "pick up";
                truckBedInteraction.icon = new Rect(80, 32, 12, 12);
                truckBedInteraction.useIcon = true;
                truckBedInteraction.callback = "PickupFromTruck";
            }
            else
            {

                truckBedInteraction.name = "close";
                truckBedInteraction.useIcon = false;
                truckBedInteraction.callback = "ToggleTailgate";

            }
        }

        if (!tailgateOpen)
        {
            truckBedInteraction.name = "open";
            truckBedInteraction.useIcon = false;
            truckBedInteraction.callback = "ToggleTailgate";

        }

    }

    /// <summary>
    /// Only draws the placement marker while a package is carried; nothing is drawn otherwise.
    /// </summary>
    public void DrawMarkers()
    {
        Vector3 point = car.transform.position + car.transform.right * 0.5f + car.transform.forward * 0.5f;

        if (packagePlatform.activeSelf)
        {
            DrawPlaceMarkers();
            return;
        }

    }

    /// <summary>
    /// Keeps at most one payload pickup point. While none exists, the first PayloadObject gets a
    /// pick up point parented to it, which PickupPackage later uses to find the payload. With no
    /// PayloadObject, the first PayloadPickUpObject is moved into packagePoint hidden, as if placed
    /// in the truck, and converted to a PayloadObject; Destroy removes the old component at frame
    /// end.
    /// </summary>
    public void DetectPayload()
    {
        if (payloadInteraction == null)
        {
            PayloadObject payload = PayloadObject.PayloadObjects.FirstOrDefault();
            if (payload != null)
            {
                payloadInteraction = MakeActionPoint("pick up", "PickupPackage", payload.Transform.position, payload.Transform);
                payloadInteraction.icon = new Rect(80, 32, 12, 12);
                payloadInteraction.useIcon = true;
            }
            else
            {
                PayloadPickUpObject pickUp = PayloadPickUpObject.PayloadPickUpObjects.FirstOrDefault();
                if (pickUp != null)
                {
                    pickUp.Transform.parent = packagePoint;
                    pickUp.Transform.localPosition = Vector3.zero;

                    pickUp.name = "Placed In Truck";
                    pickUp.GameObject.SetActive(false);

                    GameObject pickUpObject = pickUp.GameObject;
                    Destroy(pickUpObject.GetComponent<PayloadPickUpObject>());
                    pickUpObject.AddComponent<PayloadObject>();
                }
            }
        }
    }

    /// <summary>
    /// Same spherecast as PlacePackage, so the marker shows what a press would do: a 0.5 radius
    /// sphere starting 6 units up and 1.5 units along -forward, the facing LookingAt uses, cast 10
    /// units down while ignoring triggers. Hits more than 3 units from the character draw nothing.
    /// </summary>
    public void DrawPlaceMarkers()
    {
        Vector3 origin = transform.position - transform.forward * 1.5f + transform.up * 6;
        RaycastHit hit;
        bool valid = Physics.SphereCast(origin, 0.5f, Vector3.down, out hit, 10, ~0, QueryTriggerInteraction.Ignore);
        Debug.DrawRay(origin, Vector3.down * 15);

        if (valid)
        {
            if (Vector3.Distance(transform.position, hit.point) > 3)
            {
                return;
            }

            // A body named Car means the truck bed: the label reads place when the tailgate is
            // open and open when it is shut.
            if (hit.rigidbody && hit.rigidbody.name == "Car")
            {
                hud.DrawWorldPointLabel(payloadPivot.position, tailgateOpen ? "place" : "open");
                return;
            }
            else
            {
                hud.DrawWorldPointMarker(hit.point);
            }
        }
    }

    /// <summary>
    /// Input System callback: only the performed phase counts, so the started and canceled phases
    /// do not press again.
    /// </summary>
    public void ButtonPress(InputAction.CallbackContext context)
    {
        if (!context.performed || PauseSystem.paused) return;

        ButtonPress();
    }

    /// <summary>
    /// Placing a carried package wins, then getting out of the car; only when both decline does
    /// OnButtonPressed fire. On foot and not carrying, the press goes straight to the event.
    /// </summary>
    public void ButtonPress()
    {
        if (PauseSystem.paused) return;

        if (PlacePackage()) return;
        if (!active && ToggleActive()) return;

        OnButtonPressed?.Invoke();
    }

    /// <summary>
    /// Invoked by name from the payload's InteractionPoint. Colliders are disabled so the carried
    /// payload does not collide with the character; destroying the point and clearing the field
    /// lets DetectPayload create one for the next payload.
    /// </summary>
    void PickupPackage()
    {
        GameObject payload = payloadInteraction.transform.parent.gameObject;
        payload.transform.parent = packagePoint;
        payload.transform.localPosition = Vector3.zero;

        foreach (Collider c in payload.GetComponentsInChildren<Collider>())
        {
            c.enabled = false;
        }

        packagePlatform.SetActive(true);


        Destroy(payloadInteraction.gameObject);
        payloadInteraction = null;

        gameObject.SendMessage("Package", false);
        cc.animator.Play("pickup");
    }

    /// <summary>
    /// Reverses the truck branch of PlacePackage: the stowed child is shown and renamed but stays
    /// under packagePoint, and the shown platform marks it as carried.
    /// </summary>
    void PickupFromTruck()
    {
        packagePoint.GetChild(0).gameObject.SetActive(true);
        packagePoint.GetChild(0).gameObject.name = "Payload";

        packagePlatform.SetActive(true);
        gameObject.SendMessage("Package", false);
        cc.animator.Play("pickup");
        car.ResetFreeze();

        truckBedInteraction.name = "close";
        truckBedInteraction.useIcon = false;
        truckBedInteraction.callback = "ToggleTailgate";
    }

    /// <summary>
    /// Returns true when the press was used. No hit, or a hit more than 3 units away, returns false
    /// so ButtonPress moves on. On the truck with the tailgate shut the press only opens it and the
    /// package stays carried; with it open the package is hidden under packagePoint; elsewhere it
    /// is unparented onto the hit point with the car's scale and colliders back on.
    /// </summary>
    bool PlacePackage()
    {
        if (!packagePlatform.activeSelf)
        {
            return false;
        }


        Vector3 origin = transform.position - transform.forward * 1.5f + transform.up * 6;
        RaycastHit hit;
        bool valid = Physics.SphereCast(origin, 0.5f, Vector3.down, out hit, 10, ~0, QueryTriggerInteraction.Ignore);
        Debug.DrawRay(origin, Vector3.down * 15);

        
        if (valid)
        {

            if (Vector3.Distance(transform.position, hit.point) > 3)
            {
                return false;
            }

            if (hit.rigidbody && hit.rigidbody.name == "Car")
            {
                if (tailgateOpen == false)
                {
                    ToggleTailgate();
                    return true;
                }
                else
                {
                    packagePoint.GetChild(0).gameObject.name = "Placed In Truck";
                    packagePoint.GetChild(0).gameObject.SetActive(false);

                    truckBedInteraction.name = "close";
                    truckBedInteraction.useIcon = false;
                    truckBedInteraction.callback = "ToggleTailgate";
                    car.ResetFreeze();
                }
            }
            else
            {
                Transform payload = packagePoint.GetChild(0);
                payload.parent = null;
                payload.position = hit.point;

                payload.localScale = car.transform.localScale;
                foreach (Collider c in payload.GetComponentsInChildren<Collider>())
                {
                    c.enabled = true;
                }
            }

            packagePlatform.SetActive(false);
            gameObject.SendMessage("Package", true);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Refuses above speed 20. Tries exit points 1.2 units to each side and 0.5 forward, right side
    /// first unless MirrorMode.mirrored swaps the order, and moves the character to the first free
    /// one.
    /// </summary>
    bool GetOut()
    {

        if (car.rb.linearVelocity.magnitude > 20)
        {
            return false;
        }

        Vector3[] points = new Vector3[]
        {
                car.transform.position + car.transform.right * 1.2f + car.transform.forward * 0.5f,
                car.transform.position + car.transform.right * -1.2f + car.transform.forward * 0.5f,
        };

        if (MirrorMode.mirrored)
        {
            points = new Vector3[]
            {
                car.transform.position + car.transform.right * -1.2f + car.transform.forward * 0.5f,
                car.transform.position + car.transform.right * 1.2f + car.transform.forward * 0.5f,
            };
        }

        for (int i = 0; i < points.Length; i++)
        {
            if (!ExitObstructed(points[i]))
            {
                cc.MoveTo(points[i]);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Any non-trigger collider within 0.5 units blocks the exit, except those on the Car layer, so
    /// the truck's own body does not count.
    /// </summary>
    bool ExitObstructed(Vector3 exitPoint)
    {
        return Physics.CheckSphere(exitPoint, 0.5f, ~LayerMask.GetMask("Car"), QueryTriggerInteraction.Ignore);
    }

    /// <summary>
    /// Returns false only when getting out fails, after a held item has already been put away.
    /// Entering schedules HideGuy after 0.35 s and aims the camera along the car's flattened
    /// forward. Leaving cancels that pending HideGuy so a fast re-exit is not sent to the origin,
    /// sets the handbrake below speed 8 and turns the character's forward opposite the car's.
    /// </summary>
    bool ToggleActive()
    {
        if (itemManager.holdingItem)
        {
            itemManager.BackButtonPressed();
        }

        if (active)
        {
            Invoke("HideGuy", 0.35f);
            active = false;
            cam.targetFacing = new Vector3(car.transform.forward.x, 0, car.transform.forward.z).normalized;
            cam.camDistance = camDistance;
            cam.target = cam.carTarget;

            car.SetBreaking(false);
        }
        else
        {
            if (!GetOut())
            {
                return false;
            }
            if (car.rb.linearVelocity.magnitude < 8)
            {
                handBreakOn = true;
                gameObject.SendMessage("Handbreak");
            }

            CancelInvoke();
            active = true;
            cam.camDistance = camDistance * 2;
            transform.LookAt(transform.position - car.transform.forward);
        }
        camTarget = cameraPivot.transform;
        targetChanged = false;
        cc.animator.Play("pickup");
        gameObject.SendMessage("DoorOpen");
        cc.enabled = active;
        car.GuyActive = active;
        cam.fixedPerspective = active;

        // Applies in both directions: above speed 6 the character ragdolls with the car's
        // velocity, so leaving at speed 7 both sets the handbrake and ragdolls.
        if (car.rb.linearVelocity.magnitude > 6)
        {
            gameObject.SendMessage("Ragdoll", car.rb.linearVelocity);
        }

        return true;
    }

    /// <summary>
    /// Parks the character at the world origin while it is in the car or ragdolled.
    /// </summary>
    public void HideGuy()
    {
        cc.MoveTo(Vector3.zero);

    }

    /// <summary>
    /// Only on foot: SetActive(true) runs the exit path again, placing the character at a free exit
    /// point beside the car.
    /// </summary>
    public void ResetGuy()
    {
        if (!active) return;

        SetActive(true);
    }

    /// <summary>
    /// dir is not normalised, so the 0.2 threshold scales with distance: a point 2 units straight
    /// ahead scores 2, while one 0.1 units ahead scores 0.1 and fails.
    /// </summary>
    public bool LookingAt(Vector3 point)
    {
        Vector3 dir = point - transform.position;
        dir.y = 0;

        return Vector3.Dot(dir, -transform.forward) > 0.2f;
    }

    /// <summary>
    /// Overrides the camera target while on foot inside a CamTarget trigger, unless the inventory
    /// is open and relocateCameraWithInventory is set.
    /// </summary>
    private void OnTriggerStay(Collider other)
    {
        if (active && other.CompareTag("CamTarget"))
        {
            if (itemManager.display.inventoryOpen && relocateCameraWithInventory)
            {
                return;
            }

            camTarget = other.transform;
            targetChanged = true;
        }
    }
}
