/*
 * Drives the truck rigs with simulated keyboard input and checks the physics and HUD results. The
 * arcade truck is checked for resting ride height, acceleration, steering, braking and the
 * brake-light texture. It is also checked for FlipCar righting it. The rally truck is checked for
 * idle rpm, automatic upshifts, the rear-drive torque split, the HUD gear and speed text, and even
 * front braking. It is also checked for the debug and manual-shift cheats, which the test switches
 * on by writing into sCheatManager's private array through reflection.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class DrivingTests : EngineTest
{
    [Fact]
    public void ArcadeTruckDrivesSteersAndBrakesFromTheKeyboard()
    {
        var car = TruckRig.Arcade();
        EngineLoop.Step(60);
        // The springs hold the body up: resting, it neither sinks nor climbs.
        Assert.InRange(car.transform.position.y, 0.4f, 0.5f);
        Assert.InRange(car.wheels[0].suspention.offset, 0.1f, 0.2f);

        InputHost.Press("<Keyboard>/w");
        EngineLoop.Step(120);
        // Two seconds of holding W must carry the truck past z 10 at over 10 m/s along +z, so it
        // faces +z when it spawns.
        Assert.True(car.transform.position.z > 10f, "moved " + car.transform.position);
        Assert.True(car.rb.linearVelocity.z > 10f, "speed " + car.rb.linearVelocity);

        InputHost.Press("<Keyboard>/d");
        EngineLoop.Step(30);
        // Half a second of D raises the yaw into 5–90°, so steering right turns it clockwise seen
        // from above.
        Assert.InRange(car.transform.eulerAngles.y, 5f, 90f);

        InputHost.Release("<Keyboard>/w");
        InputHost.Release("<Keyboard>/d");
        InputHost.Press("<Keyboard>/space");
        // Speed is sampled before the half second of braking, and the assertion requires it to
        // fall below half of that.
        float speed = car.rb.linearVelocity.magnitude;
        EngineLoop.Step(30);
        Assert.True(car.rb.linearVelocity.magnitude < speed / 2, speed + " -> " + car.rb.linearVelocity.magnitude);
        // The brake lights are checked by the name of the body material's emission texture.
        Assert.Equal("Braking", car.transform.Find("Model").GetComponent<MeshRenderer>().material.GetTexture("_EmissionMap").name);
    }

    [Fact]
    public void FlipCarRightsAnOverturnedTruckKeepingItsHeading()
    {
        var car = TruckRig.Arcade();
        // Two steps let the truck settle before it is turned over.
        EngineLoop.Step(2);
        // On its roof, heading 90°, still rolling.
        car.transform.rotation = Quaternion.Euler(0f, 90f, 180f);
        car.rb.angularVelocity = new Vector3(1f, 0f, 0f);
        // Ten steps with the spin still applied leave the truck off the ground, which Airbourne
        // reports.
        EngineLoop.Step(10);
        Assert.True(car.Airbourne());

        car.FlipCar();
        Assert.Equal(Vector3.zero, car.rb.angularVelocity);
        // A dot product of 1 between the up vectors means the truck is upright. The 90° yaw from
        // before the flip is kept, and the truck is lifted above 2 so it can drop back onto its
        // wheels.
        Assert.Equal(1f, Vector3.Dot(car.transform.up, Vector3.up), 3);
        Assert.Equal(90f, car.transform.eulerAngles.y, 1);
        Assert.True(car.transform.position.y > 2f);
        EngineLoop.Step(120);
        Assert.False(car.Airbourne());
        Assert.Equal(1f, Vector3.Dot(car.transform.up, Vector3.up), 2);
    }

    [Fact]
    public void RallyTruckRevsShiftsUpAndShowsGearRpmAndSpeedOnTheHud()
    {
        var rally = TruckRig.Rally();
        EngineLoop.Step(30);
        Assert.Equal(1, rally.gearbox.currentGear);
        Assert.InRange(rally.engine.engineRPM, 800f, 950f);

        InputHost.Press("<Keyboard>/w");
        EngineLoop.Step(150);
        Assert.True(rally.speed > 8f, "speed " + rally.speed);
        Assert.True(rally.gearbox.currentGear >= 3, "gear " + rally.gearbox.currentGear);
        // RWD: the rear wheels take the torque, the front ones none.
        Assert.Equal(0f, rally.downStreamTorques[0]);
        Assert.True(rally.downStreamTorques[2] > 0f);

        var R = Object.FindFirstObjectByType<MiniRenderer>();
        int gear = rally.gearbox.currentGear;
        // The HUD row at y 40 holds the gears two characters apart, with the current one preceded
        // by '['. For example, gear 3 expects "RN123456"[3], which is '2', at index 6 and '[' at
        // index 5.
        Assert.Equal("RN123456"[gear], TruckRig.TextAt(R, 68, 40)[2 * gear]);
        Assert.Equal('[', TruckRig.TextAt(R, 68, 40)[2 * gear - 1]);
        // The shown speed is m/s times 3.6, rounded; for example, 10 m/s reads 36km/h.
        Assert.Equal(Mathf.Round(rally.rb.linearVelocity.magnitude * 3.6f) + "km/h", TruckRig.TextAt(R, 68, 54));
    }

    [Fact]
    public void RallyBrakesBothFrontWheelsAlike()
    {
        var rally = TruckRig.Rally();
        InputHost.Press("<Keyboard>/w");
        EngineLoop.Step(150);
        InputHost.Release("<Keyboard>/w");
        InputHost.Press("<Keyboard>/s");
        EngineLoop.Step(10);
        Assert.Equal(-1f, rally.brakingInput);
        // The two front wheels' spin rates must match to one decimal place, so neither brakes
        // harder than the other.
        Assert.Equal(rally.wheels[0].angularVelocity, rally.wheels[1].angularVelocity, 1);
    }

    [Fact]
    public void DebugAndManualCheatsToggleOnceAndTheHornShiftsUp()
    {
        var rally = TruckRig.Rally();
        EngineLoop.Step(5);
        // cheatsEnabled is private, so reflection fetches the live array from
        // sCheatManager.cheats. Writing into that array switches the cheats on without any cheat
        // input.
        var cheats = (bool[])typeof(sCheatManager).GetField("cheatsEnabled", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(sCheatManager.cheats);
        cheats[10] = cheats[11] = true;
        EngineLoop.Step(4);
        // Each cheat toggles its setting once, however many frames pass.
        Assert.True(rally.drawDebugInfo);
        Assert.False(rally.automatic);
        Assert.True(sInputManager.players[0].manualShifting);
        // Parked in automatic, the box was being put in neutral each step; let that shift end.
        EngineLoop.Step(15);

        // With manual shifting on, pressing H moves the box from the neutral it settled in up to
        // gear 2 within 30 steps.
        InputHost.Press("<Keyboard>/h");
        EngineLoop.Step(30);
        Assert.Equal(2, rally.gearbox.currentGear);
        Assert.True(rally.gearbox.inGear);
    }
}
