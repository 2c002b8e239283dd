/*
 * Simulates one car wheel as a raycast suspension with a tyre friction model, driven each fixed
 * step by its owning sRallyDriving. Initialize copies geometry and spring values from the car.
 * UpdatePhysicsPre then casts the ray, applies the spring force and samples ground velocity once
 * per fixed step. UpdatePhysicsDrivetrain runs once per substep, integrating wheel spin and
 * updating both friction coefficients, and UpdatePhysicsPost applies the final friction force to
 * the shared Rigidbody.
 */
using UnityEngine;

public partial class sRallyDriving {
	public class Wheel {

		public sRallyDriving car;
		public sCarController.Wheel data;

		public enum SteeringBehavior {Left, Right, Disabled};
		private float deltaTime;

		public Rigidbody vehicleBody;

		public bool isGrounded;
		private RaycastHit hit;
		
		[Header("Suspension - Inputs")]
		public float restLength;
		public float springStiffness = 0f;
		public float damperStiffness = 0f;
		
		[Header("Suspension - Outputs")]
		public Vector3 fY;
		public float currentLength;
		private float lastLength;


		[Header("Wheel Motion - Inputs")]
		private float driveTorque;
		private float brakeTorque;
		public float wheelRadius;
		public float wheelInertia = 0f;
		
		[Header("Wheel Motion - Outputs")]
		public float angularVelocity;
		public Vector3 linearVelocityLocal;
		public float totalTorque;
		private Vector3 angularVelocityLocal;
		private Vector3 longitudinalDir;
		private Vector3 lateralDir;

		
		[Header("Friction - Outputs")]
		public Vector3 fX;
		public Vector3 fZ;
		public float slipAngle;
		public float muX;
		public float slipSpeed;
		public float muY;
		public float slatScaler = 1f;
		public float gripScalar = 1f;
		public string contactTag;
		
		[Header("Inputs")]
		public SteeringBehavior steeringBehavior;
		float wheelbase;
		float rearTrackLength;
		float turningRadius;
		
		[Header("Outputs")]
		public float steeringAngle;
		public Transform transform;

		public float awdTorqueRatio;
		
		/// <summary>
		/// Index must be 0 to 3, because it selects from four-entry label and steering tables;
		/// indexes 0 and 1 steer and use the front suspension values. The probe transform sits 0.45
		/// above the wheel view and is parented to the car. Inertia uses the solid-disc formula,
		/// e.g. 0.5 × 75 × 0.28² ≈ 2.94.
		/// </summary>
		public void Initialize (sRallyDriving car, int index) {

			this.car = car;

			var labels = new string[] { "FL", "FR", "BL", "BR" };
			var behaviors = new SteeringBehavior[] { SteeringBehavior.Left, SteeringBehavior.Right, SteeringBehavior.Disabled, SteeringBehavior.Disabled };

			steeringBehavior = behaviors[index];

			transform = new GameObject("Wheel " + labels[index]).transform;
			
			// SET LOCAL VARIABLES TO THEIR NEW CONDITIONS
			data = car.car.wheels[index];
			data.view.localPosition = car.car.wheelPositions[index];
			
			transform.SetPositionAndRotation(data.view.position + car.car.transform.up * 0.45f, car.car.transform.rotation);
			transform.parent = car.car.transform;
			
			wheelbase = car.wheelbase;
			rearTrackLength = car.rearTrackLength;
			turningRadius = car.turningRadius;

			restLength = car.wheelRange;
			springStiffness = car.springStiffness;
			damperStiffness = car.damperStiffness;
			
			wheelRadius = car.wheelRadius;
			
			if (steeringBehavior != SteeringBehavior.Disabled) {

				restLength = car.wheelRangeFront;

				springStiffness = car.springStiffnessFront;
				damperStiffness = car.damperStiffnessFront;
			}

			vehicleBody = car.rb;

			wheelInertia = 0.5f * car.wheelMass * (wheelRadius * wheelRadius);
		}

		/// <summary>
		/// Ackermann-style angles: one side uses the radius plus half the rear track and the other
		/// uses the radius minus half, so the inner wheel turns tighter. With wheelbase 2.5, track
		/// 1.5, radius 4.56 and input 1, steerLeft ≈ 25.2° and steerRight ≈ 33.3°; a negative input
		/// swaps the roles and the sign.
		/// </summary>
		public void DoSteering (float steeringInput) {
			
			float steerLeft = Mathf.Atan(wheelbase / (turningRadius + (rearTrackLength / 2))) * Mathf.Rad2Deg * steeringInput;
			float steerRight = Mathf.Atan(wheelbase / (turningRadius - (rearTrackLength / 2))) * Mathf.Rad2Deg * steeringInput;
			
			steeringAngle = 0;
			
			if (steeringBehavior != SteeringBehavior.Disabled) {
				if (steeringInput > 0) {
					
					if (steeringBehavior == SteeringBehavior.Left) steeringAngle = steerLeft;
					if (steeringBehavior == SteeringBehavior.Right) steeringAngle = steerRight;
				}
				if (steeringInput < 0) {
					
					if (steeringBehavior == SteeringBehavior.Left) steeringAngle = steerRight;
					if (steeringBehavior == SteeringBehavior.Right) steeringAngle = steerLeft;
				}
			}
			
			transform.localRotation = Quaternion.Euler(new Vector3(transform.localEulerAngles.x, steeringAngle, transform.localEulerAngles.z));
		}
		public void UpdatePhysicsPre (float argDeltaTime) {

			DoSteering(car.steeringInput);

			deltaTime = argDeltaTime;
			
			// The ray spans rest length plus radius, skipping the Car and Players layers and
			// trigger colliders.
			if (Physics.Raycast(transform.position, -transform.up, out hit, restLength + wheelRadius, ~LayerMask.GetMask("Car", "Players"), QueryTriggerInteraction.Ignore)) {

				isGrounded = true;
			} else {
				
				isGrounded = false;
			}

			if (isGrounded) {

				currentLength = hit.distance - wheelRadius;
				
				CalculateSuspensionForce();
				ApplySuspensionForce();
				GetWheelMotionOnGround();

				// Untagged surfaces use the car's gripScalar, offRoad 0.8 and Ice 0.5; any other
				// tag keeps the previous value.
				contactTag = hit.transform.tag;
				
				if (contactTag == "Untagged") gripScalar = car.gripScalar;
				if (contactTag == "offRoad") gripScalar = 0.8f;
				if (contactTag == "Ice") gripScalar = 0.5f;
				
			} else {

				ResetValues();
			}
		}
		public void UpdatePhysicsDrivetrain (float argDeltaTime, float argDriveTorque, float brakeTorque) {

			deltaTime = argDeltaTime;

			this.driveTorque = argDriveTorque;
			this.brakeTorque = brakeTorque;
			

			if (isGrounded) {

				CalculateLateralFriction();
				CalculateLongitudinalFriction();
			} else {

				GetWheelMotionInAir();
			}
		}
		public void UpdatePhysicsPost (float deltaTime) {

			if (isGrounded) {

				ApplyFrictionForce(deltaTime);
			}


			// In the air both coefficients are zero, so slide is also zero.
			data.slide = (Mathf.Abs(muX) + Mathf.Abs(muY)) * 10;
			data.suspention.contactTag = contactTag;
		}
		
		// SUSPENSION //
		private void CalculateSuspensionForce () {
			
			// Compression below rest length gives the spring force, and the damper term is
			// positive while the wheel shortens. Example: rest 0.5, current 0.4 and stiffness
			// 60000 give 6000 N from the spring.
			float Fspring = (restLength - currentLength) * springStiffness;
			float Fdamper = ((lastLength - currentLength) / deltaTime) * damperStiffness;
			
			float magnitude = Fspring + Fdamper;
			fY = hit.normal.normalized * magnitude;
			
			// ResetValues sets this to rest length, so a landing's damping is measured from full
			// extension.
			lastLength = currentLength;
		}
		private void ApplySuspensionForce () {

			vehicleBody.AddForceAtPosition(fY, transform.position);
		}

		/// WHEEL MOTION ///
		private void GetWheelMotionOnGround() {
			
			// Ground velocity at the contact, in wheel axes; dividing by the radius gives the spin
			// the wheel would have if it rolled without slip.
			linearVelocityLocal = transform.InverseTransformDirection(vehicleBody.GetPointVelocity(hit.point));
			angularVelocityLocal = linearVelocityLocal / wheelRadius;
			
			longitudinalDir = Vector3.ProjectOnPlane(transform.forward, hit.normal).normalized;
			lateralDir = Vector3.ProjectOnPlane(transform.right, hit.normal).normalized;
			

		}
		private void CalculateLateralFriction() {

			// Below speed 3 the slip angle ramps toward ±8° as sideways speed reaches 1, which
			// avoids the unstable ratio near standstill. Above 6 the true angle atan(-vx/|vz|) is
			// used, and between them the two blend, e.g. half and half at 4.5.
			float preSlipAngle = 8 * Mathf.Sign(-linearVelocityLocal.x) * Mathf.Clamp01(Mathf.Abs(linearVelocityLocal.x));
			float scaleSlipAngle = 0f;
			if (linearVelocityLocal.z != 0) scaleSlipAngle = Mathf.Atan(-linearVelocityLocal.x / Mathf.Abs(linearVelocityLocal.z)) * Mathf.Rad2Deg;
			
			slipAngle = Mathf.Lerp(preSlipAngle, scaleSlipAngle, MapRangeClamped(linearVelocityLocal.magnitude, 3, 6, 0, 1));
			
			muX = car.PacejkasFormula(slipAngle, car.slatAngleCurve) * slatScaler * gripScalar;
		}
		private void CalculateLongitudinalFriction() {

			// Reaction torque uses muY from the previous substep times the non-negative vertical
			// load times radius; any drive torque beyond it accelerates the wheel.
			float maxFriction = muY * Mathf.Max(fY.y, 0) * wheelRadius;
			totalTorque = driveTorque - maxFriction;
			float feffort = totalTorque / wheelInertia;
			
			angularVelocity += feffort * deltaTime;
			
			// Braking removes at most the current spin, so it can stop the wheel but never reverse
			// it.
			float deceleration = Mathf.Abs(brakeTorque * deltaTime);
			angularVelocity -= Mathf.Min(deceleration, Mathf.Abs(angularVelocity)) * Mathf.Sign(angularVelocity);

			// Zero slip means the wheel spins exactly at the rate its ground speed implies.
			slipSpeed = angularVelocity - angularVelocityLocal.z;

			muY = car.PacejkasFormula(slipSpeed, car.tractionSlongRatioCurve) * gripScalar;
		}
		private void ApplyFrictionForce(float deltaTime) {

			// Only the vertical part of the suspension force counts as load, and a negative value
			// gives no friction.
			fX = lateralDir * (muX * Mathf.Max(fY.y, 0));
			fZ = longitudinalDir * (muY * Mathf.Max(fY.y, 0));

			vehicleBody.AddForceAtPosition(fX + fZ, hit.point);
		}

		private void ResetValues() {
			
			lastLength = currentLength = restLength;
			slipAngle = slipSpeed = 0f;
			muX = muY = 0f;

			fX = fZ = fY = Vector3.zero;
		}
		private void GetWheelMotionInAir() {
			
			// In the air, braking fades below 10 rad/s of spin; at 5 rad/s only half the brake
			// torque acts.
			float deceleration = brakeTorque * Mathf.Clamp01(Mathf.Abs(angularVelocity / 10f)) * Mathf.Sign(angularVelocity);
			float feffort = (driveTorque - deceleration) / wheelInertia;
			
			angularVelocity += feffort * deltaTime;
		}
		
		// HELPER FUNCTIONS

		private float MapRangeClamped (float value, float inRangeA, float inRangeB, float outRangeA, float outRangeB) {
        
			return Mathf.Lerp(outRangeA, outRangeB, Mathf.InverseLerp(inRangeA, inRangeB, value));
		} 
	}
}
