/*
 * Runs the delivery game's heads-up display and the survival stats behind it, drawing everything
 * through a MiniRenderer. Update advances play time and polls for a path finder until a car
 * exists. After that, each Update burns fuel by speed and throttle, moves temperature toward or
 * away from its limit, and drains energy. FrameUpdate draws gauges, radio, money, clock,
 * particles, markers and warnings, then calls Display. Warnings and world markers are per-frame
 * queues: code adds to them during the frame, and FrameUpdate draws and clears them. Init loads
 * the saved stats and creates the lists, so it has to run before the car logic starts. OnDisable
 * writes the stats back.
 */
using Sov3rain.UniCSV;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Awake stores the instance in the static hud field, which DebugLog, DebugDraw and DebugLabel
/// read, so those static helpers need a live instance.
/// </summary>
public class sHUD : MonoBehaviour, IMiniRenderable
{
    public sMapNode quickResetNode;

    [Header("Fuel System")]
    public float fuelCapacity = 34.0f;
    /// <summary>
    /// DoFuelMath floors the curve value times this scale at 6, then divides by KmScale * 1000 and
    /// multiplies by speed to get fuel per second.
    /// </summary>
    [SerializeField] float fuelConsumptionScale = 14.0f;
    [SerializeField] float KmScale = 10.0f;

    [Header("Energy System")]
    public float energyCapacity = 720.0f;
    /// <summary>
    /// Each bar holds energyCapacity / energyBars units, 180 with the defaults, and LowEnergy means
    /// less than one bar.
    /// </summary>
    public int energyBars = 4;
    /// <summary>
    /// Caps warmingEffect in increaseWarming; DoTemperature spends warming at 1 per second, so 120
    /// gives two minutes of buff.
    /// </summary>
    public float maxWarmingTime = 120.0f;
    public float truckInsideWarmingScale = 1.0f;

    [Header("Tutorial")]
    public bool skipTutorial = true;
    /// <summary>
    /// With the timer at -1 and the index at -1, DoTutorial shows its first entry after 3 s of
    /// wait, that is once Time.time passes 2.
    /// </summary>
    float tutorialTimer = -1.0f;
    int tutorialIndex = -1;

    public sPathFinder navigation;
    public sRadioSystem radio;
    public GameObject sky;
    public SpriteRenderer backdrop;
    [HideInInspector] public sControlsDisplay controls;
    public DeliveryResults results;
    public DesktopDotExe desktop;

    [Space]
	public bool showInfo = true;
    [Space]
    public Transform target;
    sWeatherSystem weather;
    [HideInInspector] public sDayNightCycle dayNightCycle;
    sItemManager itemManager;

    /// <summary>
    /// Stays false only after a fresh start. While false, the control hint is drawn once play time
    /// passes 10 s, and the first pause sets it true.
    /// </summary>
    [HideInInspector] public bool hasPaused = true;

   [Header("Stats")]
    public float money = 0f;
    public float fuel = 0f;
    public float temperature = 0f;
    public float energy = 0f;
    public bool playSpeedChime = true;
    [Space]
    public double timePlayed = 0;
    public int packagesDelivered = 0;

    /// <summary>
    /// TrackCar widens these HUD-space y extremes. The reset values 0 and 400 start outside the
    /// screen range, so the first tracked point replaces both.
    /// </summary>
    public Vector2 highestCarPos = Vector2.zero;
    public Vector2 lowestCarPos = new Vector2(0f, 400f);


    [SerializeField] AnimationCurve fuelConsumption;

    [Header("Temperature")]
    public float temperatureLimit = 0f;
    public float temperatureRate = 0f;
    public float temperatureScale = 0f;
    public float warmingEffect = 0f;

    FrostEffect frostEffect;

    public AudioSource audioSource;
    [Header("Audio")]
    public AudioClip paySFX;
	public AudioClip earnSFX;
	public AudioClip notificationSFX;
    public AudioClip speedChime;

    public Dialog[] tutorial;


    [Serializable]
    public class Dialog
	{
        [TextArea(2, 2)] public string text;
        public float duration;
	}

    /// <summary>
    /// Set in Init and shared with every Marker and particle, which cache it at construction.
    /// </summary>
    [Space] MiniRenderer R;
    [HideInInspector] public sDialog dialog;
    /// <summary>
    /// Both lists are walked every FrameUpdate, and particles remove themselves from them when they
    /// expire.
    /// </summary>
    List<Particles> particles;
    List<Particles> notificationParticles;

    private void Awake()
	{
        hud = this;    
	}

	/// <summary>
	/// Caches the scene components, creates the lists, loads the saved stats and starts the speed
	/// chime. Its defaults give a new game a full tank and full energy.
	/// </summary>
	public void Init(MiniRenderer R)
	{
		this.R = R;
        weather = sky.GetComponent<sWeatherSystem>();
        dayNightCycle = sky.GetComponent<sDayNightCycle>();
        itemManager = FindFirstObjectByType<sItemManager>();
        frostEffect = GetComponent<FrostEffect>();
        results = GetComponentInChildren<DeliveryResults>();
        controls = FindFirstObjectByType<sControlsDisplay>();
        desktop = FindFirstObjectByType<DesktopDotExe>();

        dialog = GetComponentInChildren<sDialog>();
        particles = new List<Particles>();
        notificationParticles = new List<Particles>();

        // Name-based repeating invoke, four times per second.
        InvokeRepeating("UpdateFPS", 0.0f, 0.25f);

        // 60 frame-rate samples for the FPS readout. They start at 0, so the low value reads 0
        // until the buffer has filled.
        lastFrameRates = new float[60];
        markers = new();
        warnings = new List<string>();

        money = sSaveSystem.GetFloat("deliveryMoney", 0f);
        moneyVisual = money;
        fuel = sSaveSystem.GetFloat("deliveryFuel", fuelCapacity);
        timePlayed = sSaveSystem.GetInt("deliveryTimePlayed", 0);
        energy = sSaveSystem.GetFloat("deliveryEnergy", energyCapacity);
        warmingEffect = sSaveSystem.GetFloat("deliveryWarming", 0f);

        // Stored as an int flag, where 1 turns the chime on.
        playSpeedChime = sSaveSystem.GetInt("SpeedChime", 0) == 1;

        packagesDelivered = sSaveSystem.GetInt("deliveryPackagesDelivered", 0);

        hasPaused = true;
        // A one-shot start flag, cleared at once. It locks player input, forces the first-person
        // camera and sets desktop.tutorial. It leaves hasPaused false, so the first pause hands
        // control back.
        if (sSaveSystem.GetInt("deliveryStartGame", 0) == 1)
        {
            sSaveSystem.SetFloat("deliveryStartGame", 0);
            sInputManager.players[0].lockInput = true;
            sCharacterInteraction C = FindFirstObjectByType<sCharacterInteraction>();
            C.cam.firstPerson = true;
            C.cam.firstPersonMode = C.cam.firstPerson;
            desktop.tutorial = true;
            hasPaused = false;
        }

        // Temperature is not saved; every load starts at the full limit.
        temperature = temperatureLimit;

        audioSource = GetComponent<AudioSource>();

        // The coroutine loops for the component's lifetime and reads navigation.car every frame.
        StartCoroutine(DoSpeedChime());
    }

	/// <summary>
	/// Runs as a coroutine. It reads the one-shot menu-load flag, waits one frame, and only then
	/// moves the car to the saved checkpoint.
	/// </summary>
	public IEnumerator Start()
	{
        Vector3 carSpawnPosition = Vector3.zero;
        if (sSaveSystem.GetBool("deliveryLoadedFromMenu", false))
        {
            sSaveSystem.SetBool("deliveryLoadedFromMenu", false);
            carSpawnPosition = sSaveSystem.GetVector3("deliveryCurrentCheckpointPosition", Vector3.zero);
        }

        // Waiting one frame lets other objects finish their own Start before the car is
        // repositioned.
        yield return null;

        // The zero-vector default means there is no checkpoint. A real checkpoint is raised one
        // unit, and both the Transform and the Rigidbody are set so they agree.
        if (carSpawnPosition.magnitude > 0.1f)
        {
            navigation.car.transform.position = carSpawnPosition + Vector3.up;
            navigation.car.rb.position = carSpawnPosition + Vector3.up;
        }
    }

	public void Update()
	{
        // Play time keeps counting even before a car is found.
        timePlayed += Time.deltaTime;

        if (!carExists)
        {
            CheckForCar();
            return;
        }

        DoFuelMath();
        DoTemperature();

        // Energy drains 1 per second inside the truck (driving tires) or while cold on foot. At 720
        // capacity a full store lasts 720 s.
        if (!navigation.car.GuyActive || energyForWarmth)
            LowerEnergy(Time.deltaTime);

        // With info hidden, energy is floored at half capacity, 360 of 720, so it never runs low.
        if (!showInfo)
			energy = Mathf.Max(energy, energyCapacity / 2);
	}

    private void OnDisable()
    {
        SaveData();
    }

    /// <summary>
    /// Energy and warming are cast to int before saving, so 359.7 energy is stored as 359.
    /// </summary>
    private void SaveData()
    {
        sSaveSystem.SetFloat("deliveryMoney", money);
        sSaveSystem.SetFloat("deliveryFuel", fuel);
        sSaveSystem.SetInt("deliveryTimePlayed", (int)timePlayed);
        sSaveSystem.SetFloat("deliveryEnergy", (int)energy);
        sSaveSystem.SetFloat("deliveryWarming", (int)warmingEffect);

        sSaveSystem.SetInt("deliveryPackagesDelivered", packagesDelivered);

        int buildIndex = UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex;

        // Only scenes with build index below 7, or exactly 11, store the map index and the nearest
        // node as the reload checkpoint.
        if (buildIndex < 7 || buildIndex == 11)
		{
            sSaveSystem.SetInt("deliveryCurrentLastMapBuildIndex", buildIndex);
            sSaveSystem.SetVector3("deliveryCurrentCheckpointPosition", navigation.currentClosestNode.transform.position);
        }

        Debug.Log("HUD values saved");
    }

    /// <summary>
    /// Layer 0 holds only the radio and layer 1 holds the rest. Warnings are read from the list
    /// filled by Update and by the gauge draws earlier in this call, and R.Display runs last.
    /// </summary>
    public void FrameUpdate()
	{
        if (!carExists)
            return;

        R.lset(0);
        if (showInfo)
            RadioDisplay();

        R.lset(1);
        if (showSpeed)
        {
            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.center;
            // m/s times 3.6 gives km/h, so 27.8 m/s shows as "100 km/h".
            R.put(Mathf.Floor(navigation.car.rb.linearVelocity.magnitude * 3.6f).ToString() + " km/h", 200, 192);
            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.right;
        }

        Vector2 dataOffset = new Vector2(0f, 0f);

        if (showInfo)
            FuelDisplay(dataOffset);

        if (showInfo)
            EnergyDisplay(dataOffset);

        if (showFPS)
        {
            // push returns the minimum of the 59 older samples, not counting the one just added.
            float low = push(lastFrameRates, 1f / (Time.unscaledTime - lastFrameTime));
            R.put("FPS: " + ((int)(1f / Time.smoothDeltaTime)).ToString() + "\n - low: " + ((int)low).ToString() + "\n - avg: " + ((int)avg(lastFrameRates)).ToString(), 70, 8);
            lastFrameTime = Time.unscaledTime;
        }

        for (int i = particles.Count - 1; i >= 0; i--)
            particles[i].Draw(i, 0);

        DrawNotificationParticles();

        Vector2 moneyDisplay = new Vector2(68, R.height - 64);
        // The counter moves at 2 * max(5, gap) per second. A gap of 100 closes at about 200/s at
        // first and slows as it shrinks; under 5 it moves a flat 10 per second.
        float moneySpeed = Mathf.Max(5, Mathf.Abs(moneyVisual - money));
        moneyVisual = Mathf.MoveTowards(moneyVisual, money, Time.deltaTime * moneySpeed * 2.0f);

        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
        if (showInfo && !hideMoney)
            R.fput(ToMoney(moneyVisual), moneyDisplay.x, moneyDisplay.y - 2);

        if (showInfo)
            R.fput(GetTime(), moneyDisplay.x, moneyDisplay.y + 10);

        DrawDeliveryIndicator();

        if (!skipTutorial)
            DoTutorial();

        // On the first pause after a fresh start, input is unlocked and GoFirstPerson runs one
        // second later.
        if (PauseSystem.paused && !hasPaused)
		{
            hasPaused = true;
            sInputManager.players[0].lockInput = false;

            Invoke("GoFirstPerson", 1.0f);
        }

        if (!hasPaused && timePlayed > 10)
            controls.DrawControl(R, 3, R.width / 2 - 32, R.height / 2 - 4);

        R.spr(8, 8, 0, 0, 8, 8, false, 68, R.height);
        R.spr(8, 8, R.width - 68, 0, 8, 8, false, 68, R.height);

        dialog.FrameUpdate();

        // Markers must be requested again every frame, because the list is emptied right after
        // drawing.
        for (int i = 0; i < markers.Count; i++)
            markers[i].Draw();

        markers.Clear();

        if (showInfo)
            DrawWarnings();

        results.Draw();

        DrawDebugLog();

        R.Display();
    }

    /// <summary>
    /// Swaps the debug text once per physics step, so lines logged between two fixed steps stay on
    /// screen until the next one.
    /// </summary>
    void FixedUpdate()
	{
        debugFrameDataBuffer = debugFrameData;
        debugFrameData = "";
	}

    public string debugFrameData = "";
    public string debugFrameDataBuffer = "";
    void DrawDebugLog()
	{
        if (debugFrameDataBuffer == "")
            return;

        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
        R.fput(debugFrameDataBuffer, 68, 40, 256, 13, 0);
    }

    static sHUD hud;
    /// <summary>
    /// Appends one line to the text that the next FixedUpdate moves into the display buffer.
    /// </summary>
    public static void DebugLog(string s)
    {
        hud.debugFrameData += s + "\n";
    }

    public static void DebugDraw(Action<MiniRenderer, float, float> Draw, float x, float y)
	{
        Draw(hud.R, x, y);
	}

	void DrawDeliveryIndicator()
    {
        // Shown only from 20 to 200 m away and only while GuyActive is false.
        if (deliveryIndicatorDistance < 200 && deliveryIndicatorDistance > 20 && !navigation.car.GuyActive)
        {
            R.spr(48, 48, 70, 100, 16, 16);
            R.fput(((int)deliveryIndicatorDistance).ToString() + "m", 86, 104);
        }
    }

    public bool skipGoalNotifs = false;
    public bool hideMoney = false;
    /// <summary>
    /// Expired notifications are removed first, walking backwards because Kill edits the list. The
    /// rest are then stacked, each using the Y returned by the one before.
    /// </summary>
    void DrawNotificationParticles()
    {
        for (int i = notificationParticles.Count - 1; i >= 0; i--)
        {
            var item = (NotificationParticles)notificationParticles[i];

            if (item.lifeTime > item.lifeSpan)
                item.Kill();
        }

        float Y = 0;
        for (int i = 0; i < notificationParticles.Count; i++)
            Y = notificationParticles[i].Draw(i, Y);

        if (hasGoalNotifications)
            DrawHasGoalNotifications();
    }

    /// <summary>
    /// Turns first-person off on the camera controller. It is invoked one second after the first
    /// pause.
    /// </summary>
    void GoFirstPerson()
	{
        sCameraController C = GameObject.FindObjectOfType<sCameraController>();
        C.firstPerson = false;
        C.firstPersonMode = false;
	}

    float carCheckTimer = 0f;
    /// <summary>
    /// Searches for a path finder at most once per second until one exists; from then on Update
    /// runs the car logic.
    /// </summary>
    void CheckForCar()
	{
        if (Time.time - carCheckTimer > 1f)
        {
            carCheckTimer = Time.time;
            sPathFinder pathFinder = FindFirstObjectByType<sPathFinder>();
            if (pathFinder != null)
            {
                navigation = pathFinder;
                carExists = true;
            }
        }
    }

    void SpeedDisplay(float x, float y)
    {
        float speed = navigation.car.rb.linearVelocity.magnitude * 3.6f;
        R.put(Mathf.Floor(speed), x, y);
    }

    /// <summary>
    /// At 100 km/h or more with the chime enabled, it plays at volume 0.25 once per second;
    /// otherwise it checks again next frame.
    /// </summary>
    IEnumerator DoSpeedChime()
    {
        while(true)
        {
            if (navigation.car.rb.linearVelocity.magnitude * 3.6f < 100.0f || !playSpeedChime)
                yield return null;
            else
            {
                audioSource.PlayOneShot(speedChime, 0.25f);
                yield return new WaitForSeconds(1.0f);
            }
        }
    }

    void EnergyDisplay(Vector2 offset)
	{
        // Bars blink while energy is draining, that is in the truck or while cooling.
        bool dim = !navigation.car.GuyActive || energyForWarmth;
        if (navigation.car.GuyActive && LowEnergy())
            AddWarning("low energy");

        Vector2 energyDisplay = new Vector2(71, R.height / 2 + 48 - 7) + offset;


        // One icon per started 30 s of warming: 61 s draws three, because i = 0, 1 and 2 are all
        // below 2.03.
        for (int i = 0; i < warmingEffect / 30; i++)
            R.spr(160, 16, energyDisplay.x + 8 + i * 8, energyDisplay.y + 8, 8, 8);

        R.spr(192, 40, energyDisplay.x, energyDisplay.y, 8, 8);

        // Example: 450 of 720 with 4 bars gives 2.5. Bars 0 and 1 are full. Bar 2 has 0.5 left, so
        // it is drawn full and blinks to the half sprite. At 400 (2.22), bar 2 uses the half
        // sprite and disappears during the blink phase.
        float scaled = (energy / energyCapacity) * energyBars;
        for (int i = 0; i < scaled; i++)
        {
            int spriteSheetOffsetX = 192;
            int spriteSheetOffsetY = 32;

            if (scaled - i >= 0.5f && scaled - i < 1f && dim && Time.time % 1f > 0.5f)
                spriteSheetOffsetX = 200;

            if (scaled - i < 0.5f)
            {
                spriteSheetOffsetX = 200;
                if (dim && Time.time % 1f > 0.5f) continue;
            }

            // Bars past energyBars come from overflow energy above capacity and use another sprite
            // row.
            if (i >= energyBars) spriteSheetOffsetY = 48;

            R.spr(spriteSheetOffsetX, spriteSheetOffsetY, energyDisplay.x, energyDisplay.y - (i + 1) * 6, 8, 8);
        }
    }

    public bool LowEnergy() { return (energy / energyCapacity) * energyBars < 1.0f; }
    public void ResetEnergy() { energy = energyCapacity; }
    public void LowerEnergy(float delta) { energy = Mathf.Max(0f, energy - delta); }
    /// <summary>
    /// overflow is given in bars. With 720 and 4 bars, overflow 1 raises the cap to 900, so energy
    /// 700 plus delta 300 becomes 900. Energy already above the cap is never lowered.
    /// </summary>
    public void IncreaseEnergy(float delta, float overflow)
    {
        overflow = (energyCapacity / energyBars) * overflow;
        energy = Mathf.Min(Mathf.Max(energyCapacity + overflow,energy), energy + delta);
    }
    /// <summary>
    /// Caps at capacity. If energy is already above capacity, a positive delta leaves it unchanged.
    /// </summary>
    public void IncreaseEnergy(float delta) { energy = Mathf.Min(Mathf.Max(energyCapacity, energy), energy + delta); }
    public void increaseWarming(float warmingTime) { warmingEffect = Mathf.Min(maxWarmingTime, warmingEffect + warmingTime); }


    /// <summary>
    /// Set true by DoTemperature when temperature is falling; the same Update then drains energy,
    /// and EnergyDisplay blinks the bars.
    /// </summary>
    bool energyForWarmth = false;
    /// <summary>
    /// temperatureBuff is zeroed at the end of each call, so every warmth source has to set it
    /// again each frame.
    /// </summary>
    void DoTemperature()
	{
        if (warmingEffect > 0 && navigation.car.GuyActive)
        {
            warmingEffect = Mathf.Max(0, warmingEffect - Time.deltaTime);
            dayNightCycle.SetTemperatureBuff(1.1f);
        }

        if (!navigation.car.GuyActive)
		{
            // The buff is 3 at a quarter tank or more, falls linearly below that, and bottoms out
            // at 1 at or below 1/12 of the tank. 10% fuel gives 0.4 * 3 = 1.2.
            float truckWarming = Mathf.Max(Mathf.Clamp01(fuel / fuelCapacity / 0.25f) * 3, 1);
            truckWarming *= truckInsideWarmingScale;
            dayNightCycle.SetTemperatureBuff(truckWarming);

            // When the buff read back is 1 or less, warning and any stored warming are used as
            // extra heat.
            if (dayNightCycle.temperatureBuff <= 1)
            {
                AddWarning("truck temperature low");
                if (warmingEffect > 0)
                {
                    warmingEffect = Mathf.Max(0, warmingEffect - Time.deltaTime);
                    dayNightCycle.SetTemperatureBuff(1.1f);
                }
            }
        }

        // Low energy doubles cooling, but any positive buff replaces the rate with temperatureRate
        // minus the buff. Rate 1 with buff 3 gives -2, so temperature rises 2 per second.
        float rate = temperatureRate;

        if (LowEnergy()) rate = temperatureRate * 2;
        if (dayNightCycle.temperatureBuff > 0)
            rate = temperatureRate - dayNightCycle.temperatureBuff;

        energyForWarmth = rate > 0;

        temperature -= Time.deltaTime * rate;
        temperature = Mathf.Clamp(temperature, 0, temperatureLimit);
        dayNightCycle.temperatureBuff = 0f;

        if (rate > 0 && temperature < temperatureLimit / 2)
            AddWarning("seek shelter");

        // Frost is 0 at the full limit and 1 at zero temperature.
        frostEffect.intensity = Mathf.Clamp01(1 - (temperature / temperatureLimit));
    }

    /// <summary>
    /// Horizontal speed is floored at 3 m/s, so even standing still burns fuel. Any nonzero
    /// throttle turns the throttle factor into 1, and none makes it 0.
    /// </summary>
    void DoFuelMath()
	{
        Vector3 vel = navigation.car.rb.linearVelocity;
        vel.y = 0;
        float speed = Mathf.Max(3, vel.magnitude);

        float add = speed / navigation.car.maxSpeed;
        add *= Mathf.Ceil(Mathf.Abs(navigation.car.input.y));

        float consumption = Mathf.Max(6, fuelConsumption.Evaluate(add) * fuelConsumptionScale);
        // Example: consumption 14, KmScale 10, speed 20 m/s gives 14 / 10000 * 20 = 0.028 per
        // second, so 34 units last about 1214 s.
        consumption = (consumption / (KmScale * 1000)) * speed;
        fuel = Mathf.Max(0, fuel - consumption * Time.deltaTime);

        // Below a quarter tank, car power falls linearly: 10% fuel gives fuelScale 0.4, and an
        // empty tank gives 0.
        if (LowFuel())
            navigation.car.fuelScale = Mathf.Clamp01((fuel / fuelCapacity) / 0.25f);
        else
            navigation.car.fuelScale = 1;
    }

    /// <summary>
    /// True when fuel is below 10% and money is above 0.
    /// </summary>
    public bool LowFuelMode()
	{
        return fuel / fuelCapacity < 0.1f && money > 0;
	}

    public bool LowFuel()
	{
        return fuel / fuelCapacity < 0.25f;
	}

    /// <summary>
    /// The needle moves over a 32-pixel gauge. A full tank puts it at the top and half a tank puts
    /// it 16 above the bottom. The gauge is hidden while GuyActive is true.
    /// </summary>
    void FuelDisplay(Vector2 offset)
    {
        if (navigation.car.GuyActive)
            return;

        offset.x += 6;
        offset.y -= 6;

        float gaugeBottom = (R.height / 2 + 48 + offset.y);
        if (LowFuel())
        {
            R.spr(64, 48, 68 + offset.x + 11, gaugeBottom - 12, 16, 16);
            if (!navigation.car.GuyActive)
                AddWarning("low fuel");
        }

        R.spr(192, 0, 72 + offset.x, gaugeBottom - 32, 8, 32);

        float fillY = Mathf.Lerp(gaugeBottom - 32, gaugeBottom, 1.0f - fuel / fuelCapacity);
        R.spr(184, 0, 68 + offset.x + 9, fillY, 4, 6, true);
    }

    public void RadioDisplay()
    {
        if (!radio || !radio.source.enabled || navigation.car.GuyActive)
            return;

        Vector2 radioDisplay = new Vector2(R.width - 64 - 68, R.height - 64);
        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.right;

        if (radio.IsScanning())
            R.fput("scan", radioDisplay.x + 64, radioDisplay.y - 12);

        R.fput("fm " + radio.Frequency(), radioDisplay.x + 64, radioDisplay.y - 2);

        // The icon steps once per second through three sprites. The flag is cleared after drawing,
        // so the caller has to set it every frame to keep the icon shown.
        if (radio.forcedRadio)
		{
            int[] radioIcons = new int[] {230, 228, 226};
            int[] offsets = new int[] { 4, 2, 0 };
            int[] widths = new int[] { 3, 7, 11 };

            int frame = (int)Time.time % radioIcons.Length;
            R.spr(radioIcons[frame], 16, radioDisplay.x - 9 + offsets[frame], radioDisplay.y + 3, widths[frame], 4);

            radio.forcedRadio = false;
		}

        R.fontOptions.alignment = sFancyText.FontOptions.Alignment.right;

        string title = "";
        if (radio.source.isPlaying && radio.source.clip)
            title = radio.source.clip.name;

        if (title == "")
            return;

        // A channel signal under 0.06 replaces the clip name with the translated "low signal".
        if (radio.currentChannelIndex >= 0 && radio.channels[radio.currentChannelIndex].signal < 0.06f)
            title = LocalizationDictionary.Translate("low signal");
        
        // Drawn at y -64 only to measure the text width.
        float width = R.fput(title, 0, -64, R.width * 4, 13, 0);
        // Example: width 200 gives a 10 s cycle and a hold of 0.12. Scrolling starts after 1.2 s,
        // runs at double rate, and reaches the full 128-pixel offset at fraction 0.62, where it
        // stays until the cycle ends.
        float cycleLength = (width / 4) * 0.2f;
        float scroll = (Time.time % cycleLength) / cycleLength;
        float holdFraction = 1.2f / cycleLength;
        if (scroll < holdFraction)
            scroll = 0f;
        else
            scroll = (scroll - holdFraction) * 2f;
        if (scroll > 1.0f) scroll = 1.0f;

        // Titles wider than the 72-pixel window scroll; shorter ones are right-aligned.
        if (width > 72)
        {
            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
            R.fput(title, radioDisplay.x - Mathf.Max(0.0f, scroll * (width - 72)) - 8, radioDisplay.y + 10, R.width * 4, 13, 0);
        }
        else
        {
            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.right;
            R.fput(title, radioDisplay.x + 64, radioDisplay.y + 10, R.width * 4, 13, 0);
        }

        R.spr(8, 8, 0, radioDisplay.y + 8, 8, 8, false, radioDisplay.x - 8, 13);
    }

    /// <summary>
    /// While GuyActive is true, each call restarts a 2 s timer, so the extremes reset 2 s after the
    /// last such frame.
    /// </summary>
    void TrackCar()
	{
        if (navigation.car.GuyActive)
        {
            CancelInvoke("ResetCarTracking");
            Invoke("ResetCarTracking", 2.0f);
            return;
        }

        Vector2 p = WorldToHUDPoint(navigation.car.transform.position);

        if (p.y > highestCarPos.y)
            highestCarPos.y = p.y;

        if (p.y < lowestCarPos.y)
            lowestCarPos.y = p.y;

        R.spr(48, 32, (int)p.x - 1, (int)p.y - 1);
        R.spr(48, 32, (int)p.x - 1, (int)lowestCarPos.y - 1);
        R.spr(48, 32, (int)p.x - 1, (int)highestCarPos.y - 1);
    }

    void ResetCarTracking()
	{
        lowestCarPos = new Vector2(0f, 400f);
        highestCarPos = Vector2.zero;
    }

    /// <summary>
    /// Points behind the car camera return (-100, -100). Otherwise y is flipped against 256 and
    /// shifted, so camera pixel (228, 128) lands at the HUD centre; mirror mode flips x.
    /// </summary>
    Vector2 WorldToHUDPoint(Vector3 worldPoint)
	{
        if (Vector3.Dot(navigation.car.carCamera.transform.forward, worldPoint - navigation.car.carCamera.transform.position) < 0)
            return new Vector2(-100, -100);

        Vector3 point = navigation.car.carCamera.WorldToScreenPoint(worldPoint);
        point.z = 0;
        point.y = 256 - point.y;
        point -= new Vector3(256 - 28, 128, 0);

        Vector2 screenPosition = new Vector2(point.x + (R.width / 2), point.y + (R.height / 2));

        if (MirrorMode.mirrored)
            screenPosition.x = R.width - screenPosition.x;

        return screenPosition;
    }

    List<Marker> markers;
    /// <summary>
    /// Each constructor adds the marker to the HUD's list; FrameUpdate draws it once and then drops
    /// it. Sprites are drawn centred, a null label becomes a dot, and text is centred 8 px above
    /// the point.
    /// </summary>
    public class Marker
	{
        Vector2 p;
        string label;
        MiniRenderer R;
        bool isSprite;
        Rect spr;
        Vector2 offset = Vector2.zero;

        public Marker(sHUD H, MiniRenderer R, Vector3 point, string label, Vector2 offset)
		{
            this.R = R;
            this.offset = offset;
            p = H.WorldToHUDPoint(point) + offset;
            this.label = label;
            H.markers.Add(this);
		}
        public Marker(sHUD H, MiniRenderer R, Vector3 point, string label)
        {
            this.R = R;
            p = H.WorldToHUDPoint(point);
            this.label = label;
            H.markers.Add(this);
        }
        public Marker(sHUD H, MiniRenderer R, Vector3 point, float x, float y, float w, float h, Vector2 offset)
        {
            this.R = R;
            this.offset = offset;
            p = H.WorldToHUDPoint(point) + offset;
            spr = new Rect(x, y, w, h);
            isSprite = true;
            H.markers.Add(this);
        }

        public void Draw()
        {
            if (isSprite)
            {
                R.spr(spr.x, spr.y, (int)p.x - spr.width / 2, (int)p.y - spr.height / 2, spr.width, spr.height);
                return;
            }

            if (label == null)
            {
                R.spr(48, 32, (int)p.x - 1, (int)p.y - 1);
                return;
            }

            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.center;
            R.fput(label, p.x, p.y - 8, 256, 13, 0);
        }
	}

    /// <summary>
    /// A null label makes the marker draw a dot.
    /// </summary>
    public void DrawWorldPointMarker(Vector3 point)
    {
        new Marker(this, R, point, null);
    }

    public static void DebugLabel(Vector3 point, string label)
    {
        hud.DrawWorldPointLabel(point, label);
    }

    public void DrawWorldPointLabel(Vector3 point, string label)
    {
        new Marker(this, R, point, LocalizationDictionary.Translate(label));
    }

    public void DrawWorldPointLabel(Vector3 point, string label, Vector2 offset)
    {
        new Marker(this, R, point, LocalizationDictionary.Translate(label), offset);
    }

    public void DrawWorldPointSprite(Vector3 point, float sx, float sy, float w, float h)
    {
        new Marker(this, R, point, sx, sy, w, h, Vector2.zero);
    }

    public void DrawWorldPointSprite(Vector3 point, float sx, float sy, float w, float h, Vector2 offset)
    {
        new Marker(this, R, point, sx, sy, w, h, offset);
    }

    public void ReceivePayment(float payment)
    {
        money += payment;
    }

    public void SendPayment(float payment)
    {
        money -= payment;
    }

    /// <summary>
    /// Subtracts money, plays the pay sound, and passes the negated amount with the point's HUD
    /// position to the results view.
    /// </summary>
    public void CashPay(float payment, Vector3 point)
    {
        SendPayment(payment);
        audioSource.PlayOneShot(paySFX, 1);

        results.CashPay(-payment, WorldToHUDPoint(point));
    }

    public void CashEarn(float payment, Vector3 point)
    {
        ReceivePayment(payment);

        results.CashEarn(payment, WorldToHUDPoint(point));
    }

    public string ToMoney(float n)
    {
        // Truncates toward zero, so 12.345 gives "$12.34" and -0.5 gives "$-0.50".
        int dollars = (int)n;
        string cents;
        cents = (Mathf.Abs((int)(n * 100) % 100)).ToString();
        if (cents.Length < 2) cents = "0" + cents;

        // The sign is added by hand only when dollars is 0; for -3.25, dollars is -3 and already
        // prints "$-3.25".
        return "$" + (dollars == 0 && (int)(n * 100) < 0 ? "-" : "") + dollars.ToString() + "." + cents;
    }

    public string GetTime()
	{
        float time = dayNightCycle.time;
        // time is the fraction of the day. 0.5625 gives 13.5 hours, which prints "01:30 pm", and 0
        // prints "12:00 am".
        float hours = time * 24f;
        float minutes = (hours - (int)hours) * 60;

        string hour;
        hour = ((int)(hours % 12)).ToString();
        if (hour.Length < 2) hour = "0" + hour;

        if (hour == "00")
            hour = "12";

        string minute;
        minute = ((int)minutes).ToString();
        if (minute.Length < 2) minute = "0" + minute;

        return hour + ":" + minute + " " + ((time < 0.5f) ? "am" : "pm");
	}

    /// <summary>
    /// min(intensity, 0.999) keeps intensity 1 on the fourth icon. Temperature prints its rounded
    /// size after a fixed minus, so 5 and -5 both show "-05".
    /// </summary>
    void DrawWeather(float x, float y)
	{
        int sx = 208;
        int sy = 0;
        int w = 40;
        int h = 64;

        R.spr(sx, sy, x + 8, y + 16, w, h);

        int sx2 = 32 + ((int)(Mathf.Min(weather.intensity, 0.999f) * 4)) * 32;
        R.spr(sx2, 0, 12 + x, 15 + y, 32, 32);

        string temp;
        temp = Mathf.Abs(Mathf.Round(dayNightCycle.Temperature())).ToString();
        if (temp.Length < 2) temp = "0" + temp;
        R.put("-" + temp, 18 + x, 48 + y);

        R.spr(48, 32, 42 + x, 48 + y);


        R.put(GetTime(), 8 + x, 60 + y);
    }

    void UpdateFPS()
    {
        fps = (int)(1.0f / Time.deltaTime);
    }

    bool showFPS = false;
    float fps = 0f;
    float lastFrameTime = 0f;
    float[] lastFrameRates;

    /// <summary>
    /// Shifts every sample left by one, tracks the smallest shifted value, and writes the new
    /// sample last.
    /// </summary>
    float push(float[] a, float b)
    {
        float min = 10000f;
        for (int i = 0; i < a.Length - 1; i++)
        {
            a[i] = a[i + 1];
            if (a[i] < min) min = a[i];
        }
        a[a.Length - 1] = b;
        return min;
    }

    float avg(float[] a)
    {
        float r = 0f;
        for (int i = 0; i < a.Length; i++)
            r += a[i];

        return r / a.Length;
    }

    /// <summary>
    /// Centred text that drifts upward for delay seconds.
    /// </summary>
    public void DisplayText(string text, float delay)
	{
        new TextParticles(this, text, delay);
    }

    public void NewMail(string s)
	{
        audioSource.PlayOneShot(notificationSFX, 1);
        // Mail uses the icon at (160, 0) and stays for 10 s.
        new NotificationParticles(this, LocalizationDictionary.Translate(s), 10, new Vector2(160, 0));
    }

    public void NewGoal(string s)
	{
        if (skipGoalNotifs)
            return;

        audioSource.PlayOneShot(notificationSFX, 1);
        new NotificationParticles(this, LocalizationDictionary.Translate("goal") + " - " + LocalizationDictionary.Translate(s), 10, new Vector2(144, 32));
    }

    public void CompleteGoal(string s)
	{
        if (skipGoalNotifs)
            return;

        audioSource.PlayOneShot(notificationSFX, 1);
        new NotificationParticles(this, LocalizationDictionary.Translate(s) + " - " + LocalizationDictionary.Translate("complete"), 10, new Vector2(160, 32));
    }

    public bool hasGoalNotifications = false;
    /// <summary>
    /// The goal badge appears only when no notification is on screen.
    /// </summary>
    public void DrawHasGoalNotifications()
	{
        if (notificationParticles.Count > 0) return;
        R.spr(144, 32, R.width - (70) - 16, 6, 16, 16);
        R.spr(128, 32, R.width - (70) - 6, 4, 8, 8);
    }

    /// <summary>
    /// FadeToBlack sets this flag and FadeToClear clears it at its end. While it is set, new dips
    /// and darkening fades are ignored, and FadeToClear is ignored while it is clear.
    /// </summary>
    bool dippingToBlack = false;
    public void DipToBlack(float duration) { if (dippingToBlack) return; StartCoroutine(DipToBlack(0.1f, duration, 0.1f)); }
    public void FadeToBlack(float factor) { if (dippingToBlack) return; StartCoroutine(FadeToBlack(0.1f, factor)); }
    public void FadeToClear(float factor) { if (!dippingToBlack) return; StartCoroutine(FadeToClear(0.1f, factor)); }
    /// <summary>
    /// With the public wrapper, fade-in and fade-out each take 0.1 s around the hold.
    /// </summary>
    IEnumerator DipToBlack(float fadeIn, float hold, float fadeOut)
    {
        yield return FadeToBlack(fadeIn, 1.0f);
        yield return new WaitForSeconds(hold);
        yield return FadeToClear(fadeOut, 1.0f);
    }

    IEnumerator FadeToBlack(float fadeIn, float factor)
    {
        dippingToBlack = true;
        // factor sets the darkness: 0.5 gives a half-transparent black.
        Color target = Color.Lerp(Color.clear, Color.black, factor);
        float t = 0f;
        while (t < fadeIn)
        {
            t += Time.deltaTime;
            backdrop.color = Color.Lerp(Color.clear, target, t / fadeIn);
            yield return null;
        }
        backdrop.color = target;
    }

    /// <summary>
    /// Always starts from the factor colour, whatever the backdrop shows now.
    /// </summary>
    public IEnumerator FadeToClear(float fadeOut, float factor)
    {
        Color target = Color.Lerp(Color.clear, Color.black, factor);
        float t = 0f;
        while (t < fadeOut)
        {
            t += Time.deltaTime;
            backdrop.color = Color.Lerp(target, Color.clear, t / fadeOut);
            yield return null;
        }
        backdrop.color = Color.clear;
        dippingToBlack = false;
    }

    List<string> warnings;
    bool carExists = false;
    /// <summary>
    /// Duplicates are kept, so the same message added twice before the next draw shows on two rows.
    /// </summary>
    public void AddWarning(string message)
	{
        warnings.Add(message);
    }

    /// <summary>
    /// Rows are 16 px apart from y 8, and text is translated when drawn. The list is cleared only
    /// here.
    /// </summary>
    public void DrawWarnings()
	{
        float x = 70;
        for (int i = 0; i < warnings.Count; i++)
        {
            float y = 8 + i * 16;
            R.spr(64, 32, x, y - 2);
            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
            R.fput(LocalizationDictionary.Translate(warnings[i]), x + 16, y);
        }
        warnings.Clear();
    }

    /// <summary>
    /// Each entry shows as a 5-second text particle, and the next appears after the current entry's
    /// duration. Once every entry is shown, it returns false.
    /// </summary>
    bool DoTutorial()
    {
        if (tutorialIndex >= tutorial.Length)
            return false;

        float wait = tutorialIndex < 0 ? 3.0f : tutorial[tutorialIndex].duration;
        if (Time.time - tutorialTimer > wait)
        {
            tutorialTimer = Time.time;
            tutorialIndex++;
            if (tutorialIndex >= tutorial.Length)
                return false;

            new TextParticles(this, tutorial[tutorialIndex].text, 5.0f);
        }

        return true;
    }

    /// <summary>
    /// Each notification slides in from the right over the first eighth of its life. It holds at 24
    /// px until about 58% of its life, then rises to -16. Stacked ones sit 14 px below the previous
    /// one while both hold.
    /// </summary>
    public class NotificationParticles : Particles
    {
        sHUD H;
        MiniRenderer R;
        string s;

        Vector2 icon;
        public float lifeSpan = 5f;
        public float lifeTime = 0f;
        public NotificationParticles(sHUD H, string text, float delay, Vector2 icon)
        {

            this.H = H;
            this.R = H.R;

            lifeSpan = delay;
            this.icon.Set( icon.x, icon.y );

            s = text;
            H.notificationParticles.Add(this);
        }

        public override float Draw(int index, float Y)
        {
            lifeTime += Time.deltaTime;

            float top = Mathf.Max(0, Y) + Mathf.Min(24, 80 - 96 * (lifeTime / lifeSpan));

            float w = R.fput(s, 0, -64);

            // The offset starts at the full width plus 16 and reaches 0 at life fraction 1/8. The
            // text then ends at R.width - 68.
            float left = Mathf.Max(0, 16 + w - lifeTime / lifeSpan * 8 * (16 + w));
            left = left + (R.width - (68) - (16 + w));

            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.left;
            R.fput(s, left + 16, top);

            R.spr(icon.x, icon.y, (int)left, (int)top - 4);
            H.controls.DrawControl(R, 3, "", left, top);

            return top - 10;
        }

        public void Kill()
		{
            H.notificationParticles.Remove(this);
		}
    }

    /// <summary>
    /// Draw returns the y the next item stacks from; TextParticles returns 0.
    /// </summary>
    public abstract class Particles
	{
        public abstract float Draw(int index, float y);
    }

    public class TextParticles : Particles
	{
        sHUD H;
        MiniRenderer R;
        public float value;
        string s;
        float lifeTime = 0f;
        float lifeSpan = 2f;
        Vector2 pos;
        float sign;

        /// <summary>
        /// A positive payment gives sign -1, a "+ " prefix and upward drift. Unity's Mathf.Sign(0)
        /// is 1, so 0 shows as "+ $0.00".
        /// </summary>
        public TextParticles(sHUD H, float payment)
		{
            this.H = H;
            this.R = H.R;

            value = Mathf.Abs(payment);
            sign = -Mathf.Sign(payment);
            pos = new Vector2(16, 16 * sign);
            s = ((sign < 0) ? "+ " : "- ") + H.ToMoney(value);
            H.particles.Add(this);
        }

        public TextParticles(sHUD H, string text, float delay)
        {
            this.H = H;
            this.R = H.R;

            lifeSpan = delay;
            sign = -1f;
            pos = new Vector2(-80, 16 * sign);
            s = text;
            H.particles.Add(this);
        }

        /// <summary>
        /// Draws one layer above the current one and restores it afterwards. FrameUpdate walks
        /// backwards, so a Kill here does not skip another particle.
        /// </summary>
        public override float Draw(int index, float y)
        {
            int layer = R.lget();

            R.lset(layer + 1);
            lifeTime += Time.deltaTime;
            pos.y += sign * Time.deltaTime * 10f;

            R.fontOptions.alignment = sFancyText.FontOptions.Alignment.center;
            R.fput(s, R.width / 2, R.height / 2 + pos.y);

            if (lifeTime > lifeSpan)
                Kill();

            R.lset(layer);
            return 0;
        }

        public void Kill()
		{
            H.particles.Remove(this);
        }
    }

    /// <summary>
    /// Set by other code each frame; DrawDeliveryIndicator reads it.
    /// </summary>
    [HideInInspector] public float deliveryIndicatorDistance = 0;

    /// <summary>
    /// The animated money value, which FrameUpdate eases toward money.
    /// </summary>
    public float moneyVisual = 0f;
    public bool showSpeed = false;
}
