/*
 * Models a gearbox whose ratio scales torque passed downstream and angular velocity passed
 * upstream. Callers run Initialize first, then UpdatePhysics each step to refresh
 * currentGearRatio. Shifts start through DoShifting or ShiftTo as coroutines. Each one drops out
 * of gear, holds currentGear at index 1 for shiftDuration, then engages the target, and the
 * shifting flag blocks overlapping shifts.
 */
using UnityEngine;

public class sGearbox : MonoBehaviour
{
    [Header("Gear Ratios")]
    public float[] gearRatios;
    [Space]
    public float shiftDuration;
    public int currentGear;
    public bool shifting;
    [Header("Outputs")]
    public bool inGear;
    public float currentGearRatio;

    public void Initialize()
    {
        shifting = false;
        inGear = false;
        currentGear = 1;
    }
    
    public void UpdatePhysics()
    {
        if (inGear)
        {
            currentGearRatio = gearRatios[currentGear];
        }
        else
        {
            currentGearRatio = 0f;
        }

        // A zero entry in gearRatios also leaves the gearbox out of gear.
        if (currentGearRatio == 0)
        {
            inGear = false;
        }
    }

    public void DoShifting(bool shiftUp, bool shiftDown)
    {
        if (shiftUp && !shifting)
        {
            StartCoroutine(ShiftUp());
        }

        // If both inputs are set, ShiftUp has already set shifting before its first yield, so no
        // downshift starts.
        if (shiftDown && !shifting)
        {
            StartCoroutine(ShiftDown());
        }
    }

    public float GetDownstreamTorque(float argTorque)
    {
        return argTorque * currentGearRatio;
    }

    public float GetUpstreamAngularVelocity(float argAngularVelocity)
    {
        // For example, 10 in with a ratio of 3.5 gives 35.
        return argAngularVelocity * currentGearRatio;
    }

    public System.Collections.IEnumerator ShiftUp()
    {
        // The highest gear is index Length - 1.
        if (currentGear >= gearRatios.Length - 1 || shifting) yield break;
        shifting = true;
        inGear = false;
        // The target is taken before currentGear is overwritten.
        int nextGear = currentGear + 1;
        currentGear = 1;
        yield return new WaitForSeconds(shiftDuration);
        currentGear = nextGear;
        inGear = true;
        shifting = false;
    }

    public System.Collections.IEnumerator ShiftDown()
    {
        if (currentGear <= 0 || shifting) yield break;
        shifting = true;
        inGear = false;
        int nextGear = currentGear - 1;
        currentGear = 1;
        yield return new WaitForSeconds(shiftDuration);
        currentGear = nextGear;
        inGear = true;
        shifting = false;
    }

    public void ShiftTo(int gear)
    {
        StartCoroutine(DoShiftTo(gear));
    }
    public System.Collections.IEnumerator DoShiftTo(int gear)
    {
        if (gear > gearRatios.Length - 1 || shifting) yield break;
        shifting = true;
        inGear = false;
        int nextGear = gear;
        currentGear = 1;
        yield return new WaitForSeconds(shiftDuration);
        currentGear = nextGear;
        inGear = true;
        shifting = false;
    }
}
