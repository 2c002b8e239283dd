using UnityEngine;
using Xunit;

public class DrivetrainTests : EngineTest
{
    /// <summary>One physics step of the truck's drivetrain, in the order sRallyDriving.DriveTrainLoop runs it.</summary>
    static void Run(sEngine engine, sClutch clutch, sGearbox gearbox, float seconds, float throttle, float clutchInput)
    {
        const float dt = 0.0002f;
        for (int i = 0; i < seconds / dt; i++)
        {
            engine.UpdatePhysics(dt, throttle, 0f, clutch);
            // The wheels are held still, so the gearbox side does not turn.
            clutch.UpdatePhysics(dt, clutchInput, gearbox.inGear, engine.angularVelocity, gearbox.GetUpstreamAngularVelocity(0f));
            gearbox.UpdatePhysics();
        }
    }

    [Fact]
    public void ThrottleRaisesRpmAndTheEngagedClutchPassesItAsTorque()
    {
        var engine = Make<sEngine>("Engine");
        var clutch = Make<sClutch>("Clutch");
        var gearbox = Make<sGearbox>("Gearbox", g => g.gearRatios = new[] { -4f, 0f, 4f });
        engine.Initialize();
        gearbox.Initialize();

        Run(engine, clutch, gearbox, 1f, 0f, 1f);
        Assert.InRange(engine.engineRPM, 0.9f * engine.idleRPM, engine.idleRPM);

        Run(engine, clutch, gearbox, 1f, 1f, 1f);
        Assert.InRange(engine.engineRPM, 0.95f * engine.redlineRPM, 1.01f * engine.redlineRPM);
        Assert.Equal(0f, clutch.clutchTorque);

        // In first gear with the clutch let out against still wheels, the engine is pulled down
        // and its torque goes through the clutch.
        gearbox.currentGear = 2;
        gearbox.inGear = true;
        Run(engine, clutch, gearbox, 1f, 1f, 0f);
        Assert.InRange(clutch.clutchTorque, 0.9f * engine.maxTorque, engine.maxTorque);
        Assert.True(engine.engineRPM < engine.idleRPM);
    }
}
