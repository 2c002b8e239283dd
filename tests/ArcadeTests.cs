using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class ArcadeTests : EngineTest
{
    [Fact]
    public void TheCabinetTakesTheCameraAndInputGivesThePrizeForABeatenScoreAndTheStartButtonLeaves()
    {
        var car = TruckRig.Arcade();
        var cam = TruckRig.ChaseCamera(car);
        // The walking camera only has its flag switched here.
        var walker = Make<sFirstPersonController>("FirstPerson", f => { f.enabled = false; f.working = true; });
        var cabinet = new GameObject("Cabinet");
        cabinet.SetActive(false);
        cabinet.transform.position = new Vector3(5, 1, 5);
        var game = new GameObject("Game").AddComponent<sMiniGame>();
        game.transform.SetParent(cabinet.transform);
        game.defaultScore = 5;
        var setup = cabinet.AddComponent<sMiniGameSetup>();
        setup.game = game;
        setup.miniGameScreen = new GameObject("Screen").transform;
        setup.interactionPoint = new GameObject("Point").transform;
        setup.prize = new GameObject("Prize");
        setup.prize.SetActive(false);
        cabinet.SetActive(true);
        EngineLoop.Step(2);

        // The "start" point, used empty-handed, begins the game.
        setup.interactionPoint.GetComponentInChildren<InteractionPoint>().DoAction();
        EngineLoop.Step(2);
        Assert.True(setup.inGame);
        Assert.False(walker.working);
        Assert.Equal(setup.transform, sCameraSystem.instance.currentTarget);
        Assert.True(sInputManager.players[0].menuInput);

        // Holding the game's A button tilts the screen; a score over 5 lights the prize.
        InputHost.Press("<Keyboard>/enter");
        EngineLoop.Step(30);
        Assert.Equal(2f, setup.miniGameScreen.localEulerAngles.z, 0.1f);
        InputHost.Release("<Keyboard>/enter");
        Assert.False(setup.prize.activeSelf);
        game.score = 6;
        EngineLoop.Step();
        Assert.True(setup.prize.activeSelf);

        // Start leaves: the camera goes back to the chase pivot and the input to driving.
        InputHost.Press("<Keyboard>/escape");
        EngineLoop.Step(3);
        InputHost.Release("<Keyboard>/escape");
        Assert.False(setup.gameEnabled);
        Assert.False(setup.inGame);
        Assert.Equal(cam.camPivot.transform, sCameraSystem.instance.currentTarget);
        Assert.False(sInputManager.players[0].menuInput);
    }
}
