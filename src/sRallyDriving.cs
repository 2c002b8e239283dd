/*
 * Drives the car with its own physics in place of sCarController's. It builds one Wheel per car
 * wheel and feeds them torque through the engine, clutch, gearbox and differential. Start waits a
 * frame before Setup, and the started flag keeps Update and FixedUpdate idle until then. Update
 * reads input and draws the HUD. FixedUpdate runs wheel suspension once, SUBSTEPS drivetrain
 * substeps, and then friction, shifting, downforce and visuals; it also consumes and clears the
 * shift requests that Update sets.
 */
using UnityEngine;
using System.Collections;
using System;



public partial class sRallyDriving : MonoBehaviour {
	
	//Car brain
	public sCarController car;
	
	//Components
	[Header("Components")]
	public sEngine engine;
	public sClutch clutch;
	public sGearbox gearbox;
	public sDifferential diff;
	public sDrivingVisuals visuals;
	public sEngineAudio engineAudio;
	
	[Header("Mass")]
	public float mass = 1300f;

	[Header("Wheels")]
	public float maxSteeringAngle = 45f;
	
	public Vector3 centerOfMass;
	public float wheelMass = 75;
	public float wheelRadius = 0.28f;
	[Space]
	public float wheelRange = 0.5f;
	public float wheelRangeFront = 0.5f;
	[Space]
	public float springStiffness = 60000f;
	public float damperStiffness = 60000f;
	[Space]
	public float springStiffnessFront = 60000f;
	public float damperStiffnessFront = 60000f;

	[Space] 
	public float wheelbase;
	public float rearTrackLength;
	public float turningRadius = 4.56f;

	[Space]
	public float brakingForce;
	public float gripScalar = 2f;

	[Space]
	public CurveParameters tractionSlongRatioCurve;
	public CurveParameters slatAngleCurve;
	public CurveParameters aligningCurve;
	
	// inputs
	[Header("Inputs"), Space]
	public int playerNumber = 0;
	public bool automatic = true;
	public float throttleInputRaw = 0f;
	public float throttleInput = 0f;
	public float steeringInput = 0f;
	public float steeringInputRaw;
	public float brakingInput = 0f;
	public bool handbreakInput = false;

	[Space]
	public bool shiftUpInput = false;
	public bool shiftDownInput = false;

	public float clutchInput = 0f;
	public float clutchSensitivity;

	public float starterInput = 0f;

	public float throttleSensitivity = 10f;
	public float simpleMotorTorque = 250;
	
	[Space]
	public float frontWheelsBrakingScale = 0.5f;

	[Space] 
	public bool drawEngineInfo = true;
	
	// wheelsies
	public Wheel[] wheels;
	private bool parkingBrake = true;

	/// <summary>
	/// Input is divided by inputScalar before the curve, D sets the peak, C the shape and E the
	/// curvature, and outputScalar scales the result.
	/// </summary>
	[System.Serializable]
	public class CurveParameters {
		public float D = 1f;
		public float C = 1.3f;
		public float E = -3f;

		[Space]
		public float inputScalar = 0.5f;
		public float outputScalar = 1f;
	}

	[Header("Internal")]
	public float deltaTime;
	public float subDeltaTime;

	/// <summary>
	/// At a 0.02 s fixed step, each substep is 0.0002 s.
	/// </summary>
	private const int SUBSTEPS = 100;

	public Rigidbody rb;
	public float speed;

	public Vector3 forward;
	public Vector3 up;
	public Vector3 right;


	[Header("Jank")]
	public bool doJank = false;
	public AnimationCurve slatSlongRelationshipBack;
	public AnimationCurve slatSlongRelationshipFront;
	public float slongSpeedMax;
	public float liftCoefficient;
	public float dragArea;

	[Space]
	public bool drawDebugInfo = false;

	private bool started;

	InteriorInteraction steeringWheel;

	IEnumerator Start () {
		
		yield return null;

		Setup();
	}

	/// <summary>
	/// Needs an sCarController and an InteriorInteraction in the scene. The controller's suspension
	/// objects are deactivated and overridePhysics is set. Wheel.Initialize accepts only indexes 0
	/// to 3.
	/// </summary>
	public void Setup () {
		
		car = FindFirstObjectByType<sCarController>();

		steeringWheel = FindFirstObjectByType<InteriorInteraction>();
		
		car.rb.angularDamping = 0.02f;
		car.rb.mass = mass;
		car.rb.automaticCenterOfMass = false;
		car.rb.centerOfMass = centerOfMass;
		car.centerOfMass = centerOfMass;
		rb = car.rb;

		car.overridePhysics = true;

		wheels = new Wheel[car.wheels.Length];
		for (int i = 0; i < car.wheels.Length; i++) {

			car.wheels[i].suspention.gameObject.SetActive(false);

			wheels[i] = new Wheel();
			wheels[i].Initialize(this, i);
		}

		engine.Initialize();
		gearbox.Initialize();
		visuals.Initialize(this);

		started = true;

		FindAnyObjectByType<sCameraController>().velocityScaleFOV = 0.5f;
	}
	
	void Update () {

		if (!started) return;

		steeringWheel.externalSteeringAngle = true;
		// The cabin steering wheel follows the front-left wheel angle, magnified six times.
		steeringWheel.steeringAngle = wheels[0].steeringAngle * 6;

		
		// Keeps this object on the car body, so the ground orientation recorded below matches the
		// car.
		transform.SetPositionAndRotation(car.transform.position, car.transform.rotation);

		if (sCheatManager.HasCheat(10, true)) drawDebugInfo = !drawDebugInfo;
		
		CollectPlayerInput();

		// The ground pose is recorded only when every wheel touches an untagged surface.
		if (CheckGrounded()) {
			car.lastPositionOnGround = car.transform.position;
			car.lastOrientationOnGround = transform.rotation;
		}

		if (drawDebugInfo) {
			sHUD.DebugDraw((MiniRenderer R, float x, float y) => {

				DrawCurve(R, x, y, wheels[3].slipSpeed, tractionSlongRatioCurve, 50, 16, 1);

			},200,100);

			sHUD.DebugDraw((MiniRenderer R, float x, float y) => {

				DrawCurve(R, x, y, wheels[3].slipAngle, slatAngleCurve, 50, 16, wheels[3].slatScaler);

			},200,164);
		}

	

		if (!drawDebugInfo)
			sHUD.DebugDraw(DrawCarHUD, 68, 40);
	}
	void LateUpdate () {

	}
	
	void FixedUpdate() {
		
		if (!started) {
			return;
		}

		deltaTime = Time.fixedDeltaTime;
		subDeltaTime = deltaTime / SUBSTEPS;
		
		GetDirections();
		
		// pre
		for (int i = 0; i < wheels.Length; i++) {
			
			wheels[i].UpdatePhysicsPre(deltaTime);
		}

		for (int i = 0; i < SUBSTEPS; i++) {
			DriveTrainLoop(subDeltaTime);
		}
		
		// post
		for (int i = 0; i < wheels.Length; i++) {

			wheels[i].UpdatePhysicsPost(deltaTime);
		}
		
		gearbox.DoShifting(shiftUpInput, shiftDownInput);
		
		shiftUpInput = false;
		shiftDownInput = false;

		speed = Vector3.Dot(rb.linearVelocity, forward);

		if (drawDebugInfo)
			DrawDebugInfo();
			
		DoDownForce();
		visuals.UpdateVisuals(deltaTime);
		car.headlights.Break(brakingInput < -0.01f);
	}
	private bool CheckGrounded() {

		for (int i = 0; i < wheels.Length; i++) {
			
			if (wheels[i].isGrounded == false || wheels[i].contactTag != "Untagged") {
				
				return false;
			}
		}

		return true;
	}
	public float[] downStreamTorques;
	void DriveTrainLoop(float subDeltaTime) {

		// brakingInput is zero or negative, so these brake values are negative; the wheel uses
		// only their magnitude.
		float brakingForce = this.brakingForce * brakingInput;
		// Handbrake and gear changes force the same value that holding the clutch key ramps to.
		if (handbreakInput) clutchInput = 1;
		if (gearbox.shifting) clutchInput = 1;

		engine.UpdatePhysics(subDeltaTime,throttleInput, starterInput, clutch);
		
		// The clutch compares engine speed with the speed the wheels imply, which is computed back
		// through the differential and the gearbox.
		clutch.UpdatePhysics(subDeltaTime, clutchInput, gearbox.inGear, engine.angularVelocity, gearbox.GetUpstreamAngularVelocity(diff.GetUpstreamAngularVelocity(wheels)));
		
		gearbox.UpdatePhysics();
		
		downStreamTorques = new float[4];
		for (int i = 0; i < wheels.Length; i++) {

			var driveTorque = diff.GetDownstreamTorque(gearbox.GetDownstreamTorque(clutch.clutchTorque), wheels)[i];
			
			downStreamTorques[i] = driveTorque;
			
			// Steering wheels get the pedal brake scaled by frontWheelsBrakingScale. The others
			// get the full brakingForce while the handbrake is held, whatever the pedal.
			float wheelBrakingForce = brakingForce;
			if (wheels[i].steeringBehavior != Wheel.SteeringBehavior.Disabled)
				wheelBrakingForce *= frontWheelsBrakingScale;
			else if (handbreakInput)
				wheelBrakingForce = -this.brakingForce;
			
			wheels[i].UpdatePhysicsDrivetrain(subDeltaTime, driveTorque, wheelBrakingForce);

			// Lateral friction was already computed this substep, so a changed slatScaler takes
			// effect on the next one.
			DoSlatSlongRelationship(wheels[i]);
		}
	}
	void DoSlatSlongRelationship(Wheel wheel) {
		if (!doJank) return;
		
		var curve = slatSlongRelationshipBack;
		if (wheel.steeringBehavior != Wheel.SteeringBehavior.Disabled) curve = slatSlongRelationshipFront;
		wheel.slatScaler = curve.Evaluate(Mathf.Abs(wheel.slipSpeed) / slongSpeedMax);
	}
	void DoDownForce() {
			
		var forwardVelocity = Vector3.Dot(rb.linearVelocity, car.transform.forward);

		forwardVelocity = rb.linearVelocity.magnitude;
		
		float airDensity = 1.3674f;
		float lift = -50f;
		float area = 3f;
		
		// With these constants this is about -102.6·v², e.g. about -41000 at 20 m/s before the
		// fixed-step factor; the negative sign pushes along the car's down direction.
		float downForce = lift * 0.5f * airDensity * (forwardVelocity * forwardVelocity) * area;
		rb.AddForceAtPosition(downForce * car.transform.up * Time.fixedDeltaTime, car.transform.position);
	}
	void DrawDebugInfo () {

		if (car.GuyActive || !drawEngineInfo) return;

		// Brackets enclose the letter at index currentGear; with currentGear 2 the text starts "R
		// N[1]2".
		var gearText = "";
		var gearLetter = "RN123456";
		
		for (int i = 0; i < gearbox.gearRatios.Length; i++) {
			
			gearText += gearLetter[i];

			if (gearbox.currentGear == (i + 1))
				gearText += "[";
			else
				gearText += (gearbox.currentGear == i) ? "]" : " ";
		}

		sHUD.DebugLog(gearText);
		
		float speed = rb.linearVelocity.magnitude;

		sHUD.DebugLog((int) engine.engineRPM + " rpm");
		// Speed is in m/s, and 3.6 converts it to km/h.
		sHUD.DebugLog((int) (speed * 3.6) + " km/h");

		
		
		if (!drawDebugInfo) return;
		
		for (int i = 0; i < wheels.Length; i++) {
			
			sHUD.DebugLog(i + " " + downStreamTorques[i]);
			sHUD.DebugLog(i + " " + wheels[i].angularVelocity);
		}
		
	}
	void DrawCarHUD (MiniRenderer R, float x, float y) {

		if (car.GuyActive || !drawEngineInfo || drawDebugInfo) return;
		
		// WRITING GEAR //

		var gearText = "";
		var gearLetter = "RN123456";
		
		for (int i = 0; i < gearbox.gearRatios.Length; i++) {
			
			gearText += gearLetter[i];

			if (gearbox.currentGear == (i + 1))
				gearText += "[";
			else
				gearText += (gearbox.currentGear == i) ? "]" : " ";
		}

		R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
		R.put(gearText, x, y);


		// DOING RPM //
		
		const int arrows = 8;
		// RPM is normalised against redline plus 500 and split into eight arrows 16 px apart. Full
		// arrows cover the whole part, and the fraction picks the sprite cell of one partial
		// arrow; redline 6500 at 3500 rpm gives 4 full arrows, fraction 0 and cell index 6.
		float normal = Mathf.InverseLerp(0, engine.redlineRPM + 500, engine.engineRPM);

		int end = (int)(arrows * normal);

		float leftover = (normal * arrows) - end;
		
		
		for (int i = 0; i < end; i++) {
			
			R.spr(160, 48, (int)(x + i * 16), y + 10, 8, 2, false);
		}

		int arrowIndex = (int) ((1 - leftover) * arrows * 0.75f);
		int left = 160 + (arrowIndex % 2) * 8;
		int up = 48 + (arrowIndex / 2) * 5;

		R.spr(left, up, (int)(x + end * 16), y + 10, 8, 2, false);
		
		// DOING SPEEDO //
		
		float speed = rb.linearVelocity.magnitude;

		R.put (Mathf.Round(speed * 3.6f) + "km/h", x, y + 14);
	}
	void DrawCurve(MiniRenderer R, float X, float Y, float input, CurveParameters curve, float range, float scale, float scaleY) {

		// Plots dots from -range to range in unit input steps, then a 4×4 marker centred on the
		// current input.
		float step = 1;

		for (float i = 0; i < range; i+=step) {
			
			R.spr(49, 33, X + (i / curve.inputScalar) * scale, Y - (PacejkasFormula(i, curve) * scale * scaleY), 1, 1);
		}
		for (float i = 0; i > -range; i-=step) {
			
			R.spr(49, 33, X + (i / curve.inputScalar) * scale, Y - (PacejkasFormula(i, curve) * scale * scaleY), 1, 1);
		}

		R.spr(48, 32, X + (input / curve.inputScalar) * scale - 2, Y - (PacejkasFormula(input, curve) * scale * scaleY) - 2, 4, 4);
	}
	void CollectPlayerInput () {

		// INPUTS
		
		throttleInputRaw = throttleInput + brakingInput;
		
		// A negative playerNumber leaves the inputs as set from elsewhere.
		if (playerNumber < 0) return;
		
		if (car.GuyActive) {

			handbreakInput = true;
			throttleInputRaw = 0;
			return;
		}
		
		// Positive values on the axis are throttle and negative values are brake. In gear 0 the
		// axis is inverted, so pulling back drives.
		throttleInputRaw = sInputManager.players[playerNumber].driveInput.y; // throttle is only "pointing up" so half range is allocated to brake
		// The parking brake holds from start until throttle passes half once.
		if (throttleInputRaw > 0.5f) parkingBrake = false;
		if (gearbox.currentGear == 0) throttleInputRaw = -throttleInputRaw;
		
		throttleInput = Mathf.Max(0, throttleInputRaw);
		brakingInput = Mathf.Min(0, throttleInputRaw);
		steeringInputRaw = sInputManager.players[playerNumber].driveInput.x;
		handbreakInput = sInputManager.players[playerNumber].brakePressed;
		
		if (parkingBrake) handbreakInput = true;
		
		float steeringSensetivity = Mathf.Max(1, 6 * car.steeringSensetivity);

		// Exponential smoothing returns at rate 10 near centre and otherwise at max(1, 6 ×
		// sensitivity); sensitivity 0.5 at 60 fps closes 5% of the gap per frame.
		steeringInput = Mathf.Lerp(steeringInput, steeringInputRaw, Time.deltaTime * (Mathf.Abs(steeringInputRaw) < 0.01 ? 10 : steeringSensetivity));
		
		
		
		// ENGINE DRIVING STUFF
		
		float targetStarterInput = Convert.ToSingle(Input.GetKey (KeyCode.KeypadEnter));
		// Starter and clutch ramp toward their key state at clutchSensitivity per second.
		starterInput = Mathf.MoveTowards (starterInput, targetStarterInput, Time.deltaTime * clutchSensitivity);
		
		float targetClutchInput = Convert.ToSingle(Input.GetKey (KeyCode.Keypad0));
		clutchInput = Mathf.MoveTowards (clutchInput, targetClutchInput, Time.deltaTime * clutchSensitivity);
	
		if (sCheatManager.HasCheat(11, true)) automatic = !automatic;
		bool manual = !car.GuyActive && !automatic;
		sInputManager.players[playerNumber].manualShifting = manual;
		
		if (!automatic) {

			if (Input.GetKeyDown(KeyCode.KeypadPlus)) shiftUpInput = true;
			if (Input.GetKeyUp(KeyCode.KeypadPlus)) shiftUpInput = false;
			if (Input.GetKeyDown(KeyCode.KeypadMinus)) shiftDownInput = true;
			if (Input.GetKeyUp(KeyCode.KeypadMinus)) shiftDownInput = false;
			

			// Keys select by gear-letter index: Keypad1 selects index 2 ('1'), Keypad7 selects R
			// and the period key selects N.
			if (Input.GetKeyDown(KeyCode.Keypad1)) gearbox.ShiftTo(2);
			if (Input.GetKeyDown(KeyCode.Keypad2)) gearbox.ShiftTo(3);
			if (Input.GetKeyDown(KeyCode.Keypad3)) gearbox.ShiftTo(4);
			if (Input.GetKeyDown(KeyCode.Keypad4)) gearbox.ShiftTo(5);
			if (Input.GetKeyDown(KeyCode.Keypad5)) gearbox.ShiftTo(6);
			if (Input.GetKeyDown(KeyCode.Keypad6)) gearbox.ShiftTo(7);
			if (Input.GetKeyDown(KeyCode.Keypad7)) gearbox.ShiftTo(0);
			if (Input.GetKeyDown(KeyCode.KeypadPeriod)) gearbox.ShiftTo(1);

			if (sInputManager.players[playerNumber].shiftUp) shiftUpInput = true;
			if (sInputManager.players[playerNumber].shiftDown) shiftDownInput = true;
		}

		AutoReverse();
	}
	void AutoReverse () {

		// When the brake is held past half in gear 0, where the axis is inverted so this means
		// pushing forward, the car shifts to N; in other gears it shifts to R once forward speed
		// is at most 0.5.
		if (!automatic) return;

		if (brakingInput < -0.5f) {

			if (gearbox.currentGear == 0) {
				gearbox.ShiftTo(1);
			} else if (speed <= 0.5f) {
				gearbox.ShiftTo(0);
			}
		}
	}
	void GetDirections() {

		forward = car.transform.forward;
		up = car.transform.up;
		right = car.transform.right;
	}
	float PacejkasFormula(float input, CurveParameters data) {
		
		return PacejkasFormula(input / data.inputScalar, data.D, data.C, data.E) * data.outputScalar;
	}
	float PacejkasFormula(float input, float D, float C, float E) {

		// With the defaults D 1, C 1.3 and E -3, an input of 1 gives atan(1.644) ≈ 1.024 and
		// sin(1.331) ≈ 0.971.
		return D * Mathf.Sin(C * Mathf.Atan(input - E * (input - Mathf.Atan(input))));
	}
}
