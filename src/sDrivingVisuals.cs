/*
 * Moves the visible wheel models of an sRallyDriving car to match its simulated wheels. Initialize
 * must run first to store the car and create four rotation accumulators. For each wheel,
 * UpdateVisuals then spins the model, sets its height from the suspension length, turns steered
 * wheels, and scales the ice chains and snow tread by surface and spin. It also drives the dust
 * and snow particle emitters from tyre slip.
 */
using UnityEngine;

public class sDrivingVisuals : MonoBehaviour {

    private sRallyDriving car;
    private float[] wheelRotation;

    public void Initialize(sRallyDriving rallyDriving) {
        car = rallyDriving;
        wheelRotation = new float[4];
    }

    public void UpdateVisuals(float deltaTime) {
        if(!car) return;
        for(int i = 0; i < car.wheels.Length; i++) UpdateWheelView(i, car.wheels[i], deltaTime);
    }

    private void UpdateWheelView(int index, sRallyDriving.Wheel wheel, float deltaTime) {
        sCarController.Wheel wheelData = wheel.data;
        float wheelAngularVelocity = wheel.angularVelocity * Mathf.Rad2Deg;
        wheelRotation[index] += wheelAngularVelocity * deltaTime;
        // Keeps the accumulated angle within ±360: 370 degrees becomes 10.
        if(Mathf.Abs(wheelRotation[index]) > 360) wheelRotation[index] -= 360 * Mathf.Sign(wheelRotation[index]);
        wheelData.view.GetChild(0).localEulerAngles = new Vector3(wheelRotation[index], 0, 0);

        float suspensionLength = wheel.currentLength;
        // On offRoad and DeepSnow the contact point drops a further 0.05, so the wheel sits
        // deeper.
        if(wheel.contactTag == "offRoad" || wheel.contactTag == "DeepSnow") suspensionLength += 0.05f;
        Vector3 contactPoint = wheel.transform.position - wheel.transform.up * suspensionLength;
        // Brought into the rigidbody's local space so that only its y is applied, and the model
        // keeps its own x and z.
        contactPoint = car.rb.transform.InverseTransformPoint(contactPoint);
        wheelData.view.localPosition = new Vector3(wheelData.view.localPosition.x, contactPoint.y, wheelData.view.localPosition.z);
        
        if(wheelData.steering) wheelData.view.localEulerAngles = new Vector3(wheelData.view.localEulerAngles.x, wheel.steeringAngle, wheelData.view.localEulerAngles.z);

        // A lerp rate of deltaTime*2 eases the chains toward 1.08 on ice and back toward 0.5
        // elsewhere.
        if(wheel.contactTag == "Ice") wheelData.iceChains.localScale =  Vector3.Lerp(wheelData.iceChains.localScale, Vector3.one * 1.08f, deltaTime * 2);
        else wheelData.iceChains.localScale = Vector3.Lerp(wheelData.iceChains.localScale, Vector3.one * 0.5f, deltaTime * 2);
        // Spin over 90 rad/s picks the scale, clamped by Mathf.Lerp: rest gives 0.8, 45 gives 1.0,
        // and 90 or more gives 1.2.
        float snowTreadScaler = Mathf.Lerp(0.8f, 1.2f, Mathf.Abs(wheel.angularVelocity)/(90f));
        wheelData.snowTread.localScale = new Vector3(snowTreadScaler, snowTreadScaler, snowTreadScaler);

        PortingOldParticles(wheel);
    }

    private void PortingOldParticles(sRallyDriving.Wheel wheel) {
        //porting over old particle effects
        sCarController.Wheel wheelData = wheel.data;
		var dustEmission = wheelData.dustParticles.emission;
		var dustMain = wheelData.dustParticles.main;
		var snowEmission = wheelData.snowSkidParticles.emission;
		var snowMain = wheelData.snowSkidParticles.main;

		// Loose surfaces emit at full rate and all others at 0.75.
		float surfaceScale = (wheel.contactTag == "offRoad" || wheel.contactTag == "DeepSnow")? 1:0.75f;
		if(wheel.contactTag == "offRoad" || wheel.contactTag == "DeepSnow") {
			dustMain.startColor = car.car.dirtColor;
		} else { 
			dustMain.startColor = car.car.smokeColor;
		}

        //Orient the particles which are parented to the wheel object so they don't face a negative y component
		float forwardEstimate = Vector3.SignedAngle(wheelData.view.forward, car.rb.GetPointVelocity(wheel.transform.position), wheelData.view.up);
		wheelData.snowSkidParticles.transform.parent.parent.localEulerAngles = Vector3.up * forwardEstimate;

		// The larger of the two mu values sets emission per distance: a mu of 1 on a loose surface
		// gives 10.
		float maxMu = Mathf.Max(wheel.muY, wheel.muX);
		snowEmission.rateOverTime = 0;
		snowEmission.rateOverDistance = Mathf.Abs(maxMu) * 10 * surfaceScale;
		// Start speed follows the wheel's local velocity, capped at 25.
		snowMain.startSpeed = Mathf.Min(25, wheel.linearVelocityLocal.magnitude);
		dustEmission.rateOverDistance = Mathf.Abs(maxMu) * 10 * surfaceScale;
		dustEmission.rateOverTime = 0;

		// Only wheels with a snow tyre particle system get tread particles.
		if (wheelData.snowTireParticles) {
			var snowTireEmission = wheelData.snowTireParticles.emission;
			var snowTireMain = wheelData.snowTireParticles.main;
			var slip = wheel.slipSpeed;
			snowTireEmission.rateOverTime = slip * 10 * surfaceScale;
			snowTireEmission.rateOverDistance = slip * surfaceScale;
			snowTireMain.startSpeed = (wheelData.view.forward*-5 + wheel.linearVelocityLocal).magnitude;
		}
        //porting done
    }
}
