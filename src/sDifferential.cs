/*
 * Splits engine torque among four wheels by drive layout: wheels 0 and 1 are driven for FWD, 2 and
 * 3 for RWD, and all four for AWD. GetDownstreamTorque picks a base ratio table and, when
 * ECUActive is set, lets GetNewRatios move torque away from driven wheels spinning faster than the
 * average. It then scales the ratios by the input torque and finalDriveRatio. GetNewRatios also
 * writes each wheel's share into awdTorqueRatio, and the averaging helpers count driven wheels
 * only.
 */
using UnityEngine;

public class sDifferential : MonoBehaviour {

	public DriveTrain type;
	public float finalDriveRatio;
	private float[] RWDMultipliers =	new float[]{ 0, 0, 1, 1 };
	private float[] FWDMultipliers = 	new float[]{ 1, 1, 0, 0 };
	private float[] AWDMultipliers = 	new float[]{ 1, 1, 1, 1 };
	//Wheel Non-Multiplied mixing ratios
	//Non adaptive AWD split is 30/70 to mimic a semi-open diff
	private float[] RWDratios = 	new float[]{ 0, 0, 0.50f, 0.50f };
	private float[] FWDratios = 	new float[]{ 0.50f, 0.50f, 0, 0 };
	private float[] AWDratios = 	new float[]{ 0.15f, 0.15f, 0.35f, 0.35f };
	public float minTorquePercent = 0.1f;
    public bool ECUActive = true;

	public float[] GetDownstreamTorque(float argTorqueIn, sRallyDriving.Wheel[] wheels) {

		// RWD is the fallback for any type other than AWD or FWD.
		float[] currentRatios = RWDratios;

        if(type == DriveTrain.AWD) currentRatios = AWDratios;
        else if (type == DriveTrain.FWD) currentRatios = FWDratios;

        float[] optimumTPR = new float[4];

		if (ECUActive) currentRatios = GetNewRatios(currentRatios, wheels); 
		
		float TPR_Sum = 0;
		for(int i = 0; i < currentRatios.Length; i++) TPR_Sum += currentRatios[i];
		// Example, AWD without ECU: 200 torque with a ratio of 4 gives 200*4*0.15 = 120 to each
		// front wheel and 280 to each rear wheel.
		for(int i = 0; i < 4; i++) optimumTPR[i] = argTorqueIn * finalDriveRatio * currentRatios[i];
        return optimumTPR;
	}

	public float[] GetNewRatios(float[] inputRatios, sRallyDriving.Wheel[] wheels) {
		// Dividing by finalDriveRatio undoes the multiply in GetUpstreamAngularVelocity, leaving
		// the plain average angular velocity of the driven wheels.
		float avgDWAV = GetUpstreamAngularVelocity(wheels) / finalDriveRatio;
		float scrapTorquePercent = 0;
		float[] fractionalTorques = new float[4];

		for(int i = 0; i < wheels.Length; i++) {
			if(inputRatios[i] <= 0) continue; //To Prevent differentiating while the power goes to none of the wheels
			if(!Slipping(avgDWAV, wheels[i])) continue;

			// A slipping wheel keeps minTorquePercent of its share and the rest is pooled: a rear
			// share of 0.35 at 0.1 keeps 0.035 and pools 0.315.
			float torqueFraction = inputRatios[i] * minTorquePercent;
			scrapTorquePercent	+= inputRatios[i] - torqueFraction;
			fractionalTorques[i] 		= torqueFraction;
		}
		
		int nonSlippingWheelCount = 0;
		for(int j = 0; j < wheels.Length; j++) {
			if(inputRatios[j] <= 0) continue;
			if(!Slipping(avgDWAV, wheels[j])) nonSlippingWheelCount++;
		}

		for(int k = 0; k < wheels.Length; k++) {
			// Undriven wheels end with awdTorqueRatio 0, and slipping wheels keep only their
			// reduced share.
			wheels[k].awdTorqueRatio = fractionalTorques[k];
			if(inputRatios[k] <= 0) continue;
			if(!Slipping(avgDWAV, wheels[k]))
				fractionalTorques[k] = inputRatios[k] + scrapTorquePercent / nonSlippingWheelCount;
			wheels[k].awdTorqueRatio = fractionalTorques[k];
		}

		return fractionalTorques;

	}

	/// <summary>
	/// Magnitudes are compared, so a wheel spinning backwards faster than the average also counts
	/// as slipping.
	/// </summary>
	private bool Slipping(float avgAV, sRallyDriving.Wheel wheel) { return Mathf.Abs(wheel.angularVelocity) > Mathf.Abs(avgAV); }

	public float GetUpstreamAngularVelocity(sRallyDriving.Wheel[] wheels) {
        float[] wheelVelocities = new float[] {wheels[0].angularVelocity, wheels[1].angularVelocity, wheels[2].angularVelocity, wheels[3].angularVelocity};
        int driveWheelCount = 2;
        float[] multipliers = RWDMultipliers;

        if (type == DriveTrain.AWD){ multipliers = AWDMultipliers; driveWheelCount = 4; }
        else if (type == DriveTrain.FWD) multipliers = FWDMultipliers;

        float sum = 0;
        for(int i = 0; i < wheelVelocities.Length; i++) {
            // The multipliers zero out undriven wheels before the sum, which is then divided by 2
            // or 4.
            wheelVelocities[i] *= multipliers[i];
            sum += wheelVelocities[i];
        }
        float average = sum/driveWheelCount;
        return average * finalDriveRatio;
    }

    public float GetAvgSlip(sRallyDriving.Wheel[] wheels) {
        // muY is averaged over driven wheels in the same way as angular velocity above.
        float[] wheelSlips = new float[] {wheels[0].muY, wheels[1].muY, wheels[2].muY, wheels[3].muY};
        int driveWheelCount = 2;
        float[] multipliers = RWDMultipliers;

        if (type == DriveTrain.AWD){ multipliers = AWDMultipliers; driveWheelCount = 4; }
        else if (type == DriveTrain.FWD) multipliers = FWDMultipliers;

        float sum = 0;
        for(int i = 0; i < wheelSlips.Length; i++) {
            wheelSlips[i] *= multipliers[i];
            sum += wheelSlips[i];
        }
        return sum/driveWheelCount;
    }

	public enum DriveTrain {
		AWD,
		FWD,
		RWD
	}
}
