/*
 * Runs a stop-and-talk NPC: when the car rests near the trigger, the camera takes a set view, the
 * car is pinned and HUD text plays. A line advances only once all its waitFor objects are active;
 * otherwise it replays on the next visit. FrameUpdate draws the current line's animated sprite
 * through the renderer passed to Init.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class sNPC_OLD: MonoBehaviour
{
    public sHUD hud;
    [Space]
    public Transform trigger;
    public sCarCamera carCamera;

    [Header("Dialog")]
    public Dialog[] dialog;
    public int dialogIndex;
    MiniRenderer R;
    [System.Serializable]
    public class Dialog
    {
        [TextArea(2, 10)] public string text;
        public float duration;

        public int[] frames;
        public GameObject[] waitFor, toEnable, toDisable;
    }
    /// <summary>
    /// The car position is captured when the camera takes over, and it is reapplied each frame to
    /// hold the car still.
    /// </summary>
    Vector3 carPos;
    bool camActive;

    [Header("Sprite")]
    public Vector2[] framePositions;
    int[] frames;
    int frame;
    public float frameSpeed = 0.16f;
    float sprAnimTimer;

    public Transform cameraTarget;
    int oldCamSettingsIndex;
    Transform oldCameraTarget;

    public void Init(MiniRenderer R)
    {
        this.R = R;
        StartCoroutine(StartDialog());
    }

    void FrameUpdate()
    {
        if (camActive)
        {
            hud.navigation.car.rb.position = carPos;
            hud.navigation.car.rb.linearVelocity = Vector3.zero;
            hud.navigation.car.rb.angularVelocity = Vector3.zero;
        }

        // Clamped so that an index past the end uses the last line's frames.
        frames = dialog[Mathf.Min(dialogIndex, dialog.Length - 1)].frames;
        // Wraps the frame when the new line has fewer frames than the previous one.
        frame %= frames.Length;
        if (Time.time - sprAnimTimer > frameSpeed)
        {
            frame = (frame + 1) % frames.Length;
            sprAnimTimer = Time.time;
        }
        Vector2 offset = framePositions[frames[frame]];
        R.spr(offset.x, offset.y, 0, 0, R.width, R.height);
        R.Display();
    }

    /// <summary>
    /// After the last line, DoDialog sets the index back to that line, so this loop keeps replaying
    /// it on every later visit.
    /// </summary>
    IEnumerator StartDialog()
    {
        yield return WaitUntilCarInRange(trigger, 0.5f);
        EnableCamera();
        while (dialogIndex < dialog.Length) yield return DoDialog();
    }

    IEnumerator DoDialog()
    {
        while (true)
        {
            if (!camActive)
            {
                yield return WaitUntilCarInRange(trigger, 0.5f);
                EnableCamera();
            }
            hud.DisplayText(dialog[dialogIndex].text, dialog[dialogIndex].duration);
            // An empty waitFor array counts as all active, so such a line advances at once.
            if (CheckActive(dialog[dialogIndex].waitFor)) break;
            yield return new WaitForSeconds(dialog[dialogIndex].duration);
            // When the condition is not met, the line shows for its duration, then the camera is
            // released and the car must leave before the line is retried.
            DisableCamera();
            yield return new WaitUntil(() => CarNotInRange(trigger));
        }
        yield return new WaitForSeconds(dialog[dialogIndex].duration);
        EnableGameObjects(dialog[dialogIndex].toEnable);
        DisableGameObjects(dialog[dialogIndex].toDisable);
        yield return null;
        dialogIndex++;
        if (dialogIndex >= dialog.Length)
        {
            dialogIndex = dialog.Length - 1;
            DisableCamera();
            yield return new WaitUntil(() => CarNotInRange(trigger));
        }
    }

    IEnumerator WaitUntilCarInRange(Transform t, float delay)
    {
        float timer = 0;
        while (true)
        {
            // Same rule as ProximityPay: the car must stay within 5 units and slower than 0.2 for
            // over delay seconds; leaving resets the timer, while moving in range only pauses it.
            if (Vector3.Distance(hud.navigation.car.transform.position, t.position) < 5)
            {
                if (hud.navigation.car.rb.linearVelocity.magnitude < 0.2f)
                {
                    timer += Time.deltaTime;
                }
            }
            else
            {
                timer = 0;
            }
            if (timer > delay)
            {
                break;
            }
            yield return null;
        }
    }

    bool CarNotInRange(Transform t)
    {
        // Leaving needs more than 6 units against 5 to enter, so the car cannot flip between the
        // two states at a single distance.
        return Vector3.Distance(hud.navigation.car.transform.position, t.position) > 6;
    }

    void EnableCamera()
    {
        carPos = hud.navigation.car.rb.position;
        // The old index and its target are saved before switching, so DisableCamera can restore
        // both.
        oldCamSettingsIndex = carCamera.settingsIndex;
        oldCameraTarget = carCamera.cameraSettings[carCamera.settingsIndex].target;
        carCamera.settingsIndex = 3;
        carCamera.cameraSettings[carCamera.settingsIndex].target = cameraTarget;
        camActive = true;
    }
    void DisableCamera()
    {
        carCamera.settingsIndex = oldCamSettingsIndex;
        carCamera.cameraSettings[carCamera.settingsIndex].target = oldCameraTarget;
        camActive = false;
    }

    bool CheckActive(GameObject[] gameObjects)
    {
        foreach (GameObject g in gameObjects)
        {
            if (!g.activeSelf)
            {
                return false;
            }
        }
        return true;
    }
    void DisableGameObjects(GameObject[] gameObjects)
    {
        foreach (GameObject g in gameObjects)
        {
            g.SetActive(false);
        }
    }
    void EnableGameObjects(GameObject[] gameObjects)
    {
        foreach (GameObject g in gameObjects)
        {
            g.SetActive(true);
        }
    }
}
