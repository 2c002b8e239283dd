/*
 * Keeps one of four vehicle variants active to match TruckUpgrades. Awake turns them all off.
 * SetupTruck activates the variant chosen by the bumper and tires flags, stores it in car and
 * calls its Setup. Update reruns SetupTruck whenever justUpgraded is set. car stays unassigned
 * until the first SetupTruck call.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class sUpgradeSync : MonoBehaviour
{
    TruckUpgrades upgrades;

    public sRallyDriving slowRWD;
    public sRallyDriving fastRWD;
    public sRallyDriving slowAWD;
    public sRallyDriving fastAWD;

    public sRallyDriving car;

    private void Awake()
    {
        slowRWD.gameObject.SetActive(false);
        fastRWD.gameObject.SetActive(false);
        slowAWD.gameObject.SetActive(false);
        fastAWD.gameObject.SetActive(false);
    }

    // Start is called before the first frame update
    IEnumerator Start()
    {
        upgrades = FindFirstObjectByType<TruckUpgrades>();

        yield return null;


    }

    // Update is called once per frame
    void Update()
    {
        if (upgrades.justUpgraded)
        {
            SetupTruck();
        }
    }


    public void SetupTruck()
    {
        slowRWD.gameObject.SetActive(false);
        fastRWD.gameObject.SetActive(false);
        slowAWD.gameObject.SetActive(false);
        fastAWD.gameObject.SetActive(false);

        // Bumper and tires give fastAWD, bumper only gives fastRWD, tires only give slowAWD, and
        // neither gives slowRWD.
        if (upgrades.hasBumper)
        {
            if (upgrades.hasTires)
            {
                fastAWD.gameObject.SetActive(true);
            }
            else
            {
                fastRWD.gameObject.SetActive(true);
            }
        } else
        {
            if (upgrades.hasTires)
            {
                slowAWD.gameObject.SetActive(true);
            }
            else
            {
                slowRWD.gameObject.SetActive(true);
            }
        }

        // activeSelf reflects SetActive at once. Only one variant was just activated, so this
        // chain picks it.
        if (slowAWD.gameObject.activeSelf)
        {
            car = slowAWD;
        }
        else if (fastAWD.gameObject.activeSelf)
        {
            car = fastAWD;
        }
        else if (slowRWD.gameObject.activeSelf)
        {
            car = slowRWD;
        }
        else if (fastRWD.gameObject.activeSelf)
        {
            car = fastRWD;
        }

        car.Setup();
    }
}
