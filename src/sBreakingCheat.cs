/*
 * Takes over the first sRallyDriving in the scene and feeds it shaped throttle. After waiting two
 * frames, Start sets the car's playerNumber to -1 and sets its motor torque. Each physics step
 * then copies steering from the chosen input player and passes Cheat's result as the throttle.
 */
using System.Collections;
using UnityEngine;

public class sBreakingCheat : MonoBehaviour {

    private sRallyDriving rallyDriving;
    public int playerNumber;
    public float maxSpeed = 33;
    public float motorPower = 1000;
    private float throttleInput;
    public AnimationCurve powerCurve;
    public AnimationCurve brakeCurve;

    IEnumerator Start(){
        yield return null;
        yield return null;
        rallyDriving = FindFirstObjectByType<sRallyDriving>();
        rallyDriving.playerNumber = -1;
        rallyDriving.simpleMotorTorque = motorPower;
    }

    void FixedUpdate() {
        // Skips steps until Start has found the car.
        if (!rallyDriving) return;
        rallyDriving.steeringInput = sInputManager.players[playerNumber].driveInput.x;        
        throttleInput = sInputManager.players[playerNumber].driveInput.y;
        rallyDriving.throttleInput = Cheat();
    }

    float Cheat(){ 
        float forwardVelocity = Vector3.Dot(rallyDriving.rb.linearVelocity, rallyDriving.forward);
        // Speed as a fraction of maxSpeed picks the curve point: at 16.5 m/s with maxSpeed 33,
        // powerCurve is read at 0.5.
        float forward = throttleInput * powerCurve.Evaluate(Mathf.Abs(forwardVelocity)/maxSpeed);
        sHUD.DebugLog(Mathf.Floor(forwardVelocity * 3.6f).ToString() + "km/h");

        if(throttleInput == 0) return 0;
        // Positive input returns the curve-scaled value negated.
        if(throttleInput > 0) return -forward;
        
        float breaking = Mathf.Abs(throttleInput) * brakeCurve.Evaluate(Mathf.Abs(forwardVelocity)/maxSpeed);
        // Negative input scales the brake curve by the input twice: -0.5 with a curve value of 1
        // gives 0.25. When not moving forward, -1 with a power value of 1 gives 0.25.
        if(forwardVelocity > 0)return Mathf.Abs(throttleInput) * breaking;
        else return Mathf.Abs(throttleInput) * forward * -0.25f;
    }



}
