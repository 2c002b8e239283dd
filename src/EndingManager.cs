/*
 * Keeps the game's chosen ending and shows only the activator object that matches it each frame.
 * Start restores the ending from the save system's "gameState" key. SetEnding writes a new ending
 * back under that key, and for reset it backs up or resets the NPC dialogue index first.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class EndingManager : MonoBehaviour
{
    public static EndingManager instance;

    public enum Ending
    {
        startup,
        shutdown,
        reset,
        restore,
        // No ending chosen yet: the same value as startup.
        DEFAULT = startup,
    }

    public Ending currentEnding;

    public GameObject[] endingActivators;

    private void Awake()
    {
        if (instance != null)
        {
            Destroy(instance);
        }

        instance = this;
    }

    sNPCInformation info;

    void Start()
    {
        // If the stored text is not an ending name, TryParse fails and currentEnding falls back to
        // startup.
        Enum.TryParse(sSaveSystem.GetString("gameState", Ending.startup.ToString()), out currentEnding);
        info = FindFirstObjectByType<sNPCInformation>();
    }

    void Update()
    {
        // Needs at least three activators; with startup, all three are hidden.
        endingActivators[0].SetActive(currentEnding == Ending.shutdown);
        endingActivators[1].SetActive(currentEnding == Ending.reset);
        endingActivators[2].SetActive(currentEnding == Ending.restore);
    }

    public void SetEnding(Ending ending)
    {
        if (ending == Ending.reset)
        {
            // Choosing reset twice in a row resets the dialogue index instead of backing it up
            // again.
            if (currentEnding == Ending.reset)
            {
                info.ResetDialogIndex();
            }

            else
            {
                info.BackupDialogIndex();
            }
        }

        if (ending == Ending.restore)
        {
            PlayerPrefs.SetInt("player_finished_game_again", 1);
        }

        currentEnding = ending;
        sSaveSystem.SetString("gameState", ending.ToString());
    }
}
