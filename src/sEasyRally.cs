/*
 * Runs an in-game overlay menu for a rally mode. If the static toggle is off, Awake disables the
 * object. Otherwise Start gathers scene objects over two frames, trims the desktop and goals, and
 * decides whether the menu opens at once. Each Update tracks distance driven and a speed-based
 * flow state; while menuOpen is set, it draws the menu through sHUD.DebugDraw callbacks. Those
 * callbacks layer MenuDraw, DrawOption and RedrawClockAndRadio. Menu choices run StartGame or
 * Watch, which reposition the car, stop replays with CancelReplay and rebuild the vehicle through
 * sUpgradeSync.SetupTruck. The static flags are shared with other classes; the launcher opens the
 * menu by setting menuOpen.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class sEasyRally : MonoBehaviour
{
    sUpgradeSync upgradeManger;
    sEasyReplay easyReplay;
    sRealDamage damage;

    public sEasyRallyToggle easyRallyToggle;
    public sSkipTutorial skipTutorial;

    /// <summary>
    /// Setup runs before sEasyRallyToggle.active is read. Deactivating the object when the flag is
    /// false stops Start and Update from ever running.
    /// </summary>
    private void Awake()
    {
        if (easyRallyToggle)
        {
            easyRallyToggle.Setup();
        }
        if (!sEasyRallyToggle.active)
        {
            gameObject.SetActive(false);
            return;
        }

        if (skipTutorial)
        {
            skipTutorial.DisableStuff();
        }
    }

    /// <summary>
    /// One-shot flag: Start reads it, forces startOpen to false and clears it, so it affects only
    /// the next start.
    /// </summary>
    public static bool dontStartOpen = false;
    public static bool rallyModeActive = true;
    public static bool menuOpen = false;
    public bool startOpen;

    DesktopDotExe desktop;
    MiniRenderer R;

    sHUD hud;

    DesktopDotExe.Widget w;

    /// <summary>
    /// Overwritten every Update from sUpgradeSync.car, so it always follows whichever vehicle
    /// variant is active.
    /// </summary>
    public sRallyDriving currentCar;
    public sEasyRacing currentRace;

    // Start is called before the first frame update
    IEnumerator Start()
    {
        upgradeManger = FindFirstObjectByType<sUpgradeSync>();
        desktop = FindFirstObjectByType<DesktopDotExe>();
        hud = FindAnyObjectByType<sHUD>();
        results = FindFirstObjectByType<DeliveryResults>();
        easyReplay = FindFirstObjectByType<sEasyReplay>();
        damage = FindFirstObjectByType<sRealDamage>();
        freeCam = FindFirstObjectByType<sFreeCam>();
        // Read with no null check, so an sFreeCam with a hudDisplay must exist in the scene.
        hudDisplay = freeCam.hudDisplay.GetComponent<MeshRenderer>();
        cam = FindFirstObjectByType<sCameraController>();
        jobs = FindFirstObjectByType<jobBoard>();

        SetupOptions();


        // Persisted under "EasyRally_distance" and written back from Update after every 500 units
        // driven.
        distanceTraveled = sSaveSystem.GetFloat("EasyRally_distance", 0f);

        // Yielding moves the desktop edits to the next frame, after the first frame's Start calls
        // have all run.
        yield return null;


        R = desktop.R;

        // Drops the first widget and hides file index 4, so the desktop must already hold at least
        // one widget and five files.
        desktop.widgets.RemoveAt(0);
        desktop.files[4].visible = false;
        desktop.files[4].position = new Vector2(3, 0);

        FindAnyObjectByType<sGoals>().gameObject.SetActive(false);
        hud.skipGoalNotifs = true;

        yield return null;

        if (dontStartOpen)
        {
            startOpen = false;
            dontStartOpen = false;
        }

        // When the menu opens at once, gameJustStarted stays true. The first StartGame then goes
        // to the race start, and ResumeGame cannot close the menu before that.
        if (startOpen)
        {
            menuOpen = true;

        } else
        {
            gameJustStarted = false;
        }
    }

    /// <summary>
    /// Creates an 8x8 widget at (22, 4) that calls DrawWidget on this object by name, and registers
    /// it with the desktop.
    /// </summary>
    public DesktopDotExe.Widget NewWidget()
    {
        DesktopDotExe.Widget widget = new DesktopDotExe.Widget();


        widget.position = V(22, 4);
        widget.size = V(8, 8);
        widget.listener = gameObject;
        widget.callback = "DrawWidget";

        desktop.widgets.Add(widget);

        return widget;
    }

    int t;

    public bool showRacePreview;

    /// <summary>
    /// Map preview transform: each replay point (x, z + y * yContribution) has center subtracted,
    /// then is divided component-wise by scale.
    /// </summary>
    public Vector2 center, scale;
    public float spd;
    public float speed = 50;
    public float yContribution = 1;

    /// <summary>
    /// Cleared by the first StartGame, or in Start when the menu does not open; while true it
    /// blocks closing the menu.
    /// </summary>
    bool gameJustStarted = true;

    public float distanceTraveled;
    float inactiveTime;
    float saveTimer;

    /// <summary>
    /// Adds distance only while speed exceeds 11.11; reaching 1000 turns flowMode on.
    /// </summary>
    float flowTimer;
    bool showDistance;

    bool flowMode;
    
    // Update is called once per frame
    void Update()
    {
        t++;

        hud.hasGoalNotifications = false;

        currentCar = upgradeManger.car;

        if (currentCar)
        {
            currentCar.drawEngineInfo = !results.showResults;
        }

        // Distance and flow only accumulate while the menu is closed; distance per frame is speed
        // times frame time.
        if (currentCar && !menuOpen)
        {
            float magnitude = currentCar.rb.linearVelocity.magnitude;
            distanceTraveled += magnitude * Time.deltaTime;


            // Counts distance since the last save. For example, at 25 units/s a save happens every
            // 20 seconds.
            saveTimer += magnitude * Time.deltaTime;
            if (saveTimer > 500)
            {
                saveTimer = 0;
                sSaveSystem.SetFloat("EasyRally_distance", distanceTraveled);
            }


            // Example: at 20 units/s flowTimer hits 1000 after 50 seconds. Dropping below 0.1, or
            // replays setting IgnoreRaces, resets it.
            if (magnitude > 11.11)
            { 
                flowTimer += magnitude * Time.deltaTime; 
            }
            if (flowTimer >= 1000)
            {
                flowTimer = 1000;
                flowMode = true;
            }

            if (currentCar.rb.linearVelocity.magnitude < 0.1)
            {
                flowMode = false;
                flowTimer = 0;
            }

            if (sEasyRacing.IgnoreRaces)
            {
                flowMode = false;
                flowTimer = 0;
            }

            if (flowMode)
            {
                sHUD.DebugDraw(FlowMode, 0, 0);
            }

            // Money is hidden exactly while flow mode is shown.
            hud.hideMoney = flowMode;
        }

        // Cheat 8 toggles the menu; cheat 9 sets a 456x256 resolution.
        if (sCheatManager.HasCheat(8, true)) menuOpen = !menuOpen;
        if (sCheatManager.HasCheat(9, true)) Screen.SetResolution(456, 256, Screen.fullScreen);

        sInputManager.players[0].menuInput = menuOpen;

        // btn is used for held checks and btnp for one-shot actions in the menu code.
        btn = sInputManager.players[0].btn;
        pbtn = sInputManager.players[0].pbtn;
        btnp = sInputManager.players[0].btnp;

        // A playing replay deals no damage.
        if (easyReplay && damage)
        {
            damage.doDamage = !easyReplay.playing;
        }

        // The input snapshot and damage toggle above still update when rally mode is off.
        if (!rallyModeActive)
        {
            return;
        }

        // During a started race, pause opens the menu and returns before the open-menu block runs
        // this frame.
        if (sInputManager.players[0].pausePressed)
        {
            if (currentRace)
            {
                if (currentRace.raceActuallyStarted)
                {
                    PauseGame();
                    return;
                }
            }
        }

        // Keeps the last grounded pose while driving; ResumeDriving restores it.
        if (!menuOpen)
        {
            if (currentCar)
            {
                lastCarPosition = currentCar.car.lastPositionOnGround;
                lastCarRotation = currentCar.car.lastOrientationOnGround;
            }
            return;
        }

        flowMode = false;

        if (PauseSystem.paused) PauseSystem.pauseSystem.TogglePaused();
        // canUnpause is false for 0.02 s after PauseGame, which blocks an immediate close.
        if (canUnpause)
        {
            if (btnp.start || btnp.b)
            {
                if (!hideMenu && !gameJustStarted)
                {
                    ResumeGame();
                    return;
                }
            }
        }
        // A started race runs at a tenth of normal speed behind the menu.
        if (currentRace) if (currentRace.raceActuallyStarted) Time.timeScale = 0.1f;

        // Before a race starts, the replay plays behind the menu.
        if (currentRace) if (!currentRace.raceStarted) if (!easyReplay.playing) easyReplay.Playback();

        sHUD.DebugDraw(DrawOverHUD, 0, 0);


        hudDisplay.enabled = true;
    }

    /// <summary>
    /// Draws the radio, the clock at (68, height - 54) when showInfo is set, and two 68-wide strips
    /// on the left and right edges.
    /// </summary>
    void RedrawClockAndRadio(MiniRenderer R)
    {
        hud.RadioDisplay();

        Vector2 clockPosition = new Vector2(68, R.height - 64);
        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;

        if (hud.showInfo)
        {
            R.fput(hud.GetTime(), clockPosition.x, clockPosition.y + 10, 0, 13);
        }

        R.spr(8, 8, 0, 0, 8, 8, false, 68, R.height);
        R.spr(8, 8, R.width - 68, 0, 8, 8, false, 68, R.height);
    }

    /// <summary>
    /// Draws on layer 8 and restores the previous layer so other HUD drawing is not affected.
    /// </summary>
    void FlowMode(MiniRenderer R, float x, float y)
    {
        int lastLayer = R.lget();
        R.lset(8);

        R.spr(8, 8, 0, 0, 8, 8, false, R.width, R.height);
        RedrawClockAndRadio(R);

        R.lset(lastLayer);
    }

    void DrawOverHUD(MiniRenderer R, float x, float y)
    {
        int lastLayer = R.lget();
        R.lset(8);

        R.spr(8, 8, 0, 0, 8, 8, false, R.width, R.height);

        MenuDraw(R);
        RedrawClockAndRadio(R);

        R.lset(lastLayer);
    }

    bool hideMenu;

    /// <summary>
    /// Has two modes. Hidden mode, entered after 4 idle seconds or from Watch, shows only the
    /// optional kilometre count. Visible mode shows the title, the option icons and the selection
    /// cursor.
    /// </summary>
    void MenuDraw(MiniRenderer R)
    {
        this.R = R;
        float x = 68;
        float y = 64;

        if (hideMenu)
        {
            hud.hideMoney = true;
            // Integer kilometres replace "#" in the translated "#km". For example, 12345 units
            // gives "12".
            string s = LocalizationDictionary.Translate("#km").Replace("#", ((int)(distanceTraveled / 1000)).ToString());

            if (showDistance)
            {
                R.fput(s, 68, R.height - 56 - 10, 0, 13);
            }

            if (btnp.b)
            {
                showDistance = !showDistance;
            }

            // Any of these presses brings the full menu back.
            if (btnp.start || btnp.select || btnp.left || btnp.right) hideMenu = false;
            

            return;
        }
        hud.hideMoney = false;

        inactiveTime += Time.deltaTime;

        // Held left, right, a or b resets the idle timer.
        if (btn.left || btn.right || btn.a || btn.b) inactiveTime = 0;

        if (inactiveTime > 4)
        {
            inactiveTime = 0;
            hideMenu = true;
        }

        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
        R.fput(LocalizationDictionary.Translate("EasyCo EasyRally"), x, y, 0, 13);

        int maxSelection = 0;
        y += 16;
        int lastLayer = R.lget();
        R.lset(9);
        // During a started race only retry is offered; otherwise start and watch. Both retry and
        // start call StartGame.
        if (currentRace && currentRace.raceActuallyStarted)
        {
            maxSelection = 1;
            DrawOption(x, y, 0, 176, 48, "retry", StartGame);
        } else
        {
            maxSelection = 2;
            DrawOption(x, y, 0, 0, 32, "start", StartGame);
            DrawOption(x, y, 1, 144, 48, "watch", Watch);
        }

        R.lset(8);

        // Clamps a stale selection when the option count shrinks from 2 to 1.
        if (selection >= maxSelection) selection = 0;
        // Wraps around. With 2 options, left from 0 gives ((-1 % 2) + 2) % 2 = 1, because C# %
        // keeps the sign.
        if (btnp.left) selection = (((selection - 1) % maxSelection) + maxSelection) % maxSelection;
        if (btnp.right) selection = (((selection + 1) % maxSelection) + maxSelection) % maxSelection;

        // The cursor follows the eased selectionX, not the selected slot directly.
        R.spr(3, 3, selectionX - 1, y - 2, 18, 18);

        if (showRacePreview) DrawCoolMapThing(R.width / 2, R.height / 2);
        

        R.lset(lastLayer);
    }

    /// <summary>
    /// Rounds to two decimals, e.g. 1.236 gives 1.24.
    /// </summary>
    public float Round(float n)
    {
        return Mathf.Round(n * 100) / 100;
    }


    //button management
    int selection;

    /// <summary>
    /// Spacing between option icons; the icons are 16 wide, so this leaves a 2-pixel gap.
    /// </summary>
    int W = 18;

    float selectionX;

    sInputManager.MiniGameInput btn, pbtn, btnp;

    bool canUnpause = true;

    /// <summary>
    /// Draws the icon from sheet position (sx, sy) at x + i * W. For the selected option, it eases
    /// the cursor toward the icon, shows the translated description, and runs callback on an a
    /// press during drawing.
    /// </summary>
    void DrawOption(float x, float y, int i, int sx, int sy, string description, System.Action callback)
    {
        R.spr(sx, sy, x + i * W, y, 16, 16);
        if (selection == i)
        {
            selectionX = Mathf.Lerp(selectionX, x + i * W, Time.deltaTime * 10);

            R.fput(LocalizationDictionary.Translate(description), x, R.height - 64 - 2, 0, 13);
            
            if (btnp.a) callback();
        }
    }

    void DrawCoolMapThing(float x, float y)
    {
        // No replay data means nothing to draw.
        if (easyReplay.record.length <= 0) return;

        float jump = 3;
        jump = spd;

        // Samples every spd * 50 recorded frames. The start offset cycles with time, so the dots
        // appear to move. With spd 3 and speed 50 at Time.time 1, the offset is round(50 / 10) *
        // 10 = 50, then 200, 350 and so on.
        for (float t = Mathf.Round(Time.time * speed % (jump * 50) / 10) * 10; t < easyReplay.record.length; t += jump * 50)
        {
            Vector3 position = easyReplay.record.pos[(int)t];

            Vector2 pos2 = new Vector2(position.x, position.z + position.y * yContribution);
            pos2 -= center;
            pos2.x /= scale.x;
            pos2.y /= scale.y;

            R.spr(49, 33, (int)(x + pos2.x), (int)(y + pos2.y), 1, 1);
        }
    }

    System.Action[] options;

    void SetupOptions()
    {
        options = new System.Action[]
        { StartGame, Watch, Quit };

    }

    /// <summary>
    /// When a replay is playing, resuming goes through StartGame so player control is restored
    /// first.
    /// </summary>
    void ResumeGame()
    {
        if (easyReplay.playing)
        {
            StartGame();
        }
        Time.timeScale = 1;
        menuOpen = false;
    }

    /// <summary>
    /// Opens the menu and blocks unpausing until AllowUnpause runs 0.02 s later.
    /// </summary>
    void PauseGame()
    {
        if (currentRace) if (currentRace.raceActuallyStarted) Time.timeScale = 0.1f;
        menuOpen = true;
        canUnpause = false;
        Invoke("AllowUnpause", 0.02f);
    }

    void AllowUnpause()
    {
        canUnpause = true;
    }

    /// <summary>
    /// First start goes to the race start, if there is one; a started race restarts; an unstarted
    /// race resumes from the last grounded pose; later, with no race the menu just closes.
    /// </summary>
    void StartGame()
    {
        Time.timeScale = 1;

        // CancelReplay writes currentCar.playerNumber, so each branch here needs a current car.
        if (gameJustStarted)
        {
            if (currentRace) StartAtRace();
            CancelReplay();
            upgradeManger.SetupTruck();
            gameJustStarted = false;
            menuOpen = false;

        }
        else if (currentRace)
        {
            if (currentRace.raceActuallyStarted)
            {
                StartAtRace();
                CancelReplay();
                upgradeManger.SetupTruck();
                menuOpen = false;
            } else
            {
                ResumeDriving();
                CancelReplay();
                upgradeManger.SetupTruck();
                menuOpen = false;
            }
            
        } else
        {
            menuOpen = false;
        }
    }

    /// <summary>
    /// Stops replay coroutines, gives the car back its player number, clears IgnoreRaces, turns off
    /// the free camera and unlocks input.
    /// </summary>
    void CancelReplay()
    {
        easyReplay.StopAllCoroutines();
        currentCar.playerNumber = easyReplay.playerNumber;
        easyReplay.playing = false;
        sEasyRacing.IgnoreRaces = false;
        if (freeCam.freeCamEnabled) freeCam.ToggleFreeCam();
        freeCam.freeMove = false;
        sInputManager.players[0].lockInput = false;
    }

    Vector3 lastCarPosition;
    Quaternion lastCarRotation;

    /// <summary>
    /// Cancels the race and puts the car back at the grounded pose saved in Update. The rigidbody
    /// is synced to the transform, velocities are zeroed and the camera is reset.
    /// </summary>
    void ResumeDriving()
    {
        currentRace.CancelRace();

        currentCar.car.ResetFreeze();

        currentCar.car.transform.position = lastCarPosition;
        currentCar.car.transform.rotation = lastCarRotation;

        currentCar.rb.position = currentCar.car.transform.position;
        currentCar.rb.rotation = currentCar.car.transform.rotation;

        currentCar.rb.linearVelocity = Vector3.zero;
        currentCar.rb.angularVelocity = Vector3.zero;

        cam.ResetFacing();
    }

    /// <summary>
    /// Places the car 1 unit above the race origin, facing checkpoint 0, so the race needs at least
    /// one checkpoint.
    /// </summary>
    void StartAtRace()
    {
        currentRace.CancelRace();

        currentCar.car.ResetFreeze();

        Vector3 origin = currentRace.transform.position + Vector3.up * 1f;

        currentCar.car.transform.position = origin;
        currentCar.car.transform.LookAt(currentRace.checkpoints[0].position);

        currentCar.rb.position = currentCar.car.transform.position;
        currentCar.rb.rotation = currentCar.car.transform.rotation;

        currentCar.rb.linearVelocity = Vector3.zero;
        currentCar.rb.angularVelocity = Vector3.zero;

        cam.ResetFacing();
    }

    /// <summary>
    /// Ignored once a race has started; otherwise it plays the replay and hides the menu.
    /// </summary>
    void Watch()
    {

        if (currentRace && currentRace.raceStarted) return;

        easyReplay.Playback();
        hideMenu = true;
    }

    sCameraController cam;

    void Quit()
    {
        
    }

    jobBoard jobs;

    Vector2 V(float x, float y)
    {
        return new Vector2(x, y);
    }

    DeliveryResults results;

    sFreeCam freeCam;

    MeshRenderer hudDisplay;
}
