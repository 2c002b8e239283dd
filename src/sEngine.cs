using UnityEngine;

/// <summary>
/// The truck's engine as one spinning mass. Throttle and the starter drive it, its own friction and
/// the clutch's torque load it; below idle it opens the throttle itself, and at redline the fuel
/// is cut.
/// </summary>
public class sEngine : MonoBehaviour
{
    [Header("Engine")]
    public float maxTorque = 400f;
    public float starterTorque = 50f;
    /// <summary>
    /// Friction torque at redline; it grows in proportion to speed.
    /// </summary>
    public float frictionTorque = 60f;
    public float inertia = 0.2f;
    public float idleRPM = 900f;
    public float redlineRPM = 7000f;
    [Header("Outputs")]
    public float throttle;
    public float angularVelocity;
    public float engineRPM;

    public void Initialize()
    {
        throttle = 0f;
        engineRPM = idleRPM;
        angularVelocity = RPM2Rads(idleRPM);
    }

    public void UpdatePhysics(float deltaTime, float throttleInput, float starterInput, sClutch clutch)
    {
        throttle = throttleInput;

        // The idle governor opens the throttle in proportion to how far the engine has fallen
        // below idle, fully at zero rpm.
        float open = Mathf.Max(throttle, Mathf.Clamp01(1f - engineRPM / idleRPM));
        if (engineRPM >= redlineRPM)
            open = 0f;

        float friction = frictionTorque * engineRPM / redlineRPM;
        float torque = open * maxTorque + starterInput * starterTorque - friction - clutch.clutchTorque;

        // The engine cannot turn backwards.
        angularVelocity = Mathf.Max(0f, angularVelocity + torque / inertia * deltaTime);
        engineRPM = angularVelocity / RPM2Rads(1f);
    }

    public float RPM2Rads(float rpm)
    {
        return rpm * 2f * Mathf.PI / 60f;
    }
}
