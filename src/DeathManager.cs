/*
 * Starts a death when the player's HUD temperature hits zero: plays the death animation, turns off
 * movement, stores the scene index and, after deathTime real seconds, loads another scene. In a
 * scene loaded after a death, Start plays a random memory clip, takes the countdown from its
 * length and reads the stored scene index as the next scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class DeathManager : MonoBehaviour
{
    private sCharacterInteraction guy;
    public bool dying;
    [Space]
    public float deathTime = 4f;
    public float variation;

    [Space]
    public int nextScene;

    [Space]
    public Transform playerSpawn;

    bool spawn;

    public bool intro;

    public AudioClip[] bufferMemories;

    AudioSource source;
    private void Start()
    {
        guy = FindObjectOfType<sCharacterInteraction>();

        //do nothing if we aren't dying
        if (!dying && !InterSceneData.GetBool("deliveryHasDied", false))
            return;

        source = GetComponent<AudioSource>();

        source.clip = bufferMemories[Random.Range(0, bufferMemories.Length)];
        source.Play();

        // The countdown lasts exactly as long as the chosen clip.
        deathTime = source.clip.length;

        nextScene = InterSceneData.GetInt("sceneIndex", 0);
        
        spawn = true;
    }

    private void Update()
    {

        if (spawn) {
            spawn = false;
            // Cleared on the first Update, so the death flag affects only this load.
            InterSceneData.SetBool("deliveryHasDied", false);
        }

        //if death has happened, start counting down 
        if(!dying && guy && guy.hud && guy.hud.temperature == 0)
        {
            // Activates the character if the car reports it as inactive.
            if (!guy.hud.navigation.car.GuyActive) {
                guy.SetActive(true);
            }
            dying = true;
            guy.GetComponent<Animator>().SetBool("Dead", true);
            guy.GetComponent<sCharacterController>().enabled = false;
            InterSceneData.SetInt("sceneIndex", SceneManager.GetActiveScene().buildIndex);

        }
        if (dying)
            deathTime -= Time.unscaledDeltaTime;

        if(deathTime <= 0) {
            // Pushes the timer far out so this branch does not run again before the load.
            deathTime = 100f;
            if (intro) {
                // In the intro, the current scene restarts instead.
                SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
                return;
            }
            InterSceneData.SetBool("deliveryHasDied", false);

            sSaveSystem.SetBool("deliveryLoadedFromMenu", true);

            if (PauseSystem.paused) PauseSystem.pauseSystem.TogglePaused();
            SceneManager.LoadScene(nextScene);
        }
    }

}
