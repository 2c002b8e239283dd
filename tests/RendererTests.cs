/*
 * Checks the pixel renderer and the screen system against a sprite sheet whose colours encode
 * their own coordinates. Every drawn canvas pixel therefore tells which sheet pixel was copied to
 * it. SourceAt reads that back from the rendered frame, and TextAt turns 8x8 cells into
 * characters. The first test draws dialog text and plain, flipped and stretched sprites, then
 * checks text widths. The second checks that programs are set up once, drawn only while open and
 * resumed when switched to, and that they get the pointer in canvas coordinates.
 */
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using Xunit;

public class RendererTests : EngineTest
{
    /// <summary>A program that counts what the screen system calls on it.</summary>
    class CountingProgram : ScreenProgram
    {
        /// <summary>
        /// Each override increments its counter, so the test can see how often the screen system
        /// called it.
        /// </summary>
        public int setups, resumes, draws;
        public override void Setup() { setups++; }
        public override void Resume() { resumes++; }
        public override void Draw() { draws++; }
    }

    [Fact]
    public void HudRendererInitsItsRenderableAndPresentsEveryFrame()
    {
        Localization();
        InputManager();
        var hud = new GameObject("HUD");
        // The HUD is kept inactive while its parts are added, so its components start only once
        // all of them are in place.
        hud.SetActive(false);
        var R = hud.AddComponent<MiniRenderer>();
        R.spriteSheet = R.fontSheet = R.fancyFontSheet = Sheet();
        R.fontDataFile = new TextAsset(File.ReadAllText(Src("FontInfo.xml")));
        hud.AddComponent<DummyHud>();
        var dialogObject = new GameObject("Dialog");
        dialogObject.transform.SetParent(hud.transform);
        dialogObject.AddComponent<AudioSource>();
        var dialog = dialogObject.AddComponent<sDialog>();
        hud.SetActive(true);

        EngineLoop.Step();
        dialog.DoDialog("hi there", null);
        EngineLoop.Step();
        // The 256-wide box starts at 160 - 128; the 8x8 font draws 3 px lower.
        Assert.Equal("h", TextAt(R, 32, 67));
        // Sixty frames later the dialog has typed out the whole line.
        EngineLoop.Step(60);
        Assert.Equal("hi there", TextAt(R, 32, 67));

        // The first call copies an 8x4 block from (16, 32) to (10, 100). The second flips it, so
        // its left edge shows column 23. The third stretches it to 16x8, so each sheet pixel
        // covers 2x2 and canvas (65, 107) maps back to (16 + 15/2, 32 + 7/2) = (23, 35).
        R.spr(16, 32, 10, 100, 8, 4);
        R.spr(16, 32, 30, 100, 8, 4, true);
        R.spr(16, 32, 50, 100, 8, 4, false, 16, 8);
        EngineLoop.Step();
        Assert.Equal((16, 32), SourceAt(R, 10, 100));
        Assert.Equal((23, 35), SourceAt(R, 17, 103));
        Assert.Equal((23, 32), SourceAt(R, 30, 100));
        Assert.Equal((16, 32), SourceAt(R, 37, 100));
        Assert.Equal((16, 32), SourceAt(R, 51, 101));
        Assert.Equal((23, 35), SourceAt(R, 65, 107));
        EngineLoop.Step();
        // Direct sprite calls last only one frame, while the dialog draws its text again each
        // frame.
        Assert.Null(SourceAt(R, 10, 100));
        Assert.Equal("hi there", TextAt(R, 32, 67));

        // Eleven 8 px glyphs give 88; with the extra argument 64 the returned value is expected to
        // be 48.
        Assert.Equal(88, R.fput("hello world", 0, -64));
        Assert.Equal(48, R.fput("hello world", 0, -64, 64));
    }

    [Fact]
    public void ScreenSystemRunsItsProgramsWithThePointer()
    {
        ScreenSystem.mouse = Vector2.zero;
        InputManager();
        Make<PauseSystem>("Pause", p => p.masterMix = AudioMixer.Create("SFX", "Engine"));
        var screenObject = new GameObject("Screen");
        screenObject.SetActive(false);
        var R = screenObject.AddComponent<MiniRenderer>();
        var jobs = screenObject.AddComponent<CountingProgram>();
        var desktop = screenObject.AddComponent<CountingProgram>();
        jobs.spriteSheet = desktop.spriteSheet = Sheet();
        var screen = screenObject.AddComponent<ScreenSystem>();
        screen.programs = new ScreenProgram[] { jobs, desktop };
        screenObject.SetActive(true);

        EngineLoop.Step();
        // Each program is set up once on the first frame, and neither draws until a menu is
        // opened.
        Assert.Equal((1, 1), (jobs.setups, desktop.setups));
        Assert.Equal(0, jobs.draws + desktop.draws);

        screen.SetMenu(1);
        screen.OpenMenu();
        // Opening program 1 pauses the game and resumes that program.
        Assert.True(PauseSystem.paused);
        Assert.Equal(1, screen.programIndex);
        Assert.Equal(1, desktop.resumes);

        // Half the screen width and a quarter of its height from the bottom map to canvas (160,
        // 180), counted from the top left.
        InputHost.MovePointer(new Vector2(Screen.width / 2, Screen.height / 4));
        InputHost.Press("<Mouse>/leftButton");
        EngineLoop.Step();
        Assert.Equal(new Vector2(160, 180), desktop.mouse);
        Assert.True(desktop.mouseButtonDown);
        Assert.Equal((0, 1), (jobs.draws, desktop.draws));
        // The cursor is the idle sprite at the pointer.
        Assert.Equal((112, 0), SourceAt(R, 160, 180));
        // mouseButtonDown holds only for the press frame; mouseButton stays set while the button
        // is held.
        EngineLoop.Step();
        Assert.False(desktop.mouseButtonDown);
        Assert.True(desktop.mouseButton);

        // Resume switches to program 0, which is resumed and then drawn on the next frame.
        screen.Resume(0);
        EngineLoop.Step();
        Assert.Equal((1, 1), (jobs.resumes, jobs.draws));

        screen.SetMenu(0);
        screen.OpenMenu();
        // Opening program 0 does not pause the game, and neither program is set up again.
        Assert.False(PauseSystem.paused);
        EngineLoop.Step();
        Assert.Equal(1, jobs.draws);
        Assert.Equal((1, 1), (jobs.setups, desktop.setups));
    }

    static string Src(string file, [CallerFilePath] string here = "")
    {
        // CallerFilePath supplies this source file's path at compile time, so the src folder is
        // found beside the tests folder whatever the working directory is.
        return Path.Combine(Path.GetDirectoryName(here), "..", "src", file);
    }

    static void Localization()
    {
        // The static instance is cleared so that the new dictionary is the one in use; its empty
        // tables give it no text.
        LocalizationDictionary.localization = null;
        Make<LocalizationDictionary>("Localization", l =>
        {
            l.simpleTables = new TextAsset[0];
            l.multiTables = new TextAsset[0];
        });
    }

    static void InputManager()
    {
        // The static players list is cleared, and the actions are loaded from the project's
        // Controls.inputactions file.
        sInputManager.players = null;
        Make<PlayerInput>("Input", p => p.actions = InputActionAsset.FromJson(File.ReadAllText(Src("Controls.inputactions"))))
            .gameObject.AddComponent<sInputManager>();
    }

    /// <summary>A 256x256 sheet whose pixel at (x, y) from the top left has the colour (x, y, 0.5) / 255.</summary>
    static Texture2D Sheet()
    {
        var sheet = new Texture2D(256, 256);
        for (int y = 0; y < 256; y++)
            for (int x = 0; x < 256; x++)
                sheet.SetPixel(x, 255 - y, new Color(x / 255f, y / 255f, 0.5f, 1));
        return sheet;
    }

    /// <summary>The sheet pixel shown at canvas (x, y) from the top left, or null where nothing is drawn.</summary>
    static (int, int)? SourceAt(MiniRenderer R, int x, int y)
    {
        // Canvas rows are flipped the same way. Alpha 0 means nothing was drawn, and rounding red
        // and green times 255 recovers the sheet x and y.
        Color c = TruckRig.Frame(R).GetPixel(x, R.height - 1 - y);
        if (c.a == 0)
            return null;
        return (Mathf.RoundToInt(c.r * 255), Mathf.RoundToInt(c.g * 255));
    }

    /// <summary>The 8x8 glyphs whose top rows start on canvas row y, read from x on.</summary>
    static string TextAt(MiniRenderer R, int x, int y)
    {
        string text = "";
        for (; x < R.width; x += 8)
        {
            var source = SourceAt(R, x, y);
            // A cell counts only if its top-left pixel lies on an 8 px boundary of the sheet;
            // anything else ends the text.
            if (source == null || source.Value.Item1 % 8 != 0 || source.Value.Item2 % 8 != 0)
                break;
            // The sheet is 32 cells wide and cell 0 is character 32. For example, sheet pixel (64,
            // 16) is cell 8 of row 2, giving 32 + 8 + 64 = 104, which is 'h'.
            text += (char)(32 + source.Value.Item1 / 8 + source.Value.Item2 / 8 * 32);
        }
        return text;
    }
}
