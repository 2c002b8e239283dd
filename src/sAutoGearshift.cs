/*
 * Picks gears for an automatic car on each physics step by matching the current gear against a
 * list of per-gear shift rules. FixedUpdate waits until the car has had a few frames to settle. It
 * then reads engine RPM, speed in km/h and the current gear, and passes each matching
 * ShiftBehaviour to CheckShift, which may call the gearbox's ShiftTo.
 */
using System;
using System.Collections;
using UnityEngine;

public class sAutoGearshift : MonoBehaviour {

    public sRallyDriving car;
    public bool started;
    public ShiftBehaviour[] gearBehaviours;
    private int count;

    IEnumerator Start(){
        yield return null;
        yield return null;
        yield return null;
        started = true;
    }

    void FixedUpdate() {
		// Counts physics steps so shifting can start after three of them, even if the Start
		// coroutine has not yet finished its three frames.
		if (count < 3) {
            count++;
        } else {
            started = true;
        }
        if (!started || !car.automatic || car.gearbox.shifting) return;
        float rpm = car.engine.engineRPM;
        // car.speed times 3.6 turns metres per second into km/h, so maxSpeed is in km/h: 10 m/s
        // becomes 36.
        float speed = car.speed * 3.6f;
        int gear = car.gearbox.currentGear;
        // Every entry whose gear matches is checked, so duplicate entries for one gear can request
        // more than one shift in a step.
        for (int i = 0; i < gearBehaviours.Length; i++) if (gearBehaviours[i].gear == gear) CheckShift(gearBehaviours[i], rpm, speed, gear);
        // With the handbrake held, no throttle and less than 1 m/s, the gearbox is put in gear 1.
        if (car.handbreakInput && Mathf.Abs(car.throttleInputRaw) < 0.01f && car.speed < 1f) car.gearbox.ShiftTo(1);        
    }

    void CheckShift(ShiftBehaviour shift, float rpm, float speed, int currentGear) {
        float input = car.throttleInputRaw;
        if (input > shift.throttleThreashold && speed > shift.maxSpeed) car.gearbox.ShiftTo(shift.shiftUp);
        if (input < -shift.throttleThreashold && speed < shift.maxSpeed) car.gearbox.ShiftTo(shift.shiftDown);
        // All three tests run, so a low RPM can request shiftDown in the same step as an upshift
        // request.
        if (rpm < shift.minRPM) car.gearbox.ShiftTo(shift.shiftDown);
    }

    [Serializable]
    public class ShiftBehaviour {
        public int gear;
        public int shiftUp;
        public int shiftDown;
        public float minSpeed;
        [Space]
        public float throttleThreashold = 0.05f;
        public float maxSpeed = 40;
        public float minRPM = 2000f;
    }



}
