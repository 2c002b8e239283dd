/*
 * Runs the job board: generates local, intercity and challenge jobs, draws the list, map and
 * weather panel, and tracks the chosen job from pickup to drop-off. Draw branches each frame on
 * low fuel, selectedJob and the held map button. Meanwhile the PickNewJobs coroutine tops up the
 * list through PickJobs and GenerateJobBetter until a job is chosen. ConfirmJob hands jobPreview
 * to the CheckJobProgress coroutine, which moves the progress field through 1 (to pickup), 2
 * (carried) and 3 (fallen) and ends in CompleteJob on delivery. OnDestroy saves delivery state to
 * InterSceneData, and CheckForIntercityDelivery rebuilds it on the next scene's first Update.
 */
using alveNor.MapNamespace;
using alveNor.sMap.Scripts;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using Debug = UnityEngine.Debug;


public class jobBoard : ScreenProgram
{
    /// <summary>
    /// Holds the payload instances carried in the vehicle. StartPayload adds to it, and
    /// ResetPayload, CancelDelivery and CheckJobProgress empty it. Update treats an empty parent
    /// during progress 2 as a lost package.
    /// </summary>
    [Space]
    public Transform payloadParent;
    public sPathFinder navigation;
    public GameObject sky;
    /// <summary>
    /// Car camera transform that decides when a spawned shop owner is far enough away, or behind
    /// the view, to be removed.
    /// </summary>
    public Transform carCam;
    /// <summary>
    /// Optional; when set, the low-fuel map is centred on it, otherwise on the map centre.
    /// </summary>
    public Transform gasStationLocation;
    /// <summary>
    /// Jobs offered on the active tab. Tab switches swap this list with jobsBackup, and DrawJobList
    /// removes entries whose timer has run out.
    /// </summary>
    public List<Job> jobs;
    private sWeatherSystem weather;
    private sDayNightCycle dayNightCycle;
    /// <summary>
    /// The job under way, or null while browsing. It is set by ConfirmJob or
    /// CheckForIntercityDelivery and cleared by CancelDelivery and CompleteJob; Draw and
    /// PickNewJobs branch on it.
    /// </summary>
    [Space]
    private Job selectedJob = null;
    /// <summary>
    /// Delivery stage shared by Draw, DrawMarkers, DrawMap, Update and CheckJobProgress: 0 no job,
    /// 1 heading to the pickup, 2 package carried, 3 package lying in the world after a loss.
    /// OnDestroy saves it for the next scene.
    /// </summary>
    public int progress = 0;
    /// <summary>
    /// Counts losses recorded while navigation.car.GuyActive was false. CheckJobProgress resets it
    /// per job, and UpdateResultsTip writes it to the results data on completion.
    /// </summary>
    public int recoveries;
    [Space]
    public GameObject shopOwnerPrefab;
    [Header("VFX")]
    public GameObject poofPrefab;
    public sHUD hud;
    private ChallengeManager challengeManager;
    private float newJobTimer;
    /// <summary>
    /// True while the intercity tab is active. Job generation then targets tunnel nodes, and
    /// DrawJobList labels jobs by destination node name instead of town names.
    /// </summary>
    private bool intercityJobs;

    /// <summary>
    /// Divisor for displayed weight: DrawJobList shows mass / maxCapacity * 350 as kg. Resume sets
    /// it to 3, so a payload mass of 1.5 shows as 175 kg.
    /// </summary>
    [HideInInspector]
    public float maxCapacity = 0;
    private GameObject currentPayload;
    private GameObject currentShopOwner;
    /// <summary>
    /// Records whether the game was already paused when the map button went down, so the release
    /// only closes a menu this class opened.
    /// </summary>
    private bool wasPaused;
    /// <summary>
    /// True while the map button is held. Draw then shows the bare map instead of the job list,
    /// ignores the back button and hides the close and abort buttons.
    /// </summary>
    private bool mapOpen;

    /// <summary>
    /// Pricing inputs for CalculatePrice: a base fee plus distance in km times pricePerKM times
    /// (mass + 1).
    /// </summary>
    [Space]
    public float priceBase = 3;
    public float pricePerKM = 1;
    public float priceDeviance = 2;

    /// <summary>
    /// Target list size. UpdateJobCount overwrites it every frame from the number of active towns,
    /// so a value set in the Inspector is replaced at once.
    /// </summary>
    [Space]
    public int jobCount = 5;
    /// <summary>
    /// When false, the destination search rejects nodes in the same town as the shop.
    /// </summary>
    public bool sameTownDeliveries = true;

    public int maxTip = 3;
    public float tipPrice = 1f;

    /// <summary>
    /// Displayed kilograms above which a job can't be started while hud.LowEnergy() is true. It is
    /// compared with the same mass / maxCapacity * 350 value the list shows.
    /// </summary>
    [Space]
    public float tiredWeightLimitThreashold = 200f;

    /// <summary>
    /// Lets Draw start PickNewJobs. The challenges tab turns it off so its fixed list is not topped
    /// up with generated jobs.
    /// </summary>
    private bool pickNewJobs = true;
    private AudioSource audioSource;

    [Header("SFX")]
    public AudioClip payout;
    public AudioClip jingle;
    public AudioClip confirm;
    public AudioClip cancel;
    public AudioClip select;
    public AudioClip newJob;
    public AudioClip keyboardType;

    [Header("Map")]
    public Vector2 mapSpr;
    public Vector2 mapScale;
    public string cityName;
    private int pmouseIcon;
    /// <summary>
    /// Icons queued by NewMapIcon during a frame; DrawMap draws them and then clears the list.
    /// </summary>
    private List<MapIcon> mapIcons;
    /// <summary>
    /// Makes Update call CheckForIntercityDelivery once, on its first frame.
    /// </summary>
    private bool checkedForJobs;

    /// <summary>
    /// Unscaled seconds since the job started. Draw shows DrawStartingJobAnimation instead of the
    /// normal view until it reaches 3 while progress is 1.
    /// </summary>
    private float startingJobAnimationTime;



    /// <summary>
    /// Without GPS, Draw adds a hint box and DrawMap uses a taller scan band. In the city named
    /// Mountain Town the map also flickers and skips panning and icons.
    /// </summary>
    public bool GPSEnabled = false;
    /// <summary>
    /// All TunnelNode objects found in Setup. The intercity tab is offered only while one of their
    /// nodes is in navigation.nodes.
    /// </summary>
    private TunnelNode[] tunnelNodes;
    /// <summary>
    /// Tab that Resume reopens: 0 local, 1 intercity. Resume forces it to 0 when no tunnel node is
    /// active.
    /// </summary>
    private int previousTab;

    private GamepadNavigation nav;
    /// <summary>
    /// Unscaled seconds since the job started. The abort button appears once this passes 60, and
    /// CheckJobProgress sets it to 60 after pickup so abort is offered from the next frame.
    /// </summary>
    public float canAbort;

    private bool mapButtonDown;
    public bool jobsOffline;
    /// <summary>
    /// Set when Update schedules ResetPayload, so only one reset is queued during its one-second
    /// delay; StartPayload clears it.
    /// </summary>
    private bool resetting;
    /// <summary>
    /// Where the pickup package is placed: the job's from node by default, or beside the shop owner
    /// once ShopOwnerInteraction has run.
    /// </summary>
    private Vector3 packageSpawnPoint;
    private int tab;
    /// <summary>
    /// Last result of TunnelNodesActive. It is used to switch to the intercity tab only when tunnel
    /// nodes change from unreachable to reachable.
    /// </summary>
    private bool tunnelNodesActive;
    /// <summary>
    /// Job highlighted in the list; ConfirmJob turns it into selectedJob.
    /// </summary>
    private Job jobPreview;
    /// <summary>
    /// Map pan offset in map pixels, plus the drag anchor. DrawMap rewrites offset each frame from
    /// the clamped view, so dragging past an edge has no lasting effect.
    /// </summary>
    private Vector2 offset;
    private Vector2 mouseStart;

    /// <summary>
    /// Caches the weather and day-night components from sky, this object's ChallengeManager and
    /// AudioSource, and the tunnel node list, and builds the gamepad navigator. Update, Draw and
    /// the tab methods use these without checks.
    /// </summary>
    public override void Setup()
    {
        mouseIcon = 144;
        weather = sky.GetComponent<sWeatherSystem>();
        dayNightCycle = sky.GetComponent<sDayNightCycle>();
        challengeManager = GetComponent<ChallengeManager>();
        audioSource = GetComponent<AudioSource>();
        selectedJob = null;
        mapIcons = new List<MapIcon>();
        tunnelNodes = FindObjectsByType<TunnelNode>(FindObjectsSortMode.None);
        nav = new GamepadNavigation(this, audioSource, select);
    }

    /// <summary>
    /// Called when the screen is shown. It resets maxCapacity, reopens the remembered tab and
    /// clears gamepad zones so focus starts fresh.
    /// </summary>
    public override void Resume()
    {
        maxCapacity = 3;

        // TunnelNodesActive can set previousTab to 1 when tunnel nodes have just become reachable,
        // so it must run before the tab checks below. LocalTab and IntercityTab return early when
        // that tab is already open.
        if (!TunnelNodesActive())
            previousTab = 0;

        if (previousTab == 0)
        {
            LocalTab();
        }
        if (previousTab == 1)
        {
            IntercityTab();
        }

        nav.Clear();
    }
    /// <summary>
    /// Only records the choice; the tab changes on the next Resume.
    /// </summary>
    public void SetTabToIntercity()
    {
        previousTab = 1;
    }

    /// <summary>
    /// Runs every frame, whether or not the board is shown. It keeps jobCount current, loads a
    /// carried-over job once, handles the map button and HUD markers, and schedules a payload reset
    /// when the carried package is gone.
    /// </summary>
    private void Update()
    {
        UpdateJobCount();

        // This should only Happen once
        if (!checkedForJobs)
        {
            checkedForJobs = true;
            CheckForIntercityDelivery();
        }

        MapInput();
        DrawMarkers();



        // Counted in unscaled time, so the abort delay also runs while the game is paused.
        canAbort += Time.unscaledDeltaTime;


        // Only a carried package (progress 2) can be lost. The resetting flag keeps ResetPayload
        // from being queued again on every frame of its one-second delay.
        if (progress != 2 || resetting)
            return;

        if (navigation.car.GuyActive)
            return;

        // No payload children while carrying means the package has left the vehicle. ResetPayload
        // then places a pickup on the road near the object tagged Package, or at the closest node
        // if there is none.
        if (payloadParent.childCount == 0)
        {
            resetting = true;
            Invoke("ResetPayload", 1f);
        }


    }

    /// <summary>
    /// Maps the number of active towns to list size: 0 towns gives 0 jobs, 1 gives 2, 2 gives 3,
    /// and 3 or more give 5.
    /// </summary>
    public void UpdateJobCount()
    {
        int townCount = 0;
        for (int i = 0; i < navigation.towns.Length; i++)
        {
            if (navigation.towns[i].gameObject.activeSelf)
            {
                townCount++;
            }
        }
        if (townCount == 0)
            jobCount = 0;
        if (townCount == 1)
            jobCount = 2;
        if (townCount == 2)
            jobCount = 3;
        if (townCount >= 3)
            jobCount = 5;
    }

    /// <summary>
    /// Polled each frame so the inventory button works as hold-to-view: pressing it opens the job
    /// board menu, and releasing it calls OpenMenu again only if that press opened the board. It
    /// does nothing while unpaused with GuyActive set.
    /// </summary>
    public void MapInput()
    {
        if (PauseSystem.paused == false && navigation.car.GuyActive == true)
            return;

        // mapButtonDown makes repeated press reports count once, until a release is seen.
        if (sInputManager.players[0].inventoryPressed && !mapButtonDown)
        {
            mapButtonDown = true;
            if (PauseSystem.paused == false)
            {
                screenSystem.SetMenu(0); // Go to job board
                screenSystem.OpenMenu();
                wasPaused = false;
                mapOpen = true;
            }
            else
            {
                // Already paused on press: the release branch then leaves the menu as it is.
                wasPaused = true;
            }
            return;
        }

        if (sInputManager.players[0].inventoryReleased && mapButtonDown)
        {
            mapButtonDown = false;
            if (wasPaused == false)
            {
                screenSystem.OpenMenu();
                mapOpen = false;
            }
            wasPaused = false;
            return;
        }
    }

    /// <summary>
    /// Input System callback form of the hold-to-view map. A started phase opens the job board
    /// unless the game is already paused. A canceled phase calls OpenMenu again when wasPaused is
    /// false.
    /// </summary>
    public void OpenMap(InputAction.CallbackContext context)
    {
        if (PauseSystem.paused == false && navigation.car.GuyActive == true)
            return;

        if (context.started)
        {
            if (PauseSystem.paused == false)
            {
                screenSystem.SetMenu(0); // Go to job board
                screenSystem.OpenMenu();
                wasPaused = false;
            }
            mapOpen = true;
        }
        else if (context.canceled)
        {
            if (wasPaused == false)
            {
                screenSystem.SetMenu(0); // Go to job board
                screenSystem.OpenMenu();
            }
            wasPaused = true;
            mapOpen = false;
        }
    }

    /// <summary>
    /// Chooses one HUD cue per frame. A loose temporary package gets a warning, plus a marker
    /// within 60 units. While carrying, the destination gets a sprite when closer than 40 units and
    /// a distance readout beyond 40. Otherwise the readout is zeroed.
    /// </summary>
    private void DrawMarkers()
    {
        // A temporary package with no parent is lying in the world, waiting to be picked up.
        if (currentPayload && currentPayload.activeSelf && !currentPayload.transform.parent)
        {
            if (Vector3.Distance(navigation.car.transform.position, currentPayload.transform.position) < 60)
                hud.DrawWorldPointMarker(currentPayload.transform.position + Vector3.up);
            hud.AddWarning("pick up payload");
            hud.deliveryIndicatorDistance = 0;
        }
        else if (progress > 1 && navigation.dest && navigation.dest.destination)
        {
            float dist = Vector3.Distance(navigation.car.transform.position, navigation.dest.transform.position);
            // Below 20 units the sprite sits at the destination point, and from 20 to 40 it is
            // raised one unit. At exactly 40 neither a sprite nor a distance is shown.
            if (dist < 20)
                hud.DrawWorldPointSprite(navigation.dest.transform.position, 48, 48, 14, 14);
            else if (dist < 40)
                hud.DrawWorldPointSprite(navigation.dest.transform.position + Vector3.up, 48, 48, 14, 14);

            if (dist > 40)
                hud.deliveryIndicatorDistance = navigation.DistanceToDestination();
            else
                hud.deliveryIndicatorDistance = 0;
        }
        else
            hud.deliveryIndicatorDistance = 0;
    }

    /// <summary>
    /// Per-frame renderer with four branches. With no job: low fuel shows the way to the fuel
    /// station, a closed map shows tabs and the job list, and a held map shows the bare map. With a
    /// job, it shows the route, the current instruction, a hint and buttons. Each branch calls
    /// nav.DoZones after registering its zones for the frame.
    /// </summary>
    public override void Draw()
    {
        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;

        nav.DoInput();

        // In the shutdown ending the list is emptied every frame; DrawJobList then reports
        // offline.
        if (EndingManager.instance.currentEnding == EndingManager.Ending.shutdown)
            ClearJobs();

        if (mouseButtonDown)
            audioSource.PlayOneShot(select);

        // With no job running, back first closes an open preview; otherwise it returns to the main
        // menu.
        if (backButtonDown && !mapOpen)
        {
            if (selectedJob == null && jobPreview != null)
                jobPreview = null;
            else
            {
                screenSystem.SetMenu(1); // Go Back to main menu
                screenSystem.OpenMenu();
            }
        }

        mouseIcon = 112;

        // The title "low fuel" stops DrawMap from adding pickup and delivery icons, so the station
        // position only centres the map.
        if (selectedJob == null && hud.LowFuelMode())
        {
            if (gasStationLocation)
                DrawMap(16, 18, 256, gasStationLocation.position, gasStationLocation.position, "low fuel");
            else
                DrawMap(16, 18, 256, Vector3.zero, Vector3.zero, "low fuel");
            DrawWeather(280, 16);

            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
            R.fput(LocalizationDictionary.Translate("Running out of fuel.\nHead to the nearest fueling station"), 16, 224, 0, 13, 0);

            nav.DoZones();

        }
        else if (selectedJob == null && !mapOpen)
        {
            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
            ModeTabs();
            DrawJobList();

            // pickingJobs stops a second refill coroutine from starting while one is running.
            if (pickNewJobs && pickingJobs == false)
                StartCoroutine(PickNewJobs());

            nav.DoZones();
        }
        else if (selectedJob == null)
        {
            // Zero points map to the centre of the map sprite and make DrawMap skip its route
            // icons.
            DrawMap(16, 18, 256, Vector3.zero, Vector3.zero, "");
            DrawWeather(280, 16);

            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
            R.fput(LocalizationDictionary.Translate("Start a job"), 16, 224, 0, 13, 0);

            nav.DoZones();

        }
        else
        {
            // For the first three unscaled seconds of a job, the intro animation replaces the
            // normal view and the rest of the frame is skipped.
            if (startingJobAnimationTime < 3f && progress == 1)
            {
                startingJobAnimationTime += Time.unscaledDeltaTime;
                DrawStartingJobAnimation();

                nav.DoZones();

                return;
            }

            string town = navigation.CurrentTownName();

            string deliverytype = "delivery";
            if (selectedJob.isChallenge)
                deliverytype = "challenge: " + selectedJob.name;

            // Once the temporary package exists the map centres on it, so after a loss the map
            // follows the package rather than the shop.
            Vector3 from = selectedJob.from.transform.position;
            if (currentPayload)
                from = currentPayload.transform.position;

            DrawMap(16, 18, 256, from, selectedJob.to.transform.position, deliverytype);
            DrawWeather(280, 16);

            string shopName;
            if (selectedJob.shop)
                shopName = selectedJob.shop.name;
            else
                shopName = selectedJob.from.name;

            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
            if (progress == 1)
            {
                string s = "";
                // Progress 1: while the car is outside the pickup town the prompt names the town;
                // inside it, the shop.
                if (town != selectedJob.from.town.name)
                {
                    s = LocalizationDictionary.Translate("Head to [town name]").Replace("[town name]", LocalizationDictionary.Translate(selectedJob.from.town.name));

                }
                else
                {
                    s = LocalizationDictionary.Translate("Pickup from [shop name]").Replace("[shop name]", LocalizationDictionary.Translate(shopName));

                }

                R.fput(s, 16, 224, 0, 13, 0);
            }
            else if (progress > 2)
                R.fput(LocalizationDictionary.Translate("Pick up the package"), 16, 224, 0, 13, 0);
            else if (progress > 1)
            {

                // Challenges state a time limit from GetMinutes instead of a town; for example, 90
                // seconds is shown as 1:30.
                string deliveryString = "Deliver the package ";
                if (selectedJob.isChallenge)
                    deliveryString += "in " + GetMinutes(selectedJob.challenge.timeToBeat) + " or less";
                else
                {
                    deliveryString = LocalizationDictionary.Translate(deliveryString + "to [town name]");
                    if(selectedJob.isIntercity)
                        deliveryString = deliveryString.Replace("[town name]", LocalizationDictionary.Translate(selectedJob.destCityName));
                    else
                        deliveryString = deliveryString.Replace("[town name]", LocalizationDictionary.Translate(selectedJob.to.town.name));
                }
                // A local job shows "Head to" the destination town while the car is elsewhere.
                // Intercity jobs keep the destination city name.
                if (selectedJob.isIntercity == false && town != selectedJob.to.town.name)
                {
                    deliveryString = LocalizationDictionary.Translate("Head to [town name]").Replace("[town name]", LocalizationDictionary.Translate(selectedJob.to.town.name));
                }
                R.fput(deliveryString, 16, 224, 0, 13, 0);

            }

            if (GPSEnabled == false)
            {
                string hint = "";
                if (progress == 1)
                    hint = "find the lit-up storefront";
                else if (progress == 2)
                    hint = "look for the icon";
                else if (progress == 3)
                    hint = "pick up the fallen package";

                // (w + 2) / 2 is integer division, so with w = 26 the box starts at column 17.5 -
                // 14 = 3.5 and its text at pixel 3.5 * 8 + 8 = 36.
                int w = 26;
                R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
                drawBox(17.5f - (w + 2) / 2, 19, w + 2, 3, false);
                R.fput(LocalizationDictionary.Translate("hint"), ((17.5f - (w + 2) / 2) * 8) + 8, 152, 0, 13, 0);

                R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;

                float hintWidth = R.fput(LocalizationDictionary.Translate(hint), ((17.5f - (w + 2) / 2) * 8) + 8, 164, w * 8, 13, 0);

                // hintWidth is the drawn width of the hint, so the icon sprite follows the text.
                if (progress == 2)
                    R.spr(48, 48, ((17.5f - (w + 2) / 2) * 8) + 8 + hintWidth + 8, 162, 14, 13);

            }

            // While the map button is held, the close and abort buttons are not drawn and so can't
            // be clicked.
            if (mapOpen)
            {

                nav.DoZones();
                return;
            }

            Button("close", 28, 25, "Unpause");
            // Abort appears after 60 seconds of a job, or right after pickup, since
            // CheckJobProgress then sets the counter to 60.
            if (canAbort > 60)
                Button("abort", 6, 25, "CancelDelivery");

            nav.DoZones();

        }
    }

    /// <summary>
    /// Refill loop that runs until a job is selected. Each pass adds at most one job through
    /// PickJobs while the list is short of jobCount, then waits 1 to 2 unscaled seconds, so jobs
    /// appear one by one.
    /// </summary>
    public IEnumerator PickNewJobs()
    {

        pickingJobs = true;
        yield return null;
        // Realtime waits keep the list filling while the game is paused.
        yield return new WaitForSecondsRealtime(0.5f);

        do
        {

            if (jobs.Count < jobCount)
            {
                PickJobs();

                float delay = UnityEngine.Random.Range(1.0f, 2.0f);
                float t = 0;
                while (t < delay)
                {

                    // On the intercity tab with an empty list the wait is cut to its last half
                    // second, so the first intercity job appears quickly.
                    if (intercityJobs && jobs.Count == 0 && delay - t > 0.5f)
                    {
                        t = delay - 0.5f;
                    }
                    t += Time.unscaledDeltaTime;
                    yield return null;
                }
            }
            yield return null;

        } while (selectedJob == null);

        // Cleared once a job is selected, so Draw can start a fresh refill when the list is shown
        // again.
        pickingJobs = false;
    }

    /// <summary>
    /// Plays in three phases of startingJobAnimationTime. From 0 to 1 s the pickup text is typed
    /// out; from 1 to 2.5 s it holds; from 2.5 to 3 s a screen-sized sprite moves from y 0 down to
    /// R.height and the text moves from row 14 to row 28. At 0.5 s, half the characters are shown.
    /// </summary>
    public void DrawStartingJobAnimation()
    {
        float typeProgress = Mathf.Clamp01(Mathf.InverseLerp(0f, 1f, startingJobAnimationTime));
        float holdProgress = Mathf.Clamp01(Mathf.InverseLerp(1f, 2.5f, startingJobAnimationTime));
        float slideProgress = Mathf.Clamp01(Mathf.InverseLerp(2.5f, 3f, startingJobAnimationTime));

        string shopName;
        if (selectedJob.shop)
            shopName = selectedJob.shop.name;
        else
            shopName = selectedJob.from.name;
        string s = LocalizationDictionary.Translate("Pickup from [shop name]");


        s = s.Replace("[shop name]", LocalizationDictionary.Translate(shopName));

        string deliverytype = "delivery";
        if (selectedJob.isChallenge)
            deliverytype = "challenge: " + selectedJob.name;

        Vector3 from = selectedJob.from.transform.position;
        if (currentPayload)
            from = currentPayload.transform.position;

        DrawMap(16, 18, 256, from, selectedJob.to.transform.position, deliverytype);

        float ty = Mathf.Lerp(0, R.height, slideProgress);
        R.spr(8, 8, 0, ty, 8, 8, false, R.width, R.height);

        float textPos = Mathf.Lerp(14, 28, slideProgress);
        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
        R.fput(s, 16, textPos * 8, R.width, 13, 0f, (int)(typeProgress * s.Length));
    }

    /// <summary>
    /// Rebuilds a job carried over from the previous scene from the keys OnDestroy wrote. A saved
    /// state of 0 means there is nothing to resume. State 1 restarts the pickup leg; states 2 and 3
    /// resume with the package in hand or at its fallen position. The rebuilt job becomes
    /// selectedJob and is passed to CheckJobProgress.
    /// </summary>
    public void CheckForIntercityDelivery()
    {
        // Load data we transfered from last scene

        // [ 0 ] Starting node name / ID
        int startingNodeIndex = InterSceneData.GetInt("IntercityStartingIndex", -1);

        // [ 1 ] Payload Index
        int payloadIndex = InterSceneData.GetInt("IntercityPayloadIndex", -1);

        // [ 2 ] Dest city
        int destinationIndex = InterSceneData.GetInt("IntercityDestinationIndex", -1);

        // [ 3 ] Price
        float jobPrice = InterSceneData.GetFloat("IntercityJobPrice", 0f);

        // [ 4 ] Given by
        string startName = InterSceneData.GetString("IntercityStartName", "none");

        // [ 5 ] Destination
        string destName = InterSceneData.GetString("IntercityDestName", "none");

        // [ 6 ] Delivery Progress
        int progress = InterSceneData.GetInt("IntercityDeliveryState", 0);

        // [ 7 ] NPC Index
        int npcIndex = InterSceneData.GetInt("IntercityNPCIndex", -1);

        // [ 8 ] Dropped Package Position
        Vector3 fallenPackageSpawnPoint = Vector3.zero;

        // [ 9 ] Dropped Package Location
        string fallenPackageLocation = "none";

        // A fallen package's city and position are read only in state 3, the state in which
        // OnDestroy writes them.
        if (progress == 3)
        {
            // [ 9 ] Dropped Package Location
            fallenPackageLocation = InterSceneData.GetString("IntercityPackageLocationName", "none");

            // [ 8 ] Dropped Package Position
            fallenPackageSpawnPoint = InterSceneData.GetVector3("IntercityPackage", Vector3.zero);
        }

        if (progress == 0)
        {
            return;
        }

        // Tunnel nodes are matched by object name against the saved start and destination names;
        // the last match wins.
        TunnelNode destTunnel = null, start = null;
        TunnelNode[] objs = FindObjectsOfType<TunnelNode>();
        for (int i = 0; i < objs.Length; i++)
        {
            if (objs[i].name == destName)
                destTunnel = objs[i];

            if (objs[i].name == startName)
                start = objs[i];

            Debug.Log(objs[i].name + " " + startName);
        }



        // Create the job
        Job job = null;
        bool recovered = false;

        // First part
        if (progress == 1)
        {
            // In the city where the job began, the pickup is the saved node. The drop-off is the
            // saved destination node when start and destination are the same city, else the
            // destination tunnel node. In any other city, the leg runs to the start tunnel node.
            if (cityName == startName)
            {
                sMapNode dest;
                if (startName == destName)
                    dest = navigation.allDestinationNodes[destinationIndex];
                else
                    dest = destTunnel.node;
                job = new Job(navigation.allDestinationNodes[startingNodeIndex], dest, payloadIndex);
                job.isIntercity = true;
            }
            else
            {
                job = new Job(start.node, start.node, payloadIndex);
                job.isIntercity = true;
            }

            // Pickup leg: CheckJobProgress looks for a shop under the pickup node and runs the
            // shop owner scene again if it finds one.
            recovered = false;
        }
        // Second Part
        else if (progress == 2 || progress == 3)
        {
            // State 2, package aboard, or 3, package fallen. In the destination city the last leg
            // is rebuilt with isIntercity false, so prompts name the local town. Elsewhere the job
            // runs to the destination tunnel node.
            if (cityName == destName)
            {
                sMapNode startNode;
                if (startName == destName)
                    startNode = navigation.allDestinationNodes[startingNodeIndex];
                else
                    startNode = start.node;

                job = new Job(startNode, navigation.allDestinationNodes[destinationIndex], payloadIndex);
                job.isIntercity = false;
            }
            else
            {
                job = new Job(destTunnel.node, destTunnel.node, payloadIndex);
                job.isIntercity = true;
            }

            // recovered makes CheckJobProgress skip the shop owner and put the package in hand, or
            // at the fallen position.
            recovered = true;
        }

        // Distance is zeroed, the saved price is kept, and destCityName is restored so Draw can
        // name the destination city for intercity legs.
        job.distance = 0;
        job.price = jobPrice;
        job.destCityName = destName;

        selectedJob = job;

        // A package that fell in this city lies where it fell; otherwise it comes in hand.
        StartCoroutine(CheckJobProgress(recovered, fallenPackageLocation == cityName ? fallenPackageSpawnPoint : Vector3.zero));
    }

    /// <summary>
    /// Writes the carry-over state that CheckForIntercityDelivery reads in the next scene. Progress
    /// is always written, and the package's city and position are written when it lies in the world
    /// in state 3.
    /// </summary>
    private void OnDestroy()
    {
        // This is to save the state of the current delivery
        //  because it could persist into the next scene
        InterSceneData.SetInt("IntercityDeliveryState", progress);

        if (selectedJob == null)
            return;

        // Only a package lying in the world has a position worth keeping; in state 2 the next
        // scene puts it back in hand.
        if (progress == 3)
        {
            if (currentPayload)
            {
                InterSceneData.SetString("IntercityPackageLocationName", cityName);
                InterSceneData.SetVector3("IntercityPackage", currentPayload.transform.position);
            }
        }

        // Job details are stored only while no start name is saved, so later scene changes keep
        // the original start data. A rebuilt job, which has no shop, reaches here only once reset.
        if (InterSceneData.GetString("IntercityStartName", "none") == "none")
        {
            // The pickup is stored as an index into allDestinationNodes and is looked up again
            // only when the job resumes in the city where it began.
            InterSceneData.SetInt("IntercityStartingIndex", navigation.allDestinationNodes.IndexOf(selectedJob.from));
            InterSceneData.SetInt("IntercityDestinationIndex", selectedJob.destinationIndex);
            InterSceneData.SetInt("IntercityPayloadIndex", selectedJob.payloadIndex);
            InterSceneData.SetFloat("IntercityJobPrice", selectedJob.price);
            InterSceneData.SetString("IntercityStartName", selectedJob.startingCityName);
            InterSceneData.SetString("IntercityDestName", selectedJob.destCityName);
            InterSceneData.SetInt("IntercityNPCIndex", selectedJob.shop ? selectedJob.shop.shopKeeperIndex : -1);
        }
    }

    /// <summary>
    /// Resets every carry-over key to the defaults CheckForIntercityDelivery reads, with the state
    /// key set to -1. OnDestroy later overwrites the state with the current progress.
    /// </summary>
    private void ClearJobData()
    {
        // [ 0 ] Starting node name
        InterSceneData.SetInt("IntercityStartingIndex", -1);

        // [ 1 ] Payload Index
        InterSceneData.SetInt("IntercityPayloadIndex", -1);

        // [ 2 ] Dest city
        InterSceneData.SetInt("IntercityDestinationIndex", -1);

        // [ 3 ] Price
        InterSceneData.SetFloat("IntercityJobPrice", 0f);

        // [ 4 ] Given by
        InterSceneData.SetString("IntercityStartName", "none");

        // [ 5 ] Destination
        InterSceneData.SetString("IntercityDestName", "none");

        // [ 6 ] Delivery Progress
        InterSceneData.SetInt("IntercityDeliveryState", -1);

        // [ 7 ] NPC Index
        InterSceneData.SetInt("IntercityNPCIndex", -1);

        // [ 8 ] Dropped Package Location
        InterSceneData.SetString("IntercityPackageLocationName", "none");

        // [ 9 ] Dropped Package Position
        InterSceneData.SetVector3("IntercityPackage", Vector3.zero);
    }

    /// <summary>
    /// Records the job's figures for the results sequence when a job starts. Recoveries start at 0,
    /// and UpdateResultsTip writes the real count on completion.
    /// </summary>
    private void SaveResultsData(float distance, float bonusDistance, float mass)
    {
        InterSceneData.SetFloat("deliveryDistance", distance);
        InterSceneData.SetFloat("deliveryBonusDistance", bonusDistance);
        InterSceneData.SetFloat("deliveryMass", mass);
        InterSceneData.SetInt("deliveryRecoveries", 0);
    }

    private void UpdateResultsTip()
    {
        InterSceneData.SetInt("deliveryRecoveries", recoveries);
    }

    public float JobPrice(Job job, float bonusDistance)
    {
        return CalculatePrice(job.distance, bonusDistance, job.mass);
    }

    /// <summary>
    /// The bonus distance is paid at the same per-km and mass rate but without a second base fee.
    /// With base 3, 1 per km, 2 km, a 0.5 km bonus and mass 1: 2 * 1 * 2 + 3 = 7, plus 0.5 * 1 * 2
    /// = 1, giving 8.
    /// </summary>
    public float CalculatePrice(float distance, float bonusDistance, float mass)
    {
        float primaryPrice = distance * pricePerKM * (mass + 1) + priceBase;
        float bonusPrice = bonusDistance * pricePerKM * (mass + 1) * 1;
        return primaryPrice + bonusPrice;
    }
    /// <summary>
    /// Restarts the current job from the beginning. The clone keeps the route, price and pickup
    /// node, CancelDelivery tears down the old job, and ConfirmJob starts the clone from the shop
    /// before the car is reset. The order matters: CancelDelivery nulls selectedJob, and ConfirmJob
    /// needs jobPreview set.
    /// </summary>
    public void ResetDelivery()
    {
        PauseSystem.pauseSystem.TogglePaused();
        Job job = selectedJob.Clone();
        CancelDelivery();
        jobPreview = job;
        ConfirmJob();
        // Uses the job ConfirmJob has just selected, pointing navigation at its pickup node before
        // ResetCar.
        navigation.previousClosestNode = selectedJob.from;
        navigation.ResetCar();
    }

    /// <summary>
    /// Tears down a running job. It clears the carry-over data, stops every coroutine on this
    /// component (including CheckJobProgress, PickNewJobs and owner cleanup), removes the shop
    /// owner, temporary package, destination child and carried payload with poof effects, and
    /// reports a cancelled challenge. The offered list is emptied even when no job is running.
    /// </summary>
    public void CancelDelivery()
    {
        jobs.Clear();
        if (selectedJob == null)
            return;

        ClearJobData();

        StopAllCoroutines();

        if (currentShopOwner)
        {
            SpawnPoofParticles(currentShopOwner.transform);
            Destroy(currentShopOwner);
            currentShopOwner = null;
        }

        if (currentPayload)
        {
            currentPayload.name = "Delivered";
            SpawnPoofParticles(currentPayload.transform);
            Destroy(currentPayload);
            currentPayload = null;
        }

        if (selectedJob.to.transform.childCount > 0)
            Destroy(selectedJob.to.transform.GetChild(0).gameObject);
        SpawnPoofParticles(selectedJob.to.transform);

        if (selectedJob.isChallenge)
            SendMessage("CancelChallenge", selectedJob.challenge);

        navigation.dest = null;
        progress = 0;
        selectedJob = null;

        // Destroy takes effect at the end of the frame, so childCount stays fixed during the loop
        // and every child is reached.
        for (int i = 0; i < payloadParent.childCount; i++)
        {
            Destroy(payloadParent.GetChild(i).gameObject);
            SpawnPoofParticles(payloadParent);
        }

        if (PauseSystem.paused)
        {
            PauseSystem.pauseSystem.TogglePaused();
            PauseSystem.pauseSystem.Invoke("TogglePaused", 0.1f);
        }

        audioSource.PlayOneShot(cancel, 1f);
    }

    public void Unpause()
    {
        PauseSystem.pauseSystem.TogglePaused();
    }

    /// <summary>
    /// Scheduled by Update after the carried payload disappears. It spawns a new temporary package
    /// on the road nearest the tagged package, at least 0.2 above road and terrain, and removes its
    /// physics 0.2 s later. The new active currentPayload lets CheckJobProgress leave its carrying
    /// wait and move to state 3.
    /// </summary>
    public void ResetPayload()
    {
        for (int i = 0; i < payloadParent.childCount; i++)
            Destroy(payloadParent.GetChild(i).gameObject);

        Vector3 spawnPoint = navigation.currentClosestNode.transform.position;

        GameObject package = GameObject.FindWithTag("Package");
        if (package)
        {
            spawnPoint = FindPointOnRoad(package.transform.position);
            spawnPoint.y += 0.2f;
        }

        // Keeps the package above ground: a road point at 4.9 becomes 5.1, and with terrain at 5.0
        // it is raised to 5.2.
        float terrainHeight = sTerrainHeightSampler.SampleAll(spawnPoint) + 0.2f;
        if (spawnPoint.y < terrainHeight)
            spawnPoint.y = terrainHeight;

        Destroy(currentPayload);
        currentPayload = SpawnTempPackages(spawnPoint);

        Invoke("RemovePhysics", 0.2f);
    }

    /// <summary>
    /// Projects a point onto the path graph, then casts a sphere of radius 10 down from 10 units
    /// above that point against the Road layer to find the road surface. If nothing is hit, the
    /// graph point is used. The result is never below the sampled terrain height.
    /// </summary>
    public Vector3 FindPointOnRoad(Vector3 start)
    {
        var closestPoint = navigation.ClosestPointOnGraph(start);


        Vector3 output = closestPoint.point;
        Vector3 refPoint = output;
        start.y = output.y;
        float searchRadius = 10;

        RaycastHit hit;
        if (Physics.SphereCast(output + Vector3.up * searchRadius, searchRadius, Vector3.down, out hit, searchRadius, LayerMask.GetMask("Road")))
        {
            refPoint = hit.point;
        }

        float terrainHeight = sTerrainHeightSampler.SampleAll(refPoint);
        if (refPoint.y < terrainHeight)
            refPoint.y = terrainHeight;

        return refPoint;
    }

    /// <summary>
    /// Called by CheckJobProgress once the temporary package has been deactivated; it loads a fresh
    /// payload into the vehicle. Tagging every rigidbody object "Package" lets ResetPayload find it
    /// by tag after a loss, and clearing resetting lets the next loss be handled.
    /// </summary>
    public void StartPayload()
    {
        Instantiate(selectedJob.payloadPrefab, payloadParent);
        SpawnPoofParticles(payloadParent);
        foreach (var rb in payloadParent.GetComponentsInChildren<Rigidbody>())
            rb.gameObject.tag = "Package";

        resetting = false;
    }

    /// <summary>
    /// Empties the offered list and the preview; a running job is left untouched.
    /// </summary>
    public void ClearJobs()
    {
        jobs.Clear();
        jobPreview = null;
    }

    /// <summary>
    /// Finishes a delivered job. It stores the final recovery count, starts the results sequence,
    /// counts the package on the HUD, wipes the carry-over data and, for challenges, reports
    /// completion before selectedJob is cleared and the weather is rerolled.
    /// </summary>
    public void CompleteJob()
    {
        jobs.Clear();

        UpdateResultsTip();

        FindObjectOfType<DeliveryResults>().BeginSequence();
        FindObjectOfType<sNPCInformation>().StepLines();

        hud.packagesDelivered++;

        ClearJobData();

        if (selectedJob.isChallenge)
            SendMessage("CompleteChallenge", selectedJob.challenge);

        ClearJobs();
        selectedJob = null;

        dayNightCycle.SetRandomWeather();
    }

    /// <summary>
    /// Pays the amount after a delay in scaled time, which does not advance while timeScale is 0,
    /// then plays the payout sound.
    /// </summary>
    private IEnumerator DoPayment(float price, float delay)
    {
        yield return new WaitForSeconds(delay);
        hud.ReceivePayment(price);
        audioSource.PlayOneShot(payout, 1f);
    }

    /// <summary>
    /// Drives a selected job to completion as one coroutine. It first puts a package in play: in
    /// hand or at its fallen spot for a recovered job, otherwise beside the shop owner once
    /// ShopOwnerInteraction ends. The loop then waits until the package is deactivated or rests
    /// near a destination. Each deactivation loads the payload with StartPayload and sets progress
    /// 2, and each respawn sets progress 3. Delivery leaves an inert copy and calls CompleteJob.
    /// </summary>
    private IEnumerator CheckJobProgress(bool skipShopKeeper, Vector3 fallenPackageSpawnPoint)
    {
        progress = 1;
        canAbort = 0;

        recoveries = 0;

        packageSpawnPoint = selectedJob.from.transform.position;

        startingJobAnimationTime = 0f;

        sNPCInformation npcInfo = FindObjectOfType<sNPCInformation>();
        npcInfo.StepLines();

        if (skipShopKeeper)
        {
            // A zero fallen position, as passed when the package fell in another city, starts the
            // package in hand.
            if (fallenPackageSpawnPoint.magnitude < 0.01f)
                currentPayload = SpawnTempPackagesInHands();
            else
                currentPayload = SpawnTempPackages(fallenPackageSpawnPoint);

            canAbort = 60f;
        }
        else
        {
            navigation.SetDestination(selectedJob.from);

            // Rebuilt jobs have no shop, so one is taken from the pickup node's children if
            // present. With no shop at all, nothing is spawned here and the WaitUntil below holds
            // until currentPayload is set elsewhere.
            if (selectedJob.shop == null)
            {
                ShopInfo s = selectedJob.from.GetComponentInChildren<ShopInfo>();
                if (s)
                    selectedJob.shop = s;
            }

            if (selectedJob.shop != null)
            {
                yield return ShopOwnerInteraction();
                npcInfo.StepLines();

                canAbort = 60f;

                // Uses the point beside the owner set by ShopOwnerInteraction. The package's
                // springs and rigidbodies are removed after 0.2 s of scaled time, so it stops
                // moving under physics.
                currentPayload = SpawnTempPackages(packageSpawnPoint);

                yield return new WaitForSeconds(0.2f);
                RemovePhysics();
            }
        }

        yield return new WaitUntil(() => currentPayload != null);

        while (true)
        {
            // On later passes, progress 2 here means the carried package was lost and a
            // replacement spawned, so the state becomes 3. A loss while GuyActive is false counts
            // as a recovery.
            if (progress == 2)
            {
                if (navigation.car.GuyActive == false)
                    recoveries++;
                progress = 3;
            }


            // Leaves the wait when the package is deactivated, or when it lies unparented within 2
            // units of a drop-off marked as a destination.
            yield return new WaitUntil(() => !currentPayload.activeSelf || (Vector3.Distance(currentPayload.transform.position, selectedJob.to.transform.position) < 2f && currentPayload.transform.parent == null && selectedJob.to.destination));

            // This check leaves out the parent test, so a deactivated package within 2 units of
            // the drop-off also counts as delivered.
            if (Vector3.Distance(currentPayload.transform.position, selectedJob.to.transform.position) < 2f && selectedJob.to.destination)
                break;

            // Recovered from failure
            StartPayload();

            // First pickup only: remove the pickup node's first child, route navigation to the
            // drop-off and send StartChallenge for challenge jobs.
            if (progress == 1)
            {
                if (navigation.dest.transform.childCount > 0)
                    Destroy(navigation.dest.transform.GetChild(0).gameObject);

                navigation.SetDestination(selectedJob.to);

                if (selectedJob.isChallenge)
                    SendMessage("StartChallenge", selectedJob.challenge);
            }

            progress = 2;

            // Waits for the replacement package from ResetPayload, then clears any payload still
            // under payloadParent.
            yield return new WaitUntil(() => currentPayload.activeSelf);

            for (int i = 0; i < payloadParent.childCount; i++)
                Destroy(payloadParent.GetChild(i).gameObject);
        }

        if (selectedJob.to.transform.childCount > 0)
            Destroy(selectedJob.to.transform.GetChild(0).gameObject);

        // The delivered package is swapped for a copy raised 0.5 units, with its PayloadObject and
        // interaction point removed; the copy is destroyed after 60 seconds.
        Vector3 deliveredPosition = currentPayload.transform.position + Vector3.up * 0.5f;
        Destroy(currentPayload);

        var go = SpawnTempPackages(deliveredPosition);
        go.name = "Delivered";

        Destroy(go.GetComponent<PayloadObject>());

        Destroy(go.GetComponentInChildren<InteractionPoint>());

        Destroy(go, 60f);
        currentPayload = null;

        // The owner is not destroyed here; the coroutine started by ShopOwnerInteraction removes
        // it.
        currentShopOwner = null;

        navigation.dest = null;

        progress = 0;

        CompleteJob();
    }

    /// <summary>
    /// Spawns the shop owner and waits until the NPC's camTarget is inactive. With a shop entrance,
    /// the owner stands 2.5 units behind the entrance link with its rotation and the entrance is
    /// sent DoToggle. Without one, the owner is parented to the pickup node. Afterwards, a
    /// coroutine removes the owner once out of range (entrance) or behind the car camera.
    /// </summary>
    private IEnumerator ShopOwnerInteraction()
    {
        GameObject owner;
        if (selectedJob.shop.shopEntrance != null)
        {
            Vector3 ownerPosition = selectedJob.shop.shopEntrance.link.transform.position + selectedJob.shop.shopEntrance.link.transform.forward * -2.5f;

            owner = Instantiate(shopOwnerPrefab, ownerPosition, selectedJob.shop.shopEntrance.link.transform.rotation);

            selectedJob.shop.shopEntrance.gameObject.SendMessage("DoToggle", owner);
        }
        else
            owner = Instantiate(shopOwnerPrefab, selectedJob.from.transform);

        owner.GetComponent<sNPCAppearence>().npcIndex = selectedJob.shop.shopKeeperIndex;
        sShopNPC npc = owner.GetComponent<sShopNPC>();
        npc.npcDataIndex = selectedJob.shop.shopKeeperIndex;

        // The package will appear one unit to the owner's right.
        packageSpawnPoint = owner.transform.position + owner.transform.right * 1.0f;

        currentShopOwner = owner;


        yield return new WaitUntil(() => npc.camTarget.activeSelf == false);

        if (selectedJob.shop.shopEntrance != null)
            StartCoroutine(DestroyOnceOutOfRange(owner));
        else
            StartCoroutine(DestroyOnceOutOfSight(owner));

        yield return null;
    }

    /// <summary>
    /// Removes the object once it lies behind the car camera, when the dot product of its offset
    /// with the camera's forward goes negative; an object 3 units straight behind gives -3.
    /// </summary>
    private IEnumerator DestroyOnceOutOfSight(GameObject g)
    {
        yield return new WaitUntil(() => Vector3.Dot(g.transform.position - carCam.position, carCam.forward) < 0);
        Destroy(g);
    }

    /// <summary>
    /// Removes the object once it is more than 20 units from the car camera.
    /// </summary>
    private IEnumerator DestroyOnceOutOfRange(GameObject g)
    {
        yield return new WaitUntil(() => (g.transform.position - carCam.position).magnitude > 20);
        Destroy(g);
    }

    /// <summary>
    /// Finishes once the car has stayed within 4 units of the node at a speed below 0.2 for over
    /// one second of scaled time. Leaving the radius resets the timer, while moving fast inside it
    /// only pauses it.
    /// </summary>
    private IEnumerator WaitUntilCarInRange(sMapNode node)
    {
        float timer = 0f;
        while (true)
        {
            if (Vector3.Distance(navigation.car.transform.position, node.transform.position) < 4f)
            {
                if (navigation.car.rb.linearVelocity.magnitude < 0.2f)
                    timer += Time.deltaTime;
            }
            else
                timer = 0;

            if (timer > 1f)
                break;

            yield return null;
        }

    }

    /// <summary>
    /// The effect is placed relative to t and then detached, so it stays in the world when t is
    /// destroyed.
    /// </summary>
    public void SpawnPoofParticles(Transform t)
    {
        Instantiate(poofPrefab, t).transform.parent = null;
    }

    GameObject SpawnTempPackages()
    {
        return SpawnTempPackages(selectedJob.from.transform.position);
    }
    /// <summary>
    /// Builds a world-space package: an empty "Payload" object with a PayloadObject at the given
    /// point, scaled by 1.5, holding one instance of the job's payload prefab. The prefab keeps its
    /// physics until RemovePhysics is called.
    /// </summary>
    GameObject SpawnTempPackages(Vector3 position)
    {
        GameObject go = new GameObject("Payload");
        go.AddComponent<PayloadObject>();
        go.transform.position = position;
        go.transform.localScale *= 1.5f;
        go.transform.parent = null;

        Instantiate(selectedJob.payloadPrefab, go.transform);
        SpawnPoofParticles(go.transform);

        return go;
    }

    /// <summary>
    /// Variant for a package that starts in hand: a PayloadPickUpObject holder at the origin, with
    /// physics removed at once and no poof effect.
    /// </summary>
    GameObject SpawnTempPackagesInHands()
    {

        GameObject go = new GameObject("PayloadPickup");
        go.AddComponent<PayloadPickUpObject>();
        go.transform.position = Vector3.zero;
        go.transform.localScale *= 1.5f;
        go.transform.parent = null;

        Instantiate(selectedJob.payloadPrefab, go.transform);

        RemovePhysics(go);
        return go;
    }

    private void RemovePhysics()
    {
        if (currentPayload == null)
            return;

        RemovePhysics(currentPayload);
    }

    /// <summary>
    /// Removes spring joints and rigidbodies from the object and all its children, so nothing on it
    /// is moved by physics afterwards.
    /// </summary>
    private void RemovePhysics(GameObject ob)
    {
        foreach (var joint in ob.GetComponentsInChildren<SpringJoint>())
        {
            Destroy(joint);
        }

        foreach (var rb in ob.GetComponentsInChildren<Rigidbody>())
        {
            Destroy(rb);
        }
    }

    /// <summary>
    /// Draws the tab strip: a row of 38 tiles at y 24, then local, intercity (only with active
    /// tunnel nodes) and challenges (only with a ChallengeManager), each placed at the previous
    /// tab's right edge. While paused, a horn or inventory press switches between local and
    /// intercity. The R.lget value is restored at the end.
    /// </summary>
    private void ModeTabs()
    {
        int l = R.lget();
        R.lset(1);
        for (int i = 0; i < 38; i++)
        {
            R.spr(8, 0, 8 + i * 8, 24, 8, 8);
        }

        float p = TabButton("local", 16, 8, "LocalTab", tab == 0);

        bool hasIntercity = false;
        if (TunnelNodesActive())
        {
            p = TabButton("intercity", p, 8, "IntercityTab", tab == 1);
            hasIntercity = true;
        }

        if (challengeManager)
            p = TabButton("challenges", p, 8, "ChallengesTab", tab == 2);

        if (PauseSystem.paused)
        {
            if (sInputManager.players[0].hornPressed || sInputManager.players[0].inventoryPressed)
            {
                if (tab == 0)
                {
                    if (hasIntercity)
                        IntercityTab();
                }
                else if (tab == 1)
                {
                    LocalTab();
                }
            }
        }
        R.lset(l);
    }

    /// <summary>
    /// True when any tunnel node's node is in navigation.nodes. On a change from false to true it
    /// sets previousTab to 1, so Resume opens the intercity tab the first time tunnels become
    /// reachable.
    /// </summary>
    bool TunnelNodesActive()
    {
        bool found = false;
        for (int i = 0; i < tunnelNodes.Length; i++)
        {
            if (navigation.nodes.Contains(tunnelNodes[i].node))
            {
                found = true;
                break;
            }
        }

        if (found && !tunnelNodesActive)
            SetTabToIntercity();

        tunnelNodesActive = found;
        return found;
    }
    /// <summary>
    /// Draws one tab (label length + 2) * 8 pixels wide, so "local" is 56, and returns its right
    /// edge for the next tab. Hovering lowers the top by one pixel, and clicking invokes the
    /// callback by name.
    /// </summary>
    float TabButton(string name, float x, float y, string callback, bool focused)
    {
        Vector2 p = new Vector2(x, y);
        float width = (name.Length + 2) * 8;
        if (MouseOver((int)x / 8, (int)y / 8, (int)width / 8, 3))
        {
            mouseIcon = 128;
            if (mouseButton)
            {
                mouseIcon = 160;
            }
            y++;
        }

        nav.Cancel();

        if (focused)
        {
            R.lset(1);
        }
        else
        {
            R.lset(0);
        }

        R.spr(0, 0, x, y, 8, 8);
        R.spr(0, 8, x, y + 8, 8, 8);
        // The bottom row uses p.y, the y before the hover shift, so the tab's lower edge stays
        // put.
        R.spr(0, 24, x, p.y + 16, 8, 8);

        for (int i = 8; i < width - 8; i += 8)
        {
            R.spr(8, 0, x + i, y, 8, 8);
        }
        R.spr(16, 0, x + width - 8, y, 8, 8);
        R.spr(16, 8, x + width - 8, y + 8, 8, 8);
        R.spr(16, 24, x + width - 8, p.y + 16, 8, 8);
        for (int i = 8; i < width - 8; i += 8)
        {
            R.spr(8, 8, x + i, p.y + 16, 8, 8);
        }

        R.fput(LocalizationDictionary.Translate(name), x + 8, y + 8, 0, 13, 0);

        if (MouseOver((int)x / 8, (int)y / 8, (int)width / 8, 3) && mouseButtonDown)
        {
            Invoke(callback, 0);
        }

        nav.Cancel();
        return x + width;
    }

    bool pickingJobs = false;

    List<Job> jobsBackup;

    /// <summary>
    /// Swaps jobs and jobsBackup, so the local and intercity tabs each keep their own offered jobs
    /// while the other is shown, then re-enables refilling.
    /// </summary>
    void LocalTab()
    {
        if (tab == 0)
            return;
        tab = 0;
        previousTab = tab;



        Job[] remember = jobs.ToArray();

        ClearJobs();

        foreach (var job in jobsBackup)
        {
            jobs.Add(job);
        }

        jobsBackup = remember.ToList();

        pickNewJobs = true;
        intercityJobs = false;

    }

    /// <summary>
    /// Saves the current list to jobsBackup and fills jobs with the challenges from
    /// GetClosestChallenges(3), priced like CalculatePrice with no bonus distance. Refilling is
    /// turned off, and switching to local or intercity restores the saved list.
    /// </summary>
    void ChallengesTab()
    {
        if (tab == 2)
            return;
        tab = 2;

        previousTab = tab;

        jobsBackup = new List<Job>();
        foreach (var job in jobs)
        {
            jobsBackup.Add(job);
        }

        ClearJobs();
        var jobList = challengeManager.GetClosestChallenges(3);
        foreach (var challenge in jobList)
        {
            Job newJob = new Job(challenge);
            newJob.path = navigation.FindPath(newJob.from, newJob.to);
            // Path length is divided by 1000 to give the km figure that pricePerKM multiplies, as
            // in job generation.
            newJob.distance = sPathFinder.PathLength(newJob.path) / 1000f;
            newJob.price = (newJob.distance * pricePerKM) * (newJob.mass + 1) + priceBase;
            jobs.Add(newJob);
        }

        pickNewJobs = false;
    }
    /// <summary>
    /// Swaps lists like LocalTab and sets intercityJobs so new jobs target tunnel nodes. jobsBackup
    /// stays null until a tab switch has stored a list, hence the check.
    /// </summary>
    void IntercityTab()
    {
        if (tab == 1)
            return;

        tab = 1;

        previousTab = tab;

        intercityJobs = true;
        Job[] remember = jobs.ToArray();


        ClearJobs();

        if (jobsBackup != null)
            foreach (var job in jobsBackup)
            {
                jobs.Add(job);
            }

        jobsBackup = remember.ToList();

        pickNewJobs = true;
    }

    /// <summary>
    /// Draws the offered jobs, index 0 at the top. Each box shows a title, alternates between km
    /// and kg, and shows a price (crossed out when too heavy while low on energy) or a challenge's
    /// stars and time. Hovering shows the job name and clicking previews it. The right panel shows
    /// the preview's map and a start button.
    /// </summary>
    public void DrawJobList()
    {
        var smallTitle = R.fput(LocalizationDictionary.Translate("available jobs"), 12, 36, 0, 13, 0);

        // While short of jobCount, a status line sits below the jobs at row 6.5 + 4 per job; with
        // 2 jobs that is row 14.5, pixel 116.
        if (jobs.Count < jobCount)
        {
            string[] frames = { "[-]", "[\\]", "[I]", "[/]" };
            // Steps through the four frames four times per unscaled second.
            string tempLoadingText = frames[(int)(Time.unscaledTime * 4) % frames.Length];

            bool offline = jobsOffline;
            if (EndingManager.instance.currentEnding == EndingManager.Ending.shutdown)
                offline = true;

            if (offline)
            {
                R.fput(LocalizationDictionary.Translate("offline"), 12, (6.5f + 4 * jobs.Count) * 8, 0, 13, 0);
            }
            else
                R.fput(LocalizationDictionary.Translate("searching") + " " + tempLoadingText, 12, (6.5f + 4 * jobs.Count) * 8, 0, 13, 0);
        }

        Vector3 position = new Vector3(1, 6);
        // Walking backwards lets expired jobs be removed in the same pass without skipping the
        // next one.
        for (int i = jobs.Count - 1; i >= 0; i--)
        {
            var job = jobs[i];
            // Displayed weight: a mass of 0.6 with maxCapacity 3 shows as 70 kg.
            var kg = (int)(job.mass / maxCapacity * 350f);

            string s = LocalizationDictionary.Translate(job.from.town.name);
            string name = s + "-" + LocalizationDictionary.Translate(job.to.town.name);
            if (job.from.town.name == job.to.town.name)
                name = s;

            if (intercityJobs)
                name = LocalizationDictionary.Translate(job.to.name);

            float height = 3;
            if (job.isChallenge)
                height = 5;

            float y = position.y + i * (height + 1);
            float x = position.x;
            // The previewed job's box is moved one column right.
            if (jobPreview == jobs[i])
                x = position.x + 1;

            drawBox(x, y, 15, height, false);

            R.lset(R.lget() + 1);
            R.fput(name, x * 8 + 8, y * 8, 0, 13, 0);
            R.lset(R.lget() - 1);


            // Alternates every two unscaled seconds between distance and weight.
            if (Time.unscaledTime % 4.0f > 2.0f)
            {
                string km = LocalizationDictionary.Translate("#km").Replace("#", Round(job.distance).ToString());
                R.fput(km, x * 8 + 8 + 4, y * 8 + 8 + 4, 0, 13, 0);
            }
            else
            {
                string kgText = LocalizationDictionary.Translate("#kg").Replace("#", kg.ToString());
                R.fput(kgText, x * 8 + 8 + 4, y * 8 + 8 + 4, 0, 13, 0);
            }
            if (job.isChallenge == false)
            {
                R.fput(ToMoney(job.price), (x + 8.5f) * 8, (y + 1.5f) * 8, 0, 13, 0);

                if (kg > tiredWeightLimitThreashold && hud.LowEnergy())
                {
                    Crossout(ToMoney(job.price), x + 8.5f, y + 1.5f);
                }
            }
            else
            {
                string stars = "";
                for (int j = 0; j < job.challenge.difficulty; j++)
                    stars += "*";
                // Pads the star string with spaces to five characters.
                for (; stars.Length < 5; stars += " ")
                    ;
                put(stars, x + 8.5f, y + 1.5f);

                if (job.challenge.set.complete)
                    put("complete", x + 3.0f, y + 3.5f);
                else
                {

                    put("deliver in", x + 4, y + 3);
                    put(GetMinutes(job.challenge.timeToBeat) + " or less", x + 2, y + 4);
                }
            }



            // The hover area is 16 tiles wide and one row taller than the box. canAfford false
            // only stops the second-click action; the job can still be previewed.
            if (MouseOver((int)x, (int)y, 16, (int)height + 1))
            {
                mouseIcon = 128;
                bool canAfford = true;
                R.lset(1);

                // Only set when not viewing a job
                if (jobPreview == null)
                    R.fput(LocalizationDictionary.Translate(job.name), 16 * 8, 4 * 8, 0, 13, 0);

                if (kg > tiredWeightLimitThreashold && hud.LowEnergy())
                {
                    R.fput(LocalizationDictionary.Translate("not enough energy"), mouse.x, mouse.y - 8, 0, 13, 0);
                    canAfford = false;
                }

                R.lset(0);

                if (mouseButton)
                {
                    mouseIcon = 160;
                }
                if (mouseButtonUp)
                {
                    // A second click on the previewed job moves focus to the start button zone on
                    // a controller. With a mouse, the preview is cleared and then set again by the
                    // next check, so it stays open and the map offset resets.
                    if (jobPreview == jobs[i] && canAfford)
                    {
                        if (hud.controls.OnController())
                            nav.GoToZone(new Rect(128, 224, 72, 24));
                        else
                            jobPreview = null;
                    }
                    if (jobPreview != jobs[i])
                    {
                        jobPreview = jobs[i];
                        offset.x = 0;
                        offset.y = 0;
                    }
                }
            }

            // An expired job leaves the list and, if it was previewed, the preview too.
            if (job.Expired())
            {
                if (jobPreview == jobs[i])
                    jobPreview = null;
                jobs.Remove(jobs[i]);
            }
        }

        if (jobPreview == null)
        {
            drawBox(17, 4, 21, 25);
        }
        else
        {
            DrawMap(144, 40, 160, jobPreview.from.transform.position, jobPreview.to.transform.position, jobPreview.name);

            if (jobPreview.isChallenge)
            {
                drawBox(18, 6, 10, 2, false, "best time");
                put("         ", 19, 7);
                string best = jobPreview.challenge.set.bestTime == 0 ? "not set" : " " + GetMinutes((int)jobPreview.challenge.set.bestTime);
                put(best, 19, 7);
            }

            // A job too heavy while energy is low gets no start button.
            if (jobPreview.mass / maxCapacity * 350f > tiredWeightLimitThreashold && hud.LowEnergy())
                return;

            Button("start job", R.width / 2 / 8, 28, "ConfirmJob");
        }
    }


    /// <summary>
    /// Overlays one tile per character, starting at the price's tile position.
    /// </summary>
    void Crossout(string s, float x, float y)
    {
        for (int i = 0; i < s.Length; i++)
        {
            tile(24, 8, x + i, y);
        }
    }

    /// <summary>
    /// Promotes jobPreview to selectedJob, starts CheckJobProgress from the shop, records the
    /// result figures and moves gamepad focus to the close button zone. It is called by name from
    /// the start button and from ResetDelivery, and jobPreview must be non-null on entry.
    /// </summary>
    void ConfirmJob()
    {
        selectedJob = jobPreview;
        hud.desktop.tutorial = false;

        StartCoroutine(CheckJobProgress(false, Vector3.zero));

        SaveResultsData(selectedJob.distance, selectedJob.bonusDistance, selectedJob.mass);

        nav.GoToZone(new Rect(216, 200, 40, 24));
        jobPreview = null;
        // When started from the pause menu, pause is toggled off and toggled again 0.1 s later
        // through the pause system's Invoke; the confirm sound plays only in this case.
        if (PauseSystem.paused)
        {
            PauseSystem.pauseSystem.TogglePaused();
            PauseSystem.pauseSystem.Invoke("TogglePaused", 0.1f);
            audioSource.PlayOneShot(confirm, 1f);
        }
    }
    /// <summary>
    /// Measures the translated title by drawing it off screen at y -32, then converts the width to
    /// tiles plus one. The button is two tiles wider on hover and back to normal while pressed, and
    /// it invokes the callback on release. The box is drawn between two draws of the title.
    /// </summary>
    void Button(string title, float x, float y, string callback)
    {
        Vector2 p = new Vector2(x, y);
        title = LocalizationDictionary.Translate(title);
        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.center;
        float length = R.fput(title, x * 8, -32, 0, 13, 0);
        length = length / 8 + 1f;
        if (MouseOver((int)(p.x - length / 2.0f), (int)p.y, (int)length + 1, 3))
        {
            mouseIcon = 128;
            length += 2;
            if (mouseButton)
            {
                mouseIcon = 160;
                length -= 2;
            }
            if (mouseButtonUp)
            {
                Invoke(callback, 0);
            }
        }

        R.fput("   " + title + "   ", p.x * 8 + 4, p.y * 8 + 8, 0, 13, 0);
        drawBox(p.x - length / 2.0f, p.y, length, 2);
        R.fput(title, p.x * 8 + 4, p.y * 8 + 8, 0, 13, 0);
    }

    /// <summary>
    /// Formats seconds as minutes:seconds, padding a single-digit remainder: 75 gives "1:15" and 65
    /// gives "1:05".
    /// </summary>
    public string GetMinutes(float secconds)
    {
        var minutes = ((int)secconds / 60).ToString() + ":";
        var secs = (secconds % 60).ToString();
        if (secs.Length < 2)
            secs = "0" + secs;
        return minutes + secs;
    }

    /// <summary>
    /// Draws a w by 188 window onto a 256 by 256 map sprite, centred on fromPosition plus the drag
    /// offset and clamped to the sprite edges. It adds a moving scan band, route icons and hover
    /// tooltips. Icons queued with NewMapIcon are drawn and then cleared, so they must be queued
    /// again every frame.
    /// </summary>
    public void DrawMap(float x, float y, float w, Vector3 fromPosition, Vector3 toPosition, string name)
    {
        drawBox(x / 8f - 1, y / 8f - 1, w / 8f + 1, 25, false);
        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
        R.fput(LocalizationDictionary.Translate(name), x - 8 + 8, y - 8, 0, 13, 0);

        float mapSprY = mapSpr.y;
        Vector2 fromMapPoint = WorldToMapPoint(fromPosition);
        int mapHeight = 188;
        // With w 256, mapX is 0. With w 160 and the from point at map x 200, mapX = clamp(200 -
        // 80, 0, 96) = 96; vertically the limit is 256 - 188 = 68.
        int mapX = (int)Mathf.Clamp(fromMapPoint.x + offset.x - w / 2f, 0f, 256f - w);
        int mapY = (int)Mathf.Clamp(fromMapPoint.y + offset.y - mapHeight / 2f, 0, 256 - mapHeight);
        float scanTime = Time.unscaledTime * 0.1f;

        // Without GPS in the city named Mountain Town, Perlin noise picks one of two sprite rows
        // each frame and the scan moves much faster. The method then returns before panning and
        // icons.
        if (!GPSEnabled && cityName == "Mountain Town")
        {
            float noise = Mathf.PerlinNoise1D(Time.unscaledTime * 4);
            mapSprY = 832 + ((noise > 0.25f) ? 0 : 256);
            scanTime = Time.unscaledTime * mapHeight / 2f;
        }

        R.spr(mapSpr.x + mapX, mapSprY + mapY, x, y, w, mapHeight, MirrorMode.mirrored);
        // The scan band is 8 pixels tall without GPS and 2 with it, and wraps within the window
        // height minus the band.
        float scanOffset = 256f * scanTime % (mapHeight - ((!GPSEnabled) ? 8 : 2));
        R.spr(mapSpr.x + mapX + 1f, mapSprY + mapY + scanOffset, x, y + scanOffset, w, (!GPSEnabled) ? 8 : 2, MirrorMode.mirrored);

        if (!GPSEnabled && cityName == "Mountain Town")
            return;

        // The offset is recomputed from the clamped view, so the map can't be dragged past its
        // edges.
        offset.x = mapX + w / 2f - fromMapPoint.x;
        offset.y = mapY + mapHeight / 2f - fromMapPoint.y;

        if (MouseOver((int)(x / 8f - 1), (int)(y / 8f - 1), (int)(w / 8f + 1), 26, false))
        {
            mouseIcon = 144;
            if (mouseButtonDown)
            {
                // Dragging works in screen pixels: the anchor is mouse plus offset at press, and
                // the offset follows as anchor minus mouse.
                mouseStart = mouse + offset;
            }
            else if (mouseButton)
            {
                mouseIcon = 160;
                offset = mouseStart - mouse;
            }
        }

        nav.Cancel();

        // Both points at zero means there is no route, so no icons are added.
        if (fromPosition != Vector3.zero || toPosition != Vector3.zero)
        {
            // The delivery icon shows while previewing (progress 0) or after pickup. The pickup
            // icon shows in every state except carrying.
            if(progress == 0 || progress > 1)
            {
                if (name != "low fuel")
                {
                    NewMapIcon("delivery", toPosition, 16, 48, 14, 14, 5f, 2f);
                }

            }
            if (progress != 2)
            {
                if (name != "low fuel")
                {
                    NewMapIcon("pick up", fromPosition, 0, 48, 14, 14, -5f, 2f);
                }
            }
        }

        for (int i = 0; i < mapIcons.Count; i++)
        {
            MapIcon icon = mapIcons[i];
            Vector2 iconpos = icon.pos + new Vector2(x - mapX, y - mapY);

            float iconpx = iconpos.x;
            float iconpy = iconpos.y;

            // Icons outside the window are pinned 8 pixels inside its edge, with an arrow on the
            // side they lie beyond. Text-only labels are drawn only when not pinned.
            iconpos.x = Mathf.Clamp(iconpos.x, x + 8, x + w - 8);
            iconpos.y = Mathf.Clamp(iconpos.y, y + 8, y + mapHeight - 8);

            if (icon.textonly)
            {
                if (iconpx == iconpos.x && iconpy == iconpos.y)
                {
                    R.fontOptions.alignment = sFancyText.FontOptions.Alignment.center;
                    R.fput(icon.label, iconpos.x, iconpos.y, 128, 13, 0f);
                }
            }
            else
            {
                if (iconpx < iconpos.x)
                    R.spr(32, 48, x - 7, (int)iconpos.y - 12, 7, 10, true);
                if (iconpx > iconpos.x)
                    R.spr(32, 48, x + w, (int)iconpos.y - 12, 7, 10);
                if (iconpy < iconpos.y)
                    R.spr(40, 56, (int)iconpos.x - 6, y - 8, 8, 8);
                if (iconpy > iconpos.y)
                    R.spr(40, 48, (int)iconpos.x - 6, y + mapHeight, 8, 8);

                // Bob height is |sin(t * frequency) * amplitude|, so amplitude 5 and frequency 2
                // lift the icon up to 5 pixels, repeating at twice the base rate.
                float h = Mathf.Abs(Mathf.Sin(Time.unscaledTime * icon.bobFrequency) * icon.bobAmplitude);
                R.spr((int)icon.sp.x, (int)icon.sp.y, (int)(iconpos.x - icon.ss.x / 2f), (int)(iconpos.y - icon.ss.y / 2f) - h, (int)icon.ss.x, (int)icon.ss.y, icon.flip);
            }
        }

        R.lset(1);

        string toolTip = "";
        for (int i = 0; i < mapIcons.Count; i++)
        {
            MapIcon icon = mapIcons[i];
            if (icon.textonly) continue;
            Vector2 iconpos = icon.pos + new Vector2(x - mapX, y - mapY);

            iconpos.x = Mathf.Clamp(iconpos.x, x + 8, x + w - 8);
            iconpos.y = Mathf.Clamp(iconpos.y, y + 8, y + mapHeight - 8);

            // Labels of all hovered icons are joined, one per line, into a single tooltip under
            // the mouse.
            if (MouseOver(iconpos.x / 8f, iconpos.y / 8f))
            {
                if (toolTip == "")
                {
                    toolTip = icon.label;
                }
                else
                {
                    toolTip += "\n" + icon.label;
                }
            }
        }
        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.center;
        if (toolTip.Length > 0)
            R.fput(toolTip, mouse.x, mouse.y + 8, 0, 13, 0);
        R.lset(0);

        mapIcons.Clear();
    }

    /// <summary>
    /// Turns dayNightCycle.time, scaled by 24 to hours, into a 12-hour clock. 0.75 gives hour 18,
    /// shown as "06:00" with "pm". Hour 0 and noon both display as 12.
    /// </summary>
    private string GetTime()
    {
        float time = dayNightCycle.time;
        float hours = time * 24;
        float minutes = (hours - (int)hours) * 60;
        string hour = ((int)(hours % 12)).ToString();
        if (hour.Length < 2)
            hour = "0" + hour;
        if (hour == "00")
            hour = "12";
        string minute = ((int)minutes).ToString();
        if (minute.Length < 2)
            minute = "0" + minute;
        return hour + ":" + minute + "\n" + ((time < 0.5f) ? "am" : "pm");
    }

    /// <summary>
    /// Picks one of four 32-pixel icons from weather intensity. Capping at 0.999 keeps (int)(i * 4)
    /// at most 3, so intensity 0.6 gives sprite x 32 + 2 * 32 = 96. The temperature is drawn as its
    /// rounded absolute value after a minus sign, padded to two digits.
    /// </summary>
    private void DrawWeather(float x, float y)
    {
        float i = Mathf.Min(weather.intensity, 0.999f);
        int sprite = 32 + (int)(i * 4) * 32;
        string s = Mathf.Abs(Mathf.Round(dayNightCycle.Temperature())).ToString();
        if (s.Length < 2)
            s = "0" + s;

        R.spr(sprite, 0, x, y, 32, 32);

        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.center;
        R.fput("-" + s + "°", 14 + x, (48 + y) - 16, 64, 13, 0f);
        R.fput(GetTime(), 14 + x, (60 + y) - 16, 64, 10, 0f);
    }

    /// <summary>
    /// Maps world x and z from -500..500 onto 0..256 map pixels with x reversed. World (100, y,
    /// -250) gives (400 / 1000 * 256, 250 / 1000 * 256) = (102.4, 64). When MirrorMode.mirrored is
    /// set, x is flipped again.
    /// </summary>
    private Vector2 WorldToMapPoint(Vector3 point)
    {
        Vector2 result = new Vector2(500 - point.x, point.z + 500) / 1000 * 256;
        if (MirrorMode.mirrored)
            result.x = 256 - result.x;
        return result;
    }

    private bool MouseOver(int x, int y, int w, int h)
    {
        return MouseOver(x, y, w, h, false);
    }

    /// <summary>
    /// Tests the mouse against a rectangle given in 8-pixel tiles, edges excluded. The rectangle is
    /// registered with the gamepad navigator on every call, so each hit test also defines a focus
    /// zone for this frame.
    /// </summary>
    private bool MouseOver(int x, int y, int w, int h, bool playSound)
    {
        bool xx = mouse.x > x * 8 && mouse.x < (x + w) * 8;
        bool yy = mouse.y > y * 8 && mouse.y < (y + h) * 8;

        if (playSound && xx && yy)
            SelectSound(x, y, w, h);

        nav.Add(x * 8, y * 8, w * 8, h * 8);
        return xx && yy;
    }

    /// <summary>
    /// Plays the select sound only on entry, when the previous mouse position was outside the
    /// rectangle.
    /// </summary>
    private void SelectSound(int x, int y, int w, int h)
    {
        bool xx = pmouse.x > x * 8 && pmouse.x < (x + w) * 8;
        bool yy = pmouse.y > y * 8 && pmouse.y < (y + h) * 8;

        if (!xx || !yy)
            audioSource.PlayOneShot(select, 1f);
    }

    /// <summary>
    /// Rounds to two decimals: 3.14159 gives 3.14.
    /// </summary>
    public float Round(float n)
    {
        return Mathf.Round(n * 100) / 100;
    }

    /// <summary>
    /// Formats as dollars and cents by truncation: 7.499 gives "$7.49" and 7.5 gives "$7.50".
    /// </summary>
    public string ToMoney(float n)
    {
        int dollars = (int)n;
        string cents = ((int)(n * 100f) % 100).ToString();
        if (cents.Length < 2)
            cents = "0" + cents;
        return "$" + dollars + "." + cents;
    }

    /// <summary>
    /// Adds at most one generated job per call, up to jobCount + 1 entries. Nothing is added
    /// offline or in the shutdown ending, or when GenerateJobBetter returns null. The current count
    /// is passed as the index, which picks the town pattern.
    /// </summary>
    public void PickJobs()
    {
        bool offline = jobsOffline;
        if (EndingManager.instance.currentEnding == EndingManager.Ending.shutdown)
            offline = true;

        if (offline)
            return;

        int amountOfJobs = jobCount + 1;
        if (jobs.Count < amountOfJobs)
        {
            Job job = GenerateJobBetter(jobs.Count);
            if (job != null)
            {
                audioSource.PlayOneShot(newJob, 1f);
                jobs.Add(job);
            }
        }
    }
    /// <summary>
    /// Builds one job whose towns depend on its list position. With two towns, or on the intercity
    /// tab, start and end are neighbours from a random town. With three or more, index 0 stays in
    /// the town nearest the car, 1 and 2 run from it to the next one or two towns, and 3 and 4 run
    /// between those two. Other indices use the first town for both.
    /// </summary>
    public Job GenerateJobBetter(int index)
    {
        List<Transform> towns = new List<Transform>();
        for (int i = 0; i < navigation.towns.Length; i++)
        {
            if (navigation.towns[i].gameObject.activeSelf)
                towns.Add(navigation.towns[i]);
        }

        int closestIndex = -1;
        for (int i = 0; i < towns.Count; i++)
        {
            if (closestIndex == -1)
                closestIndex = i;

            float distance = Vector3.Distance(towns[i].position, navigation.car.transform.position);
            float closestDistance = Vector3.Distance(towns[closestIndex].position, navigation.car.transform.position);
            if (distance < closestDistance)
            {
                closestIndex = i;
            }
        }

        if (towns.Count == 0)
            return null;

        Transform start = towns[0];
        Transform end = towns[0];

        // With a single town on the intercity tab, (0 + 1) % 1 is 0, so start and end are the same
        // town.
        if (towns.Count == 2 || intercityJobs)
        {
            int r = UnityEngine.Random.Range(0, towns.Count);
            start = towns[r];
            end = towns[(r + 1) % towns.Count];
        }
        else if (towns.Count >= 3)
        {
            switch (index)
            {
                case 0:
                    start = towns[closestIndex];
                    end = towns[closestIndex];
                    break;
                case 1:
                    start = towns[closestIndex];
                    end = towns[(closestIndex + 1) % towns.Count];
                    break;
                case 2:
                    start = towns[closestIndex];
                    end = towns[(closestIndex + 2) % towns.Count];
                    break;
                case 3:
                    start = towns[(closestIndex + 1) % towns.Count];
                    end = towns[(closestIndex + 2) % towns.Count];
                    break;
                case 4:
                    start = towns[(closestIndex + 2) % towns.Count];
                    end = towns[(closestIndex + 1) % towns.Count];
                    break;
            }
        }

        // Draws random shops until one lies in the start town. After 10000 draws it gives up and
        // keeps the last shop drawn.
        int safetyBlock = 10000;
        Job job;
        ShopInfo shopNode;
        do
        {
            shopNode = navigation.shopNodes[UnityEngine.Random.Range(0, navigation.shopNodes.Count)];
            safetyBlock -= 1;

            if (safetyBlock < 0)
                break;

        } while (shopNode.node.town != start);

        sMapNode destNode;
        TunnelNode tunnelNode = null;
        int foundDestinationIndex = -1;

        safetyBlock = 10000;
        // Destination draws skip the shop's own node, its town when sameTownDeliveries is false,
        // inactive towns and any town but end. If all 10000 draws fail, destNode is the last node
        // drawn and foundDestinationIndex stays -1.
        if (intercityJobs == false)
        {
            while (true)
            {
                int destinationIndex = UnityEngine.Random.Range(0, navigation.destinationNodes.Count);
                destNode = navigation.destinationNodes[destinationIndex];

                safetyBlock -= 1;

                if (safetyBlock < 0)
                    break;

                if (destNode == shopNode.node)
                    continue;

                if (sameTownDeliveries == false)
                {
                    if (destNode.town == shopNode.node.town) continue;
                }


                if (towns.Contains(destNode.town) == false) continue;
                if (destNode.town != end) continue;
                foundDestinationIndex = destinationIndex;
                break;
            }
        }
        else
        {
            // Intercity picks a random tunnel node; if that node is not in the navigation graph,
            // no job is made on this call.
            tunnelNode = tunnelNodes[UnityEngine.Random.Range(0, tunnelNodes.Length)];
            if (navigation.nodes.Contains(tunnelNode.node) == false)
                return null;

            destNode = tunnelNode.node;
        }

        job = new Job(shopNode, destNode);
        job.path = navigation.FindPath(job.from, job.to);
        job.distance = sPathFinder.PathLength(job.path) / 1000f;
        // Both city names start as this city, and intercity jobs overwrite destCityName with the
        // tunnel node's name. OnDestroy saves these names, and CheckForIntercityDelivery compares
        // them with cityName.
        job.startingCityName = cityName;
        job.destCityName = cityName;
        job.destinationIndex = foundDestinationIndex;

        job.bonusDistance = 0;
        // Intercity jobs add a random distances entry below distanceCutoff plus
        // distanceToOtherTown, divided by 1000. The entry's index becomes destinationIndex, which
        // the next scene reads as an index into its allDestinationNodes.
        if (tunnelNode)
        {
            int r = UnityEngine.Random.Range(0, tunnelNode.distances.Length);
            while (tunnelNode.distances[r] >= tunnelNode.distanceCutoff)
                r = UnityEngine.Random.Range(0, tunnelNode.distances.Length);

            job.destinationIndex = r;
            job.destCityName = tunnelNode.name;
            job.distance += (tunnelNode.distances[r] + tunnelNode.distanceToOtherTown) / 1000f;
            // bonusDistance is the road distance from the car's nearest node to the tunnel node,
            // or to the shop for local jobs, and CalculatePrice pays it at the same per-km rate.
            job.bonusDistance = sPathFinder.PathLength(navigation.FindPath(navigation.currentClosestNode, tunnelNode.node)) / 1000f;
            job.isIntercity = true;
        }
        else
        {
            job.bonusDistance = sPathFinder.PathLength(navigation.FindPath(navigation.currentClosestNode, job.shop.node)) / 1000f;
        }

        job.price = JobPrice(job, job.bonusDistance);
        return job;
    }

    /// <summary>
    /// Alternative generator that picks the start town at random, weighted toward towns near the
    /// car by graph distance, and accepts a destination in any active town. Towns at 10 and 30 give
    /// squared weights 100 and 900, shares 0.1 and 0.9, and cumulative bounds 0.9 and 1.0, so the
    /// nearer town is chosen about 90% of the time.
    /// </summary>
    public Job GenerateJob()
    {
        List<Transform> towns = new List<Transform>();
        for (int i = 0; i < navigation.towns.Length; i++)
        {
            if (navigation.towns[i].gameObject.activeSelf)
                towns.Add(navigation.towns[i]);
        }

        if (towns.Count == 0)
            return null;

        float[] weights = new float[towns.Count];
        float total = 0;
        for (int i = 0; i < weights.Length; i++)
        {
            weights[i] = navigation.DistanceOnGraph(towns[i].position, navigation.car.transform.position);

            weights[i] *= weights[i];

            total += Mathf.Max(weights[i], 1);
        }

        float weightsTotal = 0;
        for (int i = 0; i < weights.Length; i++)
        {
            float w = weights[i] / total;
            weightsTotal += (1 - w) / (weights.Length - 1);
            weights[i] = weightsTotal;
        }

        float r = UnityEngine.Random.Range(0, weightsTotal);

        int townIndex = -1;
        for (int i = 0; i < weights.Length; i++)
        {
            if (r <= weights[i])
            {
                townIndex = i;
                break;
            }
        }

        // Used when the random value lies above every cumulative bound.
        if (townIndex < 0)
        {
            Debug.Log("Picking random town :/");
            townIndex = UnityEngine.Random.Range(0, weights.Length);
        }
        var town = towns[townIndex];

        int safetyBlock = 10000;
        ShopInfo shopNode;
        do
        {
            shopNode = navigation.shopNodes[UnityEngine.Random.Range(0, navigation.shopNodes.Count)];
            safetyBlock -= 1;

            if (safetyBlock < 0)
            {
                Debug.LogError("Stuck in shop finding loop");
                break;
            }

        } while (shopNode.node.town != town);

        sMapNode destNode;
        TunnelNode tunnelNode = null;
        int foundDestinationIndex = -1;

        safetyBlock = 10000;
        if (intercityJobs == false)
        {
            while (true)
            {
                int destinationIndex = UnityEngine.Random.Range(0, navigation.destinationNodes.Count);
                destNode = navigation.destinationNodes[destinationIndex];

                safetyBlock -= 1;

                if (safetyBlock < 0)
                {
                    Debug.LogError("Stuck in destination finding loop");
                    break;
                }

                if (destNode == shopNode.node)
                    continue;

                if (sameTownDeliveries == false)
                {
                    if (destNode.town == shopNode.node.town) continue;
                }


                if (towns.Contains(destNode.town) == false) continue;
                foundDestinationIndex = destinationIndex;
                break;
            }
        }
        else
        {
            tunnelNode = tunnelNodes[UnityEngine.Random.Range(0, tunnelNodes.Length)];
            if (navigation.nodes.Contains(tunnelNode.node) == false)
                return null;

            destNode = tunnelNode.node;
        }


        Job job = new Job(shopNode, destNode);

        job.path = navigation.FindPath(job.from, job.to);
        job.distance = sPathFinder.PathLength(job.path) / 1000f;

        job.startingCityName = cityName;
        job.destCityName = cityName;
        job.destinationIndex = foundDestinationIndex;

        job.bonusDistance = 0;
        if (tunnelNode)
        {
            int distanceIndex = UnityEngine.Random.Range(0, tunnelNode.distances.Length);
            while (tunnelNode.distances[distanceIndex] >= tunnelNode.distanceCutoff)
                distanceIndex = UnityEngine.Random.Range(0, tunnelNode.distances.Length);

            job.destinationIndex = distanceIndex;
            job.destCityName = tunnelNode.name;
            job.distance += (tunnelNode.distances[distanceIndex] + tunnelNode.distanceToOtherTown) / 1000f;
            job.bonusDistance = sPathFinder.PathLength(navigation.FindPath(navigation.currentClosestNode, tunnelNode.node)) / 1000f;
            job.isIntercity = true;
        }
        else
        {
            job.bonusDistance = sPathFinder.PathLength(navigation.FindPath(navigation.currentClosestNode, job.shop.node)) / 1000f;
        }

        job.price = JobPrice(job, job.bonusDistance);

        return job;
    }


    /// <summary>
    /// Queues an icon at a world point for the next DrawMap, with a as bob amplitude and f as bob
    /// frequency. Once more than 100 icons are queued, further ones are dropped.
    /// </summary>
    public void NewMapIcon(string label, Vector3 point, int sx, int sy, int sw, int sh, float a, float f)
    {
        NewMapIcon(label, point, sx, sy, sw, sh, a, f, false, false);
    }

    public void NewMapIcon(string label, Vector3 point, int sx, int sy, int sw, int sh, float a, float f, bool flip, bool textonly = false)
    {
        if (mapIcons.Count > 100)
            return;
        mapIcons.Add(new MapIcon(label, WorldToMapPoint(point), new Vector2(sx, sy), new Vector2(sw, sh), flip, a, f, textonly));
    }
    /// <summary>
    /// Queued marker data. pos is already in map pixels from WorldToMapPoint, and the label is
    /// translated when the icon is created, so DrawMap only offsets and clamps it.
    /// </summary>
    public class MapIcon
    {
        public Vector2 pos;
        public Vector2 sp;
        public Vector2 ss;
        public string label;
        public bool flip;
        public float bobAmplitude;
        public float bobFrequency = 1;
        public bool textonly;
        public MapIcon(string name, Vector3 mapPos, Vector2 p, Vector2 s, bool flip, float a, float f, bool textonly = false)
        {
            this.flip = flip;
            label = LocalizationDictionary.Translate(name);
            pos = mapPos;
            sp = p;
            ss = s;
            bobAmplitude = a;
            bobFrequency = f;
            this.textonly = textonly;
        }
    }

    /// <summary>
    /// An offered or running delivery: pickup and drop-off nodes, payload prefab with summed mass,
    /// route and pricing, an optional challenge, and the fields saved for the next scene.
    /// </summary>
    [Serializable]
    public class Job
    {
        public ShopInfo shop;
        public sMapNode from;
        public sMapNode to;
        public GameObject payloadPrefab;
        /// <summary>
        /// Stays -1 when the prefab was given directly, as for challenges; otherwise it is the
        /// PayloadManager index that OnDestroy saves.
        /// </summary>
        public int payloadIndex;
        public float distance;
        public float bonusDistance;
        public float price;
        public float mass;
        public ChallengeManager.Challenge challenge;
        public bool isChallenge;
        public List<sPathFinder.Link> path;
        public string name;
        public bool isIntercity;
        private float duration;
        private float timeStart;

        /// <summary>
        /// Local job from a shop with a random payload of that shop; its name is the shop's name.
        /// </summary>
        public Job(ShopInfo shop, sMapNode t) : this(shop, t, null)
        {
            name = shop.name;
            isChallenge = false;
        }

        public string destCityName = "none";
        public string startingCityName = "none";
        /// <summary>
        /// For local jobs, the index in navigation.destinationNodes of the drop-off found; for
        /// intercity jobs, the chosen tunnel distance entry; -1 when no drop-off was found.
        /// </summary>
        public int destinationIndex = -1;

        /// <summary>
        /// Expires 30 to 119 seconds after creation. A given prefab leaves payloadIndex at -1;
        /// otherwise a random payload of the shop is used. mass is the sum of the prefab's
        /// rigidbody masses. Without a shop, from is left null.
        /// </summary>
        public Job(ShopInfo shop, sMapNode t, GameObject payload)
        {
            this.shop = shop;
            this.from = shop ? shop.node : null;
            this.to = t;
            timeStart = Time.time;
            duration = UnityEngine.Random.Range(30, 120);

            payloadIndex = -1;
            if (payload)
                payloadPrefab = payload;
            else
            {
                payloadIndex = shop.payloadIndexes[UnityEngine.Random.Range(0, shop.payloadIndexes.Length)];
                payloadPrefab = PayloadManager.instance.GetPayload(payloadIndex);
            }

            mass = 0;
            foreach (var rb in payloadPrefab.GetComponentsInChildren<Rigidbody>())
                mass += rb.mass;
        }

        /// <summary>
        /// Used when rebuilding a carried-over job: shop and name stay unset, and the payload comes
        /// from the saved index.
        /// </summary>
        public Job(sMapNode f, sMapNode t, int index)
        {
            this.from = f;
            this.to = t;
            timeStart = Time.time;
            duration = UnityEngine.Random.Range(30, 120);


            payloadIndex = index;
            payloadPrefab = PayloadManager.instance.GetPayload(payloadIndex);

            mass = 0;
            foreach (var rb in payloadPrefab.GetComponentsInChildren<Rigidbody>())
                mass += rb.mass;
        }

        /// <summary>
        /// Challenge job built from the challenge's shop, destination and payload. Its name adds
        /// the challenge index plus one, so index 0 is shown as 1.
        /// </summary>
        public Job(ChallengeManager.Challenge challenge) : this(challenge.shop, challenge.destination, challenge.payloadPrefab)
        {
            isChallenge = true;
            this.challenge = challenge;
            name = challenge.name + " " + (challenge.index + 1);
        }

        /// <summary>
        /// Measured with scaled Time.time, so expiry follows the game clock rather than real time.
        /// </summary>
        public bool Expired()
        {
            return (Time.time - timeStart) > duration;
        }

        /// <summary>
        /// Gets a new expiry timer. payloadIndex, bonusDistance, mass, destinationIndex and the
        /// city names are not copied; mass is summed again from the prefab. from is copied, so a
        /// resumed job without a shop keeps its pickup node.
        /// </summary>
        public Job Clone()
        {
            return new Job(shop, to, payloadPrefab)
            {
                from = from,
                path = path,
                distance = distance,
                isChallenge = isChallenge,
                challenge = challenge,
                name = name,
                price = price
            };
        }
    }
}
