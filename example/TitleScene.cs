using System;
using System.IO;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>
/// Unity's part for the title scene, as its scene file would hold it: the computer screen with
/// the desktop and the title program (IntroDotExe with its save-slot prefabs), the pause system,
/// localisation, cheats and player 0's input. No other scene file exists, so later scenes are empty.
/// </summary>
public static class TitleScene
{
    public const int saveSlots = 3;

    /// <summary>Clears the engine, registers the title as scene 0 and loads it.</summary>
    public static void Start()
    {
        EngineLoop.Reset();
        SceneManager.RegisterScene(0, "Title", Build);
        SceneManager.LoadNow(0);
    }

    /// <summary>Active scene, pause state and the screen's program, for the user to read.</summary>
    public static string State()
    {
        var screen = UnityEngine.Object.FindFirstObjectByType<ScreenSystem>();
        return "scene " + SceneManager.GetActiveScene().buildIndex + ", paused " + PauseSystem.paused +
            ", program " + (screen ? screen.programIndex.ToString() : "-");
    }

    static void Build()
    {
        var input = Inactive("Input");
        input.AddComponent<PlayerInput>().actions =
            InputActionAsset.FromJson(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Controls.inputactions")));
        input.AddComponent<sInputManager>();
        input.SetActive(true);

        new GameObject("Pause").AddComponent<PauseSystem>().masterMix = AudioMixer.Create("Master", "Master/SFX", "Master/Engine", "Master/Music");
        new GameObject("Localization").AddComponent<LocalizationDictionary>();
        new GameObject("Cheats").AddComponent<sCheatManager>();

        var screen = Inactive("Screen");
        var R = screen.AddComponent<MiniRenderer>();
        R.spriteSheet = new Texture2D(256, 512);
        R.fontSheet = R.fancyFontSheet = new Texture2D(256, 24);
        R.fontDataFile = new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "FontInfo.xml")));

        var desktop = Inactive("Desktop", screen.transform).AddComponent<DesktopDotExe>();
        desktop.gameObject.AddComponent<AudioSource>();
        desktop.spriteSheet = R.spriteSheet;
        desktop.files.Add(new DesktopDotExe.File(R, desktop) { name = "trash", type = DesktopDotExe.FileType.folder });

        var title = Inactive("Title", screen.transform);
        title.AddComponent<AudioSource>();
        title.AddComponent<AudioLowPassFilter>();
        var intro = title.AddComponent<IntroDotExe>();
        intro.spriteSheet = R.spriteSheet;
        intro.newGameText = intro.introNonsenseText = "";
        intro.startupSound = intro.select = AudioClip.Create("blank", 4410, 1, 44100, false);
        intro.menuCamera = Inactive("Menu Camera");
        intro.menuCamera.AddComponent<Camera>();
        intro.cameraBlocker = new GameObject("Camera Blocker");
        intro.saveFiles = new GameObject[saveSlots];
        for (int i = 0; i < saveSlots; i++)
        {
            intro.saveFiles[i] = Inactive("Save File " + (i + 1));
            intro.saveFiles[i].AddComponent<sSaveSystem>().saveName = "File" + (i + 1);
        }

        screen.AddComponent<ScreenSystem>().programs = new ScreenProgram[] { desktop, intro };
        desktop.gameObject.SetActive(true);
        title.SetActive(true);
        screen.SetActive(true);
    }

    static GameObject Inactive(string name, Transform parent = null)
    {
        var go = new GameObject(name);
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        return go;
    }
}
