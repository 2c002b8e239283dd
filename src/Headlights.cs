/*
 * Handles a car's headlights, horn and brake-light texture. Each frame it reads the owning car's
 * player input to toggle the headlight object or play the horn. Both are ignored while the car's
 * GuyActive flag is set, and the horn also while paused. Toggle plays the matching on or off clip,
 * and Break swaps the body material's emission texture between the braking and regular maps.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;

public class Headlights : MonoBehaviour
{
    [SerializeField] GameObject headLights;
    Material carMat;
    [SerializeField] GameObject model;
    [SerializeField] Texture emissiveBreaking;
    [SerializeField] Texture emissiveRegular;
    [Space]
    [SerializeField] AudioClip headlightsOnSFX;
    [SerializeField] AudioClip headlightsOff;
    public AudioClip horn;
    public AudioClip handbreak;
    public AudioClip gearshift;
    public AudioClip gearshiftUp;
    public AudioClip errorSound;
    public AudioClip cameraSound;

    AudioSource source;
    sCarController car;

    public bool headlightsOn;

    // Start is called before the first frame update
    void Start()
    {
        source = GetComponent<AudioSource>();
        car = GetComponentInParent<sCarController>();
        // Renderer.material gives this renderer its own material instance, so the emission swaps
        // affect only this model.
        carMat = model.GetComponent<MeshRenderer>().material;
    }

    // Update is called once per frame
    void Update()
    {
        if (sInputManager.players[car.player].headlightsPressed && !car.GuyActive) Toggle();

        if (sInputManager.players[car.player].hornPressed && !car.GuyActive && !PauseSystem.paused)
        {
            source.PlayOneShot(horn);
        }
    }

    public void Toggle(InputAction.CallbackContext context)
    {
        if (context.performed && !car.GuyActive) Toggle();
    }

    public void Toggle()
    {
        headLights.SetActive(!headLights.activeSelf);
        headlightsOn = headLights.activeSelf;

        // The clip is chosen from the object's state after the flip, so turning the lights on
        // plays headlightsOnSFX.
        PlaySound(headLights.activeSelf);
    }

    public void PlaySound(AudioClip clip, float volume)
    {
        source.PlayOneShot(clip, volume);
    }

    public void PlaySound(bool turningON)
    {
        if (turningON)
        {
            source.PlayOneShot(headlightsOnSFX);
        }else
        {
            source.PlayOneShot(headlightsOff);
        }
    }

    public void Break(bool breaking)
    {
        // Break can be called before Start assigns the material, and this check makes such calls
        // do nothing.
        if (!carMat) return;

        if (breaking)
        {
            carMat.SetTexture("_EmissionMap", emissiveBreaking);
        }
        else if(!breaking)
        {
            carMat.SetTexture("_EmissionMap", emissiveRegular);
        }
    }

    private void OnDestroy()
    {
        // Puts the material back on its regular emission map when this component is destroyed.
        carMat.SetTexture("_EmissionMap", emissiveRegular);
    }
}
