/*
 * Plays one-shot sound clips through a shared AudioSource when its public methods are called. The
 * source fades in from silence after Start. Update counts the seconds since Start, and the door
 * and handbrake sounds stay silent until five seconds have passed. Opening a door also plays the
 * closing sound shortly after.
 */
using UnityEngine;

public class GuySFX : MonoBehaviour
{
    sCharacterController cc;

    [SerializeField] AudioSource source;
    [Space]
    [SerializeField] AudioClip doorOpen;
    [SerializeField] AudioClip doorClose;
    [SerializeField] AudioClip handbreak;
    [SerializeField] AudioClip pickup;
    [SerializeField] AudioClip putdown;
    [SerializeField] AudioClip tailgateOpen;
    [SerializeField] AudioClip tailgateClose;

    [SerializeField]  AudioClip[] footsteps;



    /// <summary>
    /// Counts seconds since Start and stops counting just past 5. DoorOpen, DoorClose and Handbreak
    /// check it.
    /// </summary>
    float timer;

    // Start is called before the first frame update
    void Start()
    {
        cc = GetComponentInParent<sCharacterController>();

        source.volume = 0f;
    }

    // Update is called once per frame
    void Update()
    {
        // Volume rises by one unit per second, so the source reaches full volume about one second
        // after Start.
        source.volume = Mathf.Clamp01(source.volume + Time.deltaTime);

        if (timer < 5f)
            timer += Time.deltaTime;
    }

    public void DoorOpen()
    {
        if (timer < 5f)
            return;

        source.PlayOneShot(doorOpen);
        // Invoke finds DoorClose by its name string, so renaming that method silences the close
        // sound 0.15 s later. That call also passes the five-second check.
        Invoke("DoorClose", 0.15f);
    }

    public void DoorClose()
    {
        if (timer < 5f)
            return;

        source.PlayOneShot(doorClose);
    }

    public void Handbreak()
    {
        if (timer < 5f)
            return;

        source.PlayOneShot(handbreak, 0.25f);
    }

    public void Tailgate(bool state)
    {
        if (state)
            source.PlayOneShot(tailgateOpen);
        else
            source.PlayOneShot(tailgateClose);
    }

    public void Package(bool place)
    {
        if (place)
            source.PlayOneShot(putdown);
        else
            source.PlayOneShot(pickup);
    }

    public void Step()
    {
        // The integer Random.Range excludes its upper bound, so any clip in footsteps can be
        // chosen. An empty array has no valid index.
        source.PlayOneShot(footsteps[Random.Range(0, footsteps.Length)]);
    }
}
