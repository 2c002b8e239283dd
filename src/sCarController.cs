/*
 * Simulates an arcade car on a Rigidbody. Each Update reads input (from sInputManager when player
 * is 0 or more), smooths steering and calls Move. Move adds downforce or air torque, then runs
 * three steps per wheel: DoWheelPhysics for drive, speed-limit and drag forces, ApplyFriction for
 * sideways grip plus dust, skid and snow particles, and UpdateWheelView for the wheel meshes.
 * Grounding is a raycast per suspension, and its contactTag picks a Materials entry that scales
 * power, grip and speed limit. Forces use clampedDeltaTime, and a still, upright car is frozen
 * after two seconds.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

public class sCarController : MonoBehaviour
{
    //physics
    [HideInInspector] public Rigidbody rb;
    public Vector3 centerOfMass;
    public Transform centerOfMassVisual;
    public Transform payloadPivot;
    
    public float wheelOffset = 0.5f;
    [Header("Dust")]
    public Color dirtColor;
    public Color smokeColor;

    [Header("Wheels")]
    public Wheel[] wheels;

    [Serializable]
    public class Material
    {
        public string name;
        public bool enforceSpeedLimit;
        public float drivePowerScale = 1;
        public float frictionScale = 1;
        public float speedLimitScale = 1;

    }
    [Header("Materials")]
    public Material[] materials;

    [Space] public float maxDrivePower = 600;
    public float maxSpeed = 100;
    public float maxSpeedScale = 1;
    public float drivePowerScale = 1f;
    /// <summary>
    /// Scales the push once a wheel passes its material's speed-limit fraction; the sign decides
    /// whether it pushes with or against the wheel's motion.
    /// </summary>
    public float speedLimitForce;
    [Space] public float downForce;
    public AnimationCurve powerCurve;
    /// <summary>
    /// Times drivePowerScale, the wheel speed that full throttle alone aims for; forward speed
    /// below it counts as wheelspin.
    /// </summary>
    public float tireSpinThreashold = 2f;
    public float decelerationForce = 10;

    [Space] public float steeringAngle = 45f;
    public AnimationCurve steeringCurve;
    public AnimationCurve throttleCurve;
    /// <summary>
    /// Replaced in Awake by the saved SteeringSensitivity preference, or 0.5 when none is stored.
    /// </summary>
    public float steeringSensetivity = 1;

    //input
    public Vector2 input;
    /// <summary>
    /// Curve-shaped input from SetInput; Update eases input.x toward it and copies y directly.
    /// </summary>
    Vector2 targetInput;
    bool breaking;
    [HideInInspector]
    public bool handbreakOn;

    float drag;
    float angularDrag;

    bool guyActive;
    public bool GuyActive { get { return guyActive; } set { guyActive = value; } }

    public Camera carCamera;
    [HideInInspector]
    public sPathFinder navigation;


    [HideInInspector]
    public float fuelScale = 1;
    /** script references **/
    [HideInInspector]
    public Headlights headlights;
    
    [Serializable]
    public class Wheel
    {
        public sSuspension suspention;
        public Transform view;
        public Transform snowTread;
        public Transform iceChains;
        [HideInInspector]
        public ParticleSystem dustParticles;
        [HideInInspector]
        public ParticleSystem skidParticles;
        [HideInInspector]
        public ParticleSystem snowTireParticles;
        [HideInInspector]
        public ParticleSystem snowSkidParticles;
        [HideInInspector]
        public float viewRotationVelocity;
        public bool steering;
        public bool drive;
        [Space] public float maxFrictionForce = 500;
        public float currentFriction;
        public float slide;
        public float speedScale;
        public AnimationCurve frictionCurve;
    }

    [HideInInspector]
    public float airTime;
    /// <summary>
    /// Seconds the car has been still and upright with no throttle; past 2 the body is frozen.
    /// </summary>
    public float freezeTimer;
    public int player;
    /// <summary>
    /// Time.deltaTime capped at 0.0333 s, so a 0.1 s frame adds force as if it lasted 0.0333 s.
    /// </summary>
    public float clampedDeltaTime;
    [HideInInspector]
    public Vector3 lastPositionOnGround;
    /// <summary>
    /// Both are updated only while Grounded holds, i.e. every wheel touches material 1.
    /// </summary>
    [HideInInspector]
    public Quaternion lastOrientationOnGround;
    private void Awake()
    {
        rb = GetComponent<Rigidbody>();
        // Start value only; Move overwrites the centre of mass each frame.
        rb.centerOfMass = new Vector3(0, -0.6f, 0);
        // Sized for four, so wheels must hold at most four entries.
        wheelPositions = new Vector3[4];
        for (int i = 0; i < wheels.Length; i++)
        {
            // Each wheel view needs ParticleSystem children in the order dust, skid, snow skid,
            // with an optional fourth for snow tires.
            var p = wheels[i].view.GetComponentsInChildren<ParticleSystem>();
            wheels[i].dustParticles = p[0];
            wheels[i].skidParticles = p[1];
            wheels[i].snowSkidParticles = p[2];
            wheels[i].snowTireParticles = p.Length > 3 ? p[3] : null;
            wheelPositions[i] = wheels[i].view.localPosition;
        }
        drag = rb.linearDamping;
        angularDrag = rb.angularDamping;
        headlights = GetComponentInChildren<Headlights>();
        steeringSensetivity = PlayerPrefs.GetFloat("SteeringSensitivity", 0.5f);
        lastPositionOnGround = transform.position;
        lastOrientationOnGround = transform.rotation;
    }
    bool reverse;
    public Vector3[] wheelPositions;
    public bool overridePhysics;
    private void Update()
    {
        clampedDeltaTime = Mathf.Min(0.0333f, Time.deltaTime);
        centerOfMassVisual.localPosition = rb.centerOfMass;
        // Skips input, forces and ground tracking; only the centre-of-mass visual above still
        // updates.
        if (overridePhysics == true)
        {
            return;
        }
        if (Grounded())
        {
            lastPositionOnGround = transform.position;
            lastOrientationOnGround = transform.rotation;
        }
        // A negative player takes no input from sInputManager, leaving targetInput to the
        // InputAction callbacks or other SetInput callers.
        if (player >= 0)
        {
            SetInput(sInputManager.players[player].driveInput);

            SetBreaking(sInputManager.players[player].brakePressed);

            // Brakes are reset from brakePressed every frame, then reverse throttle while still
            // rolling forward turns into braking until the car stops or reverses.
            if (input.y < 0)
            {
                if (Vector3.Dot(rb.linearVelocity.normalized, transform.forward) > 0)
                {
                    breaking = true;
                    SetBreaking(true);
                }

            }
        }

        // Pausing returns after input is read but before any force is applied.
        if (PauseSystem.paused == true)
        {
            return;
        }
        // Steering eases toward its target at this rate, at least 1 (sensitivity 0.5 gives 3),
        // while releasing to under 0.01 recentres at rate 10.
        var factor = Mathf.Max(1, 6 * steeringSensetivity);
        input.x = Mathf.Lerp(input.x, targetInput.x, Time.deltaTime * (Mathf.Abs(targetInput.x) < 0.01 ? 10 : factor));
        input.y = targetInput.y;
        Move();
        if(Airbourne())
        {
            airTime += Time.deltaTime;
            // Leaving the ground lifts any rest freeze so the body can rotate and fall.
            if (rb.freezeRotation == true)
            {
                ResetFreeze();
            }

        }
        else
        {
            airTime = 0;
        }
        centerOfMassVisual.localPosition = rb.centerOfMass;
    }
    public void InvokeFlipCar(InputAction.CallbackContext context)
    {
        if(context.performed == false)
        {
            return;
        }
        // The string must match FlipCar; it runs 0.1 s later, and only for the performed phase.
        Invoke("FlipCar", 0.1f);
    }
    public void FlipCar()
    {
        // Only yaw survives: after resetting to identity, the signed angle from the flattened
        // heading to world forward is negated into a yaw. Facing +x, the angle is -90, so yaw
        // becomes 90 and the car again faces +x, lifted 2 units with all velocity cleared.
        Vector3 heading = transform.forward;
        heading.y = 0;
        //basically rotate the car on the y axis so that its facing the same way.
        ResetFreeze();
        transform.rotation = Quaternion.identity;
        float angle = Vector3.SignedAngle(heading, transform.forward, transform.up);
        transform.eulerAngles = new Vector3(0, -angle, 0);
        transform.position += Vector3.up * 2;
        // Copying to the Rigidbody makes physics use the new pose at once.
        rb.rotation = transform.rotation;
        rb.position = transform.position;
        rb.angularVelocity = new Vector3();
        rb.linearVelocity = new Vector3();
    }
    public void SetInput(InputAction.CallbackContext context)
    {
        SetInput(context.ReadValue<Vector2>());
    }
    public void SetInput(Vector2 input)
    {
        targetInput = input;
        // Curves act on the magnitude and the sign is put back, so they only need 0 to 1: a steer
        // of -0.5 becomes -steeringCurve(0.5).
        targetInput.x = steeringCurve.Evaluate(Mathf.Abs(targetInput.x)) * Mathf.Sign(targetInput.x); 
        targetInput.y = throttleCurve.Evaluate(Mathf.Abs(targetInput.y)) * Mathf.Sign(targetInput.y);

    }

    public void SetBreak(InputAction.CallbackContext context)
    {
        // Started sets the brake and canceled releases it; performed changes nothing.
        if (context.started)
        {
            SetBreaking(true);
        }
        if (context.canceled)
        {
            SetBreaking(false);
        }
    }
    public void SetBreaking(bool b)
    {
        breaking = b;
        // Needs the Headlights child found in Awake.
        headlights.Break(b);
    }

    private void Move()
    {
        // While guyActive, driving input is zeroed each frame and handbreakOn keeps the brakes on.
        if (guyActive)
        {
            input = Vector2.zero;
            if (handbreakOn) { SetBreaking(true); }
        }
        Vector3 turnDirection = Quaternion.AngleAxis(GetSteeringAngle(), transform.up) * transform.forward;
        Debug.DrawRay(transform.position + transform.forward, turnDirection);

        if(Airbourne() == false) //runs when not airborne
        {
            // Centre of mass moves from (0, -0.2, 0) at rest to centerOfMass at speed 10 or more;
            // at 5 it is halfway.
            rb.centerOfMass = Vector3.Lerp(new Vector3(0, -0.2f, 0), centerOfMass, Mathf.Clamp01(rb.linearVelocity.magnitude / 10));
            // Downforce grows with speed up to the scaled max speed: with maxSpeed 100 and scale
            // 1, speed 50 gives half of downForce.
            rb.AddForce(clampedDeltaTime * Mathf.Lerp(0, downForce, rb.linearVelocity.magnitude / (maxSpeed * maxSpeedScale)) * -transform.up);
        }
        else //runs when airbourne
        {
            // In the air throttle pitches and steering yaws the body, with the centre of mass
            // moved to its origin.
            rb.AddTorque(clampedDeltaTime * transform.right * -input.y * 100);
            rb.AddTorque(clampedDeltaTime *  transform.up * input.x * 100);
            rb.centerOfMass = new Vector3(0f, 0f, 0f);
        }

        for (int i = 0; i < wheels.Length; i++)
        {
            DoWheelPhysics(wheels[i]);
            UpdateWheelView(wheels[i]);
        }
        Vector3 horizontalVelocity = rb.linearVelocity;
        horizontalVelocity.y = 0;

        if (Mathf.Abs(input.y) < 0.01f && horizontalVelocity.magnitude < 1) //if the wheel gets really slow, zero out the linear velocity so it can sleep
        {
            // At 0.5 units/s and dt 0.016 the factor is 8, which Lerp clamps to 1, so horizontal
            // velocity is cleared at once while vertical velocity is kept.
            float lerpFactor = 1000 * (1- horizontalVelocity.magnitude) * clampedDeltaTime;
            if (horizontalVelocity.magnitude < 0.01) { lerpFactor = 1; }
            if(!rb.isKinematic)
            {
                rb.linearVelocity = Vector3.Lerp(rb.linearVelocity, new Vector3(0, rb.linearVelocity.y, 0), lerpFactor);
            }
            
        }

        //when slowly nearing the edge of a cliff, its possible that the wheels are still grounded.
        if(Mathf.Abs(input.y) < 0.01f && Vector3.Dot(Vector3.up, transform.up) > 0.5f && rb.linearVelocity.magnitude < 0.1)
        {
            // After 2 s with no throttle, under 60 degrees of tilt and speed below 0.1, rotation
            // and position freeze; any other frame clears them. A frozen body stays slow, so this
            // holds until throttle, tilt or leaving the ground.
            freezeTimer += Time.deltaTime;
            if(freezeTimer > 2)
            {
                rb.freezeRotation = true;
                rb.constraints = RigidbodyConstraints.FreezePosition;
            }
        }
        else
        {
            freezeTimer = 0;
            rb.freezeRotation = false;
            rb.constraints = RigidbodyConstraints.None;
        }
    }
    /// <summary>
    /// Called by FlipCar and when airborne in Update.
    /// </summary>
    public void ResetFreeze()
    {
        freezeTimer = 0;
        rb.freezeRotation = false;
        rb.constraints = RigidbodyConstraints.None;
    }

    private float GetSteeringAngle()
    {
        // Degrees about the car's up axis: 45 with input.x 0.5 gives 22.5.
        return steeringAngle * input.x;
    }

    private void DoWheelPhysics(Wheel wheel)
    {
        Vector3 turnDirection = Quaternion.AngleAxis(GetSteeringAngle(), transform.up) * transform.forward;
        Vector3 direction = wheel.steering ? turnDirection : transform.forward;
        
        // A wheel without contact stops its particles, clears slide and adds no force.
        if (GetIsGrounded(wheel.suspention) == false)
        {
            ParticleSystem.EmissionModule emiss = wheel.dustParticles.emission;
            emiss.rateOverDistance = 0;
            ParticleSystem.MainModule skid = wheel.skidParticles.main;
            skid.startColor = Color.clear;

            ParticleSystem.EmissionModule snowEmiss = wheel.snowSkidParticles.emission;
            snowEmiss.rateOverDistance = 0;
            if(wheel.snowTireParticles)
            {
                ParticleSystem.EmissionModule snowTireEmiss = wheel.snowTireParticles.emission;
                snowTireEmiss.rateOverDistance = 0;
                
            }
            wheel.slide = 0;
            return;
        }
        Vector3 wheelVelocity = rb.GetPointVelocity(wheel.suspention.position);
        int materialIndex = GetMaterialIndex(wheel);
        Material mat = materials[materialIndex];

        float modifiedDrivePowerScale = drivePowerScale;
        float modifiedMaxSpeedScale = maxSpeedScale;

        // Low fuel caps power at 90% and top speed at 70%, except on material 3: fuelScale 0.5
        // gives x0.9 and x0.7, while 0.95 gives x0.95 for both.
        if(fuelScale < 1 && materialIndex != 3)
        {
            modifiedDrivePowerScale = drivePowerScale * Mathf.Max(0.9f, fuelScale);
            modifiedMaxSpeedScale = maxSpeedScale * Mathf.Max(0.7f, fuelScale);
        }
        // powerCurve reads the wheel's fraction of scaled top speed: 50 of 100 samples it at 0.5.
        float drivePower = powerCurve.Evaluate(wheelVelocity.magnitude / (maxSpeed * modifiedMaxSpeedScale)) * maxDrivePower * mat.drivePowerScale * modifiedDrivePowerScale;
        
        if (input.y < 0)
        {
            drivePower *= 0.5f;
        }

        if (wheel.drive)
        {
            // Only drive wheels push, along the steered direction for steering wheels.
            rb.AddForceAtPosition(drivePower * input.y * clampedDeltaTime * direction, wheel.suspention.position);
        }

        ApplyFriction(wheel);

        if (mat.enforceSpeedLimit)
        {
            // Overshoot past the limit, rescaled to the remaining range: maxSpeed 100,
            // speedLimitScale 0.5 and wheel speed 75 give (0.75 - 0.5) / 0.5 = 0.5; below the
            // limit it is 0.
            float speed = Mathf.Max(0, (wheelVelocity.magnitude / (maxSpeed * modifiedMaxSpeedScale) - mat.speedLimitScale) / (1 - mat.speedLimitScale));
            Vector3 force = speed * speedLimitForce * clampedDeltaTime * wheelVelocity.normalized;
            // Each unit of overshoot raises slide by 20.
            wheel.slide = Mathf.Max(wheel.slide,speed * 20);
            rb.AddForceAtPosition(force, wheel.suspention.position);
        }

        float dragScalar = 1;

        Vector3 inputDir = transform.forward * input.y;
        // From 0 to 1, how far the wheel moves against the throttle direction; fully against makes
        // dragScalar 4.
        float oppositeDir = -Mathf.Min(Vector3.Dot(wheelVelocity.normalized, inputDir), 0);

        dragScalar += oppositeDir * 3;

        // Brake with throttle above 0.1 halves drag; brake alone gives 10 on steering wheels and 2
        // on the rest.
        if(breaking && Mathf.Max(0, input.y) > 0.1f)
        {
            dragScalar = 0.5f;
        }
        else if(breaking)
        {
            dragScalar = 10;
            if (!wheel.steering)
            {
                dragScalar = 2;
            }
        }

        // Drag acts only along the car's forward axis, and only while coasting, braking or pushing
        // against the motion.
        Vector3 dragForce = -decelerationForce * dragScalar * clampedDeltaTime * Vector3.Project(wheelVelocity, transform.forward);
        if (Mathf.Abs(input.y) < 0.01f || breaking || oppositeDir > 0)
        {
            rb.AddForceAtPosition(dragForce, wheel.suspention.position);
        }
    }
    private void ApplyFriction(Wheel wheel)
    {
        Vector3 turnDirection = Quaternion.AngleAxis(GetSteeringAngle(), transform.up) * transform.forward;
        Vector3 direction = wheel.steering ? turnDirection : transform.forward;

        Vector3 wheelPos = wheel.suspention.position;
        Vector3 wheelVelocity = rb.GetPointVelocity(wheelPos);
        int materialIndex = GetMaterialIndex(wheel);
        Material mat = materials[materialIndex];
        // Slip is measured against the wheel's own heading, so steered wheels resist motion across
        // their turned direction.
        Vector3 forwardVelocity = Vector3.Project(wheelVelocity, direction);
        Vector3 sideVelocity = wheelVelocity - forwardVelocity;
        float sidewaysSpeed = sideVelocity.magnitude;

        float tireSpinAmount = 0;
        // Driven wheels add wheelspin to slip: throttle 1, threshold 2, scale 1 and forward speed
        // 0.5 add 1.5.
        if (wheel.drive == true) 
        {
            tireSpinAmount = Mathf.Max(0,input.y) * tireSpinThreashold * drivePowerScale;
            sidewaysSpeed += Mathf.Max(0, tireSpinAmount - forwardVelocity.magnitude);
        }
        float frictionForce = wheel.frictionCurve.Evaluate(sidewaysSpeed / wheel.speedScale);
        frictionForce *= wheel.maxFrictionForce * mat.frictionScale;
        frictionForce *= wheel.suspention.frictionScale;
        // Braking cuts grip to a quarter with throttle above 0.1, otherwise to half.
        if (breaking && input.y > 0.1f)
        {
            frictionForce *= 0.25f;
        }
        else if(breaking)
        {
            frictionForce *= 0.5f;
        }

        wheel.currentFriction = frictionForce;

        rb.AddForceAtPosition(clampedDeltaTime * wheel.currentFriction * -sideVelocity, wheelPos);
        Debug.DrawRay(wheelPos, -sideVelocity, Color.red);


        ParticleSystem.EmissionModule emiss = wheel.dustParticles.emission;
        ParticleSystem.MainModule dust = wheel.dustParticles.main;
        ParticleSystem.MainModule skid = wheel.skidParticles.main;

        ParticleSystem.EmissionModule snowEmiss = wheel.snowSkidParticles.emission;
        ParticleSystem.MainModule snowSkid = wheel.snowSkidParticles.main;
        float particleAhead = Vector3.SignedAngle(wheel.view.forward, wheelVelocity, wheel.view.up);
        // Turns the snow skid emitter's grandparent toward the direction of travel, so that
        // emitter needs two parents above it.
        wheel.snowSkidParticles.transform.parent.parent.localEulerAngles = Vector3.up * particleAhead;

        float smokePuffs = 0.5f;
        float dustPuffs = 0.1f;

        // 0 when rolling straight, 1 when sliding fully sideways or braking.
        float sideVelocityFactor = Mathf.Abs(Vector3.Dot(wheelVelocity.normalized, sideVelocity.normalized));

        if(breaking)
        {
            sideVelocityFactor = 1;
        }

        // Dirt tags use the dirt colour and full snow puffs; other ground uses the smoke colour
        // with smaller puffs.
        if (wheel.suspention.contactTag == "offRoad" || wheel.suspention.contactTag == "DeepSnow") //dirt
        {
            dust.startColor = dirtColor;
            dustPuffs = 1;
        }
        else //default smoke from ground
        {
            dust.startColor = smokeColor;
            smokePuffs = 0.25f;
        }

        

        GetIsGrounded(wheel.suspention, out RaycastHit results, out float alignment);
        // How much the hit faces up, times alignment squared.
        float grounding = Mathf.Max(0,Vector3.Dot(Vector3.up, results.normal)) * alignment * alignment;


        // Base of 2 plus sideways and spin terms: factor 1, smokePuffs 0.5 and spin excess 1.5
        // give 0.5 + 0.75 + 2 = 3.25.
        float dustParticleScale = Mathf.Max(0,(sideVelocityFactor * smokePuffs) + Mathf.Max(0, tireSpinAmount - forwardVelocity.magnitude) / 2 + 2);


        emiss.rateOverDistance = dustParticleScale * alignment * wheel.suspention.frictionScale;
        snowEmiss.rateOverTime = 0;
        snowEmiss.rateOverDistance = dustPuffs * sideVelocityFactor * 50 * Mathf.Clamp01(wheelVelocity.magnitude - 0.2f) * wheel.suspention.frictionScale/2;
        snowSkid.startSpeed = wheelVelocity.magnitude;

        sideVelocityFactor = sideVelocityFactor *  10 * Mathf.Min(wheelVelocity.magnitude,1);
        
        // Slide uses the sideways factor times 10, fading out below 1 unit/s, plus half the
        // wheelspin.
        wheel.slide = Mathf.Max(0, sideVelocityFactor + Mathf.Max(0, tireSpinAmount - forwardVelocity.magnitude) / 2) * alignment * wheel.suspention.frictionScale;

        // Removing the base 2 shows skid marks only with slip: 3.25 with threshold 2 and scale 1
        // goes 0.625 of the way to half-transparent white, before grounding squared.
        skid.startColor = Color.Lerp(Color.clear, new Color(1, 1, 1, 0.5f), Mathf.Min(1,((dustParticleScale-2) / (tireSpinThreashold * drivePowerScale)))*grounding*grounding);
        if (wheel.snowTireParticles)
        {
            ParticleSystem.EmissionModule snowTireEmiss = wheel.snowTireParticles.emission;
            ParticleSystem.MainModule snowTireParticles = wheel.snowTireParticles.main;
            // Recomputed because tireSpinAmount above stays 0 on wheels without drive.
            tireSpinAmount = Mathf.Max(0, input.y) * tireSpinThreashold * drivePowerScale;
            float snowParticleScale = Mathf.Max(0, tireSpinAmount - forwardVelocity.magnitude);
            snowTireEmiss.rateOverTime = 0;
            snowTireEmiss.rateOverDistance = snowParticleScale * 4;
            snowTireParticles.startSpeed = (wheel.view.forward * -10 + wheelVelocity).magnitude;
        }
    
    }

    private void UpdateWheelView(Wheel wheel)
    {
        if (overridePhysics == true)
        {
            return;
        }
        bool grounded = GetIsGrounded(wheel.suspention);
        Vector3 turnDirection = Quaternion.AngleAxis(GetSteeringAngle(), transform.up) * transform.forward;
        Vector3 direction = wheel.steering ? turnDirection : transform.forward;

        float wheelOffsetOffset = wheelOffset;

        if (wheel.suspention.contactTag == "offRoad" || wheel.suspention.contactTag == "DeepSnow")
        {
            wheelOffsetOffset += 0.05f;
        }

        // Mesh height follows 75% of the suspension offset, lowered by wheelOffset and a further
        // 0.05 on dirt or deep snow.
        float newLocalPosY = wheel.suspention.transform.localPosition.y + wheel.suspention.offset * 0.75f - wheelOffsetOffset;
        
        wheel.view.localPosition = new Vector3(wheel.view.localPosition.x, newLocalPosY, wheel.view.localPosition.z);

        if (wheel.steering)
        {
            wheel.view.localEulerAngles = new Vector3(wheel.view.localEulerAngles.x, GetSteeringAngle(), wheel.view.localEulerAngles.z);
        }

        float wheelVelocity = Vector3.Dot(rb.GetPointVelocity(wheel.suspention.position), direction);

        if (!wheel.steering)
        {
            // Under throttle, non-steering wheels turn faster than ground speed, up to threshold
            // times drivePowerScale, shown as wheelspin.
            wheelVelocity += input.y * Mathf.Max(0, tireSpinThreashold * drivePowerScale - Mathf.Abs(wheelVelocity)) ;
        }
        
        float wheelRadius = 0.3f;
        // Uses a 0.3 radius: 3 units/s gives 10 rad/s.
        float radianWheelVelocity = wheelVelocity / (wheelRadius);

        if (wheel.suspention.contactTag == "Ice") //snow chains ;)
        {
            // Chains grow to 1.08 on Ice and shrink to 0.5 elsewhere.
            wheel.iceChains.localScale = Vector3.Lerp(wheel.iceChains.localScale, Vector3.one * 1.08f, Time.deltaTime*2);
        }
        else
        {
            wheel.iceChains.localScale = Vector3.Lerp(wheel.iceChains.localScale, Vector3.one*0.5f, Time.deltaTime*2);
        }

        // Grounded wheels ease to their rolling rate; airborne ones spin down more slowly.
        if (grounded == true)
        {
           wheel.viewRotationVelocity = Mathf.Lerp(wheel.viewRotationVelocity, radianWheelVelocity, Time.deltaTime * 10);
        }
        else
        {
            wheel.viewRotationVelocity = Mathf.Lerp(wheel.viewRotationVelocity, 0, Time.deltaTime * 2);
        }
        
        //increase tire size when snow-rollin
        float targetScale = Mathf.Lerp(0.8f, 1.2f, Mathf.Abs(wheel.viewRotationVelocity) / 90);

        wheel.snowTread.localScale = new Vector3(targetScale, targetScale, targetScale);
        wheel.view.GetChild(0).Rotate(new Vector3(1, 0, 0), wheel.viewRotationVelocity * Mathf.Rad2Deg * Time.deltaTime);
    }
    public bool GetIsGrounded(sSuspension wheel)
    {
        // Casts from a point offset by the suspension's local height along the car's up axis back
        // to the suspension itself, ignoring the Car layer.
        Vector3 origin = wheel.transform.position - wheel.transform.localPosition.y * rb.transform.up;
        Vector3 direction = wheel.transform.position - origin;
        RaycastHit hit;
        return Physics.Raycast(origin, direction, out hit, direction.magnitude, ~LayerMask.GetMask("Car"));
    }
    public bool GetIsGrounded(sSuspension wheel, out RaycastHit hit, out float alignment)
    {
        Vector3 origin = wheel.transform.position - wheel.transform.localPosition.y * rb.transform.up;
        Vector3 direction = wheel.transform.position - origin;
        bool grounded = Physics.Raycast(origin, direction, out hit, direction.magnitude, ~LayerMask.GetMask("Car"));
        // 1 when the surface faces straight back along the ray, falling to 0 at 90 degrees or
        // more.
        alignment = Mathf.Max(0, Vector3.Dot(-direction.normalized, hit.normal));
        return grounded;
    }

    private int GetMaterialIndex(Wheel wheel)
    {
        // offRoad samples the terrain, clamped to the last entry; DeepSnow gives 0, Ice 3 and any
        // other tag 1, so Ice needs at least four materials.
        if(wheel.suspention.contactTag == "offRoad")
        {
            return Mathf.Min(sTerrainHeightSampler.SampleMaterial(wheel.suspention.position), materials.Length-1);
        }
        if (wheel.suspention.contactTag == "DeepSnow")
        {
            return 0;
        }
        if (wheel.suspention.contactTag == "Ice")
        {
            return 3;
        }
        
        return 1;
    }
    public bool Airbourne()
    {
        // True only when no wheel touches; with no wheels it is true.
        for (int i = 0; i < wheels.Length; i++)
        {
            sSuspension wheel = wheels[i].suspention;
            if (GetIsGrounded(wheel) == true)
            {
                return false;
            }
        }
        return true;
    }
    public bool Airbourne(float time)
    {
        // True once airTime, summed in Update while no wheel touches, reaches the given seconds.
        return airTime >= time;
    }
    public bool Grounded()
    {
        // One wheel on dirt, snow or ice makes this false even when all wheels touch.
        for (int i = 0; i < wheels.Length; i++)
        {
            sSuspension wheel = wheels[i].suspention;

            if(GetMaterialIndex(wheels[i]) != 1)
            {
                return false;
            }
            if (GetIsGrounded(wheel) == false)
            {
                return false;
            }
        }
        return true;
    }
}
