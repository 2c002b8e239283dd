/*
 * Drives a follow-camera rig for a car with third-person, first-person and fixed-angle modes.
 * Update picks the look input and sets the far clip plane. LateUpdate runs after the car has
 * moved: it smooths the look input, moves and aims the rig in DoCameraTracking, and pulls the
 * camera in with ObjectAvoidance when geometry blocks it. It then sends the resulting FOV to
 * sCameraSystem. firstPerson is the current mode and firstPersonMode the chosen one, which
 * LateUpdate restores once firstPersonCrashTimer runs out.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class sCameraController : MonoBehaviour
{
    public sCarController car;
    public Transform target;
    public Transform carTarget;
    public float rotationSpeed = 2f;
    float startingRotationSpeed;
    float horizontalSpeedBackup;
    public Camera cam;
    public GameObject camPivot;
    Vector3 camEulerAngles;
    float camStartingDistance;
    float fov;
    float newFov;
    public float verticleDampener = 2; // how quickly it goes back to the target position after going there
    public float downwardVerticleLimit = 2;
    public float upwardVerticleLimit = 2;
    public float horizontalSpeed = 4; // how fast the lateral followed is
    public float camDistance;
    public float velocityScaleDistance = 0.05f;
    public float velocityScaleFOV = 1f;
    public Vector3 targetFacing;
    public Vector3 facing;
    public bool fixedPerspective;
    public float fixedCameraOffset = 2.5f;
    float offset;
    float maxFixedCameraOffset;
    bool cameraObscured;
    Vector3 camDirection;

    float targetLookInput;
    float lookInput;
    public bool firstPerson;
    public Transform firstPersonPivot;
    [HideInInspector]
    public bool firstPersonMode; // swaps for moment
    float firstPersonCrashTimer;
    bool undoFirstPerson;
    public bool onePointPerspective;

    Vector3 idealPosition;
    float FOVRequest;

    private void Awake()
    {
        cam = GetComponentInChildren<Camera>();
    }
    // Start is called before the first frame update
    void Start()
    {
        targetFacing = transform.forward;

        // Reparents the rig to its grandparent, so it stops moving with its original parent and
        // only the tracking code positions it.
        transform.parent = transform.parent.parent;

        startingRotationSpeed = rotationSpeed;
        camEulerAngles = camPivot.transform.localEulerAngles;
        camStartingDistance = camDistance;
        // Only the direction of the pivot's offset is kept, and the distance comes from
        // camDistance each frame.
        camDirection = camPivot.transform.localPosition.normalized;

        fov = cam.fieldOfView;

        horizontalSpeedBackup = horizontalSpeed;

        maxFixedCameraOffset = fixedCameraOffset;

        firstPersonMode = firstPerson;

        idealPosition = transform.position;
    }

    // Update is called once per frame
    void Update()
    {
        if (firstPerson && !fixedPerspective){
            LookInput(sInputManager.players[0].cameraLook.x);
        }else{
            LookInput(0);
        }

        // Solves exp(-(density·d)²) = 0.95/500 for d, the distance where squared-exponential fog
        // leaves about 0.19% of the colour. With fogDensity 0.01 the far plane is about 250.
        cam.farClipPlane = Mathf.Sqrt(Mathf.Log(500 / 0.95f)) / RenderSettings.fogDensity;

        carTarget.position = car.transform.position + Vector3.up * 2;

    }

    void LateUpdate()
    {
        lookInput = Mathf.Lerp(lookInput, targetLookInput, Time.deltaTime * 4);

        DoCameraTracking();

        // Cleared after tracking, so this frame still tracks in first person and the change takes
        // effect from the avoidance step onward.
        if (undoFirstPerson)
        {
            undoFirstPerson = false;
            firstPerson = false;
        }

        if (!firstPerson || fixedPerspective) ObjectAvoidance();

        // Sent after ObjectAvoidance, so an obscured camera's FOV overrides the one
        // DoCameraTracking computed.
        sCameraSystem.RequestFOV(FOVRequest, camPivot.transform, 4f);

        firstPersonCrashTimer = Mathf.Max(0, firstPersonCrashTimer - Time.deltaTime);
        if (firstPersonCrashTimer <= 0 && firstPersonMode) firstPerson = true;
    }

    void ObjectAvoidance()
    {
        Vector3 position = idealPosition;

        Vector3 camPosition = camPivot.transform.position;
        camPosition.y = idealPosition.y;
        // Cast level at idealPosition's height for the full camDistance, ignoring the car, players
        // and triggers.
        Vector3 heading = (camPosition - idealPosition).normalized * camDistance;
        Debug.DrawRay(position, heading);
        cameraObscured = Physics.SphereCast(position, 0.1f, heading, out RaycastHit hit, heading.magnitude, ~LayerMask.GetMask("Car", "Players"), QueryTriggerInteraction.Ignore);

        if (cameraObscured)
        {
            Debug.DrawLine(position, hit.point, Color.blue);

            // Example: camDistance 6 and a hit 3.5 away give distance 3 and alpha 0.5. With newFov
            // 50 the request is then 75, and the offset sits halfway between 1 and its maximum.
            float distance = Mathf.Clamp(Vector3.Distance(position, hit.point) - 0.5f, 1, camDistance);
            float alpha = Mathf.Clamp01(distance / camDistance);
            fixedCameraOffset = Mathf.Lerp(1, maxFixedCameraOffset, alpha);
            FOVRequest = Mathf.Lerp(100, newFov, alpha);

            camPivot.transform.localPosition = Vector3.Lerp(camPivot.transform.localPosition,camDirection * distance, Time.deltaTime * 4);
        }else{
            fixedCameraOffset = Mathf.Lerp(fixedCameraOffset, maxFixedCameraOffset, Time.deltaTime * 4);
        }
    }

    void BackToThirdPerson()
    {
        if (firstPersonMode) return;

        undoFirstPerson = true;
    }

    void DoCameraTracking()
    {


        Vector3 offsetTarget = target.position + offset * Vector3.up;

        if(firstPerson && !fixedPerspective) offsetTarget = firstPersonPivot.position + offset * Vector3.up;

        Vector3 goalVerticle = offsetTarget;
        goalVerticle.y = Mathf.Lerp(transform.position.y, offsetTarget.y, Time.deltaTime * verticleDampener);

        float verticleDistance = offsetTarget.y - goalVerticle.y;
        float verticleLimit = verticleDistance < 0 ? downwardVerticleLimit : upwardVerticleLimit;
        if (firstPerson && !fixedPerspective) verticleLimit = 0;
        // Caps vertical lag: with a target y of 10, a smoothed y of 5.1 and a limit of 2, y
        // becomes 8. In first person the limit is 0, so the height matches exactly.
        if (!fixedPerspective && Mathf.Abs(verticleDistance) > verticleLimit) goalVerticle.y = offsetTarget.y - verticleLimit * Mathf.Sign(verticleDistance);
        transform.position = Vector3.Lerp(new Vector3(transform.position.x, goalVerticle.y, transform.position.z), goalVerticle, Time.deltaTime * horizontalSpeed);

        Vector3 offsetMaxTarget = target.position + maxFixedCameraOffset * Vector3.up;

        if (firstPerson && !fixedPerspective) offsetMaxTarget = firstPersonPivot.position + maxFixedCameraOffset * Vector3.up;
        // idealPosition follows the rig horizontally and eases its height toward the target plus
        // the maximum offset. It is the origin of the avoidance cast.
        idealPosition = Vector3.Lerp(new Vector3(transform.position.x, idealPosition.y, transform.position.z),new Vector3(transform.position.x, offsetMaxTarget.y, transform.position.z), Time.deltaTime * 4);

        Vector3 velocity = car.rb.linearVelocity;
        velocity.y = 0;
        Vector3 forward = car.transform.forward;
        forward.y = 0;
        // When reversing on the ground, the backward component is mirrored forward (-5 along
        // forward becomes +5), so the camera keeps looking along the car.
        if (!car.Airbourne() && Vector3.Dot(velocity, forward) < 0) velocity -= Vector3.Project(velocity, forward.normalized) * 2;

        Quaternion startRotation = camPivot.transform.rotation;

        float fovSpeedScale = velocityScaleFOV;

        newFov = fov;

        if (velocity.magnitude > 0.5f)
        {
            targetFacing = velocity.normalized;
        }

        if (fixedPerspective)
        {
            targetFacing = (-Vector3.forward + Vector3.right * 0.25f).normalized;
            if (onePointPerspective) targetFacing = -Vector3.forward;
            horizontalSpeed = horizontalSpeedBackup;
            newFov = 50;
            camPivot.transform.localEulerAngles = new Vector3(35f,0,0) + Vector3.up * lookInput * 45f;
            offset = fixedCameraOffset;
        }else{
            horizontalSpeed = Mathf.Lerp(horizontalSpeed, 1000, Time.deltaTime * 0.1f);
            // Past 30 the speed jumps to 1000, so deltaTime × 1000 exceeds 1 on any frame longer
            // than a millisecond, and the rig follows horizontally with no lag.
            if (horizontalSpeed > 30) horizontalSpeed = 1000;
            camPivot.transform.localEulerAngles = camEulerAngles + Vector3.up * lookInput * 45f;
            offset = Mathf.Lerp(offset, 0, Time.deltaTime * 8);
        }

        camPivot.transform.rotation = Quaternion.Lerp(startRotation, camPivot.transform.rotation, Time.deltaTime * 4);

        // Turning speed scales with car speed and is full at 5 or more. At 2.5 it eases toward
        // half the starting value.
        rotationSpeed = Mathf.Lerp(rotationSpeed, Mathf.Clamp01(car.rb.linearVelocity.magnitude/5) * startingRotationSpeed, Time.deltaTime * 10);
        if (fixedPerspective) rotationSpeed = startingRotationSpeed;

        float angle = Vector3.Angle(firstPersonPivot.up, Vector3.up);
        bool fellOff = car.Airbourne(0.2f);
        // While the crash timer runs, it is kept from falling below 0.1 as long as the view is
        // more than 30 degrees off the first-person pivot.
        if (firstPersonCrashTimer > 0 && Vector3.Angle(facing, firstPersonPivot.forward) > 30) firstPersonCrashTimer = Mathf.Max(firstPersonCrashTimer, 0.1f);

        if (firstPerson && !fixedPerspective)
        {
            targetFacing = firstPersonPivot.forward;
            facing = Vector3.Slerp(facing, targetFacing, Time.deltaTime * 8);
            targetFacing = GetDirectionWithinLimit(firstPersonPivot.forward, targetFacing, 30);

            // The view's up leans at most 10 degrees from the pivot's up toward world up.
            Vector3 up = GetDirectionWithinLimit(firstPersonPivot.up, Vector3.up,10);
            transform.LookAt(transform.position + facing,up);
            newFov = 90;
            fovSpeedScale = 0;
        }else{
            facing = Vector3.Slerp(facing, targetFacing, Time.deltaTime * rotationSpeed);
            transform.LookAt(transform.position + facing);
        }

        FOVRequest = newFov + velocity.magnitude * fovSpeedScale;

        // While the camera is obscured in third person, ObjectAvoidance owns the pivot distance,
        // so the speed-based placement below is skipped.
        if (cameraObscured && (!firstPerson || fixedPerspective)) return;

        // Distance grows with speed: camDistance 6, speed 20 and scale 0.05 give 7.
        Vector3 goal = camDirection * (camDistance + velocity.magnitude * velocityScaleDistance);
        if (firstPerson && !fixedPerspective) goal = Vector3.zero;
        camPivot.transform.localPosition = Vector3.Lerp(camPivot.transform.localPosition, goal, Time.deltaTime * 4);
    }

    public void ClampRotation()
    {
        Vector3 euler = transform.localEulerAngles;
        euler.x = (euler.x + 180) % 360 - 180; 
        euler.x = ClampEuler(euler.x, -10, 10);
        euler.z = ClampEuler(euler.z, -10, 10);
        euler.y = ClampEuler(euler.y, -45, 45);

        transform.localEulerAngles = euler;
    }

    public void ResetFacing()
    {
        facing = car.transform.forward;
        targetFacing = car.transform.forward;
        transform.LookAt(transform.position + facing);
        GetComponentInChildren<sCameraRotate>().ResetRotation();
    }

    Vector3 GetDirectionWithinLimit(Vector3 initialDirection, Vector3 targetDirection, float maxAngle)
    {
        float bigAngle = Vector3.Angle(initialDirection, targetDirection);
        // Angles within maxAngle give a ratio of 1 or more, which Slerp clamps, returning the
        // target direction.
        float limiter = maxAngle / bigAngle;

        return Vector3.Slerp(initialDirection, targetDirection, limiter);
    }

    float ClampEuler(float a, float min, float max)
    {
        // Wraps an angle from 0..360 into -180..180 before clamping, so 350 becomes -10.
        a = (a + 180) % 360 - 180; 
        return Mathf.Clamp(a, min, max);
    }

    public void LookInput(InputAction.CallbackContext context)
    {
        LookInput(context.ReadValue<float>());
    }

    public void LookInput(float input)
    {
        // Stored as a target that LateUpdate eases toward. Update overwrites it every frame with
        // player 0's horizontal look in first person, otherwise with 0.
        targetLookInput = input;
    }
}
