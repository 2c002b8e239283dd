using UnityEngine;
using Xunit;

public class RagdollTests : ShopTest
{
    [Fact]
    public void LeavingAFastTruckThrowsARagdollThatRespawnsSlowsAndStandsUp()
    {
        World(100);
        var nav = Make<sPathFinder>("Nav", n => { n.enabled = false; n.car = car; });
        var prefab = PlayerRig.Prefab("Ragdoll", g => { g.AddComponent<Rigidbody>().linearDamping = 3; g.AddComponent<CapsuleCollider>(); });
        var ragdoll = guy.gameObject.AddComponent<sCharacterRagdoll>();
        ragdoll.ragdollPrefab = prefab;
        ragdoll.ragdollDuration = 5;
        var spawn = new GameObject("Spawn").transform;
        spawn.position = new Vector3(30, 2, 0);
        Make<RagdollRespawns>("Respawns", r => r.spawnPoints = new[] { spawn });
        car.rb.isKinematic = true;
        car.transform.position = new Vector3(0, 1, 0);
        car.rb.linearVelocity = new Vector3(0, 0, 10);

        Press();
        Assert.True(car.GuyActive);
        Assert.NotNull(ragdoll.ragdoll);
        Assert.Equal(ragdoll.ragdoll.transform, guy.camTarget);
        Assert.False(guy.GetComponent<sCharacterController>().enabled);
        // Moved once to the spawn point, it keeps the truck's speed, slowed by its damping.
        Assert.Equal(30f, ragdoll.ragdoll.transform.position.x, 3);
        Assert.InRange(ragdoll.ragdollRb.linearVelocity.z, 9f, 10f);

        // It lands on the ground; after 1 s on foot and below 2 m/s (upright), it turns to the guy over 0.25 s and he stands there.
        EngineLoop.Step(60);
        Assert.Equal(0f, ragdoll.ragdoll.GetComponent<Collider>().bounds.min.y, 3);
        Assert.NotNull(ragdoll.ragdoll);
        // A car reset while it stands up leaves the undo to the stand-up.
        while (!Get<bool>(ragdoll, "standingUp")) EngineLoop.Step();
        nav.carResetTriggered = true;
        EngineLoop.Step();
        nav.carResetTriggered = false;
        EngineLoop.Step(20);
        Assert.Null(ragdoll.ragdoll);
        Assert.True(guy.GetComponent<sCharacterController>().enabled);
        Assert.Equal(30f, guy.transform.position.x, 2);
        Assert.InRange(guy.transform.position.z, 2f, 4f);
        // A second fall stands up again.
        ragdoll.Ragdoll();
        EngineLoop.Step(90);
        Assert.Null(ragdoll.ragdoll);
    }

    [Fact]
    public void FallingOutdoorsAfterASecondOnFootThrowsTheRagdollWithTheFallSpeed()
    {
        World(100);
        Make<sPathFinder>("Nav", n => { n.enabled = false; n.car = car; });
        var ragdoll = guy.gameObject.AddComponent<sCharacterRagdoll>();
        ragdoll.ragdollPrefab = new GameObject("Ragdoll");
        ragdoll.ragdollPrefab.AddComponent<Rigidbody>().useGravity = false;
        ragdoll.ragdollDuration = 5;
        ragdoll.playerInside = new GameObject("Inside");
        ragdoll.playerInside.SetActive(false);
        Out(new Vector3(10, 0, 10));
        EngineLoop.Step(60);
        Assert.Null(ragdoll.ragdoll);

        // Off a 10 m drop: at 20 m/s² the fall passes 3 m/s within 0.15 s.
        guy.GetComponent<sCharacterController>().MoveTo(new Vector3(10, 10, 10));
        EngineLoop.Step(12);
        Assert.NotNull(ragdoll.ragdoll);
        Assert.InRange(ragdoll.ragdoll.transform.position.y, 9.4f, 10f);
        Assert.False(guy.GetComponent<sCharacterController>().enabled);
        Assert.InRange(ragdoll.ragdollRb.linearVelocity.y, -4f, -3f);
    }
}
