/*
 * Shows or hides HUD objects each frame depending on whether a value read from the scene's sHUD
 * lies above or below a threshold. Start caches the sHUD, then Update runs every watcher and
 * activates each view from its comparison.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

public class HUDValueWatcher : MonoBehaviour
{
    private sHUD hud;

    [Serializable]
    public class ValuePair
    {
        public GameObject view;
        public string name;
        public float threshold;
        public operation operation;
    }

    public enum operation { greaterThan, lesserThan }

    public List<ValuePair> watchers = new List<ValuePair>();

    private void Start()
    {
        hud = FindObjectOfType<sHUD>();
    }

    private void Update()
    {
        foreach (var watcher in watchers)
        {
            UpdateValuePair(watcher);
        }
    }

    private void UpdateValuePair(ValuePair pair)
    {
        float value = getValue(pair.name);

        // Comparisons are strict, so with greaterThan and a threshold of 10, a value of exactly 10
        // hides the view.
        if (pair.operation == operation.greaterThan) pair.view.SetActive(value > pair.threshold);
        else if (pair.operation == operation.lesserThan) pair.view.SetActive(value < pair.threshold);
    }

    /// <summary>
    /// Names other than these four return 0, which is then compared against the threshold.
    /// </summary>
    private float getValue(string name)
    {
        if (name == "money") return hud.money;
        else if (name == "energy") return hud.energy;
        else if (name == "temperature") return hud.temperature;
        else if (name == "fuel") return hud.fuel;

        return 0;
    }
}
