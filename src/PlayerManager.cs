/*
 * Collects up to four input devices as they press a button, then spawns one player prefab per
 * device plus optional autopilot players and splits the screen among their cameras. Start
 * subscribes to any-button presses and OnDestroy disposes that subscription. OnAnyButtonPress only
 * grows the devices list. StartPlayers destroys the previous players, rebuilds the list from the
 * devices in join order and then lays out the cameras. It switches the menu input to devices[0],
 * so it needs at least one joined device.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.InputSystem;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using TMPro;

public class PlayerManager : MonoBehaviour
{
    public List<GameObject> players;
    [SerializeField]
    public GameObject playerPrefab;
    public PlayerInput menuInput;
    public List<InputDevice> devices;
    /// <summary>
    /// Handle for the global any-button callback; disposing it in OnDestroy stops the callback once
    /// this object is gone.
    /// </summary>
    System.IDisposable anyButtonListener;

    void Start()
    {
        anyButtonListener = InputSystem.onAnyButtonPress.Call(OnAnyButtonPress);

        devices = new List<InputDevice>();
    }

    private void OnDestroy()
    {
        anyButtonListener?.Dispose();
    }

    void Update()
    {

    }

    public GameObject[] StartPlayers(int autoPilotCount = 0)
    {
        foreach (GameObject player in players)
        {
            Destroy(player);
        }
        players.Clear();

        for (int i = 0; i < devices.Count; i++)
        {
            players.Add(CreatePlayer(devices[i]));
        }
        // Autopilot players only fill seats left after the humans, capped at four players in all:
        // with 3 devices and autoPilotCount 2, only 1 is added.
        for (int i = 0; i < Mathf.Min(autoPilotCount, 4 - devices.Count); i++)
        {
            players.Add(CreatePlayer(null));
        }
        SetupCameras();
        menuInput.SwitchCurrentControlScheme(devices[0]);

        return players.ToArray();
    }
    void OnAnyButtonPress(InputControl control)
    {
        // Mouse presses never join, and a device already listed or a full list of four is ignored,
        // so each device joins once, in press order.
        if (control.device.name == "Mouse") return;
        if (devices.Contains(control.device)) return;
        if (devices.Count >= 4) return;
        Debug.Log("Added " + control.device.name);
        devices.Add(control.device);


    }
    public GameObject CreatePlayer(InputDevice device)
    {
        GameObject player = Instantiate(playerPrefab);
        PlayerInput input = player.GetComponentInChildren<PlayerInput>();

        // A null device marks a computer player: its autopilot is switched on instead of binding a
        // control scheme.
        if (device != null)
        {
            input.SwitchCurrentControlScheme(device);
        }
        else
        {
            sAutopilot autopilot = player.GetComponentInChildren<sAutopilot>();
            autopilot.autoPilotEnabled = true;
        }
        return player;
    }
    void SetupCameras()
    {
        for (int i = 0; i < players.Count; i++)
        {
            Camera cam = players[i].GetComponentInChildren<Camera>();

            if (i != 0) //only player 1 gets audio listener
            {
                cam.GetComponent<AudioListener>().enabled = false;
            }
            // One player fills the screen, two split it into left and right halves, three or four
            // use quarters. For i = 2 of four, w = h = 0.5, x = 0 and y = 1 - (0.5 + 0.5) = 0, the
            // bottom-left quarter; i = 0 gets y = 0.5, the top-left.
            float w = players.Count > 1 ? 0.5f : 1;
            float h = players.Count > 2 ? 0.5f : 1;

            float x = (i % 2) * w;
            float y = 1 - ((i / 2) * h + h);

            cam.rect = new Rect(x, y, w, h);
        }
    }
}
