using UnityEngine;

/// <summary>
/// Couples the engine to the gearbox. The torque it passes grows with the speed difference across
/// it, up to what the plates hold; pressing the pedal (clutchInput 1) or being out of gear
/// passes none.
/// </summary>
public class sClutch : MonoBehaviour
{
    /// <summary>
    /// Torque per rad/s of slip with the clutch fully engaged.
    /// </summary>
    public float stiffness = 40f;
    public float maxTorque = 600f;
    [Header("Outputs")]
    public float clutchTorque;

    /// <summary>
    /// Positive torque drives the gearbox and loads the engine.
    /// </summary>
    public void UpdatePhysics(float deltaTime, float clutchInput, bool inGear, float engineAngularVelocity, float gearboxAngularVelocity)
    {
        float engagement = inGear ? 1f - clutchInput : 0f;
        float slip = engineAngularVelocity - gearboxAngularVelocity;
        clutchTorque = Mathf.Clamp(slip * stiffness * engagement, -maxTorque, maxTorque);
    }
}
