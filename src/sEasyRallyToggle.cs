using UnityEngine;

public class sEasyRallyToggle : MonoBehaviour
{
    public static bool active;
    public static sEasyRallyToggle instance;

    public bool startActive;
    public bool overrideInThisScene;

    [HideInInspector]
    public bool alreadySetup = false;

    void Awake()
    {
        if (!alreadySetup) Setup();
    }

    /// <summary>
    /// Setup can run before Awake, and alreadySetup keeps Awake from running it a second time.
    /// </summary>
    public void Setup()
    {
        alreadySetup = true;

        // Only allow one instance to exist (In the whole project/game).
        if (instance && !overrideInThisScene)
        {
            // If another instance exists, delete this one
            Destroy(gameObject);
            return;
        }

        // A scene instance with overrideInThisScene replaces the singleton and resets active to
        // its own startActive.
        active = startActive;

        // set this instance as the singleton instance
        instance = this;

        // Don't destroy this gameObject when a new scene loads.
        DontDestroyOnLoad(gameObject);
    }
}
