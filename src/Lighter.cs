/*
 * Runs a lighter item as a three-state cycle on button presses: 0 shut, 1 open, 2 lit. Lighting
 * fails half the time, dropping back to open after 0.1 seconds. Once equipped, Update grows or
 * shrinks the flame toward lit or unlit, keeps the light at half the flame scale, buffs the
 * day-night temperature while lit, and searches a sphere near the player for Flammable colliders.
 * While a point is found, a press in the lit state spawns flameSpreadPrefab there instead of
 * cycling. Equip must run first, because it sets equipped and finds the player and HUD.
 */
using UnityEngine;

public class Lighter : MonoBehaviour
{
    public AudioClip[] sounds;
    AudioSource source;
    Animator anim;

    public int state;
    public GameObject flame;
    Light flameLight;
    float flameScale;

    sDayNightCycle sky;
    sCharacterInteraction guy;
    sHUD hud;

    bool equipped;
    bool ableToLight;
    Vector3 lightPoint;

    public GameObject flameSpreadPrefab;

    void Awake()
    {
        source = GetComponent<AudioSource>();
        anim = GetComponent<Animator>();
        flameLight = flame.GetComponentInChildren<Light>();
        flameLight.intensity = 0;

        flame.transform.localScale = Vector3.zero;
        sky = FindObjectOfType<sDayNightCycle>();
    }

    // Update is called once per frame
    void Update()
    {
        if (!equipped)
            return;

        float t = 0.2f;
        // The rate 1/t is 5 per second, so the flame goes from 0 to full in 0.2 seconds. It
        // shrinks at the same rate and is clamped to 0–1.
        flameScale = Mathf.Clamp(flameScale + Time.deltaTime * 
            (1/ t) * (state == 2 ? 1 : -1), 0, 1);

        flame.transform.localScale = Vector3.one * flameScale;

        flameLight.intensity = flameScale * 0.5f;

        // The buff is skipped when no day-night cycle was found.
        if (state == 2 && sky)
            sky.SetTemperatureBuff(0.333334f);

        if(state == 2)
            ableToLight = DoInteractionIndicator(out lightPoint);
    }

    bool DoInteractionIndicator(out Vector3 interactPoint)
    {
        interactPoint = Vector3.zero;

        float range = 1;

        Collider[] hit = Physics.OverlapSphere(guy.transform.position + 
            guy.transform.forward * -range + Vector3.up * range / 2, 
            range, LayerMask.GetMask("Default"), QueryTriggerInteraction.Ignore);

        // The last matching collider wins; its closest point to the player becomes the target.
        for (int i = 0; i < hit.Length; i++)
            if (hit[i].CompareTag("Flammable"))
                interactPoint = hit[i].ClosestPoint(guy.transform.position);

        if (interactPoint.magnitude <= 0)
            return false;

        hud.DrawWorldPointSprite(interactPoint, 16 * 7, 16 * 2, 16, 16);
        return true;
    }

    void Equip()
    {
        equipped = true;
        guy = FindObjectOfType<sCharacterInteraction>();
        hud = FindObjectOfType<sHUD>();
    }

    void PlaySound()
    {
        source.pitch = Random.Range(0.8f, 1.2f);
        source.PlayOneShot(sounds[0]);
    }

    void ButtonPressed(sItemManager inventory)
    {
        // While lit with a target, a press lights it and leaves the state unchanged.
        if(ableToLight && state == 2)
        {
            LightFire();
            return;
        }

        // States cycle 0→1→2→0. They use sounds 3, 1 and 2, and PlaySound uses sounds 0, so the
        // array needs at least four clips.
        state = (state + 1) % 3;
        source.pitch = Random.Range(0.8f, 1.2f);

        if (state == 0)
        {
            source.PlayOneShot(sounds[3]);
            anim.SetBool("Open", false);
            return;
        }

        if(state == 1)
        {
            source.PlayOneShot(sounds[1]);
            anim.SetBool("Open", true);
            return;
        }

        if(state == 2)
        {
            source.PlayOneShot(sounds[2]);
            // Fail reverts to open only if the state is still lit when it runs.
            if (Random.Range(0, 1.0f) < 0.5f)
                Invoke("Fail", 0.1f);
        }
    }

    void LightFire()
    {
        Instantiate(flameSpreadPrefab, lightPoint, Quaternion.identity);
    }

    void Fail()
    {
        if(state == 2)
            state = 1;
    }
}
