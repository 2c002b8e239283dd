/*
 * Connects CarDamage to the HUD and the save system. One frame after Start it loads saved damage.
 * Each unpaused frame it sets damagePerHit, which is 0 while doDamage is off. It detects
 * destruction or temperature reaching 0, turns new damage into temperature loss and saves the
 * damage. A car reset reported by sPathFinder charges resetCost one second later. Destruction
 * schedules CarDestroyed, which clears saved damage, refills fuel, zeroes energy and loads
 * carCrashScene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class sRealDamage : MonoBehaviour
{
    public float damagePerHit = 0.1f;
    public bool doDamage = true;
    public int carCrashScene = 11;
    public float temperaturePenaltyScale = 400;

    CarDamage carDamage;

    sPathFinder navigation;
    sRallyDriving car;
    sEasyRally easyRally;

    /// <summary>
    /// destroyed and resetting hold the previous frame's state, so justDestroyed and justReset are
    /// true only on the frame a change begins.
    /// </summary>
    bool destroyed;
    public bool justDestroyed;
    bool dead;

    bool resetting;
    public bool justReset;

    sHUD hud;

    public float resetCost;
    public float minAfterRepair;

    IEnumerator Start()
    {
        navigation = FindFirstObjectByType<sPathFinder>();
        easyRally = FindFirstObjectByType<sEasyRally>();
        hud = FindFirstObjectByType<sHUD>();

        // One frame passes before the saved damage is applied, so every object's Start has already
        // run. Until then carDamage is unset, so Update cannot save over the damage not yet read.
        yield return null;

        carDamage = FindFirstObjectByType<CarDamage>();

        if (carDamage)
        {
            carDamage.damage = sSaveSystem.GetFloat("EasyRallyDamage", 0f);

            carDamage.damagePerHit = damagePerHit;

            oldDamage = carDamage.damage;
        }
    }

    float oldDamage;

    /// <summary>
    /// Once set, the damage block never runs again, so CarDestroyed is scheduled only once.
    /// </summary>
    bool alreadyLoadingScene;
    
    void Update()
    {
        car = easyRally.currentCar;
        if (!car || PauseSystem.paused) return;

        if (carDamage && !alreadyLoadingScene)
        {
            //damage
            if (doDamage)
            {
                carDamage.damagePerHit = damagePerHit;
            } else {
                carDamage.damagePerHit = 0;
            }

            justDestroyed = false;
            if (carDamage.destroyed && !destroyed)
            {
                justDestroyed = true;
                destroyed = true;
            }
            else if (!carDamage.destroyed)
            {
                destroyed = false;
            }

            // dead is never cleared, so zero temperature ends the game only once.
            if (hud.temperature == 0 && !dead)
            {
                dead = true;
                justDestroyed = true;
            }

            if (justDestroyed)
            {
                string message = "";
                // When both apply, the message reads "Car Destroyed Game Over".
                if (destroyed)
                {
                    message += "Car Destroyed ";
                }
                if (dead)
                {
                    message += "Game Over";
                }
                Debug.Log(message);

                alreadyLoadingScene = true;

                Invoke("CarDestroyed", 2);
            }

            // For example, damage 0.3 gives a warming scale of 0.7.
            hud.truckInsideWarmingScale = 1 - carDamage.damage;


            // Only increases count, and repairs reset the baseline. Damage going from 0.2 to 0.3
            // with scale 400 costs 40 temperature.
            float change = Mathf.Max(0, carDamage.damage - oldDamage);
            oldDamage = carDamage.damage;


            // No temperature penalty is applied while GuyActive is true.
            if (car.car.GuyActive)
            {
                change = 0;
            }

             hud.temperature -= change * temperaturePenaltyScale;

            sSaveSystem.SetFloat("EasyRallyDamage", carDamage.damage);
        }

        if (navigation)
        {
            justReset = false;

            if (navigation.carResetTriggered && !resetting)
            {
                justReset = true;
                resetting = true;
            }
            else if (!navigation.carResetTriggered)
            {
                resetting = false;
            }

            // A reset is not charged while the car is destroyed.
            if (justReset && !destroyed)
            {
                Debug.Log("Car Reset");
                Invoke("CarReset", 1);
            }
        }
    }

    void CarReset()
    {
        // The charge is capped at the money held: resetCost 50 with 30 money pays 30.
        hud.CashPay(Mathf.Min(resetCost, hud.money), car.transform.position);
    }

    void CarDestroyed()
    {
        sSaveSystem.SetFloat("EasyRallyDamage", 0);

        sSaveSystem.SetFloat("deliveryFuel", hud.fuelCapacity);
        hud.fuel = hud.fuelCapacity;
        sSaveSystem.SetFloat("deliveryEnergy", 0);
        hud.energy = 0;

        TruckUpgrades upgrades = FindFirstObjectByType<TruckUpgrades>();
        // For any scene other than 11, the bumper and tire upgrades are removed, which changes the
        // variant sUpgradeSync picks next.
        if (carCrashScene != 11)
        {
            upgrades.hasBumper = false;
            upgrades.hasTires = false;
        }

        SceneManager.LoadScene(carCrashScene);
    }
}
