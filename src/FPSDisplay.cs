/*
 * Gives frame-rate feedback: a warning sprite shown below 30 frames per second, plus a text
 * readout that is hidden at start, refreshed every half second from the last frame's time and
 * toggled with R.
 */
using TMPro;
using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI text;
    [SerializeField]
    private GameObject lowFPSSprite;
    
    private void Start()
    {
        text.gameObject.SetActive(false);
        lowFPSSprite.SetActive(false);
        
        InvokeRepeating("ChangeFrameRate", 1f, 0.5f);
    }

    private void Update()
    {
        if (1f / Time.deltaTime < 30 && !lowFPSSprite.activeSelf)
            lowFPSSprite.SetActive(true);

        if (1f / Time.deltaTime > 30 && lowFPSSprite.activeSelf)
            lowFPSSprite.SetActive(false);

        if (Input.GetKeyDown(KeyCode.R))
            text.gameObject.SetActive(!text.gameObject.activeSelf);
    }

    private void ChangeFrameRate()
    {
        // Truncates to two decimals, so 59.876 shows as 59.87.
        text.text = "FPS: " + (Mathf.Floor(1f / Time.deltaTime * 100) / 100);
    }
}
