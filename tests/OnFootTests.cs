/*
 * Checks the player on foot around the truck with the OnFootTest rig. It covers getting out and
 * back in through the door point, carrying a payload box to and from the bed through the tailgate,
 * and a tagged trigger zone pulling the camera in. It also covers walking and first-person turning
 * under keyboard and gamepad input. Sounds are checked by the name of the last one-shot clip, and
 * each press or stand relies on the state left by the one before.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class OnFootTests : OnFootTest
{
    [Fact]
    public void TheButtonGetsOutBesideTheTruckWithHandbrakeAndDoorAndTheDoorPointGetsBackIn()
    {
        OnFoot();
        // GuyActive and the handbrake being on show that control passed to the walking guy while
        // the truck is held still.
        Assert.True(car.GuyActive);
        Assert.True(car.handbreakOn);
        // Out on the right, 1.2 m beside and 0.5 m ahead of the truck's origin.
        Assert.Equal(1.2f, guy.transform.position.x, 3);
        Assert.Equal(0.5f, guy.transform.position.z, 3);
        Assert.Equal("doorOpen", sound.lastOneShot.name);
        // The door clip switches from doorOpen to doorClose 10 steps after getting out.
        EngineLoop.Step(10);
        Assert.Equal("doorClose", sound.lastOneShot.name);

        // Facing the truck's side, the nearest point is the right door's "get in".
        EngineLoop.Step(30);
        Press();
        Assert.False(car.GuyActive);
        // Once the guy is back in, the handbrake is released and his position returns to zero.
        EngineLoop.Step(30);
        Assert.False(car.handbreakOn);
        Assert.Equal(Vector3.zero, guy.transform.position);
    }

    [Fact]
    public void CargoIsCarriedToTheTailgateStoredInTheBedTakenBackAndSetOnTheGround()
    {
        OnFoot();
        var tailgate = new GameObject("Tailgate");
        tailgate.transform.SetParent(car.transform, false);
        tailgate.AddComponent<Rigidbody>();
        // The tailgate, its hinge and the private tailgateRb are wired in by hand, the last one
        // through reflection.
        guy.tailgate = tailgate;
        guy.tailgateJoint = tailgate.AddComponent<HingeJoint>();
        Set(guy, "tailgateRb", tailgate.GetComponent<Rigidbody>());
        var box = new GameObject("Box").AddComponent<BoxCollider>();
        box.size = Vector3.one * 0.5f;
        // The box rests on the ground 1 m behind the stand point, which faces back, so the press
        // reaches it.
        box.transform.position = new Vector3(0, 0.25f, -4);
        box.gameObject.AddComponent<PayloadObject>();

        Stand(new Vector3(0, 0, -3), Vector3.back);
        Press();
        Assert.Equal(guy.packagePoint, box.transform.parent);
        Assert.True(guy.holdingPackage);
        // The box collider stays disabled while it is carried.
        Assert.False(box.enabled);
        Assert.Equal("pickup", sound.lastOneShot.name);

        // At the closed tailgate the first press opens it, the second stores the box in the bed.
        Stand(new Vector3(0, 0, -2.25f), Vector3.forward);
        Press();
        Assert.True(guy.tailgateOpen);
        Assert.Equal("tailgateOpen", sound.lastOneShot.name);
        Press();
        Assert.False(guy.holdingPackage);
        Assert.False(box.gameObject.activeSelf);
        // Storing the box renames and hides it, and taking it out later names it Payload again.
        Assert.Equal("Placed In Truck", box.name);
        Assert.Equal("putdown", sound.lastOneShot.name);

        // Empty-handed, the bed point closes the tailgate, opens it, then takes the box out.
        // Points wait interactDelay (0.5 s) after the pick-up point's use.
        EngineLoop.Step(30);
        Press();
        Assert.False(guy.tailgateOpen);
        Assert.Equal("tailgateClose", sound.lastOneShot.name);
        EngineLoop.Step(30);
        Press();
        EngineLoop.Step(30);
        Press();
        Assert.True(guy.holdingPackage);
        Assert.Equal("Payload", box.name);

        Stand(new Vector3(0, 0, -5), Vector3.back);
        Press();
        Assert.False(guy.holdingPackage);
        Assert.Null(box.transform.parent);
        // The box is set down 1.5 m beyond the stand point along its facing, from z -5 looking
        // back to z -6.5, at ground height.
        Assert.Equal(new Vector3(0, 0, -6.5f), box.transform.position);
        // The collider comes back on once the box is on the ground.
        Assert.True(box.enabled);
    }

    [Fact]
    public void ACamTargetZoneTakesTheCameraAndBringsItCloserWhileTheGuyStandsInIt()
    {
        OnFoot();
        Assert.Equal(12f, guy.cam.camDistance);
        // The zone must carry the CamTarget tag, and standing inside its 4 m cube centred at (10,
        // 1, 10) makes it the camera target.
        var zone = new GameObject("Porch") { tag = "CamTarget" }.AddComponent<BoxCollider>();
        zone.isTrigger = true;
        zone.size = new Vector3(4, 4, 4);
        zone.transform.position = new Vector3(10, 1, 10);

        Stand(new Vector3(10, 0, 10), Vector3.forward);
        Assert.Equal(zone.transform, guy.cam.target);
        // Inside the zone the camera distance drops from 12 to 7.5, and outside it goes back to 12
        // with the camPivot target.
        Assert.Equal(7.5f, guy.cam.camDistance);

        Stand(new Vector3(20, 0, 10), Vector3.forward);
        Assert.Equal("camPivot", guy.cam.target.name);
        Assert.Equal(12f, guy.cam.camDistance);
    }

    [Fact]
    public void WalkingMovesTheGuyAgainstHisFacingAndFirstPersonLookTurnsHim()
    {
        TruckRig.Player();
        TruckRig.Ground();
        var body = PlayerRig.Body(Vector3.zero);
        body.SetActive(true);
        var walk = body.GetComponent<sCharacterController>();
        EngineLoop.Step(10);
        // Ten steps let the body settle onto the ground at height 0.
        Assert.Equal(0f, body.transform.position.y, 2);

        // W walks toward -z (the game's models face backwards) at up to 40/5 = 8 m/s.
        InputHost.Press("<Keyboard>/w");
        EngineLoop.Step(60);
        // Sixty steps of W cover 5.5 to 7 m toward -z while the speed builds toward the 8 m/s cap.
        Assert.InRange(body.transform.position.z, -7f, -5.5f);
        Assert.InRange(walk.velocity.z, -8f, -6f);
        Assert.True(body.GetComponent<Animator>().GetBool("Move"));
        // The body faces +z while it moves toward -z.
        Assert.True(Vector3.Dot(body.transform.forward, Vector3.forward) > 0.99f);
        InputHost.Release("<Keyboard>/w");
        EngineLoop.Step(60);
        Assert.False(body.GetComponent<Animator>().GetBool("Move"));
        // Releasing W clears the Move animation flag and brings the velocity to within 0.01 of
        // rest.
        Assert.InRange(walk.velocity.z, -0.01f, 0f);

        // First person: the right stick turns the body (4 degrees a frame, smoothed to 1).
        walk.firstPerson = true;
        InputHost.SetVector("<Gamepad>/rightStick", new Vector2(1, 0));
        EngineLoop.Step(30);
        InputHost.SetVector("<Gamepad>/rightStick", Vector2.zero);
        EngineLoop.Step();
        // The 28 to 32 degree range allows for smoothing at the start and end of the 30-step stick
        // push.
        Assert.InRange(body.transform.eulerAngles.y, 28f, 32f);
        Vector3 before = body.transform.position;
        InputHost.Press("<Keyboard>/w");
        EngineLoop.Step(30);
        Vector3 moved = body.transform.position - before;
        // In first person, W still moves along the body's -forward after the turn.
        Assert.True(Vector3.Dot(moved.normalized, -body.transform.forward) > 0.99f);
    }
}
