/*
 * Scrolls the logo and the credits up the mini renderer and loads the next scene once the last
 * credit nears the top. Holding select or the left mouse button speeds the scroll up, and easy
 * rally mode swaps the music and hides some objects.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using static sCredits;
using static UnityEngine.GraphicsBuffer;

public class CreditsHUD : MonoBehaviour, IMiniRenderable
{
    public Credit[] credits;
    MiniRenderer R;
    public int nextSceneIndex = 7;
    public float normalSpeed;
    public float fastSpeed;        
    float speed = 1f;
    float targetSpeed;
        
    float yPos = 0;

    public AudioSource source;
    public AudioClip altMusic;
    public GameObject[] toDisableInEasyRally;
    bool transitioning = false;
    bool easyRally = false;
    public void Init(MiniRenderer R)
    {
        this.R = R;
        targetSpeed = normalSpeed;

        // Starts the logo 256 px down, and Update moves it up by speed per second.
        yPos = 256;

        if (sEasyRallyToggle.active) {
            source.clip = altMusic;
            source.Play();

            for (int i = 0; i < toDisableInEasyRally.Length; i++) {
                toDisableInEasyRally[i].SetActive(false) ;
            }
        }
    }

    public void Update()
    {
        if (transitioning) {
            // Fades the music toward silence once FrameUpdate has started the transition.
            source.volume = Mathf.Lerp(source.volume, 0f, Time.deltaTime);
        }


        if (sInputManager.players[0].selectPressed || Input.GetMouseButtonDown(0)) {
            targetSpeed = fastSpeed;
        }
        if(sInputManager.players[0].selectReleased || Input.GetMouseButtonUp(0)) {
            targetSpeed = normalSpeed;
        }
            // Eases toward the target speed, so holding the button speeds the scroll up gradually.
            speed = Mathf.Lerp(speed, targetSpeed, Time.deltaTime);

        yPos -= speed * Time.deltaTime;

        // Unpauses the game every frame while the credits run.
        if (PauseSystem.paused) PauseSystem.pauseSystem.TogglePaused();
    }

    public void FrameUpdate()
    {
        Rect r = new Rect(0, 0, R.width, R.height);
        float yValue = yPos;

        R.spr(0, 32, R.width / 2 - 112, yPos, 224, 64);
        R.spr(0, 96, R.width / 2 - 112, yPos, 224, 64);
        // Credits start 96 px below the logo, and each one adds its drawn height plus a 64 px gap.
        yValue += 96;

        for (int i = 0; i < credits.Length; i++)
        {
            float xPos = r.x + r.width / 2;
            yValue += sCredits.DrawCreditCentered(R, credits, i, xPos, yValue) + 64;
        }

        // yValue ends as the bottom of the last credit; the flag makes the scene load start only
        // once.
        if (yValue < 128 && !transitioning) {
            transitioning = true;
            SceneTransition.LoadScene(nextSceneIndex);
        }

        R.spr(32, 0, 0, 0, 16, 32, false, R.width, 32);
        

        R.Display();

    }

    
}
