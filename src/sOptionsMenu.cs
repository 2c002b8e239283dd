/*
 * Draws an options window in immediate mode. Every frame FrameUpdate receives the window view, and
 * DrawMenu lays out labels and controls from top to bottom. Each control draws itself and, when
 * hovered, handles input through a callback. Values are read from and written to PauseSystem,
 * PlayerPrefs, sSaveSystem, the HUD, the car and the swap-controls component. While a slider is
 * dragged, the mouse y is pinned to that slider's row. Hovered controls get a ">" prefix and mouse
 * icon 128, which becomes 160 while the button is held.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;
public class sOptionsMenu:MonoBehaviour
{
    DesktopDotExe M;
    MiniRenderer R;
    DesktopDotExe.WindowView view;
    PauseSystem pauseSystem;
    public bool showQuit = true;
    float mouseYLock;
    public sCarController car;
    public SwapControls swapControls;
    public sControlsDisplay controlsDisplay;
    public sHUD hud;
    public Volume volume;

    void Start()
    {
        pauseSystem = PauseSystem.pauseSystem;
        // The CRT effect weight is restored from PlayerPrefs, defaulting to 1 (full effect).
        volume.weight = PlayerPrefs.GetFloat("CRTEffect", 1f);

        controlsDisplay = FindFirstObjectByType<sControlsDisplay>();
        hud = FindFirstObjectByType<sHUD>();
    }
    void FrameUpdate(DesktopDotExe.WindowView view)
    {
        M = view.M;
        R = view.R;
        this.view = view;



        Rect window = new Rect(view.position*8, view.size*8);
        window.position += Vector2.one*8;

        // Releasing the button clears the lock. While the lock is set, it overrides the mouse y
        // each frame, so a drag stays on its slider even if the pointer drifts. Because 0 means
        // unset, a drag that starts at y = 0 is not locked.
        if(M.mouseButtonUp)
            mouseYLock = 0;

        if(mouseYLock > 0)
        {
            M.mouse.y = mouseYLock;
        }

        //guis
        DrawMenu(window);
    }
    void DrawMenu(Rect p)
    {
        // Controls sit in a column 16 px left of center. Names are right-aligned to its left, and
        // values are drawn to its right.
        float midLeft = p.x + p.width /2 - 16;
        float y = p.y +10;
        // Rows are 12 px apart. Section breaks add another half row, for 18 px.
        float ys = 12;



        Label("Volume", p.x + p.width/2f, y);

        y += ys;
        Slider("master", PauseSystem.masterVol, midLeft, y, pauseSystem .UpdateMasterVolume);
        y += ys;
        Slider("sfx", PauseSystem.sfxVol, midLeft, y, pauseSystem.UpdateSfxVolume);
        y += ys;
        Slider("music", PauseSystem.musicVol, midLeft, y, pauseSystem.UpdateMusicVolume);
        if(hud)
        {
            y+=ys;
            // Speed chime is saved through sSaveSystem as 1 or 0 and applied to the HUD at once.
            Toggle("speed chime", hud.playSpeedChime, midLeft, y, (a)=>{sSaveSystem.SetInt("SpeedChime",a?1:0);hud.playSpeedChime = a; });
        }
        

        y += ys + ys/2;
        Label("Graphics", p.x + p.width/2f, y);

        y += ys;
        Adjustable("resolution", Screen.width.ToString()+ "x" + Screen.height.ToString(), 1, midLeft, y, 
        (float delta)=>{
            // currentResolution becomes the last list entry that matches the current screen size,
            // and firstMatch the first one. Both default to the last entry when nothing matches.
            // Stepping up starts from the last match and stepping down from the first, so
            // duplicate sizes are skipped. For example, with [A, B, B, C] and the screen at B, "+"
            // goes from 2 to 3 (C), and "-" goes from 1 to 0 (A). Both ends wrap around.
            int currentResolution = Screen.resolutions.Length-1;
            for (int i = 0; i < Screen.resolutions.Length; i++)
            {
                if(Screen.resolutions[i].width == Screen.width)
                if(Screen.resolutions[i].height == Screen.height)
                {
                    currentResolution = i;
                }
            }

            int firstMatch = Screen.resolutions.Length-1;
            for (int i = 0; i < Screen.resolutions.Length; i++)
            {
                if(Screen.resolutions[i].width == Screen.width)
                if(Screen.resolutions[i].height == Screen.height)
                {
                    firstMatch = i;
                    break;
                }
            }

            if(delta < 0)
                currentResolution = firstMatch;
            
            currentResolution += (int)delta;

            if(currentResolution < 0)
                currentResolution = Screen.resolutions.Length-1;
            if(currentResolution >= Screen.resolutions.Length)
                currentResolution = 0;

            Resolution resolution = Screen.resolutions[currentResolution];

            // Only the resolution changes. The current fullscreen state is kept.
            Screen.SetResolution(resolution.width, resolution.height, Screen.fullScreen);
        });

        y += ys;
        Toggle("fullscreen", Screen.fullScreen, midLeft, y, pauseSystem.SetFullscreen);
        y += ys;
        Slider("CRT effect", PlayerPrefs.GetFloat("CRTEffect", 1f), midLeft, y, 
        (a)=>{
            PlayerPrefs.SetFloat("CRTEffect", a);
            volume.weight = a;
        });

        y += ys + ys/2;
        Label("Controls", p.x + p.width/2f, y);
        y+= ys;
        Slider("steering", PlayerPrefs.GetFloat("SteeringSensitivity", 0.5f), midLeft, y, 
        (a)=>{
            PlayerPrefs.SetFloat("SteeringSensitivity", a);
            if(car)
                car.steeringSensetivity = a;
        });
        y+= ys;
        string[] options = new string[]{"  /  ","  /  "};
        // The two option labels are blank brackets. The controller icons drawn below fill them at
        // midLeft + 12 and midLeft + 36. The choice is saved as SwapAB, with 1 meaning swapped.
        Options("confirm/back", swapControls.swapAB?1:0, options, midLeft, y,(a)=>{PlayerPrefs.SetInt("SwapAB", a); swapControls.swapAB = a == 1;});
        controlsDisplay.DrawControllerIcon(R, 0, midLeft +12, y);
        controlsDisplay.DrawControllerIcon(R, 1, midLeft +12+12*2, y);
        y += ys;

        y += ys + ys/2;
        if(showQuit)
            SimpleButton("quit to menu", p.x + p.width/2f, y, pauseSystem.GotoMainMenu);
        y += ys;
        SimpleButton("quit to desktop", p.x + p.width/2f, y, pauseSystem.QuitGame);
    }
    void Label(string name, float x, float y)
    {
        name = LocalizationDictionary.Translate(name);
        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.center;
        R.fput(name, x, y, 0,13, 0, -1);
    }

    /// <summary>
    /// Draws the name with a "-" button, then the value text, then a "+" button placed after the
    /// text. Text is measured at 8 px per character plus a 4 px gap.
    /// </summary>
    void Adjustable(string name, string value, float delta, float x, float y, System.Action<float> action)
    {
        Button(name, "-", x, y, ()=>action.Invoke(delta*-1));
        x+= 4*8;
        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
        R.fput(value,x,y, 0,13, 0, -1);
        x+= value.Length*8 + 4;
        Button("+", x, y, ()=>action.Invoke(delta));
    }

    void SimpleButton(string name, float x, float y, System.Action action)
    {
        name = LocalizationDictionary.Translate(name);
        // The hit box is 64×8, centered on x. While hovered, the text shifts 4 px right and gains
        // ">". The action fires on mouse release, not on press.
        if(M.MouseOver((int)x-32,(int)y,64,8))
        {
            M.mouseIcon = 128;
            x += 4f;
            name = ">" + name;
            if(M.mouseButton)
                M.mouseIcon = 160;
            if(M.mouseButtonUp)
            {
                action.Invoke();
            }
        }

        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.center;

        R.fput(name, x, y, 0,13, 0, -1);
    }

    /// <summary>
    /// Both Button overloads wrap Options with a single choice, so (0 + 1) % 1 = 0 and the action
    /// ignores that value.
    /// </summary>
    void Button(string name, string label, float x, float y, System.Action action)
    {
        Options(name,0, new string[]{label}, x, y, (_)=>action.Invoke());
    }

    void Button(string name,  float x, float y, System.Action action)
    {
        Options("", 0, new string[]{name}, x, y, (_)=>action.Invoke());
    }

    void Options(string name, int value, string[] options, float x, float y, System.Action<int> action)
    {
        name = LocalizationDictionary.Translate(name);

        // value must be a valid index into options, or this lookup throws.
        string valueFormat = "["+options[value]+"]";
        R.put(valueFormat, x + 4, y);

        // The hit box starts 2 px left of the brackets and spans 8 px per character plus 4.
        if(M.MouseOver((int)x-2,(int)y,valueFormat.Length*8+4,8))
        {
            M.mouseIcon = 128;
            name = ">" + name;
            if(M.mouseButton)
                M.mouseIcon = 160;
            if(M.mouseButtonUp)
            {
                // A click passes the next option, wrapping at the end. For example, value 1 of 2
                // options passes 0. The caller's action applies and stores it.
                action((value + 1) %options.Length);
            }
        }

        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.right;

        R.fput(name, x - 4, y, 0,13, 0, -1);
    }

    void Toggle(string name, bool state, float x, float y, System.Action action)
    {
        Toggle(name, state, x, y, (_)=>action.Invoke());
    }
    void Toggle(string name, bool state, float x, float y, System.Action<bool> action)
    {
        Toggle(name, state, x, y, action, "X", " ");
        
        
    }

    void Toggle(string name, bool state, float x, float y, System.Action<bool> action, string on, string off)
    {
        name = LocalizationDictionary.Translate(name);
        // The bracket shows "X" when on and a blank when off, unless other marks are passed.
        string value = "["+(state?on:off)+"]";
        R.put(value, x + 4, y);

        if(M.MouseOver((int)x-2,(int)y,value.Length*8+4,8))
        {
            M.mouseIcon = 128;
            name = ">" + name;
            if(M.mouseButton)
                M.mouseIcon = 160;
            if(M.mouseButtonUp)
            {
                // The inverted state goes to the action. This control never stores it, so the
                // caller must persist the change.
                action(!state);
            }
        }


        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.right;

        R.fput(name, x - 4, y, 0,13, 0, -1);
    }

    void Slider(string name, float value, float x, float y, System.Action<float> action)
    {
        name = LocalizationDictionary.Translate(name);
        // The track is ten 8 px segments starting at x + 4. The handle is drawn at x + value*80,
        // so 0.5 puts it at x + 40.
        int steps = 10;
        for (int i = 0; i < steps; i++)
        {
            R.spr(32, 0, x + 4 + i*8, y, 8,8);
        }

        float handle = x + value*steps*8;

        R.spr(0, 24, handle, y, 8,8);

        // The hover area extends 8 px beyond each end of the track.
        if(M.MouseOver((int)x-8,(int)y,steps*8+16,8))
        {
            M.mouseIcon = 128;
            name = ">" + name;

            if(M.nav.menuInput.x < 0)
            {
                // Navigation input moves the value by 0.5 per real second and clamps it to the
                // range 0 to 1.
                action(Mathf.Clamp01(value - Time.unscaledDeltaTime/2));
            }
            if(M.nav.menuInput.x > 0)
            {
                action(Mathf.Clamp01(value + Time.unscaledDeltaTime/2));
            }

            if(M.mouseButton)
            {
                M.mouseIcon = 160;

                // Dragging maps the mouse x across the track to a value from 0 to 1. For example,
                // x + 44 maps to 0.5.
                value = Mathf.InverseLerp(x + 4, x + 4+steps*8, M.mouse.x);
                value = Mathf.Clamp01(value);
                action(value);

                // Only the first frame of a drag sets the lock. Because the y override runs before
                // drawing, later frames keep the pointer on this row.
                if(mouseYLock == 0)
                    mouseYLock = M.mouse.y;
            }
        }

        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.right;
        R.fput(name, x - 4, y, 0,13, 0, -1);
    }


}
