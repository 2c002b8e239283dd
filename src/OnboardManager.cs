/*
 * Runs the onboarding sequence and gates delivery progress in three phases. Awake reads and clears
 * a one-shot save flag marking a new game; only then is input locked, the camera forced to first
 * person and, in Start, the inventory replaced by startingInventory and saved. Update releases the
 * lock once paused, runs a camera timer, re-evaluates delivery phases until phase 2 and shows hint
 * mail when fuel, energy or temperature run low. ManageDeliveries picks the phase from money,
 * ownership of item 5 and the first town reset volume, and reconfigures jobs and visible towns
 * when it changes.
 */
using System.Collections.Generic;
using UnityEngine;

public class OnboardManager : MonoBehaviour
{
    sHUD hud;
    sCharacterInteraction guy;
    jobBoard jobs;
    MailManager mailManager;
    sItemManager inventory;
    public sInputManager defaultInput;

    [Space]
    public GameObject[] townResetVolumes;

    [Space]
    public GameObject energyMail;
    public GameObject fuelMail;
    public GameObject coldMail;
    public GameObject cameraMail;

    bool startGame = true;
    /// <summary>
    /// Minus one means the camera timer is idle; any larger value means it is counting.
    /// </summary>
    float cameraStartTimer = -1f;

    [Space]
    public List<int> startingInventory;

    [Space]
    public DeathManager death;

    [Space]
    public int phase;

    void Awake()
    {
        hud = FindObjectOfType<sHUD>();
        guy = FindObjectOfType<sCharacterInteraction>();
        jobs = FindObjectOfType<jobBoard>();
        inventory = FindObjectOfType<sItemManager>();

        // The flag is cleared as soon as it is read, so only the first load after it is set runs
        // the intro; without a save system instance the game never counts as new.
        if (sSaveSystem.instance && sSaveSystem.GetInt("deliveryStartGame", 0) == 1)
        {
            sSaveSystem.SetInt("deliveryStartGame", 0);
            startGame = true;
        }
        else
        {
            startGame = false;
        }

        // Starting below every real phase makes the first ManageDeliveries call see a change and
        // configure jobs and towns.
        phase = -1;

        if (startGame)
        {
            defaultInput.lockInput = true;
            guy.cam.firstPerson = true;
            guy.cam.firstPersonMode = guy.cam.firstPerson;
        }

        death.intro = true;
        hud.hasPaused = true;
    }

    void Start()
    {
        if (startGame)
        {
            inventory.inventory.Clear();
            for (int i = 0; i < startingInventory.Count; i++)
            {
                inventory.inventory.Add(startingInventory[i]);
            }
            inventory.SaveInventory();
        }
    }

    void Update()
    {
        if (startGame && PauseSystem.paused)
        {
            defaultInput.lockInput = false;

            // The timer is rearmed at zero on each paused frame until the camera mail is shown, so
            // it only counts once the game is unpaused.
            if (!cameraMail.activeSelf)
            {
                cameraStartTimer = 0f;
            }
        }

        if (startGame && !PauseSystem.paused && cameraStartTimer > -1f)
        {
            cameraStartTimer += Time.deltaTime;
            // The two-second test comes first, so the view turns third person between 0.5 and 2
            // seconds, e.g. 1.2; past 2, e.g. 2.05, the mail appears and the timer goes idle.
            if (cameraStartTimer > 2f)
            {
                cameraStartTimer = -1f;
                cameraMail.SetActive(true);
            }
            else if (cameraStartTimer > 0.5f)
            {
                guy.cam.firstPerson = false;
                guy.cam.firstPersonMode = guy.cam.firstPerson;
            }
        }

        if (phase < 2)
        {
            ManageDeliveries();
        }

        if (hud.LowFuel())
        {
            fuelMail.SetActive(true);
        }

        if (hud.LowEnergy() && hud.navigation.car.GuyActive)
        {
            energyMail.SetActive(true);
        }

        if (hud.temperature < hud.temperatureLimit / 2f)
        {
            coldMail.SetActive(true);
        }
    }

    void ManageDeliveries()
    {
        int oldPhase = phase;

        if (phase < 0)
        {
            phase = 0;
        }
        if (phase < 1 && hud.money > inventory.itemInfo[5].price)
        {
            phase = 1;
        }
        // Falling back needs money strictly below the price while out of the car; equal money
        // keeps phase 1, and owning item 5 restores phase 1 below.
        if (!hud.navigation.car.GuyActive && phase == 1 && hud.money < inventory.itemInfo[5].price)
        {
            phase = 0;
        }

        if (phase < 1)
        {
            if (inventory.inventory.Contains(5) || (inventory.holdingItem && inventory.heldItemIndex == 5))
            {
                phase = 1;
            }
        }

        if (!townResetVolumes[0].activeInHierarchy)
        {
            phase = 2;
        }

        if (oldPhase != phase)
        {
            if (phase == 0)
            {
                jobs.sameTownDeliveries = true;
                jobs.jobCount = 1;

                hud.navigation.towns[0].gameObject.SetActive(true);
                hud.navigation.towns[1].gameObject.SetActive(false);
                hud.navigation.towns[2].gameObject.SetActive(false);

                if (oldPhase == 1)
                {
                    jobs.CancelDelivery();
                }
            }
            else if (phase == 1)
            {
                jobs.sameTownDeliveries = false;
                jobs.jobCount = 1;

                hud.navigation.towns[0].gameObject.SetActive(true);
                hud.navigation.towns[1].gameObject.SetActive(false);
                hud.navigation.towns[2].gameObject.SetActive(true);
            }
            else
            {
                jobs.sameTownDeliveries = true;
                jobs.jobCount = 5;

                hud.navigation.towns[0].gameObject.SetActive(true);
                hud.navigation.towns[1].gameObject.SetActive(true);
                hud.navigation.towns[2].gameObject.SetActive(true);

                death.intro = false;
            }

            // Jobs are cleared on every phase change so the new job count and town rules take
            // effect.
            jobs.ClearJobs();
        }
    }

    public void CheckTownResetVolumes()
    {
        for (int i = 0; i < hud.navigation.towns.Length; i++)
        {
            hud.navigation.towns[i].gameObject.SetActive(true);
            // Each town is shown unless its matching reset volume exists and is active;
            // townResetVolumes needs at least as many entries as there are towns.
            if (townResetVolumes[i] != null && townResetVolumes[i].activeInHierarchy)
            {
                hud.navigation.towns[i].gameObject.SetActive(false);
            }
        }
    }
}
