/*
 * Drives the in-game computer, DesktopDotExe and the programs opened from its icons, with
 * simulated mouse, keyboard and gamepad input, and checks the results by reading text and
 * sprite-sheet sources back from the rendered screen. Each test builds a desktop from a file list,
 * may add a program component as a child, opens the screen, and steps EngineLoop frames between
 * input and assertions, because the effects show only on later frames. Pixel coordinates in the
 * assertions depend on the desktop layout, with icons on the 48 px grid that Tile computes. Most
 * tests end by requiring that no errors were logged.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Xunit;
using FileType = DesktopDotExe.FileType;

/// <summary>The in-game computer's desktop: icons, folders, windows, widgets and the pointer.</summary>
public class ComputerTests : ScreenRig
{
    /// <summary>A desktop program child: counts the frames its window sends and the back presses.</summary>
    class Probe : MonoBehaviour
    {
        /// <summary>
        /// Both handlers are private and nothing in this file calls them, so the window can reach
        /// them only by name; renaming either leaves its counter at zero.
        /// </summary>
        public int frames, backs;
        void FrameUpdate(DesktopDotExe.WindowView view) { frames++; }
        void BackButtonPressed() { backs++; }
    }

    /// <summary>The canvas centre of the icon on tile (x, y).</summary>
    static Vector2 Tile(float x, float y) => new Vector2(x * 48 + 32, y * 48 + 32);

    /// <summary>
    /// Two clicks at one point with nothing in between; the tests below rely on such a pair to open
    /// a folder, a file or a program.
    /// </summary>
    static void DoubleClick(Vector2 p)
    {
        Click(p.x, p.y);
        Click(p.x, p.y);
    }

    [Fact]
    public void DesktopDragsIconsIntoFoldersAndOpensTextAndProgramWindows()
    {
        var notes = Icon("notes", FileType.txt, 1, 0, "hello desk");
        Probe probe = null;
        // The callback adds the Probe child that the probe icon's data, listener_Probe, names, and
        // keeps it for the counts below.
        var desktop = Desktop(new List<DesktopDotExe.File>
        {
            Icon("trash", FileType.folder, 0, 0), notes, Icon("box", FileType.folder, 3, 0),
            Icon("probe", FileType.exe, 1, 2, "listener_Probe"),
        }, d => probe = Child<Probe>(d, "Probe"));
        desktop.drag = true;
        // files keeps the order of the list given to Desktop, so index 2 is the box folder on tile
        // (3, 0).
        var box = (DesktopDotExe.Folder)desktop.files[2];
        Open(desktop);
        Assert.False(desktop.trash.visible);

        // Press on the notes icon, pull it off, carry it over the box and let go.
        Point(Tile(1, 0).x, Tile(1, 0).y);
        InputHost.Press("<Mouse>/leftButton");
        EngineLoop.Step();
        // Tile(3, 0) is (3·48+32, 0·48+32) = (176, 32), the box's centre; the button stays down
        // there for 20 frames before release.
        Point(Tile(3, 0).x, Tile(3, 0).y);
        EngineLoop.Step(20);
        InputHost.Release("<Mouse>/leftButton");
        EngineLoop.Step();
        // The file is moved, not copied: the box holds exactly this file, and the desktop list no
        // longer does.
        Assert.Equal(new[] { notes }, box.files);
        Assert.DoesNotContain(notes, desktop.files);

        // A double click on the folder pops the file back out; one on the file opens its window.
        DoubleClick(Tile(3, 0));
        Assert.Empty(box.files);
        Assert.Contains(notes, desktop.files);
        // The position is set by hand so that the next double click at Tile(1, 0) = (80, 32) lands
        // on the file.
        notes.position = new Vector2(1, 0);
        DoubleClick(Tile(1, 0));
        Point(300, 230);
        EngineLoop.Step(90);
        // The window title is read at (32, 19) and the file text at (40, 35); later tests read
        // other text windows at that same spot.
        Assert.Equal("notes", TextAt(desktop.R, 32, 19));
        Assert.Equal("hello desk", TextAt(desktop.R, 40, 35));
        // Backspace acts as back: it closes the text window, so the text spot reads empty 60
        // frames later.
        InputHost.Press("<Keyboard>/backspace");
        EngineLoop.Step();
        InputHost.Release("<Keyboard>/backspace");
        EngineLoop.Step(60);
        Assert.Equal("", TextAt(desktop.R, 40, 35));

        // A program window sends its frames to the desktop child its data names.
        DoubleClick(Tile(1, 2));
        EngineLoop.Step(10);
        // At least one FrameUpdate arrives per frame while the window is open, so the count is
        // only a lower bound.
        Assert.True(probe.frames >= 10);
        Tap("<Keyboard>/backspace");
        EngineLoop.Step(60);
        // Once back has closed the window, five more frames add no FrameUpdate, and
        // BackButtonPressed reached the probe exactly once.
        int frames = probe.frames;
        EngineLoop.Step(5);
        Assert.Equal((frames, 1), (probe.frames, probe.backs));

        // Back with no window open closes the screen.
        Assert.True(PauseSystem.paused);
        Tap("<Keyboard>/backspace");
        Assert.False(PauseSystem.paused);
        Assert.Empty(errors);
    }

    [Fact]
    public void DesktopDrawsWeatherWidgetBadgesAndTrashAndOpensFilesForOtherParts()
    {
        // The clock and temperature asserted below come from Sky's second and third values. 0.5625
        // of a day is 13.5 h, shown as 01:30 pm, and -3.4 degrees is drawn as -03.
        Sky(0.6f, 0.5625f, -3.4f);
        var notes = Icon("notes", FileType.txt, 1, 0, "hello desk");
        var desktop = Desktop(new List<DesktopDotExe.File> { Icon("trash", FileType.folder, 0, 0), notes });
        // The alternate sheet carries tag 32, so SourceAt with 32 below finds texels taken from it
        // and not from the main sheet.
        desktop.altSpriteSheet = Sheet(32);
        // The widget's listener is the desktop's own object and its callback is named
        // DrawWeatherWidget; the weather icon, temperature and clock asserted below come from that
        // callback.
        desktop.widgets.Add(new DesktopDotExe.Widget { position = new Vector2(30, 20), size = new Vector2(6, 8), listener = desktop.gameObject, callback = "DrawWeatherWidget" });
        Open(desktop);
        Point(300, 20);
        desktop.SetNotification("notes");
        EngineLoop.Step();

        // Weather band 2 of the alternate sheet, "-03" degrees, and 13:30 on a 12-hour clock.
        Assert.Equal((96, 0), SourceAt(desktop.R, 244, 159, 32));
        Assert.Equal("-03@", TextAt(desktop.R, 244, 195));
        Assert.Equal("01:30", TextAt(desktop.R, 240, 207));
        Assert.Equal("pm", TextAt(desktop.R, 252, 213));
        // The badge sits on the notes icon's top right.
        Assert.Equal((0, 128), SourceAt(desktop.R, 84, 20));

        Assert.False(desktop.trash.visible);
        // The trash icon stays hidden until the word devdotexe is typed.
        Type("devdotexe");
        Assert.True(desktop.trash.visible);

        desktop.OpenFile("notes");
        EngineLoop.Step(60);
        Assert.False(notes.notification);
        Assert.Equal("hello desk", TextAt(desktop.R, 40, 35));

        // A preview opens the closed screen, shows the file half a second later and closes again.
        Tap("<Keyboard>/backspace");
        EngineLoop.Step(60);
        Tap("<Keyboard>/backspace");
        Assert.False(PauseSystem.paused);
        desktop.Preview("notes", 2);
        EngineLoop.Step(90);
        Assert.True(PauseSystem.paused);
        Assert.Equal("hello desk", TextAt(desktop.R, 40, 35));
        // By 160 frames after the Preview call, the screen has closed by itself without any back
        // press.
        EngineLoop.Step(70);
        Assert.False(PauseSystem.paused);
        Assert.Empty(errors);
    }

    [Fact]
    public void GamepadMovesThePointerBetweenIconsAndOpensWithSelect()
    {
        var desktop = Desktop(new List<DesktopDotExe.File>
        {
            Icon("trash", FileType.folder, 0, 0), Icon("notes", FileType.txt, 1, 0, "hello desk"), Icon("todo", FileType.txt, 3, 0, "buy seed"),
        });
        Open(desktop);
        Point(300, 230);
        EngineLoop.Step();

        // Off every icon, the first one drawn (the last file) is the target; then left to notes.
        InputHost.SetVector("<Gamepad>/dpad", Vector2.right);
        EngineLoop.Step(2);
        Assert.Equal(new Vector2(192, 33), ScreenSystem.mouse);
        InputHost.SetVector("<Gamepad>/dpad", Vector2.zero);
        EngineLoop.Step(2);
        InputHost.SetVector("<Gamepad>/dpad", Vector2.left);
        EngineLoop.Step(2);
        Assert.Equal(new Vector2(96, 33), ScreenSystem.mouse);
        Assert.True(desktop.screenSystem.joyStickControlling);
        // The click prompt shows the controller button, since the gamepad was used last.
        Assert.Equal((0, 48), SourceAt(desktop.R, 136, 212));
        Assert.Equal("click", TextAt(desktop.R, 160, 219));

        // The gamepad's south button opens the file under the pointer, notes, whose text starts
        // with hello.
        Tap("<Gamepad>/buttonSouth");
        EngineLoop.Step(60);
        Assert.StartsWith("hello", TextAt(desktop.R, 40, 35));
        Assert.Empty(errors);
    }

    [Fact]
    public void OptionsWindowSetsVolumesScreenCrtSteeringButtonSwapAndQuits()
    {
        // Scene 0 is registered so that the title button at the end has a scene to load.
        SceneManager.RegisterScene(0, "Title", () => { });
        sOptionsMenu options = null;
        var desktop = Desktop(new List<DesktopDotExe.File> { Icon("trash", FileType.folder, 0, 0), Icon("options", FileType.exe, 1, 0, "listener_Options") },
            d => options = Child<sOptionsMenu>(d, "Options", o => o.volume = o.gameObject.AddComponent<Volume>()));
        // The swap acts on player 0's own PlayerInput, and the options window is given the
        // SwapControls that drives it.
        var player = sInputManager.players[0];
        var swap = player.gameObject.AddComponent<SwapControls>();
        swap.input = player.GetComponent<PlayerInput>();
        options.swapControls = swap;
        Open(desktop);
        OpenFile(desktop, "options");
        // A missing preference starts swapped: the swapped map and the prompts of 0 and 1 swapped.
        Assert.Equal("PlayerABSwap", swap.input.currentActionMap.name);
        Assert.Equal((16, 48), SourceAt(desktop.R, 164, 162));

        // The mixer stores a master volume of 0.5 in decibels: 20·log10(0.5) ≈ -6.02.
        Click(196, 50);
        PauseSystem.pauseSystem.masterMix.GetFloat("MasterVolume", out float master);
        Assert.Equal(0.5f, PauseSystem.masterVol, 0.001f);
        Assert.Equal(-6.02f, master, 0.01f);
        // While still full screen, this click sets 1280×720; the next click leaves full screen.
        Click(270, 104);
        Assert.Equal((1280, 720), (Screen.width, Screen.height));
        Click(160, 116);
        Assert.False(Screen.fullScreen);
        // In a window, stepping starts from the window's size, not the desktop's.
        Click(160, 104);
        Assert.Equal((1920, 1080), (Screen.width, Screen.height));
        // The CRT level goes both to the Volume weight and to the CRTEffect preference, and the
        // two values must match.
        Click(176, 128);
        Assert.Equal(0.25f, options.volume.weight, 0.001f);
        Assert.Equal(options.volume.weight, PlayerPrefs.GetFloat("CRTEffect"));
        Click(216, 158);
        Assert.Equal(0.75f, PlayerPrefs.GetFloat("SteeringSensitivity"), 0.001f);
        // Turning the swap off switches back to the Player map and stores 0 under SwapAB once a
        // frame has run. The prompt at (164, 162) goes from sheet column 16 back to 0.
        Click(160, 170);
        EngineLoop.Step();
        Assert.Equal(("Player", 0), (swap.input.currentActionMap.name, PlayerPrefs.GetInt("SwapAB")));
        Assert.Equal((0, 48), SourceAt(desktop.R, 164, 162));

        // Quit only sets Application.quitRequested, so the test can go on to the title button,
        // which loads scene 0 and unpauses.
        Click(160, 212);
        Assert.True(Application.quitRequested);
        Click(160, 200);
        EngineLoop.Step();
        Assert.Equal(0, SceneManager.GetActiveScene().buildIndex);
        Assert.False(PauseSystem.paused);
        Assert.Empty(errors);
    }

    [Fact]
    public void ControlsWindowShowsKeysOrControllerButtons()
    {
        var desktop = Desktop(new List<DesktopDotExe.File> { Icon("trash", FileType.folder, 0, 0), Icon("controls", FileType.exe, 1, 0, "listener_Controls") });
        Open(desktop);
        Point(300, 230);
        OpenFile(desktop, "controls");
        // Rows 15 px apart from 16 px under the window top, labels from the middle, keys right-aligned before it.
        Assert.Equal(("E", "click"), (TextAt(desktop.R, 144, 32), TextAt(desktop.R, 160, 35)));
        Assert.Equal(("SPACE", "back"), (TextAt(desktop.R, 112, 47), TextAt(desktop.R, 160, 50)));

        // Half deflection on the left stick is enough for player 0 to count as on a controller.
        InputHost.SetVector("<Gamepad>/leftStick", new Vector2(0.5f, 0));
        EngineLoop.Step();
        Assert.True(sInputManager.players[0].OnController());
        // Controller rows keep the 15 px spacing of the key rows (y 28 and 43). Button sprites
        // replace the key text, so (144, 32) reads empty.
        Assert.Equal((0, 48), SourceAt(desktop.R, 136, 28));
        Assert.Equal((16, 48), SourceAt(desktop.R, 136, 43));
        Assert.Equal("", TextAt(desktop.R, 144, 32));
        Assert.Empty(errors);
    }

    [Fact]
    public void CreditsWindowListsNamesAndTheRollSpeedsUpAndMovesOn()
    {
        var credits = new[] { new sCredits.Credit { description = "art", names = new[] { "Ann", "Bo" } } };
        var desktop = Desktop(new List<DesktopDotExe.File> { Icon("trash", FileType.folder, 0, 0), Icon("credits", FileType.exe, 1, 0, "listener_Credits") },
            d => Child<sCredits>(d, "Credits", c => c.credits = credits));
        Open(desktop);
        Point(300, 230);
        OpenFile(desktop, "credits");
        // The description sits at x 128 and the names at x 160, one name per 10 px row.
        Assert.Equal(("art", "Ann", "Bo"), (TextAt(desktop.R, 128, 32), TextAt(desktop.R, 160, 32), TextAt(desktop.R, 160, 42)));

        // Reset clears the world, so the second half rebuilds what the roll needs: scene 7 to move
        // on to, a player, localization, and a pause system with a mixer. players is static and is
        // cleared before Player() adds a new one.
        EngineLoop.Reset();
        SceneManager.RegisterScene(7, "Next", () => { });
        sInputManager.players = null;
        Player();
        Localization();
        Make<PauseSystem>("Pause", p => p.masterMix = UnityEngine.Audio.AudioMixer.Create("SFX"));
        var go = new GameObject("Credits");
        // The object stays inactive while its components and fields are set, so its components
        // first run on activation with credits, speeds and audio source already in place.
        go.SetActive(false);
        var R = Renderer(go);
        var roll = go.AddComponent<CreditsHUD>();
        roll.credits = credits;
        roll.normalSpeed = 30;
        roll.fastSpeed = 600;
        roll.source = go.AddComponent<AudioSource>();
        go.SetActive(true);
        EngineLoop.Step(60);
        float start = Get<float>(roll, "yPos");
        EngineLoop.Step(60);
        float slow = start - Get<float>(roll, "yPos");
        InputHost.Press("<Keyboard>/enter");
        EngineLoop.Step(60);
        // fast is the drop while enter is held over the next 60 frames, because start - slow is
        // yPos before that stretch. fastSpeed is 20 times normalSpeed, and the check asks only for
        // more than 5 times.
        float fast = start - slow - Get<float>(roll, "yPos");
        Assert.True(fast > 5 * slow, fast + " vs " + slow);
        EngineLoop.Step(60);
        Assert.Equal(7, SceneManager.GetActiveScene().buildIndex);
    }

    [Fact]
    public void CamProgramTurnsOnTheFreeCamWhichFliesAndGoesOffOnPause()
    {
        var desktop = Desktop(new List<DesktopDotExe.File> { Icon("trash", FileType.folder, 0, 0), Icon("freecam", FileType.exe, 1, 0, "listener_Cam") },
            d => Child<CamDotExe>(d, "Cam"));
        // The rig starts disabled and in first person; the free cam turns first person off, and
        // escape turns it back on.
        var controller = Make<sCameraController>("Camera rig", c => { c.enabled = false; c.firstPerson = true; });
        var hud = new GameObject("HUD display").AddComponent<MeshRenderer>();
        var free = Make<sFreeCam>("Free cam", f =>
        {
            f.cam = f.gameObject.AddComponent<Camera>();
            f.target = new GameObject("Target").transform;
            f.hudDisplay = hud.gameObject;
        });
        Open(desktop);
        OpenFile(desktop, "freecam");
        // Opening the program turns the free cam on without pausing, hides the HUD and puts player
        // 0 in free-cam mode. Free movement stays off until ActivateFreeCam is called below.
        Assert.True(free.freeCamEnabled && free.cam.enabled && !hud.enabled);
        Assert.False(PauseSystem.paused || free.freeMove || controller.firstPerson);
        Assert.True(sInputManager.players[0].freeCamMode);

        FindCam().ActivateFreeCam(true);
        InputHost.Press("<Keyboard>/w");
        EngineLoop.Step(60);
        InputHost.Release("<Keyboard>/w");
        // Sixty frames of w carry the target about 10 units along z, and the free cam's own
        // position matches the target's.
        Assert.Equal(10f, free.target.position.z, 0.5f);
        Assert.Equal(free.target.position, free.transform.position);

        // Escape switches the free cam off without pausing and brings back the HUD and the
        // first-person view.
        Tap("<Keyboard>/escape");
        Assert.False(free.freeCamEnabled || PauseSystem.paused);
        Assert.True(hud.enabled && controller.firstPerson);
        Assert.Empty(errors);
    }

    static CamDotExe FindCam() => Object.FindFirstObjectByType<CamDotExe>();

    [Fact]
    public void LaunchersLoadEasyCoAndAddTheRallyIcon()
    {
        SceneManager.RegisterScene(11, "EasyCo", () => { });
        var desktop = Desktop(new List<DesktopDotExe.File> { Icon("trash", FileType.folder, 0, 0), Icon("easyco", FileType.exe, 1, 0, "listener_EasyCo") },
            d => Child<EasyCoDotExe>(d, "EasyCo"));
        // Because the launcher exists, the rally icon is on the desktop by the time it opens.
        Make<sEasyRallyLauncher>("Launcher");
        Open(desktop);
        var rally = desktop.files.Find(f => f.name == "rally");
        Assert.Equal(("listener_EasyRallyLauncher", FileType.exe), (rally.data, rally.type));

        // Opening rally opens the rally menu and leaves the game unpaused, so the desktop is
        // opened again before trying easyco.
        desktop.OpenFile("rally");
        EngineLoop.Step();
        Assert.True(sEasyRally.menuOpen);
        Assert.False(PauseSystem.paused);

        Open(desktop);
        desktop.OpenFile("easyco");
        EngineLoop.Step(3);
        Assert.Equal(11, SceneManager.GetActiveScene().buildIndex);
        Assert.Empty(errors);
    }

    [Fact]
    public void MapShowsCarDestinationWeatherTemperatureAndClock()
    {
        var sky = Sky(0.3f, 0.25f, -7.6f);
        var navigation = Navigation();
        navigation.dest.transform.position = new Vector3(250, 0, -250);
        var map = Program<MapDotExe>(m => { m.navigation = navigation; m.sky = sky; });
        EngineLoop.Step();
        map.screenSystem.SetMenu(1);
        map.screenSystem.OpenMenu();
        Point(300, 230);
        EngineLoop.Step();

        // World (0, 0) is the map's middle, (128, 128) from its corner at (52, 16); x runs mirrored.
        Assert.Equal(0, SourceAt(map.R, 172, 140)?.Item1);
        // The car's marker is read at (172, 140), near the map's middle (52+128, 16+128) = (180,
        // 144). The destination at world x 250 is read at x 110, left of the middle because x runs
        // mirrored. The two reads give sheet columns 0 and 16.
        Assert.Equal(16, SourceAt(map.R, 110, 72)?.Item1);
        Assert.Equal((64, 0), SourceAt(map.R, 14, 15));
        // Sky's -7.6 rounds to -08, and 0.25 of a day is 6 h, shown as 06:00 with an upper-case
        // AM, unlike the desktop clock's pm.
        Assert.Equal("-08", TextAt(map.R, 18, 48));
        Assert.Equal(("06:00", "AM"), (TextAt(map.R, 10, 60), TextAt(map.R, 10, 68)));
        Assert.Empty(errors);
    }

    [Fact]
    public void TerminalWindowShowsTheNewestLogFirst()
    {
        var desktop = Desktop(new List<DesktopDotExe.File> { Icon("trash", FileType.folder, 0, 0), Icon("terminal", FileType.exe, 1, 0, "listener_Terminal") },
            d => Child<TerminalDotExe>(d, "Terminal"));
        Open(desktop);
        Point(300, 230);
        OpenFile(desktop, "terminal");
        Debug.Log("older");
        Debug.Log("newest");
        EngineLoop.Step();
        // Both logs read back as one row, newest first, each followed by a space.
        Assert.StartsWith("newest older ", TextAt(desktop.R, 32, 27));
    }

    [Fact]
    public void LoadingScreenStaysPausedAndRunsTheBirdFeeder()
    {
        var feeder = Make<sBirdFeeder>("Bird feeder", b => b.spriteSheet = Sheet(32));
        var loading = Program<sLoadingScreen>(l => l.programs = new[] { feeder.gameObject });
        // Seventy frames in, the loading screen is paused and on program 1, and the feeder holds
        // one bird.
        EngineLoop.Step(70);
        Assert.True(PauseSystem.paused);
        Assert.Equal(1, loading.screenSystem.programIndex);
        Assert.Single(Get<System.Collections.IList>(feeder, "birds"));

        // A click inside the feeder's middle drops a seed; the box frames the 64x48 game.
        Click(160, 120);
        // After one click, the seeds on the board and the seeds taken by birds add up to 7.
        Assert.Equal(7, Get<System.Collections.IList>(feeder, "seeds").Count + Get<System.Collections.IList>(feeder, "takenSeeds").Count);
        // The frame's corner at (120, 88) lies 8 px outside the corner (128, 96) of the 64×48 game
        // centred on the click point (160, 120).
        Assert.Equal((0, 0), SourceAt(loading.R, 120, 88));
        // Inside the frame, the feeder's own sheet (tag 32) shows.
        Assert.Contains(TruckRig.Frame(loading.R).GetPixels32(), c => c.a > 0 && c.b == 32);

        // Toggling pause during loading does not unpause: 8 frames later the screen is still
        // paused.
        PauseSystem.pauseSystem.TogglePaused();
        EngineLoop.Step(8);
        Assert.True(PauseSystem.paused);
        Assert.Empty(errors);
    }

    [Fact]
    public void DevToolsWindowSetsCameraSkyHudMoneyStatsItemsUpgradesAndResets()
    {
        SceneManager.RegisterScene(3, "Fresh start", () => { });
        var sky = Sky(0, 0.25f, -10);
        var hud = Hud(sky);
        // The item, upgrade and character parts only hold what the window reads and writes.
        Make<sCharacterInteraction>("Guy", g => g.enabled = false);
        var items = Make<sItemManager>("Items", i =>
        {
            i.enabled = false;
            i.hands = new GameObject("Hands").transform;
            i.itemInfo = new[] { new sItemManager.ItemInfo { name = "tape" } };
        });
        var upgrades = Make<TruckUpgrades>("Upgrades", u => u.enabled = false);
        var free = Make<sFreeCam>("Free cam", f =>
        {
            f.cam = f.gameObject.AddComponent<Camera>();
            f.target = new GameObject("Target").transform;
            f.hudDisplay = new GameObject("Free cam HUD").AddComponent<MeshRenderer>().gameObject;
        });
        var hudDisplay = new GameObject("HUD display").AddComponent<MeshRenderer>();
        var desktop = Desktop(new List<DesktopDotExe.File> { Icon("trash", FileType.folder, 0, 0), Icon("dev", FileType.exe, 1, 0, "listener_Dev") },
            d => Child<sDevTools>(d, "Dev", t => { t.freeCam = free; t.hudDisplay = hudDisplay; t.payloads = new List<GameObject>(); }));
        // This preference is set before opening, and the reset at the end must delete it along
        // with everything else.
        PlayerPrefs.SetInt("kept", 1);
        Open(desktop);
        OpenFile(desktop, "dev");

        // The first two clicks turn on the free cam and then its free movement.
        Click(170, 60);
        Click(170, 76);
        Assert.True(free.freeCamEnabled && free.freeMove);
        // These three clicks set the time of day to 0.5, the weather intensity to 0.25 and random
        // weather on; the values are compared after rounding to two places.
        Click(204, 100);
        Click(184, 116);
        Click(170, 132);
        var cycle = sky.GetComponent<sDayNightCycle>();
        Assert.Equal((0.5f, 0.25f, true), ((float)System.Math.Round(cycle.time, 2), (float)System.Math.Round(sky.GetComponent<sWeatherSystem>().intensity, 2), cycle.randomWeather));
        Click(170, 156);
        Assert.False(hudDisplay.enabled);

        // The click at (130, 28) moves the window to its next page. The clicks after it give item
        // 0 (tape), set money to 100, and fill fuel, energy and temperature.
        Click(130, 28);
        Click(150, 76);
        Click(246, 100);
        // Fuel and energy are dropped to 1 first, so filling them to capacity shows as a change.
        hud.fuel = hud.energy = 1;
        Click(170, 116);
        Click(170, 132);
        Click(170, 148);
        // Temperature is pushed to -50 after the clicks and reads temperatureLimit again one frame
        // later, so one of the clicks holds it at the limit frame by frame.
        hud.temperature = -50;
        EngineLoop.Step();
        Assert.Equal(new List<int> { 0 }, items.inventory);
        Assert.Equal((100f, hud.fuelCapacity, hud.energyCapacity, hud.temperatureLimit), (hud.money, hud.fuel, hud.energy, hud.temperature));

        bool showSpeed = hud.showSpeed;
        // Another click at (130, 28) moves on to the page that grants GPS and flips the speed
        // display.
        Click(130, 28);
        Click(170, 60);
        Click(170, 130);
        Assert.True(upgrades.hasGPS);
        Assert.NotEqual(showSpeed, hud.showSpeed);

        // Two clicks at (86, 28), then (170, 204), reset the game: every preference is deleted,
        // the game unpauses and scene 3 loads.
        Click(86, 28);
        Click(86, 28);
        Click(170, 204);
        EngineLoop.Step();
        Assert.False(PlayerPrefs.HasKey("kept"));
        Assert.False(PauseSystem.paused);
        Assert.Equal(3, SceneManager.GetActiveScene().buildIndex);
    }
}
