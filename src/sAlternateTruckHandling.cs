/*
 * Holds inspector-tuned handling settings for a truck: which wheels are driven, center of mass,
 * power and tire-friction curves, driving limits, steering, per-axle friction, suspension and
 * engine-loop sounds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Audio;

public class sAlternateTruckHandling : MonoBehaviour
{
    public sCarController car;
    /// <summary>
    /// Defaults to AWD, the enum's first value.
    /// </summary>
    public DriveStyle style;
    public Vector3 centerOfMass;
    public bool autoCenterOfMass;
    [Space]
    public AnimationCurve powerCurve;
    public AnimationCurve tireFrictionCurve;
    public bool overrideTireFriction;

    [Header("Driving")]
    public float mass = 3;
    public float angularDamping = 0.5f;
    public float maxDrivePower = 340;
    public float maxSpeed = 33;
    public float speedLimitForce = -2000;
    public float downForce = 1000;
    public float tireSpinThreashold = 15f;
    public float bonusTireSpin = 1;
    public float tireSpinScale = 0.1f;
    [Space]
    public float steeringAngle = 45;
    [Space]
    public float frontWheelFriction = 275;
    public float backWheelFriction = 200;
    public float driftingFrictionScaleFront = 0.35f;
    public float driftingFrictionScaleBack = 0.3f;
    public float wheelSpeedScale = 40;
    [Space]
    public bool realisticDriving = true;

    [Header("Shocks")]
    public float dampening = 300;
    public float spring = 3000;
    public float maxCompression = 0.12f;
    public float shockPositionOffset = 0.1f;

    /// <summary>
    /// Lists the three drive layouts that style can take.
    /// </summary>
    public enum DriveStyle
    {
        AWD,
        RWD,
        FWD,
    }

    [Header("SFX")]
    public AudioClip driveLoop;
    public AudioClip driveLoopIntense;
    public float volumeLimit;

    // Start is called before the first frame update
    IEnumerator Start()
    {
        // Returning IEnumerator makes Unity run Start as a coroutine, which here waits one frame
        // and then ends.
        yield return null;
    }


    // Update is called once per frame
    void Update()
    {
        
    }
}
