using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;

/// <summary>
/// Base of the computer-screen tests: builds the objects a scene with the in-game computer holds
/// (input, pause, localisation, cheats, the screen with its renderer, screen system and desktop),
/// points and clicks in canvas pixels, and reads back what the renderer presented.
/// </summary>
public abstract class ScreenRig : EngineTest, System.IDisposable
{
    /// <summary>Exceptions the engine caught and logged while the test ran.</summary>
    protected readonly List<string> errors = new List<string>();

    /// <summary>Blue of the sprite, 8x8 font and fancy font sheets, so a pixel tells its sheet.</summary>
    protected const int SpriteTag = 64, FontTag = 128, FancyTag = 192;

    protected ScreenRig()
    {
        ScreenSystem.mouse = Vector2.zero;
        PauseSystem.pauseSystem = null;
        sInputManager.players = null;
        LocalizationDictionary.localization = null;
        sCheatManager.cheats = null;
        Screen.SetResolution(1920, 1080, true);
        Application.logMessageReceived += Caught;
    }

    void Caught(string text, string stack, LogType type)
    {
        if (type == LogType.Exception)
            errors.Add(text);
    }

    public void Dispose()
    {
        Application.logMessageReceived -= Caught;
    }

    protected static string Src(string file, [CallerFilePath] string here = "")
    {
        return Path.Combine(Path.GetDirectoryName(here), "..", "src", file);
    }

    /// <summary>Player 0: the game's input asset on a PlayerInput, with sInputManager beside it.</summary>
    protected static sInputManager Player()
    {
        return Make<PlayerInput>("Input", p => p.actions = InputActionAsset.FromJson(File.ReadAllText(Src("Controls.inputactions"))))
            .gameObject.AddComponent<sInputManager>();
    }

    protected static PauseSystem Pause()
    {
        return Make<PauseSystem>("Pause", p => p.masterMix = AudioMixer.Create("SFX", "Engine"));
    }

    protected static LocalizationDictionary Localization(TextAsset[] simple = null, TextAsset[] multi = null)
    {
        return Make<LocalizationDictionary>("Localization", l =>
        {
            l.simpleTables = simple ?? new TextAsset[0];
            l.multiTables = multi ?? new TextAsset[0];
        });
    }

    /// <summary>A 256x256 sheet whose pixel at (x, y) from the top left has the colour (x, y, tag) / 255.</summary>
    protected static Texture2D Sheet(int tag)
    {
        var sheet = new Texture2D(256, 256);
        for (int y = 0; y < 256; y++)
            for (int x = 0; x < 256; x++)
                sheet.SetPixel(x, 255 - y, new Color(x / 255f, y / 255f, tag / 255f, 1));
        return sheet;
    }

    /// <summary>A private field's value, for state the game keeps to itself.</summary>
    protected static T Get<T>(object target, string field)
    {
        return (T)target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(target);
    }

    /// <summary>A renderer as the scene sets it: the three sheets and the game's font data.</summary>
    protected static MiniRenderer Renderer(GameObject on)
    {
        var R = on.AddComponent<MiniRenderer>();
        R.spriteSheet = Sheet(SpriteTag);
        R.fontSheet = Sheet(FontTag);
        R.fancyFontSheet = Sheet(FancyTag);
        R.fontDataFile = new TextAsset(File.ReadAllText(Src("FontInfo.xml")));
        return R;
    }

    protected static DesktopDotExe.File Icon(string name, DesktopDotExe.FileType type, float x, float y, string data = "")
    {
        return new DesktopDotExe.File(null, null) { name = name, type = type, position = new Vector2(x, y), data = data, visible = true };
    }

    /// <summary>
    /// The whole computer: input, pause, localisation, cheats and the screen object with its
    /// renderer, a first program, the desktop as program 1 (files[0] should be the trash folder),
    /// an AudioSource and a controls display child. wire adds the desktop's program children
    /// before the screen starts.
    /// </summary>
    protected static DesktopDotExe Desktop(List<DesktopDotExe.File> files, System.Action<DesktopDotExe> wire = null)
    {
        Player();
        Pause();
        Localization();
        Make<sCheatManager>("Cheats");
        var screen = new GameObject("Screen");
        screen.SetActive(false);
        Renderer(screen);
        screen.AddComponent<AudioSource>();
        var first = screen.AddComponent<ScreenProgram>();
        var desktop = screen.AddComponent<DesktopDotExe>();
        desktop.spriteSheet = first.spriteSheet = screen.GetComponent<MiniRenderer>().spriteSheet;
        desktop.files = files;
        desktop.trash = new DesktopDotExe.Folder(Icon("trash", DesktopDotExe.FileType.folder, 0, 0));
        desktop.widgets = new List<DesktopDotExe.Widget>();
        screen.AddComponent<ScreenSystem>().programs = new ScreenProgram[] { first, desktop };
        Child<sControlsDisplay>(desktop, "Controls", c =>
        {
            c.spriteSheet = desktop.spriteSheet;
            c.mappings = new[]
            {
                new sControlsDisplay.Mapping { label = "click", keyboard = "E", frames = new List<Rect> { new Rect(0, 48, 16, 16) } },
                new sControlsDisplay.Mapping { label = "back", keyboard = "SPACE", frames = new List<Rect> { new Rect(16, 48, 16, 16) } },
            };
        });
        wire?.Invoke(desktop);
        screen.SetActive(true);
        return desktop;
    }

    /// <summary>
    /// The sky: weather at a fixed intensity and a day-night cycle stopped at time (a fraction of
    /// the day), at a steady temperature.
    /// </summary>
    protected static GameObject Sky(float intensity, float time, float temperature)
    {
        sWeatherSystem.instance = null;
        var sky = new GameObject("Sky");
        sky.SetActive(false);
        sky.AddComponent<sWeatherSystem>().intensity = intensity;
        var cycle = sky.AddComponent<sDayNightCycle>();
        cycle.time = time;
        cycle.doTime = cycle.randomWeather = false;
        cycle.lowTemp = cycle.highTemp = temperature;
        cycle.windChill = cycle.tempFluctuation = 0;
        cycle.reflectionProbe = sky.AddComponent<ReflectionProbe>();
        new GameObject("Sun").AddComponent<Light>().transform.SetParent(sky.transform);
        sky.SetActive(true);
        return sky;
    }

    /// <summary>Types the word key by key while paused, then waits past the cheat manager's once-a-second check.</summary>
    protected static void Type(string word)
    {
        foreach (char c in word)
            Tap("<Keyboard>/" + c);
        EngineLoop.Step(61);
    }

    /// <summary>
    /// Input, pause, localisation and a screen whose program 1 is a T, wired before the screen
    /// starts (program 0 is a plain program).
    /// </summary>
    protected static T Program<T>(System.Action<T> wire = null) where T : ScreenProgram
    {
        Player();
        Pause();
        Localization();
        var screen = new GameObject("Screen");
        screen.SetActive(false);
        var R = Renderer(screen);
        screen.AddComponent<AudioSource>();
        var first = screen.AddComponent<ScreenProgram>();
        var program = screen.AddComponent<T>();
        first.spriteSheet = program.spriteSheet = R.spriteSheet;
        screen.AddComponent<ScreenSystem>().programs = new ScreenProgram[] { first, program };
        wire?.Invoke(program);
        screen.SetActive(true);
        return program;
    }

    /// <summary>
    /// The navigation with its car and destination, on an inactive object: only their places and
    /// the car's body are read, and the road network is not built.
    /// </summary>
    protected static sPathFinder Navigation()
    {
        var go = new GameObject("Navigation");
        go.SetActive(false);
        var navigation = go.AddComponent<sPathFinder>();
        navigation.car = go.AddComponent<sCarController>();
        navigation.car.rb = go.AddComponent<Rigidbody>();
        navigation.dest = new GameObject("Destination").AddComponent<sMapNode>();
        return navigation;
    }

    /// <summary>The HUD, on its own renderer, with a notification sound; needs a Sky.</summary>
    protected static sHUD Hud(GameObject sky)
    {
        var go = new GameObject("HUD");
        go.SetActive(false);
        Renderer(go);
        go.AddComponent<AudioSource>();
        var hud = go.AddComponent<sHUD>();
        hud.sky = sky;
        hud.navigation = Navigation();
        hud.notificationSFX = AudioClip.Create("ding", 100, 1, 44100, false);
        go.SetActive(true);
        return hud;
    }

    /// <summary>A child object of the screen, named as a file's "listener_" data names it.</summary>
    protected static T Child<T>(Component parent, string name, System.Action<T> wire = null) where T : Component
    {
        var c = Make<T>(name, wire);
        c.transform.SetParent(parent.transform);
        return c;
    }

    /// <summary>Opens the file by name, as other parts of the game do, and lets its window slide into place.</summary>
    protected static void OpenFile(DesktopDotExe desktop, string name)
    {
        desktop.OpenFile(name);
        EngineLoop.Step(60);
    }

    /// <summary>Opens the screen on the desktop, as the pause button does, and runs a frame.</summary>
    protected static void Open(ScreenProgram program)
    {
        EngineLoop.Step();
        program.screenSystem.SetMenu(1);
        program.screenSystem.OpenMenu();
        EngineLoop.Step();
    }

    /// <summary>Moves the mouse so that the screen reads canvas pixel (x, y).</summary>
    protected static void Point(float x, float y)
    {
        InputHost.MovePointer(new Vector2((x + 0.5f) * Screen.width / 320f, (1 - (y + 0.5f) / 240f) * Screen.height));
    }

    /// <summary>Points, presses and releases the left button, a frame each.</summary>
    protected static void Click(float x, float y)
    {
        Point(x, y);
        EngineLoop.Step();
        InputHost.Press("<Mouse>/leftButton");
        EngineLoop.Step();
        InputHost.Release("<Mouse>/leftButton");
        EngineLoop.Step();
    }

    /// <summary>A key or button pressed for one frame and released.</summary>
    protected static void Tap(string path)
    {
        InputHost.Press(path);
        EngineLoop.Step();
        InputHost.Release(path);
        EngineLoop.Step();
    }

    /// <summary>The presented pixel at canvas (x, y) from the top left.</summary>
    protected static Color32 Pixel(MiniRenderer R, int x, int y)
    {
        return TruckRig.Frame(R).GetPixel(x, R.height - 1 - y);
    }

    /// <summary>The sheet pixel (x, y) shown at canvas (x, y), if it comes from the sheet with that tag.</summary>
    protected static (int, int)? SourceAt(MiniRenderer R, int x, int y, int tag = SpriteTag)
    {
        Color32 c = Pixel(R, x, y);
        if (c.a == 0 || c.b != tag)
            return null;
        return (c.r, c.g);
    }

    /// <summary>The 8x8 font glyphs whose top rows start on canvas row y, read from x on.</summary>
    protected static string TextAt(MiniRenderer R, int x, int y)
    {
        var frame = TruckRig.Frame(R);
        string text = "";
        for (; x < R.width; x += 8)
        {
            Color32 c = frame.GetPixel(x, R.height - 1 - y);
            if (c.a == 0 || c.b != FontTag || c.r % 8 != 0 || c.g % 8 != 0)
                break;
            text += (char)(32 + c.r / 8 + c.g / 8 * 32);
        }
        return text;
    }
}
