/*
 * Moves a cracking-ice effect that chases the car while every wheel reports contact with "Ice". On
 * the first frame on ice it jumps to maxDistance from the car, then walks toward a jittered car
 * position. Its sound fades and its particle emission switches with the ice state. CheckFalling
 * triggers one fall-in when the driver drops below the effect or the car sinks below it; the
 * fall-in plays a sound and resets the car.
 */
using UnityEngine;

public class IceCrack : MonoBehaviour
{
    public float speed;
    public float maxDistance;
    public float minDistance;
    public Collider iceCollider;
    public AudioSource fallInSFX;
    private sCarController car;
    private sCharacterController guy;
    private ParticleSystem[] particles;
    private AudioSource source;
    private bool fallingIn;
    private bool wasOnIce;

    private void Start()
    {
        car = FindObjectOfType<sCarController>();
        guy = FindObjectOfType<sCharacterController>();
        particles = GetComponentsInChildren<ParticleSystem>();
        source = GetComponent<AudioSource>();
    }

    private void Update()
    {
        bool isOnIce = OnIce();

        // When the car first reaches ice, the crack is placed maxDistance from the car on the side
        // toward its old position, keeping its own height.
        if (!wasOnIce && isOnIce)
        {
            Vector3 toCar = car.transform.position - transform.position;
            toCar.y = 0;
            float y = transform.position.y;
            Vector3 newPos = car.transform.position - toCar.normalized * maxDistance;
            newPos.y = y;
            transform.position = newPos;
        }

        if (isOnIce)
        {
            Move();
        }

        SetIceActive(isOnIce);
        CheckFalling();

        wasOnIce = isOnIce;
    }

    private void SetIceActive(bool active)
    {
        float volume = active ? 1 : 0;
        // Volume eases toward 1 or 0 at a rate of about 2 per second instead of switching
        // instantly.
        source.volume = Mathf.Lerp(source.volume, volume, Time.deltaTime * 2);

        for (int i = 0; i < particles.Length; i++)
        {
            ParticleSystem.EmissionModule emission = particles[i].emission;
            emission.enabled = active;
        }
    }

    /// <summary>
    /// Returns true only if every wheel's contact tag is "Ice"; an empty wheel array also returns
    /// true.
    /// </summary>
    private bool OnIce()
    {
        for (int i = 0; i < car.wheels.Length; i++)
        {
            if (car.wheels[i].suspention.contactTag != "Ice")
            {
                return false;
            }
        }

        return true;
    }

    private void Move()
    {
        Vector3 moveDir = ((car.transform.position + Random.insideUnitSphere * 3) - transform.position);
        moveDir.y = 0;

        // Keeps the effect no more than maxDistance from the car before stepping toward it.
        if (Vector3.Distance(transform.position, car.transform.position) > maxDistance)
        {
            float y = transform.position.y;
            Vector3 newPos = car.transform.position - moveDir.normalized * maxDistance;
            newPos.y = y;
            transform.position = newPos;
        }

        transform.Translate(Time.deltaTime * speed * moveDir.normalized);
    }

    private void CheckFalling()
    {
        bool fallThroughIce = car.transform.position.y < transform.position.y;

        // The driver counts only within a band 0.25 to 5 units below the effect, so being far
        // below does not trigger it.
        if ((guy.transform.position.y < transform.position.y - 0.25f && guy.transform.position.y > transform.position.y - 5) || fallThroughIce)
        {
            // fallingIn latches, so FallIn runs once per fall until the condition clears.
            if (!fallingIn)
            {
                fallingIn = true;
                FallIn();
            }
        }
        else
        {
            iceCollider.enabled = true;
            fallingIn = false;
        }

        // This check runs after the re-enable above, so the collider stays off within minDistance
        // of the car.
        if (Vector3.Distance(transform.position, car.transform.position) < minDistance)
        {
            iceCollider.enabled = false;
        }
    }

    private void FallIn()
    {
        fallInSFX.Play();
        car.navigation.ResetCar();
    }
}
