/*
 * Runs a race mini-game drawn on an in-game screen. Draw renders one of four menu phases (player
 * setup, race selection, race settings, results) or an in-race overlay, and buttons call back into
 * private methods by name. StartRace spawns players through PlayerManager and hands them to
 * RaceManager. Update polls RaceManager each frame; once it reports a finished race, EndRace
 * copies finish times and ranks into the per-seat Player records, updates best times and scores,
 * and moves to the results phase. Every phase reads the four Player seats built in Setup.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class RaceDotExe : ScreenProgram
{
    private PlayerManager playerManager;

    /// <summary>
    /// Per-seat record kept across races. A seat is human while a device is bound, and isCOM marks
    /// a computer racer. bestFinishTimes has one slot per race, starting at infinity so any first
    /// finish beats it.
    /// </summary>
    public class Player
    {
        public int index;
        public InputDevice device;
        public bool isCOM;
        public float lastFinishTime;
        public float[] bestFinishTimes;
        public float lastRank;
        public float score;

        public bool isHuman { get => device != null; }

        public Player(RaceDotExe E, int index)
        {
            this.index = index;
            device = null;

            bestFinishTimes = new float[E.races.Count];
            for(int i = 0; i < bestFinishTimes.Length; i++)
            {
                bestFinishTimes[i] = Mathf.Infinity;
            }
        }
    }

    public RaceManager raceManager;
    [Space]
    [SerializeField] private GameObject ambientCam;

    [Header("Races")]
    [SerializeField] private List<Race> races;
    
    int phase = 0;
    /*
     * 0 = player setup
     * 1 = race selection
     * 2 = race settings
     * 3 = after show
     */
    bool raceStarted;

    private Player[] players;
    private sDayNightCycle dayNightCycle;

    /// <summary>
    /// Toggles the pause state and starts StayPaused, which keeps re-pausing the game while the
    /// menus are shown.
    /// </summary>
    public void Start()
    {
        screenSystem.Resume(1);
        PauseSystem.pauseSystem.TogglePaused();

        playerManager = GetComponent<PlayerManager>();
        StartCoroutine(StayPaused());

        dayNightCycle = FindAnyObjectByType<sDayNightCycle>();
    }

    public override void Setup()
    {
        players = new Player[4];
        for (int i = 0; i < players.Length; i++)
        {
            players[i] = new Player(this, i);
        }
    }
    public override void Resume()
    {
        
    }
    private void Update()
    {
        // Finish is polled each frame rather than signalled; the ambient camera is active only
        // while no race is running.
        if (raceManager.raceFinished)
        {
            EndRace();
        }

        ambientCam.SetActive(raceStarted == false);
    }

    public override void Draw()
    {
        mouseIcon = 112;

        if (raceStarted)
        {
            RaceInProgress();
            return;
        }

        switch (phase)
        {
            case 0:
                PlayerSettings();
                break;
            case 1:
                RaceSelect();
                break;
            case 2:
                RaceSettings();
                break;
            case 3:
                RaceResults();
                break;
        }
        // Back input steps one phase backwards: selection to setup, settings to selection, results
        // to settings; phase 0 has no back step here.
        if (backButtonDown)
        {
            if (phase == 1)
            {
                GoToPlayerSetup();
            }
            else if (phase == 2)
            {
                GoToRaceSelection();
            }
            else if (phase == 3)
            {
                GoToRaceSetup();
            }
        }
    }
    public void StartRace()
    {
        // StayPaused is stopped first, otherwise it would pause the game again shortly after this
        // toggle.
        StopAllCoroutines();
        PauseSystem.pauseSystem.TogglePaused();
        raceStarted = true;

        // Only the count of device-less COM seats is passed on, so PlayerManager appends the
        // autopilots after all human players rather than at each COM seat's own position.
        int autoPilotCounter = 0;
        foreach (Player p in players)
        {
            if (p.isCOM && !p.isHuman)
            {
                autoPilotCounter++;
            }
        }
        GameObject[] playerObjects = playerManager.StartPlayers(autoPilotCounter);

        raceManager.StartRace(selectedRace, playerObjects);
        raceManager.hasCatchUp = hasCatchUp;

    }
    public void EndRace()
    {
        screenSystem.Resume(1);
        StartCoroutine(StayPaused());

        // index picks this race's slot in each seat's bestFinishTimes.
        int index = races.IndexOf(selectedRace);
        foreach (Player p in players)
        {
            if (p.isCOM || p.isHuman)
            {
                // Racer data is looked up in raceManager.players by the seat index.
                RaceManager.Player racer = raceManager.players[p.index];
                p.lastFinishTime = racer.finishTime;
                p.lastRank = racer.placment;
                if (p.lastFinishTime < p.bestFinishTimes[index])
                {
                    p.bestFinishTimes[index] = p.lastFinishTime;
                }

                // A bestTime of 0 means unset, the PlayerPrefs default, so the first finish
                // replaces it; after that the lower time is kept. With bestTime 0 a finish of 95.2
                // stores 95.2, and a later 97.0 keeps 95.2.
                if (selectedRace.bestTime > 0)
                {
                    selectedRace.bestTime = Mathf.Min(selectedRace.bestTime, p.bestFinishTimes[index]);
                }
                else
                {
                    selectedRace.bestTime = p.bestFinishTimes[index];
                }

                // Placement is used as an index: placement 0 earns 20 points, 1 earns 15, 2 earns
                // 10 and 3 earns 5.
                float[] scoreRewards = new float[] { 20, 15, 10, 5 };
                p.score += (scoreRewards[(int)p.lastRank]);
                
            }
        }

        phase = 3;
        raceStarted = false;

        raceManager.ResetRace();
        // Unscaled, matching the unscaled clock that RaceResults compares against to reveal its
        // rows.
        timeAtEndOfRace = Time.unscaledTime;
    }
    Race selectedRace;
    float timeAtEndOfRace;
    /// <summary>
    /// nLaps counts extra laps; the lap total shown and sent to RaceManager is nLaps + 1.
    /// </summary>
    int nLaps = 0;
    /// <summary>
    /// timeOfDay indexes three presets; weatherIntensity indexes four, and the last of them means
    /// variable weather.
    /// </summary>
    int timeOfDay;
    int weatherIntensity;
    bool hasCatchUp;
    private void GoToRaceSelection()
    {
        phase = 1;
    }
    private void GoToPlayerSetup()
    {
        phase = 0;
    }
    private void GotoMainMenu()
    {
        PauseSystem.pauseSystem.GotoMainMenu();
    }

    private void GoToRaceSetup()
    {
        phase = 2;
    }
    private void RaceInProgress()
    {
        DrawMap(16, 20, 256, selectedRace, selectedRace.name);
        DrawWeather(256, 64);

        Button("quit", 28, R.height - 32, 48, 16, "CancelRace");
        Button("reset", R.width / 2 - 24, R.height - 32, 48, 16, "ResetRace");
    }
    private void CancelRace()
    {
        // Unlike EndRace, cancelling records no results; it goes back to settings and restarts
        // StayPaused.
        StartCoroutine(StayPaused());
        phase = 2;
        raceStarted = false;

        raceManager.ResetRace();
    }
    private void ResetRace()
    {
        // Restarts the same race with the same settings; StartRace destroys and rebuilds every
        // player object.
        raceManager.ResetRace();
        StartRace();
    }
    private void RaceResults()
    {
        R.put("Race Results", R.width / 2 - 48, 32);
        R.put(selectedRace.name, R.width / 2 - selectedRace.name.Length * 4, 42);

        // When there are extra laps the lap count is shown; only single-lap results show the best
        // time.
        if (nLaps > 0)
        {
            R.put((nLaps + 1) + " laps", R.width / 2 - 24, 52);
        }
        if (nLaps == 0)
        {
            R.put("best time: " + raceManager.GetTime(selectedRace.bestTime), R.width / 2 - 76, 66);
        }

        int index = races.IndexOf(selectedRace);

        // Insertion by lastRank keeps the rows ordered best placement first.
        List<Player> participants = new List<Player>();

        foreach (Player p in players)
        {
            if (p.isCOM || p.isHuman)
            {
                AddSorted(participants, p);
            }

        }

        Vector2 point = new Vector2(R.width / 2 - 32, R.height / 2);
        // Rows are 16 units apart and centred on the screen's middle: four rows start 32 above it.
        int startY = (int)(point.y - participants.Count * 8);
        for (int i = 0; i < participants.Count; i++)
        {
            // Rows appear one at a time: row i waits i / 2 + 0.5 seconds after the race ends, e.g.
            // the third row (i = 2) shows after 1.5 s.
            if (Time.unscaledTime - timeAtEndOfRace < i / 2f + 0.5f) continue;

            Player p = participants[i];
            string playerName = (p.isHuman ? ("p" + (p.index + 1).ToString()) : "com") + " -";

            R.put(playerName, point.x - playerName.Length * 8, startY + i * 16);
            R.put(" " + raceManager.GetTime(p.lastFinishTime), point.x, startY + i * 16);

            // Tags blink, showing during the first half of each real-time second. A time equal to
            // the race's best is a new record. Otherwise, matching the personal best counts as a
            // new pb, shown only when more than one racer took part.
            if (p.isHuman && Time.unscaledTime % 1 < 0.5f)
            {
                if (p.lastFinishTime == selectedRace.bestTime)
                {
                    R.put("new record!", point.x + 72, startY + i * 16);
                }
                else if (p.lastFinishTime == p.bestFinishTimes[index] && participants.Count > 1)
                {
                    R.put("new pb!", point.x + 72, startY + i * 16);
                }
            }

        }
        Button("retry", R.width / 2 - 24, R.height - 32, 48, 16, "StartRace");
        Button("back", 28, R.height - 32, 48, 16, "GoToRaceSelection");
    }
    /// <summary>
    /// Inserts p before the first entry with a higher rank; equal ranks keep arrival order. Ranks
    /// [0, 2] plus a rank 1 give [0, 1, 2].
    /// </summary>
    private void AddSorted(List<Player> participants, Player p)
    {
        int index = -1;
        for (int i = 0; i < participants.Count; i++)
        {
            if (p.lastRank < participants[i].lastRank)
            {
                index = i;
                break;
            }
        }
        if (index >= 0)
        {
            participants.Insert(index, p);
            return;
        }
        participants.Add(p);
    }
    private void RaceSelect()
    {
        // The menu input is rebound to the first seat's device on every draw.
        playerManager.menuInput.SwitchCurrentControlScheme(players[0].device);

        Button("back", 28, R.height - 32, 48, 16, "GoToPlayerSetup");

        Vector3 point = new Vector2(1, 4);

        put("Select a race", 2, 1.5f);

        for (int i = 0; i < races.Count; i++)
        {
            Race race = races[i];

            float h = 3;
            float y = point.y + i * (h + 1);
            float x = point.x;

            // The selected race's box is shifted one cell right.
            if (selectedRace == race) x++;

            drawBox(x, y, 10, h, false, "Race " + (i + 1));

            put(Round(race.distance) + "km", x + 1, y + 1);
            // The shown weight scales summed payload mass by 350 / 1.5: a mass of 3 shows 700kg.
            put((int)(race.mass / 1.5f * 350) + "kg", x + 1, y + 2);

            if (MouseOver((int)x, (int)y, 10, (int)h + 1))
            {
                mouseIcon = 128;

                R.lset(1);

                if (selectedRace == null)
                    put(race.name, 13, 3);

                R.lset(0);

                if (mouseButton)
                {
                    mouseIcon = 160;
                }
                // Clicking the selected race again clears the selection; choosing another resets
                // the map scroll offset.
                if (mouseButtonDown)
                {
                    if (selectedRace == races[i])
                    {
                        selectedRace = null; //This is poorly implemented either way
                    }
                    else
                    {
                        selectedRace = races[i];
                        offset = 0;
                    }
                }
            }
        }

        // With nothing selected only an empty box is drawn, and the next button is not offered.
        if (selectedRace == null)
        {
            drawBox(12, 3, 26, 25);
            return;
        }
        DrawMap(104, 32, 200, selectedRace, selectedRace.name);

        drawBox(13, 6, 10, 2, false, "best time");
        put("         ", 14, 7);
        // A bestTime of 0 is shown as never set.
        string time = selectedRace.bestTime == 0 ? "not set" : " " + raceManager.GetTime(selectedRace.bestTime);
        put(time, 14, 7);

        Button("next", R.width / 2 - 20, R.height - 32, 40, 16, "GoToRaceSetup");
    }

    void RaceSettings()
    {
        R.put("Race Settings", R.width / 2 - 52, 32);

        Vector2 pos = new Vector2(R.width / 2, 64);

        // Presets are written to the day/night cycle on every draw, not only when changed.
        float[] timePoints = new float[] { 0.26f, 0.6f, 0};
        dayNightCycle.time = timePoints[timeOfDay];
        string[] timeNames = new string[] { "morning", "day", "night" };
        // A click cycles the value and wraps: after night comes morning.
        if (Setting("time of day", timeNames[timeOfDay], pos.x, pos.y))
        {
            timeOfDay = (timeOfDay + 1) % timeNames.Length;
        }

        float[] weatherPoints = new float[] { 0.1f, 0.33f, 1.0f };
        // Indices 0 to 2 fix the weather intensity; index 3, variable, hands weather to the
        // cycle's random weather.
        if (weatherIntensity < weatherPoints.Length)
        {
            dayNightCycle.randomWeather = false;
            sWeatherSystem.instance.intensity = weatherPoints[weatherIntensity];
        }
        else dayNightCycle.randomWeather = true;

        string[] weatherNames = new string[] { "clear", "moderate", "instense", "variable" };
        if (Setting("weather", weatherNames[weatherIntensity], pos.x, pos.y + 16))
        {
            weatherIntensity = (weatherIntensity + 1) % weatherNames.Length;
        }

        if (Setting("race balancing", hasCatchUp ? "on" : "off", pos.x, pos.y + 16 * 2.5f))
        {
            hasCatchUp = !hasCatchUp;
        }

        // Laps are offered only when the route ends at its first checkpoint. nLaps cycles 0 to 4,
        // which is 1 to 5 laps, and is forced to 0 on point-to-point routes.
        if (selectedRace.checkpoints[0] == selectedRace.checkpoints[selectedRace.checkpoints.Length - 1] )
        {
            if (Setting("laps", (nLaps + 1).ToString(), pos.x, pos.y + 16 * 3.5f))
            {
                nLaps = (nLaps + 1) % 5;
            }
        }
        else
        {
            nLaps = 0;
        }
        raceManager.totalLaps = nLaps + 1;
        Button("back", 28, R.height - 32, 48, 16, "GoToRaceSelection");
        Button("start", R.width / 2 - 24, R.height - 32, 48, 16, "StartRace");
    }
    /// <summary>
    /// Draws the label right-aligned to x and the bracketed value after it. Returns true only on
    /// the frame the button goes down over the value, so callers change it once per click. The hit
    /// box is at least 8 characters wide; hovering nudges the value 4 right and holding puts it
    /// back.
    /// </summary>
    bool Setting(string label, string value, float x, float y)
    {
        float valueX = x;
        value = "[ " + value + " ]";

        if (MouseOver(x + 8, y, Mathf.Max(value.Length, 8) * 8, 8))
        {
            mouseIcon = 128;
            valueX += 4;
            if (mouseButton)
            {
                mouseIcon = 160;
                valueX -= 4;
            }
            if (mouseButtonDown)
            {
                return true;
            }
        }
        R.put(label, x - label.Length * 8, y);
        R.put(value, valueX + 8, y);

        return false;
    }
    float offset;
    float mouseStart;
    public void DrawMap(float x, float y, float w, Race race, string name)
    {
        drawBox(x / 8 - 1, y / 8 - 1, w / 8 + 1, 25, false, name);
        Vector2 p = WorldToMapPoint(race.transform.position);
        // Clamps the scroll so the w-wide window stays inside the 256-wide map image, then writes
        // the clamped value back to offset so dragging past an edge does not build up. With p.x =
        // 20, offset 0 and w = 200, 20 - 100 = -80 clamps to sx = 0, and offset becomes 0 + 100 -
        // 20 = 80.
        int sx = (int)Mathf.Clamp(p.x + offset - (w / 2), 0, 256 - w);
        offset = sx + (w / 2) - p.x;

        if (MouseOver((int)(x / 8 - 1), (int)(y / 8 - 1), (int)(w / 8 + 1), 26))
        {
            mouseIcon = 144;

            // On press the cursor position plus the current offset is remembered, so while the
            // button is held the offset moves opposite to the cursor.
            if (mouseButtonDown)
            {
                mouseStart = mouse.x + offset;
            }
            else if (mouseButton)
            {
                mouseIcon = 160;
                offset = mouseStart - mouse.x;
            }
        }

        R.spr(sx, 64, x, y, w, 256 - 68); //Map img

        // Only the middle checkpoints get this icon; the start icon uses the race object's own
        // position and the last checkpoint has its own icon.
        for (int i = 1; i < race.checkpoints.Length - 1; i++)
        {
            MapIcon(new Vector2(112, 48), WorldToMapPoint(race.checkpoints[i].transform.position), sx, x, y + 8, w, -1);
        }

        // t sweeps from 0 to just past 1 every distance * 2 + 1 seconds. Because PointOnPath caps
        // t, the marker rests at the end before looping: for 2 km the cycle is 5 s and t reaches 1
        // at 4 s.
        float t = (Time.unscaledTime % (race.distance * 2 + 1)) / (race.distance * 2);
        MapIcon(new Vector2(32, 32), WorldToMapPoint(race.PointOnPath(t)), sx, x, y + 8, w, -0.5f);
        MapIcon(new Vector2(0, 48), p, sx, x, y, w, 2);
        MapIcon(new Vector2(16, 48), WorldToMapPoint(race.checkpoints[race.checkpoints.Length - 1].transform.position), sx, x, y, w, -2);
    }
    void MapIcon(Vector2 icon, Vector2 pos, float sx, float x, float y, float w, float bobHeight = 0)
    {
        // Icons outside the visible window are pinned 8 units inside its edge, with an arrow drawn
        // on that side; the sine adds a bob scaled by bobHeight.
        Vector2 r = pos + new Vector2(x - sx, y);
        float unclampedX = r.x;
        r.x = Mathf.Clamp(r.x, x + 8, x + w - 8);

        if (unclampedX < r.x)
        {
            R.spr(32, 48, x - 7, (int)r.y - 12, 7, 10, true);
        }
        if(unclampedX > r.x)
        {
            R.spr(32, 48, x + w, (int)r.y - 12, 7, 10);
        }

        R.spr(icon.x, icon.y, (int)(r.x - 7), (int)(r.y) - 14 + Mathf.Sin(Time.unscaledTime * 4) * bobHeight, 14, 14);
    }
    void PlayerSettings()
    {
        // Seat devices are rebuilt on every draw from PlayerManager's join order: all seats are
        // cleared, then seat i gets device i. A COM seat taken by a newly joined human passes its
        // COM flag to the next seat, so the computer racer is kept.
        int seat = 0;
        foreach (Player p in players)
        {
            p.device = null;
        }
        for (int i = 0; i < playerManager.devices.Count; i++)
        {
            players[i].device = playerManager.devices[i];
            if (i < players.Length - 1 && players[i].isCOM)
            {
                players[i + 1].isCOM = true;
            }
            players[i].isCOM = false;
        }
        if (players[0].isHuman) //if there is no Player 1, then we cannot read inputs properly.
        {
            playerManager.menuInput.SwitchCurrentControlScheme(players[0].device);
        }

        ShuffleCOM();
        foreach (Player player in players)
        {
            float w = 32;

            // Four 32-wide slots centred on the screen, with x at each slot's centre.
            float x = R.width / 2 - (w * players.Length) / 2f + seat * w + w / 2;
            float y = R.height / 2;
            PlayerSlot(x, y, player);
            seat++;
        }

        string message = "Press button to join";
        R.put(message, R.width / 2 - message.Length * 4, R.height / 2 - 48);

        if (players[0].isHuman)
        {
            Button("next", R.width / 2 - 20, R.height - 32, 40, 16, "GoToRaceSelection");
        }

        Button("quit", 28, R.height - 32, 48, 16, "GotoMainMenu");
    }
    public void PlayerSlot(float x, float y, Player player)
    {
        Vector2 icon = new Vector2(96, 48);
        string name = " ";
        if (MouseOver(x - 10, y - 10, 20, 20))
        {
            y -= 4;
            mouseIcon = 128;

            string label = player.isHuman ? "remove" : !player.isCOM ? "add com" : "remove";
            R.lset(1);
            R.put(label, R.width / 2 - 32 * players.Length / 2, R.height / 2 + 48);

            if (mouseButton)
            {
                mouseIcon = 160;
            }
            // On release, a human seat's device is removed from PlayerManager and can join again
            // on its next button press; any other seat toggles COM.
            if (mouseButtonUp)
            {
                if (player.isHuman)
                {
                    playerManager.devices.Remove(player.device);
                    player.isCOM = false;
                }
                else
                {
                    player.isCOM = !player.isCOM;
                }
            }
        }
        R.lset(0);

        if (player.isHuman)
        {
            icon = new Vector2(0, 32);
            name = "p" + (player.index + 1);
        }
        else if (player.isCOM)
        {
            icon = new Vector2(80, 48);
            name = "COM";
        }
        R.spr(icon.x, icon.y, x - 8, y - 8, 16, 16);
        R.put(name, x - name.Length * 4, y + 10);
    }
    /// <summary>
    /// One forward sweep moves COM flags left into empty seats: [human, empty, COM, empty] becomes
    /// [human, COM, empty, empty]. A gap can need several sweeps, and since this runs on every draw
    /// the COM seats end up packed after the humans.
    /// </summary>
    void ShuffleCOM()
    {
        for (int i = 0; i < players.Length - 1; i++)
        {
            if (!players[i].isCOM && !players[i].isHuman)
            {
                players[i].isCOM = players[i + 1].isCOM;
                players[i + 1].isCOM = false;
            }
        }
    }
    /// <summary>
    /// Converts the day fraction to a 12-hour clock. t = 0.6 gives hour 14.4, shown as 02:24 PM.
    /// Hours 0 and 12 print as 12, and t below 0.5 is AM.
    /// </summary>
    string GetTime()
    {
        float t = dayNightCycle.time;
        float hour = t * 24;
        float minute = (hour - (int)hour) * 60;
        string h = (((int)hour) % 12).ToString();
        if (h.Length < 2)
        {
            h = "0" + h;
        }
        if (h == "00")
        {
            h = "12";
        }
        string m = ((int)minute).ToString();

        if (m.Length < 2)
        {
            m = "0" + m;
        }
        return h + ":" + m + "\n" + (t < 0.5f ? "AM" : "PM   ");
    }
    private void DrawWeather(float x, float y)
    {
        drawBox(x / 8, y / 8 + 1, 6, 9);
        R.spr(208, 0, x + 8, y + 16, 40, 64);
        float intensity = Mathf.Min(sWeatherSystem.instance.intensity, 0.999f);
        // Intensity is capped below 1 so it picks one of four 32-wide weather sprites: 0.33 gives
        // step 1, sprite x = 64.
        int spriteX = 32 + (int)(intensity * 4) * 32;
        R.spr(spriteX, 0, 12 + x, 15 + y, 32, 32);

        string temp = Mathf.Abs(Mathf.Round(dayNightCycle.Temperature())).ToString();
        if (temp.Length < 2)
        {
            temp = "0" + temp;
        }
        R.put("-" + temp, 18 + x, 48 + y);
        R.spr(48, 32, 42 + x, 48 + y); //degrees icon

        R.put(GetTime(), 8 + x, 60 + y);
    }
    /// <summary>
    /// Pixel-space test with strict edges; calls with all-int arguments pick the overload below,
    /// which takes 8-pixel cells.
    /// </summary>
    bool MouseOver(float x, float y, float w, float h)
    {
        bool lr = mouse.x > x && mouse.x < x + w;
        bool ud = mouse.y > y && mouse.y < y + h;
        return lr && ud;
    }
    bool MouseOver(int x, int y, int w, int h)
    {
        bool lr = mouse.x > x * 8 && mouse.x < (x + w) * 8;
        bool ud = mouse.y > y * 8 && mouse.y < (y + h) * 8;
        return lr && ud;
    }

    private float Round(float n)
    {
        return Mathf.Round(n * 100) / 100;
    }
    Vector2 WorldToMapPoint(Vector3 point)
    {
        // Maps world x and z from -500 to 500 onto 0 to 256 map pixels, with x mirrored: world
        // (500, y, -500) maps to (0, 0).
        return new Vector2(500 - point.x, point.z + 500) / 1000 * 256;
    }
    private void Button(string title, float x, float y, float w, float h, string callBack)
    {
        // Hovering lifts the button 4 units and pressing sets it back. The callback fires on
        // release through Invoke by name, so callBack must match a method name on this class.
        if (MouseOver(x, y, w, h))
        {
            y -= 4;
            mouseIcon = 128;
            if (mouseButton)
            {
                mouseIcon = 160;
                y += 4;
            }
            if (mouseButtonUp)
            {
                Invoke(callBack, 0);
            }
        }
        drawBox((x - 4) / 8, (y - 4) / 8, w / 8, h / 8);
        R.put(title, x + w / 2 - title.Length * 4, y + h / 2 - 4);
    }

    /// <summary>
    /// Runs until stopped. Whenever the game is unpaused, it resumes screen program 1 if the
    /// program index was 0 both before and now. Then it waits 0.11 s of real time and pauses again
    /// if still unpaused.
    /// </summary>
    private IEnumerator StayPaused()
    {
        float index = screenSystem.programIndex;

        while (true)
        {
            yield return new WaitUntil(() => !PauseSystem.paused);
            if(index == 0 && screenSystem.programIndex == 0)
            {
                screenSystem.Resume(1);
            }
            yield return new WaitForSecondsRealtime(0.11f);
            if (!PauseSystem.paused)
            {
                PauseSystem.pauseSystem.TogglePaused();
            }
            index = screenSystem.programIndex;
        }

    }
}
