/*
 * Drives an elevator ride from an audio clip. An interaction point spawned in Start calls
 * StartElevator, which begins playback. Each frame, the clip's playback fraction becomes depth,
 * which blends fog and backdrop colour and sets radio signal, light intensity, shake and ambiance
 * volume. For an upward ride depth is inverted and the effects are mirrored. When playback stops
 * after a ride was started, the linked ElevatorConnection is told to leave the scene.
 */
using UnityEngine;

public class Elevator : MonoBehaviour
{
    public ElevatorConnection elevator;

    [Space]
    public Light pointLight;
    public AnimationCurve lightIntensity;
    private float startingIntensity;
    public MeshRenderer backdrop;
    private Material backdropMat;
    public MeshRenderer fog;
    private Material fogMat;
    public TrainShake shake;
    public sRadioPlayer radioPlayer;

    public GameObject exit;

    public float depth;
    public bool goingDown = true;
    Color fogEndColor = Color.black;
    private Color fogStartColor;

    sAmbiance ambiance;
    AudioSource source;
    InteractionPoint action;

    private bool started;

    // Start is called before the first frame update
    void Start()
    {
        source = GetComponent<AudioSource>();
        ambiance = FindObjectOfType<sAmbiance>();

        action = new GameObject("down").AddComponent<InteractionPoint>();
        action.transform.parent = transform;
        action.transform.localPosition = Vector3.zero;

        if (!goingDown)
        {
            action.name = "up";
        }

        action.listener = gameObject;
        action.callback = "StartElevator";

        backdropMat = backdrop.material;
        fogMat = fog.material;
        fogStartColor = fogMat.GetColor("_FogColor");

        startingIntensity = pointLight.intensity;
    }

    // Update is called once per frame
    void Update()
    {
        // Fraction of the clip already played, from 0 to 1; for example, 6 s into a 12 s clip
        // gives 0.5.
        depth = source.time / source.clip.length;

        if(!goingDown)
        {
            // Going up, depth runs from 1 back to 0; for example, 3 s into a 12 s clip gives 0.75.
            depth = 1 - depth;
        }

        if(!source.isPlaying)
        {
            // started stays false until the first Play, so the elevator is not exited before a
            // ride. It is cleared here, so ExitElevator is called once per ride.
            if(started)
            {
                started = false;
                elevator.ExitElevator();
            }
            return;
        }

        Color fogColor = Color.Lerp(fogStartColor, fogEndColor, depth);
        backdropMat.SetColor("_BaseColor", fogColor);
        fogMat.SetColor("_FogColor", fogColor);

        radioPlayer.signalStrength = 1 - depth;

        pointLight.intensity = lightIntensity.Evaluate(depth) * 2f;

        // Shake is 0.05 only while depth lies strictly between 0.1 and 0.82, and 0 otherwise.
        shake.amplitude = ((depth > 0.1f && depth < 0.82f) ? 1 : 0) * 0.05f;

        ambiance.volume = 1 - depth;

        // Going up, these overwrite the values set just above, using 1 - depth so the light, shake
        // and volume curves play in reverse.
        if (!goingDown)
        {
            pointLight.intensity = 2 - lightIntensity.Evaluate(1 - depth) * 2f;
            shake.amplitude = (((1 - depth) > 0.1f && (1 - depth) < 0.82f) ? 1 : 0) * 0.05f;
            ambiance.volume = depth;
        }
    }

    private void StartElevator()
    {
        action.gameObject.SetActive(false);
        exit.SetActive(false);

        source.Play();

        started = true;

        transform.GetChild(0).gameObject.SetActive(true);
    }
}
