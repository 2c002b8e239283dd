using UnityEngine;

/// <summary>
/// Loads saved upgrades and applies them. It keeps them matched to observed: index 0 tires, 1
/// bumper, 2 GPS, 3 chains.
/// </summary>
public class TruckUpgrades : MonoBehaviour
{
    SnowTires snowTires;
    BumperBar bumper;
    jobBoard jobs;

    public bool hasTires;
    public bool hasBumper;
    public bool hasGPS;
    public bool hasChains;

    bool hadTires;
    bool hadBumper;
    bool hadGPS;
    bool hadChains;

    string changeWatcher;

    public GameObject[] observed;

    public AudioClip[] upgradeSFX;

    AudioSource source;

    float timeActive;

    public bool justUpgraded;
    // Start is called before the first frame update
    void Start()
    {
        hasTires = sSaveSystem.GetBool("deliveryHasTires", false);
        hasBumper = sSaveSystem.GetBool("deliveryHasBumper", false);
        hasGPS = sSaveSystem.GetBool("deliveryHasGPS", false);
        hasChains = sSaveSystem.GetBool("deliveryHasChains", false);

        // SnowTires and BumperBar must exist in the scene. jobBoard is optional.
        snowTires = FindObjectOfType<SnowTires>();
        bumper = FindObjectOfType<BumperBar>();
        jobs = FindObjectOfType<jobBoard>();

        //set booleans based on last saved data
        snowTires.hasSnowTires = hasTires;
        bumper.active = hasBumper;
        //makes sure jobs exist before setting them
        if(jobs)
        {
            jobs.GPSEnabled = hasGPS;
        }
        snowTires.hasIceChains = hasChains;
        
        //Activates the visual upgrades based on data
        observed[0].SetActive(hasTires);
        observed[1].SetActive(hasBumper);
        observed[2].SetActive(hasGPS);
        observed[3].SetActive(hasChains);

        source = GetComponent<AudioSource>();
    }

    // Update is called once per frame
    void LateUpdate()
    {
        //Timer used to determine if the player has just upgraded
        justUpgraded = false;
        // Stops counting just past one second. Upgrade sounds need timeActive above 1, so loading
        // saved upgrades is silent.
        if(timeActive < 1f)
        {
            timeActive += Time.deltaTime;
        }

        //This is a hack tbh
        //A way to check to see if any of the upgrades have changed by casting bools as strings, then checking if that is what it looked like last frame.
        string upgradeState = hasTires.ToString() + hasBumper.ToString() + hasGPS.ToString() + hasChains.ToString();
        
        //if the upgrades changed
        if(changeWatcher != upgradeState)
        {
            
            //This helps make sure the player won't get spammed by audio
            SetHasTires(hasTires);
            SetHasBumper(hasBumper);
            SetHasGPS(hasGPS);
            SetHasChains(hasChains);
            
            // changeWatcher starts null, so on the first frame everything is re-saved and
            // justUpgraded is true once.
            justUpgraded = true;
        }

        //This is a way to anticipate the change after the next frame.
        changeWatcher = upgradeState;

        //This makes sure the upgrades that are set, match upgrades that are observed in the world
        MatchObserved();
    }

    /// <summary>
    /// Runs after the Set calls. An observed object toggled elsewhere becomes the flag here and is
    /// saved on the next frame.
    /// </summary>
    void MatchObserved()
    {
        //Just a way to check if something activated or deactivated in the world (like dialogue)
        //exists so you don't have to carry around a human being.
        hasTires = observed[0].activeInHierarchy;
        hasBumper = observed[1].activeInHierarchy;
        hasGPS = observed[2].activeInHierarchy;
        hasChains = observed[3].activeInHierarchy;
    }

    public void SetHasTires(bool t)
    {
        //If player just recieved the upgrade --Play upgrade sound
        if(t == true && hadTires == false && timeActive > 1f)
        {
            // upgradeSFX needs four clips: GPS 0, tires 1, bumper 2, chains 3.
            source.PlayOneShot(upgradeSFX[1]);
        }
        hadTires = t;
        sSaveSystem.SetBool("deliveryHasTires", hasTires);
        observed[0].SetActive(hasTires);
        snowTires.hasSnowTires = hasTires;
    }
    public void SetHasBumper(bool b)
    {
        //If player just recieved the upgrade --Play upgrade sound
        if(b == true && hadBumper == false && timeActive > 1f)
        {
            source.PlayOneShot(upgradeSFX[2]);
        }
        hadBumper = b;
        sSaveSystem.SetBool("deliveryHasBumper", hasBumper);
        observed[1].SetActive(hasBumper);
        bumper.active = hasBumper;
    }
    public void SetHasGPS(bool g)
    {
        //If player just recieved the upgrade --Play upgrade sound
        if(g == true && hadGPS == false && timeActive > 1f)
        {
            source.PlayOneShot(upgradeSFX[0]);
        }
        hadGPS = g;
        sSaveSystem.SetBool("deliveryHasGPS", hasGPS);
        observed[2].SetActive(hasGPS);
        if(jobs)
        {
            jobs.GPSEnabled = hasGPS;
        }
    }
    public void SetHasChains(bool c)
    {
        //If player just recieved the upgrade --Play upgrade sound
        if(c == true && hadChains == false && timeActive > 1f)
        {
            source.PlayOneShot(upgradeSFX[3]);
        }
        hadChains = c;
        sSaveSystem.SetBool("deliveryHasChains", hasChains);
        observed[3].SetActive(hasChains);
        snowTires.hasIceChains = hasChains;
    }
}
