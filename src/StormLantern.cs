/*
 * Toggles a lantern between off (state 0) and lit (state 1) through ButtonPressed. It fades the
 * light and flame in or out, and warms the player through the day-night system while lit. The
 * light starts dark, and its inspector intensity is used as the full-brightness value.
 */
using UnityEngine;

public class StormLantern : MonoBehaviour
{
    public AudioClip creakSFX;
    public AudioClip lightSFX;
    [Space]
    public GameObject flame;
    [Space]
    public int state = 0;
    private sDayNightCycle sky;
    private AudioSource source;
    private Light pointLight;
    float startingIntensity;
    public float intensity;
    void Awake()
    {
        sky = FindObjectOfType<sDayNightCycle>();
        source = GetComponent<AudioSource>();
        pointLight = GetComponentInChildren<Light>();
        startingIntensity = pointLight.intensity;
        pointLight.intensity = 0f;
    }

    // Update is called once per frame
    void Update()
    {
        if(state == 1)
        {
            if (sky)
            {
                // Reapplied every frame while lit.
                sky.SetTemperatureBuff(0.3333334f);
            }
        }
        
        // Ramps 8 units per second toward 1 when lit or toward 0 when off, so a full fade takes
        // 0.125 seconds.
        intensity = Mathf.Clamp01(intensity + (Time.deltaTime * 8f) * (state==0 ? -1 : 1));
        pointLight.intensity = intensity * startingIntensity;
        
        flame.transform.localScale = Vector3.one * intensity;
    }
    void PlaySound()
    {
        source.pitch = Random.Range(.8f,1.2f);
        source.Play();
    }

    void ButtonPressed(sItemManager inventory)
    {
        if(state == 0)
        {
            source.pitch = Random.Range(.8f,1.2f);
            source.PlayOneShot(lightSFX);
            state = 1;
            // About one light in five goes out again 0.1 seconds later.
            if(Random.Range(0f,1f) < .2f)
            {
                Invoke("TurnOff", .1f);
            }
        }
        else if (state == 1)
        {
            source.pitch = Random.Range(.8f,1.2f);
            source.PlayOneShot(creakSFX);
            TurnOff();
        }
    }

    void TurnOff()
    {
        state = 0;
    }
}
