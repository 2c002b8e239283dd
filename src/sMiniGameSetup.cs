/*
 * Puts the player into a mini game once its interaction point is used, and brings them back when
 * the game is disabled. Start creates a child InteractionPoint whose BeginGame callback sets
 * gameEnabled. While enabled, Update holds the camera at this transform, marks the game selected,
 * tilts the screen while certain buttons are held, and turns on the prize once the score beats its
 * default. Pressing start clears gameEnabled, and the next Update returns the camera to the game
 * camera's pivot.
 */
using UnityEngine;

public class sMiniGameSetup : MonoBehaviour
{
    public sMiniGame game;

    public Transform miniGameScreen;
    public Transform interactionPoint;
    public GameObject prize;

    public bool inGame;
    public bool gameEnabled;

    sCameraController gameCam;
    sFirstPersonController fpcc;
    InteractionPoint action;

    void Start()
    {
        gameCam = FindFirstObjectByType<sCameraController>();
        fpcc = FindFirstObjectByType<sFirstPersonController>();
        MakeInteractionPoint();
    }

    Vector3 rotations;

    void Update()
    {
        if(gameEnabled == false)
        {
            if(inGame)
            {
                inGame = false;
                game.isSelected = false;
                sCameraSystem.SetPerspectiveImmediately(gameCam.camPivot.transform);
            }
            return;
        }
        if(inGame == false)
        {
            inGame = true;
            fpcc.working = false;
        }

        // Any paused state is toggled off on each frame of play.
        if(PauseSystem.paused)
        {
            PauseSystem.pauseSystem.TogglePaused();
        }
        sCameraSystem.SetPerspectiveImmediately(transform);
        sCameraSystem.RequestFOV(80, transform, 20);

        game.isSelected = true;

        sInputManager.MiniGameInput input = sInputManager.players[0].btn;

        if(sInputManager.players[0].btnp.start)
        {
            gameEnabled = false;
        }

        Vector3 offset = new Vector3(0,0,0);

        if(input.down || input.a || input.b)
        {
            offset.z = 2;
        }

        // Eases the screen's roll toward 2 degrees while down, a or b is held, and back to 0
        // otherwise, at a rate of deltaTime × 10.
        rotations = Vector3.Lerp(rotations, offset, Time.deltaTime * 10);
        miniGameScreen.localEulerAngles = rotations;

        if(game.score > game.defaultScore)
        {
            prize.SetActive(true);
        }
    }

    void BeginGame()
    {
        gameEnabled = true;
    }

    InteractionPoint MakeInteractionPoint()
    {
        // The point uses a fixed icon region and names BeginGame, which is reached through
        // SendMessage on this object.
        InteractionPoint action = new GameObject("start").AddComponent<InteractionPoint>();
        action.transform.parent = interactionPoint;
        action.transform.localPosition = Vector3.zero;
        action.listener = gameObject;
        action.callback = "BeginGame";
        action.icon = new Rect(80,48, 16,16);
        action.useIcon = true;
        return action;
    }
}
