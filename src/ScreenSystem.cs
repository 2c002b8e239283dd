using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// The computer screen: runs its programs, in order, on the MiniRenderer beside it (0 is the job
/// board and 1 the main menu where a scene has both). On Awake each program gets the renderer and
/// this system, and Init sets each up once. The screen is open while the game is paused: every
/// frame then the pointer and buttons (mouse, or sInputManager's select and back) go into the
/// current program, its Draw runs, the cursor is drawn over it and the frame is presented.
/// </summary>
public class ScreenSystem : MonoBehaviour, IMiniRenderable
{
    /// <summary>
    /// The pointer in canvas pixels. Moving the mouse sets it, and gamepad navigation moves it too.
    /// </summary>
    public static Vector2 mouse;

    public ScreenProgram[] programs;
    public int programIndex;
    [HideInInspector] public bool joyStickControlling;

    MiniRenderer R;
    bool[] setUp;
    int menu;
    Vector2 lastPointer;
    Vector2 lastMouse;
    bool selectHeld;
    // Above every layer the programs draw on.
    const int cursorLayer = 10;

    void Awake()
    {
        // Set here rather than in Init, since programs use them from their own Start.
        R = GetComponent<MiniRenderer>();
        setUp = new bool[programs.Length];
        for (int i = 0; i < programs.Length; i++)
        {
            programs[i].R = R;
            programs[i].screenSystem = this;
        }
    }

    public void Init(MiniRenderer R)
    {
        for (int i = 0; i < programs.Length; i++)
        {
            programs[i].Setup();
            setUp[i] = true;
        }
    }

    /// <summary>
    /// Switches to the program and resumes it. A program not set up yet is only switched to: its
    /// Setup is still to come, or it is the caller (IntroDotExe and ChooseExe bring themselves
    /// forward from Setup, before their Resume could run).
    /// </summary>
    public void Resume(int programIndex)
    {
        this.programIndex = programIndex;
        if (setUp[programIndex])
            programs[programIndex].Resume();
    }

    /// <summary>
    /// Chooses the program the next OpenMenu goes to.
    /// </summary>
    public void SetMenu(int index)
    {
        menu = index;
    }

    /// <summary>
    /// Opens the screen on the chosen program, pausing play. While open, it switches to the chosen
    /// program if another one is shown, and otherwise closes the screen, resuming play.
    /// </summary>
    public void OpenMenu()
    {
        if (PauseSystem.paused && menu != programIndex)
        {
            Resume(menu);
            return;
        }

        if (!PauseSystem.paused)
            Resume(menu);
        PauseSystem.pauseSystem.TogglePaused();
    }

    public void FrameUpdate()
    {
        if (!PauseSystem.paused)
            return;

        ScreenProgram program = programs[programIndex];
        ReadPointer(program);

        R.spriteSheet = program.spriteSheet;
        program.Draw();

        int layer = R.lget();
        R.lset(cursorLayer);
        R.spr(program.mouseIcon, 0, program.mouse.x, program.mouse.y);
        R.lset(layer);

        R.Display();
    }

    void ReadPointer(ScreenProgram program)
    {
        // Screen pixels count up from the bottom left, canvas pixels down from the top left.
        Vector2 pointer = Mouse.current.position.ReadValue();
        if (pointer != lastPointer)
        {
            lastPointer = pointer;
            mouse = new Vector2(Mathf.Floor(pointer.x / Screen.width * R.width), Mathf.Floor((1 - pointer.y / Screen.height) * R.height));
            joyStickControlling = false;
        }
        else if (mouse != lastMouse)
        {
            joyStickControlling = true;
        }
        lastMouse = mouse;

        sInputManager input = sInputManager.players[0];
        if (input.selectPressed)
            selectHeld = true;
        if (input.selectReleased)
            selectHeld = false;

        program.pmouse = program.mouse;
        program.mouse = mouse;
        program.mouseButton = Mouse.current.leftButton.isPressed || selectHeld;
        program.mouseButtonDown = Mouse.current.leftButton.wasPressedThisFrame || input.selectPressed;
        program.mouseButtonUp = Mouse.current.leftButton.wasReleasedThisFrame || input.selectReleased;
        program.backButtonDown = input.backPressed;
    }
}
