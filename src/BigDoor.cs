/*
 * Opens a door by sliding it toward a target transform whenever the activator object becomes
 * active, holds it there, slides it back, then hides the activator and waits again. One coroutine
 * drives the whole cycle and restarts itself at the end, so the activator has to be switched on
 * again for each opening.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BigDoor : MonoBehaviour
{
    public GameObject activator;
    public Transform door;
    public Transform doorTargetPosition;
    public Vector3 startPosition;
    public float doorOpenDuration;
    public float doorHoldDuration;
    public AudioClip openDoor;
    public AudioClip holdDoorOpen;
    AudioSource source;
    void Start()
    {
        source = GetComponent<AudioSource>();
        // Recorded once here; both slides interpolate between this point and the target's current
        // position.
        startPosition = door.position;
        activator.SetActive(false);
        StartCoroutine(OpenDoor());
    }

    IEnumerator OpenDoor()
    {
        // The pause check only gates the start of a cycle.
        yield return new WaitUntil(
            () => 
            (activator.activeInHierarchy && !PauseSystem.paused)
            );
        float t = 0f;

        source.PlayOneShot(openDoor);
        while(t < doorOpenDuration)
        {
            t += Time.deltaTime;
            door.transform.position = Vector3.Lerp(startPosition, doorTargetPosition.position, t/doorOpenDuration);
            yield return null;
        }
        door.transform.position = doorTargetPosition.position;

        source.PlayOneShot(holdDoorOpen);
        yield return new WaitForSeconds(doorHoldDuration);

        source.PlayOneShot(openDoor);
        // The close counts t down from where the open loop left it, so it takes about
        // doorOpenDuration.
        while(t > 0f)
        {
            t -= Time.deltaTime;
            door.transform.position = Vector3.Lerp(startPosition, doorTargetPosition.position, t/doorOpenDuration);
            yield return null;
        }
        door.transform.position = startPosition;
        
        activator.SetActive(false);
        StartCoroutine(OpenDoor());
    }
}
