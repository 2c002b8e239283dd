/*
 * Switches an activator object on and off through two interaction points placed at this object,
 * named activateLabel and deactivateLabel. The shown point follows the activator's state.
 * canToggleOn or canToggleOff keeps the matching point hidden for good. Start builds both points
 * but syncs them only after two frames. After that, OnEnable resyncs whenever this object is
 * re-enabled, and syncWithActivator lets Update react to the activator being switched elsewhere.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InteractiveToggle : MonoBehaviour
{
    public GameObject activator;
    public string activateLabel;
    public string deactivateLabel;

    InteractionPoint toggleOn;
    InteractionPoint toggleOff;

    public bool canToggleOn = true;
    public bool canToggleOff = true;

    [Space]
    public bool syncWithActivator;

    bool started;

    // Start is called before the first frame update
    IEnumerator Start()
    {
        toggleOn = new GameObject(activateLabel).AddComponent<InteractionPoint>();
        toggleOn.transform.parent = transform;
        toggleOn.transform.localPosition = Vector3.zero;
        toggleOn.listener = gameObject;
        toggleOn.callback = "ToggleOn";

        toggleOff = new GameObject(deactivateLabel).AddComponent<InteractionPoint>();
        toggleOff.transform.parent = transform;
        toggleOff.transform.localPosition = Vector3.zero;
        toggleOff.listener = gameObject;
        toggleOff.callback = "ToggleOff";

        // New GameObjects start active, so both points stay visible during these two frames.
        yield return null;
        yield return null;

        toggleOff.gameObject.SetActive(activator.activeInHierarchy);
        if (!canToggleOff)
            toggleOff.gameObject.SetActive(false);
        toggleOn.gameObject.SetActive(!activator.activeInHierarchy);
        if (!canToggleOn)
            toggleOn.gameObject.SetActive(false);

        started = true;
    }

    void OnEnable()
    {
        // Unity calls OnEnable before Start on the first enable, when the points don't exist yet;
        // started guards that case.
        if (!started)
            return;

        toggleOff.gameObject.SetActive(activator.activeInHierarchy);
        if (!canToggleOff)
            toggleOff.gameObject.SetActive(false);
        toggleOn.gameObject.SetActive(!activator.activeInHierarchy);
        if (!canToggleOn)
            toggleOn.gameObject.SetActive(false);
    }

    void Update()
    {
        // Update only ever turns points on; hiding the used point happens in ToggleOn and
        // ToggleOff.
        if (!syncWithActivator)
            return;

        if (activator.activeInHierarchy && canToggleOff)
            toggleOff.gameObject.SetActive(true);
        
        if (!activator.activeInHierarchy && canToggleOn)
            toggleOn.gameObject.SetActive(true);
    }

    void ToggleOn()
    {
        // The used point is hidden first, then the activator is flipped and the opposite point is
        // shown if allowed.
        toggleOn.gameObject.SetActive(false);
        activator.SetActive(true);
        if(canToggleOff)
            toggleOff.gameObject.SetActive(true);
    }

    void ToggleOff()
    {
        toggleOff.gameObject.SetActive(false);
        activator.SetActive(false);
        if(canToggleOn)
            toggleOn.gameObject.SetActive(true);
    }
}
