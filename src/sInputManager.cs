/*
 * Turns a PlayerInput's named actions into plain fields that other scripts poll each frame. Every
 * instance registers itself in a static array on creation and leaves it on destruction. Start
 * caches the actions. Each Update then either fills menu-style button states with just-pressed
 * edge flags, or reads gameplay values and lets manual shifting, locking and free-camera modes
 * overwrite fields in that order.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Interactions;

public class sInputManager : MonoBehaviour
{
    /// <summary>
    /// Rebuilt as a new array on every register or unregister, and holds instances in creation
    /// order.
    /// </summary>
    public static sInputManager[] players;
    PlayerInput input;
    InputAction _movement;
    InputAction _altMovement;
    InputAction _select;
    InputAction _back;
    InputAction _pause;
    InputAction _map;
    InputAction _inventory;
    InputAction _cameraLook;
    InputAction _camera;
    InputAction _reset;
    InputAction _mouse;
    InputAction _radio;
    InputAction _headlights;
    InputAction _horn;

    public Vector2 driveInput;
    public Vector2 playerInput;
    public Vector2 mouseInput;
    public Vector2 radioInput;
    public Vector2 cameraLook;
    public bool radioPressed;
    public bool selectPressed, backPressed, selectReleased, backReleased, brakePressed, inventoryPressed, inventoryReleased, inventoryHeld, headlightsPressed, cameraPressed, resetPressed, resetHeld, pausePressed, mapPressed, hornPressed;

    public MiniGameInput btn;
    public MiniGameInput pbtn;//previous button states for detecting button triggered states
    /// <summary>
    /// True only on the frame a button goes from released to held, computed from btn and pbtn.
    /// </summary>
    public MiniGameInput btnp;
    public class MiniGameInput
    {
        public bool up, down, left, right, a, b, start, select;
    }
    [Space]
    public bool lockInput;
    public bool freeCamMode;
    public bool menuInput;
    public bool manualShifting;

    public bool shiftUp;
    public bool shiftDown;
    public Vector3 freeMovement;
    public bool freeCamSelectPressed, freeCamTogglePressed;
    void Awake()
    {
        List<sInputManager> currentPlayers = new List<sInputManager>();
        if (players != null)
        {
            currentPlayers = new List<sInputManager>(players);
        }
        currentPlayers.Add(this);
        players = currentPlayers.ToArray();
        btn = new MiniGameInput();
        pbtn = new MiniGameInput();
        btnp = new MiniGameInput();
    }
    void OnDestroy()
    {
        // Assumes Awake ran first, since players must not be null here.
        List<sInputManager> currentPlayers = new List<sInputManager>(players);
        currentPlayers.Remove(this);
        players = currentPlayers.ToArray();
    }
    void Start()
    {
        input = GetComponent<PlayerInput>();
        // SwapControls calls this again after switching action maps.
        AssignActions();
    }
    void Update()
    {
        // Menu mode returns early, so gameplay fields keep their last values and no mode overrides
        // apply.
        if (menuInput)
        {
            GetMenuInput();
            return;
        }
        GetInput();
        if (manualShifting)
            ManualMode();
        // Lock runs after manual shifting, but free camera runs last and reads cameraLook again
        // even when input is locked.
        if (lockInput)
            LockInput();
        if (freeCamMode)
            FreeCamMode();
    }
    public bool OnController()
    {

        // Any scheme name other than exactly Keyboard counts as a controller.
        return input.currentControlScheme != "Keyboard";

    }

    public void AssignActions()
    {
        _movement = input.actions["Movement"];
        _altMovement = input.actions["AltMovement"];
        _select = input.actions["Click"];
        // The Break action drives both back presses and braking.
        _back = input.actions["Break"];
        _pause = input.actions["Pause"];
        _map = input.actions["Map"];
        _inventory = input.actions["Inventory"];
        // The Camera action is the look stick, while ChangeCamera is the camera toggle.
        _cameraLook = input.actions["Camera"];
        _camera = input.actions["ChangeCamera"];
        _reset = input.actions["Reset"];
        _mouse = input.actions["Mouse"];
        _radio = input.actions["Radio"];
        _headlights = input.actions["Headlights"];
        _horn = input.actions["Horn"];
    }

    void GetMenuInput()
    {
        // Previous states must be saved before new ones are read, or the edge flags below could
        // never fire.
        pbtn.up = btn.up;
        pbtn.down = btn.down;
        pbtn.left = btn.left;
        pbtn.right = btn.right;
        pbtn.a = btn.a;
        pbtn.b = btn.b;
        pbtn.start = btn.start;
        pbtn.select = btn.select;

        Vector2 dpadInput = _radio.ReadValue<Vector2>();
        // This is a 0.25 dead zone: a stick at (0.3, -0.1) sets only right, and a diagonal like
        // (0.5, 0.5) sets both up and right.
        btn.up = dpadInput.y > 0.25f;
        btn.down = dpadInput.y < -0.25f;
        btn.left = dpadInput.x < -0.25f;
        btn.right = dpadInput.x > 0.25f;
        btn.a = _select.IsPressed();
        btn.b = _back.IsPressed();
        btn.start = _pause.IsPressed();
        btn.select = _map.IsPressed();

        // Example: a held for two frames gives btnp.a true on the first frame and false on the
        // second, since pbtn.a is then true.
        btnp.up = btn.up && btn.up != pbtn.up;
        btnp.down = btn.down && btn.down != pbtn.down;
        btnp.left = btn.left && btn.left != pbtn.left;
        btnp.right = btn.right && btn.right != pbtn.right;
        btnp.a = btn.a && btn.a != pbtn.a;
        btnp.b = btn.b && btn.b != pbtn.b;
        btnp.start = btn.start && btn.start != pbtn.start;
        btnp.select = btn.select && btn.select != pbtn.select;
    }

    void GetInput()
    {
        driveInput = _movement.ReadValue<Vector2>();
        playerInput = _altMovement.ReadValue<Vector2>();
        mouseInput = _mouse.ReadValue<Vector2>();
        radioInput = _radio.ReadValue<Vector2>();
        cameraLook = _cameraLook.ReadValue<Vector2>();

        // Performed-this-frame depends on the action's interactions, so it can differ from
        // pressed, as with reset's pressed and held pair.
        radioPressed = _radio.WasPerformedThisFrame();
        selectPressed = _select.WasPressedThisFrame();
        selectReleased = _select.WasReleasedThisFrame();
        backPressed = _back.WasPressedThisFrame();
        backReleased = _back.WasReleasedThisFrame();
        brakePressed = _back.IsPressed();
        inventoryPressed = _inventory.WasPressedThisFrame();
        inventoryReleased = _inventory.WasReleasedThisFrame();
        inventoryHeld = _inventory.IsPressed();
        headlightsPressed = _headlights.WasPressedThisFrame();
        cameraPressed = _camera.WasPressedThisFrame();
        resetPressed = _reset.WasPressedThisFrame();
        resetHeld = _reset.WasPerformedThisFrame();

        pausePressed = _pause.WasPerformedThisFrame();
        mapPressed = _map.WasPressedThisFrame();
        hornPressed = _horn.WasPerformedThisFrame();

        // Mirror mode flips horizontal drive and look; the alternate stick is flipped only while
        // unpaused, and mouse and radio stay as read.
        if (MirrorMode.mirrored)
        {
            driveInput.x = -driveInput.x;

            if (!PauseSystem.paused)
                playerInput.x = -playerInput.x;
            cameraLook.x = -cameraLook.x;
        }
    }
    void ManualMode()
    {
        // Horn and inventory become shift up and down, so their usual presses are cleared.
        inventoryPressed = false;
        hornPressed = false;
        shiftUp = _horn.WasPressedThisFrame();
        shiftDown = _inventory.WasPressedThisFrame();
    }
    void FreeCamMode()
    {
        // Clears the button presses the free camera claims, leaving only its own toggle and select
        // flags.
        inventoryPressed = false;
        inventoryReleased = false;
        mapPressed = false;
        selectPressed = false;
        selectReleased = false;
        cameraPressed = false;
        freeCamTogglePressed = _camera.WasPressedThisFrame();
        freeCamSelectPressed = _select.WasPressedThisFrame();
        Vector2 translation = _altMovement.ReadValue<Vector2>();
        float altitude = _movement.ReadValue<Vector2>().y;
        // On keyboard, Break raises and Inventory lowers; with both held, Inventory wins and gives
        // -1.
        if (!OnController())
        {
            altitude = 0;
            if (_back.IsPressed())
                altitude = 1;
            if (_inventory.IsPressed())
                altitude = -1;
        }
        freeMovement = new Vector3(translation.x, altitude, translation.y);
        cameraLook = _cameraLook.ReadValue<Vector2>();
    }
    void LockInput()
    {
        // Runs after GetInput, so these clears replace the values read this frame.
        driveInput = Vector2.zero;
        playerInput = Vector2.zero;
        mouseInput = Vector2.zero;
        radioInput = Vector2.zero;
        cameraLook = Vector2.zero;

        radioPressed = false;
        selectPressed = false;
        selectReleased = false;
        backPressed = false;
        backReleased = false;
        brakePressed = false;
        inventoryPressed = false;
        inventoryReleased = false;
        headlightsPressed = false;
        cameraPressed = false;
        resetPressed = false;
        resetHeld = false;

        //get event triggered inputs this frame to avoid breaking pause
        pausePressed = _pause.WasPerformedThisFrame();
        mapPressed = false;
    }
    /// <summary>
    /// The vectors come from the filtered fields, but the buttons report raw action state, so a
    /// locked button still shows as pressed.
    /// </summary>
    public string DebugInputs()
    {
        string message = "Inputs:";
        message += "\n driveInput - " + driveInput.x + " , " + driveInput.y;
        message += "\n playerInput - " + playerInput.x + " , " + playerInput.y;
        message += "\n mouseInput - " + mouseInput.x + " , " + mouseInput.y;
        message += "\n radioInput - " + radioInput.x + " , " + radioInput.y;
        message += "\n cameraLook - " + cameraLook.x + " , " + cameraLook.y;
        message += "\n";
        message += "\n select - " + _select.IsPressed();
        message += "\n back - " + _back.IsPressed();
        message += "\n inventory - " + _inventory.IsPressed();
        message += "\n headlights - " + _headlights.IsPressed();
        message += "\n camera - " + _camera.IsPressed();
        message += "\n reset - " + _reset.IsPressed();
        message += "\n pause - " + _pause.IsPressed();
        message += "\n map - " + _map.IsPressed();
        return message;
    }
}
