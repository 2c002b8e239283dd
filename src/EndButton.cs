/*
 * Controls the final area, where an InteractionPoint on this object loads the scene at
 * endSceneIndex. Each frame it applies a temperature buff. Within cutOffDistance, if item 16 is in
 * the inventory, it forces that item into the player's hand. Within 95 units it switches the
 * camera to one-point perspective. Near musicTrigger it plays the intro music once and then the
 * looping clip.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class EndButton : MonoBehaviour
{
    public int endSceneIndex = 9;

    InteractionPoint action;
    sDayNightCycle sky;
    sCharacterInteraction guy;
    sItemManager inventory;

    public AudioClip introMusic;
    public AudioClip musicLoop;
    AudioSource source;

    public Transform musicTrigger;
    bool canLoop;

    public float cutOffDistance = 10f;

    public bool playMusicEveryTime = true;
    // Start is called before the first frame update
    void Start()
    {
        action = gameObject.AddComponent<InteractionPoint>();
        action.listener = gameObject;
        action.callback = "LoadEnding";
        action.ignoreItems = true;

        sky = FindObjectOfType<sDayNightCycle>();
        guy = FindObjectOfType<sCharacterInteraction>();
        inventory = FindObjectOfType<sItemManager>();
        source = GetComponent<AudioSource>();

        // The loop clip's audio data is requested here, before the intro finishes and playback
        // switches to it.
        musicLoop.LoadAudioData();
    }

    // Update is called once per frame
    void Update()
    {
        sky.SetTemperatureBuff(2);

        if (Vector3.Distance(guy.transform.position, transform.position) < cutOffDistance && inventory.inventory.Contains(16))
        {
            if (!inventory.holdingItem)
            {
                inventory.EquipFromInventory(16);
            }

            // If another item is held, it is put away; the next frame, nothing is held, so item 16
            // is equipped.
            if (inventory.holdingItem && inventory.heldItemIndex != 16)
            {
                inventory.PutAway();
            }
        }

        guy.cam.onePointPerspective = Vector3.Distance(guy.transform.position, transform.position) < 95;

        // With playMusicEveryTime off, music handling stops once any ending other than DEFAULT is
        // set; the shutdown ending stops it either way.
        if(!playMusicEveryTime && EndingManager.instance.currentEnding != EndingManager.Ending.DEFAULT)
        {
            return;
        }

        if(EndingManager.instance.currentEnding == EndingManager.Ending.shutdown)
        {
            return;
        }

        // canLoop stays true once set, so the intro starts once and the loop can follow it.
        if(!canLoop && Vector3.Distance(guy.transform.position, musicTrigger.position) < cutOffDistance)
        {
            source.clip = introMusic;
            source.Play();
            canLoop = true;
        }

        // The loop starts only after the intro has stopped. Once it loops it keeps isPlaying true,
        // so this block does not run again.
        if(source.enabled && !source.isPlaying && canLoop)
        {
            source.clip = musicLoop;
            source.Play();
            source.loop = true;
        }
    }

    void LoadEnding()
    {
        SceneManager.LoadScene(endSceneIndex);
    }
}
