using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Pauses and resumes play. While paused, scaled time stands still and the computer screen is shown
/// (the ScreenSystem draws while paused). The pause button of player 0 opens the screen on its main
/// menu, or closes it while paused; while that player's input is routed to a menu (menuInput) the
/// button belongs to the menu. Also holds the mixer with the volume settings, kept in PlayerPrefs,
/// and the quit and fullscreen actions of the options window.
/// </summary>
public class PauseSystem : MonoBehaviour
{
    public static bool paused;
    public static PauseSystem pauseSystem;

    /// <summary>
    /// Volumes from 0 to 1, as the option sliders show them.
    /// </summary>
    public static float masterVol = 1f, sfxVol = 1f, musicVol = 1f;

    /// <summary>
    /// The game's mixer. Sounds are routed to its "SFX" and "Engine" groups, and the volumes are set
    /// on its exposed parameters "MasterVolume", "SFXVolume" and "MusicVolume", in decibels.
    /// </summary>
    public AudioMixer masterMix;

    void Awake()
    {
        pauseSystem = this;
    }

    void Start()
    {
        // The mixer keeps no values between runs, so the saved volumes are applied again.
        UpdateMasterVolume(PlayerPrefs.GetFloat("masterVol", 1f));
        UpdateSfxVolume(PlayerPrefs.GetFloat("sfxVol", 1f));
        UpdateMusicVolume(PlayerPrefs.GetFloat("musicVol", 1f));
    }

    void Update()
    {
        sInputManager input = sInputManager.players[0];
        if (input.menuInput || !input.pausePressed)
            return;

        // Pausing goes through the screen where the scene has one, so it opens on program 1, the
        // main menu. ScreenSystem.OpenMenu then pauses through TogglePaused.
        ScreenSystem screenSystem = FindFirstObjectByType<ScreenSystem>();
        if (screenSystem && !paused)
        {
            screenSystem.SetMenu(1);
            screenSystem.OpenMenu();
        }
        else
        {
            TogglePaused();
        }
    }

    /// <summary>
    /// Also called by name through Invoke, to pause again a moment after resuming.
    /// </summary>
    public void TogglePaused()
    {
        paused = !paused;
        Time.timeScale = paused ? 0f : 1f;
    }

    public void UpdateMasterVolume(float volume)
    {
        masterVol = volume;
        PlayerPrefs.SetFloat("masterVol", volume);
        masterMix.SetFloat("MasterVolume", ToDecibels(volume));
    }

    public void UpdateSfxVolume(float volume)
    {
        sfxVol = volume;
        PlayerPrefs.SetFloat("sfxVol", volume);
        masterMix.SetFloat("SFXVolume", ToDecibels(volume));
    }

    public void UpdateMusicVolume(float volume)
    {
        musicVol = volume;
        PlayerPrefs.SetFloat("musicVol", volume);
        masterMix.SetFloat("MusicVolume", ToDecibels(volume));
    }

    /// <summary>
    /// A slider value of 1 is 0 dB and 0.5 about -6 dB; 0 is held at -80 dB, the mixer's silence.
    /// </summary>
    static float ToDecibels(float volume)
    {
        return Mathf.Log10(Mathf.Max(volume, 0.0001f)) * 20f;
    }

    /// <summary>
    /// Flips fullscreen. The options toggle calls it without the new state.
    /// </summary>
    public void SetFullscreen()
    {
        Screen.fullScreen = !Screen.fullScreen;
    }

    /// <summary>
    /// Resumes first, so the title scene does not start paused, then loads it (build index 0).
    /// </summary>
    public void GotoMainMenu()
    {
        if (paused)
            TogglePaused();
        SceneTransition.LoadScene(0);
    }

    public void QuitGame()
    {
        CloseGame();
    }

    public void CloseGame()
    {
        Application.Quit();
    }
}
