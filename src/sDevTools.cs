/*
 * Provides a three-page developer window built from immediate-mode widgets redrawn every frame.
 * Each widget prints its caption right-aligned before x and its value after it, and when the mouse
 * is over it changes the cursor and runs a callback on release, or continuously while held for
 * sliders. The pages adjust camera, sky, HUD and save data; items, money, fuel, energy, cold and
 * payloads; and truck upgrades. Update separately reapplies lasting effects every frame: cold
 * immunity and the cheats that keep fuel and energy full.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class sDevTools : MonoBehaviour
{
    DesktopDotExe M;
    MiniRenderer R;
    sHUD hud;
    sDayNightCycle sky;
    sWeatherSystem weather;
    TruckUpgrades upgrades;
    sStraps straps;
    sItemManager inventory;
    public sFreeCam freeCam;
    public MeshRenderer hudDisplay;

    public List<GameObject> payloads;
    int selectedPayload;
    int selectedItem;

    bool coldImmunity;

    /// <summary>
    /// Stepped by whole units and clamped to 0..2, so the equality tests in FrameUpdate always hit
    /// a page.
    /// </summary>
    float page;

    void Start()
    {
        hud = FindObjectOfType<sHUD>();
        sky = FindObjectOfType<sDayNightCycle>();
        weather = sky.gameObject.GetComponent<sWeatherSystem>();
        inventory = FindObjectOfType<sItemManager>();
        upgrades = FindObjectOfType<TruckUpgrades>();
        straps = FindObjectOfType<sStraps>();
    }

    void Update()
    {
        if (coldImmunity)
        {
            hud.temperature = hud.temperatureLimit;
        }

        // The flags are read without clearing, so these effects hold as long as the cheats stay
        // enabled.
        if (sCheatManager.HasCheat(3))
        {
            hud.fuel = hud.fuelCapacity;
        }

        if (sCheatManager.HasCheat(5))
        {
            hud.energy = hud.energyCapacity;
        }
    }

    public void FrameUpdate(DesktopDotExe.WindowView view)
    {
        this.M = view.M;
        this.R = view.R;

        var rect = new Rect(view.position * 8, view.size * 8);

        float x = rect.x + rect.width / 2;

        float y = rect.y + 8;

        Adjustable("page", page.ToString(), 1f, x - 84, y, value =>
        {
            page = Mathf.Clamp(page + value, 0, 2);
        });

        y += 32;

        if (page == 0)
        {
            Toggle("free cam", freeCam.freeCamEnabled, x, y, freeCam.ToggleFreeCam);
            Toggle("movement (M)", freeCam.freeMove, x, y + 16, () => { freeCam.freeMove = !freeCam.freeMove; });

            y += 40;

            // Slider values are expected in 0..1, the range the thumb position and mouse mapping
            // use.
            Slider("time of day", sky.time, x, y, value => sky.time = value);
            Slider("weather", weather.intensity, x, y + 16, value => weather.intensity = value);
            Toggle("random weather", sky.randomWeather, x, y + 32, () => { sky.randomWeather = !sky.randomWeather; });

            y += 56;

            // The callback ignores the passed state and flips the renderer itself.
            Toggle("HUD", hudDisplay.enabled, x, y, (_) => hudDisplay.enabled = !hudDisplay.enabled, "shown", "hidden");

            Button("game progress", "reset", x, y + 48, ResetSaveData);
        }
        else if (page == 1)
        {
            var ids = new List<string>();
            for (int i = 0; i < inventory.itemInfo.Length; i++)
            {
                ids.Add(inventory.itemInfo[i].name);
            }

            // The shown count is how many copies of the selected item id are in the inventory; the
            // buttons add or remove one copy.
            int itemCount = 0;
            for (int i = 0; i < inventory.inventory.Count; i++)
            {
                if (inventory.inventory[i] == selectedItem)
                {
                    itemCount++;
                }
            }

            Options("item", selectedItem, ids.ToArray(), x - 64, y, value =>
            {
                selectedItem = value;
            });

            Adjustable("", itemCount.ToString(), 1f, x - 64, y + 16, GiveSelectedItem);

            y += 40;

            // Each click changes money by 100, never below zero.
            Adjustable("money", ToMoney(hud.money), 100f,
            x, y, (a) => hud.money = Mathf.Max(0, hud.money + a));

            Button("fuel", "refill", x, y + 16, () => hud.fuel = hud.fuelCapacity);
            Button("energy", "refill", x, y + 32, () => hud.energy = hud.energyCapacity);

            Toggle("cold", coldImmunity, x, y + 48, ignored => coldImmunity = !coldImmunity, "immune", "effected");

            y += 80;

            var options = new List<string>();
            for (int i = 0; i < payloads.Count; i++)
            {
                // Payload names are shown without their PAYLOAD prefix.
                options.Add(payloads[i].name.Replace("PAYLOAD ", ""));
            }

            Options("payload", selectedPayload, options.ToArray(), x - 56, y, value =>
            {
                selectedPayload = value;
            });

            Button("", "spawn", x - 56, y + 16, SpawnPayload);

            Button("", "remove", x - 56, y + 32, RemovePayload);
        }
        else if (page == 2)
        {
            Toggle("navigation", upgrades.hasGPS, x, y, ignored => upgrades.hasGPS = !upgrades.hasGPS);
            Toggle("snow tires", upgrades.hasTires, x, y + 10, ignored => upgrades.hasTires = !upgrades.hasTires);
            Toggle("bumper bar", upgrades.hasBumper, x, y + 20, ignored => upgrades.hasBumper = !upgrades.hasBumper);
            Toggle("ice chains", upgrades.hasChains, x, y + 30, ignored => upgrades.hasChains = !upgrades.hasChains);

            // Sends 15 as the argument to an AddTape method on the straps object.
            Button("duct tape", "add", x, y + 50, () => straps.SendMessage("AddTape", 15));

            Toggle("show speed", hud.showSpeed, x, y + 70, ignored => hud.showSpeed = !hud.showSpeed);
        }
    }

    /// <summary>
    /// Clears every PlayerPrefs key, unpauses if needed, then loads the scene at build index 3.
    /// </summary>
    void ResetSaveData()
    {
        PlayerPrefs.DeleteAll();
        if (PauseSystem.paused)
        {
            PauseSystem.pauseSystem.TogglePaused();
        }
        SceneManager.LoadScene(3);
    }

    void SpawnPayload()
    {
        var job = FindObjectOfType<jobBoard>();
        RemovePayload();
        Instantiate(payloads[selectedPayload], job.payloadParent);
        job.SpawnPoofParticles(job.payloadParent);
        // Destroy is deferred to the end of the frame, so children being removed are still found
        // here and tagged too.
        var packages = job.payloadParent.GetComponentsInChildren<Rigidbody>();
        foreach (var package in packages)
        {
            package.gameObject.tag = "Package";
        }
    }

    void RemovePayload()
    {
        var job = FindObjectOfType<jobBoard>();
        job.CancelDelivery();
        // Because Destroy is deferred, childCount stays the same during the loop and each child is
        // visited.
        for (int i = 0; i < job.payloadParent.childCount; i++)
        {
            Destroy(job.payloadParent.GetChild(i).gameObject);
        }
    }

    string ToMoney(float n)
    {
        // Truncates to cents, e.g. 7.5 gives $7.50 and 1.0625 gives $1.06 after the single digit
        // is zero-padded.
        float whole = (int)n;
        string decimals = ((int)(n * 100) % (100)) + "";
        if (decimals.Length < 2)
        {
            decimals = "0" + decimals;
        }
        return "$" + whole + "." + decimals;
    }

    void GiveSelectedItem(float delta)
    {
        // A positive delta adds one copy; otherwise one copy is removed if any exists, so the
        // count never goes below zero.
        if (delta > 0)
        {
            inventory.inventory.Add(selectedItem);
            return;
        }

        if (inventory.inventory.Contains(selectedItem))
        {
            inventory.inventory.Remove(selectedItem);
        }
    }

    void Adjustable(string name, string value, float delta, float x, float y, Action<float> action)
    {
        // Minus at x, value 32 pixels right of it, plus after the value's width and a 4 pixel gap.
        Button(name, "-", x, y, () => action(-delta));
        x += 32;
        R.put(value, x, y);
        x += value.Length * 8 + 4;
        Button("+", x, y, () => action(delta));
    }

    void Button(string name, string label, float x, float y, Action action)
    {
        Options(name, 0, new string[] { label }, x, y, _ => action());
    }

    /// <summary>
    /// With no caption, the name itself becomes the bracketed clickable label.
    /// </summary>
    void Button(string name, float x, float y, Action action)
    {
        Options("", 0, new string[] { name }, x, y, _ => action());
    }

    void Options(string name, int value, string[] options, float x, float y, Action<int> action)
    {
        R.put(name, x - name.Length * 8 - 4, y);
        // The hit box covers the bracketed label with 2 pixels of padding and 12 of height.
        string label = "[" + options[value] + "]";
        R.put(label, x + 4, y);
        if (M.MouseOver((int)x - 2, (int)y - 2, label.Length * 8 + 4, 12))
        {
            M.mouseIcon = 128;
            if (M.mouseButton)
            {
                M.mouseIcon = 160;
            }
            if (M.mouseButtonUp)
            {
                // A click passes the next index, wrapping, e.g. index 2 of 3 gives 0; single-label
                // buttons always pass 0.
                action((value + 1) % options.Length);
            }
        }
    }

    void Toggle(string name, bool state, float x, float y, Action action)
    {
        Toggle(name, state, x, y, _ => action());
    }

    void Toggle(string name, bool state, float x, float y, Action<bool> action)
    {
        Toggle(name, state, x, y, action, "on", "off");
    }

    void Toggle(string name, bool state, float x, float y, Action<bool> action, string on, string off)
    {
        R.put(name, x - (name.Length) * 8 - 4, y);
        string label = "[" + (state ? on : off) + "]";
        R.put(label, x + 4, y);
        if (M.MouseOver((int)x - 2, (int)y - 2, label.Length * 8 + 4, 12))
        {
            M.mouseIcon = 128;
            if (M.mouseButton)
            {
                M.mouseIcon = 160;
            }
            if (M.mouseButtonUp)
            {
                // The callback receives the inverted state and decides what to store.
                action(!state);
            }
        }
    }

    void Slider(string name, float value, float x, float y, Action<float> action)
    {
        R.put(name, x - (name.Length) * 8 - 4, y);

        int sliderLength = 10;

        for (int i = 0; i < sliderLength; i++)
        {
            R.spr(32, 0, x + 4 + i * 8, y, 8, 8);
        }

        // The thumb sits at x plus value times 80, while the track starts at x plus 4.
        float sliderThumbPosition = x + (value * sliderLength * 8);

        R.spr(0f, 24f, sliderThumbPosition, y, 8, 8);

        if (M.MouseOver((int)x - 4, (int)y - 2, sliderLength * 8 + 4, 16))
        {
            M.mouseIcon = 128;
            if (M.mouseButton)
            {
                M.mouseIcon = 160;

                // While the button is held, mouse x is mapped from x+4..x+84 to 0..1 and clamped,
                // e.g. x+44 gives 0.5.
                value = Mathf.InverseLerp(x + 4, x + 4 + sliderLength * 8, M.mouse.x);

                action(value);
            }
        }
    }
}
