using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class DeliveryTests : DeliveryTest
{
    [Fact]
    public void AJobPickedOnTheBoardIsCollectedDrivenToItsDropOffAndPaid()
    {
        World();
        var board = Board();
        EngineLoop.Step(70);

        // The desktop's job board icon opens the screen on program 0; a job comes in while it shows.
        board.screenSystem.SetMenu(0);
        board.screenSystem.OpenMenu();
        EngineLoop.Step(60);
        var job = Assert.Single(board.jobs);
        Assert.Equal((shopNode, drop, 0.15f, 1f), (job.from, job.to, job.distance, job.mass));
        Assert.Equal(3.3f, job.price, 3);

        // Previewed and started with the pointer; the screen stays on the job's start until "close".
        Click(60, 60);
        Click(164, 232);
        EngineLoop.Step(200);
        Assert.Equal(1, board.progress);
        Click(226, 210);
        EngineLoop.Step();
        Assert.False(PauseSystem.paused);
        var owner = Object.FindFirstObjectByType<sShopNPC>();

        // Out of the truck (held up where its exits clear the ground), a word with the owner.
        car.rb.isKinematic = true;
        car.transform.position = car.rb.position = new Vector3(0, 1, -10);
        Use();
        EngineLoop.Step(30);
        WalkTo(owner.transform.position + Vector3.forward * 1.53f);
        Use();
        for (int i = 0; i < 10 && hud.dialog.dialogStarted; i++) { EngineLoop.Step(60); Use(); }
        EngineLoop.Step(30);
        var package = Assert.Single(PayloadObject.PayloadObjects).gameObject;

        // Picked up and stowed: the first press at the bed opens the tailgate, the second stows.
        WalkTo(package.transform.position + Vector3.forward * 1.53f);
        Use();
        Assert.Equal(guy.packagePoint, package.transform.parent);
        WalkTo(new Vector3(0, 0, -6.57f));
        Use();
        Use();
        EngineLoop.Step(2);
        Assert.False(package.activeSelf);
        Assert.Equal((2, drop, 1), (board.progress, nav.dest, board.payloadParent.childCount));

        // In at the door, down on the wheels, driven up the road and braked short of the drop-off.
        WalkTo(new Vector3(1.2f, 0, -7.97f));
        Use();
        car.rb.isKinematic = false;
        car.transform.position = car.rb.position = new Vector3(0, 0.45f, -10);
        InputHost.Press("<Keyboard>/w");
        for (int i = 0; i < 60 && car.transform.position.z < 115; i++) EngineLoop.Step(10);
        InputHost.Release("<Keyboard>/w");
        InputHost.Press("<Keyboard>/space");
        for (int i = 0; i < 60 && car.rb.linearVelocity.magnitude > 0.3f; i++) EngineLoop.Step(10);
        InputHost.Release("<Keyboard>/space");
        float carZ = car.transform.position.z;
        Assert.InRange(carZ, 115, 140);

        // Out; at the bed: close the tailgate, open it, pick up; set it down on the drop-off.
        car.rb.isKinematic = true;
        car.transform.position = car.rb.position = new Vector3(0, 1, carZ);
        Use();
        EngineLoop.Step(30);
        WalkTo(new Vector3(0, 0, carZ - 2.1f), "<Keyboard>/s");
        for (int i = 0; i < 3; i++) { Use(); EngineLoop.Step(30); }
        Assert.True(package.activeSelf);
        Assert.Equal(3, board.progress);
        WalkTo(drop.transform.position + Vector3.forward * 1.5f);
        Use();
        EngineLoop.Step(300);

        // Distance 0.15 km at $1/km plus the $3 base, 0.15 × mass 1 for weight, 3 × $1 tip for no recoveries.
        Assert.Equal(6.3f, hud.money, 3);
        Assert.Equal((0, 1), (board.progress, hud.packagesDelivered));
        Assert.Equal("Delivered", Assert.Single(Object.FindObjectsByType<Transform>(FindObjectsSortMode.None), t => t.name == "Delivered").name);
    }

    [Fact]
    public void HoldingTheInventoryButtonWhileDrivingPeeksAtTheJobMap()
    {
        World();
        var board = Board();
        EngineLoop.Step(70);

        InputHost.Press("<Keyboard>/tab");
        EngineLoop.Step(2);
        Assert.True(PauseSystem.paused);
        Assert.Equal(0, board.screenSystem.programIndex);
        Assert.True((bool)typeof(jobBoard).GetField("mapOpen", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(board));
        EngineLoop.Step(60);
        // The map shows instead of the job list, so no jobs are searched for meanwhile.
        Assert.Empty(board.jobs);

        InputHost.Release("<Keyboard>/tab");
        EngineLoop.Step(2);
        Assert.False(PauseSystem.paused);
    }

    /// <summary>
    /// Walks the guy onto the spot: set down 0.47 m short of it, then W (toward -z) or S (toward
    /// +z) held for 8 frames, so he ends there facing that way, hands 0.65 m ahead.
    /// </summary>
    void WalkTo(Vector3 spot, string key = "<Keyboard>/w")
    {
        guy.GetComponent<sCharacterController>().MoveTo(spot + Vector3.forward * (key.EndsWith("/w") ? 0.47f : -0.47f));
        InputHost.Press(key);
        EngineLoop.Step(8);
        InputHost.Release(key);
        EngineLoop.Step(30);
    }
}

public class IntercityTests : DeliveryTest
{
    /// <summary>The town scene with a tunnel to "Other Town" off the shop's node.</summary>
    void Town()
    {
        var tunnel = Node("Other Town", 0, -100);
        tunnel.gameObject.AddComponent<TunnelNode>();
        World();
        Road(tunnel, shopNode);
        Board();
    }

    /// <summary>What the board of "Other Town" saved when its scene ended: a job for drop-off D here.</summary>
    static void Carried(int state)
    {
        InterSceneData.SetInt("IntercityStartingIndex", 1);
        InterSceneData.SetInt("IntercityPayloadIndex", 0);
        InterSceneData.SetInt("IntercityDestinationIndex", 0);
        InterSceneData.SetFloat("IntercityJobPrice", 12.5f);
        InterSceneData.SetString("IntercityStartName", "Other Town");
        InterSceneData.SetString("IntercityDestName", "Easy Town");
        InterSceneData.SetInt("IntercityDeliveryState", state);
    }

    [Fact]
    public void AnIntercityDeliveryCarriedIntoTheSceneResumesAboardOrWhereThePackageFell()
    {
        UnityEngine.SceneManagement.SceneManager.RegisterScene(1, "Easy Town", Town);
        UnityEngine.SceneManagement.SceneManager.RegisterScene(2, "Tunnel", () => { });

        // Aboard (state 2): the package comes in hand, is stowed in the bed, and the route leads to D.
        Carried(2);
        UnityEngine.SceneManagement.SceneManager.LoadNow(1);
        EngineLoop.Step(10);
        var board = Object.FindFirstObjectByType<jobBoard>();
        Assert.Equal((2, drop), (board.progress, nav.dest));
        Assert.Equal(1, board.payloadParent.childCount);
        Assert.Equal("Placed In Truck", guy.packagePoint.GetChild(0).name);

        // Reset from the pause menu: the job starts again from the tunnel it came in by.
        board.ResetDelivery();
        EngineLoop.Step(10);
        Assert.Equal((1, Object.FindFirstObjectByType<TunnelNode>().node), (board.progress, nav.dest));

        // Fallen (state 3) in this town: the package lies where it fell, to be picked up.
        UnityEngine.SceneManagement.SceneManager.LoadNow(2);
        Carried(3);
        InterSceneData.SetString("IntercityPackageLocationName", "Easy Town");
        InterSceneData.SetVector3("IntercityPackage", new Vector3(5, 0, 20));
        UnityEngine.SceneManagement.SceneManager.LoadNow(1);
        EngineLoop.Step(10);
        board = Object.FindFirstObjectByType<jobBoard>();
        Assert.Equal(1, board.progress);
        Assert.Equal(new Vector3(5, 0, 20), Assert.Single(PayloadObject.PayloadObjects).transform.position);
    }
}
