/*
 * Animates a fish circling a hole and runs a bite sequence once a hook lands in the water.
 * MoveTarget places the fish on a circle around the hole, and the circle's radius springs toward a
 * noisy minimum, or toward 0.1 while feeding. Update moves the fish there and turns it gradually.
 * FishingRod sets hookInWater, which starts Catch; Catch uses feeding to draw the fish in, plays
 * one to three teases, then sets hooked. Pulling the hook out before the bite resets everything.
 * Pulling it out while hooked launches a fish prefab at the player.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FishingHole : MonoBehaviour
{
    [Header("Swimming")]
    public float speed = 2;
    public float minRadius = 1;
    public float radiusAmplitude = 1;
    public float radiusSpeed = 2;
    float radius;
    float radiusVelocity;
    public float fishRotationSpeed = 2;
    public GameObject fish;

    public GameObject fishPrefab;

    Vector3 target;

    public bool feeding;
    public bool hookInWater;
    bool catchingStarted;
    public bool hooked;

    float fishTimeout;
    float startY;

    [Space]
    public AudioClip splash;
    public AudioClip fishCaight;
    public AudioClip fishTease;
    public AudioClip fishPullout;

    [Space]
    public ParticleSystem splashes;
    ParticleSystem.EmissionModule splashEmission;

    AudioSource source;

    // Start is called before the first frame update
    void Start()
    {
        // The fish starts wide at radius 5 and springs inward toward its minimum.
        radius = 5;
        startY = fish.transform.position.y;
        source = GetComponent<AudioSource>();
        splashEmission = splashes.emission;
    }

    // Update is called once per frame
    void Update()
    {
        MoveTarget();
        target.y = fish.transform.position.y;
        // LookAt snaps to the target, so the old rotation is kept and slerped toward the new one
        // by deltaTime × fishRotationSpeed. This turns the fish only part of the way each frame.
        Quaternion lookRotation = fish.transform.rotation;
        fish.transform.LookAt(target);
        fish.transform.rotation = Quaternion.Slerp(lookRotation, 
            fish.transform.rotation, Time.deltaTime * fishRotationSpeed);
        fish.transform.position = target;

        // Catch sets catchingStarted before its first yield, so each cast starts only one
        // coroutine.
        if (hookInWater && !catchingStarted)
            StartCoroutine(Catch());

        if (catchingStarted && !hookInWater)
        {
            // If the hook leaves before the bite, Catch is stopped and the flags cleared so the
            // next cast starts fresh.
            if (!hooked)
            {
                StopAllCoroutines();
                catchingStarted = false;
                feeding = false;
                return;
            }
            // Clearing hooked ends Catch's hold loop, which then resets the hole. The fish itself
            // appears half a second later.
            hooked = false;
            source.PlayOneShot(fishPullout);
            Invoke("SpawnFish", 0.5f);
        }
    }

    void SpawnFish()
    {
        // The fish spawns at the hole and is offset one unit along the direction halfway between
        // toward the player and straight up. It is then unparented, aimed one unit above the
        // player and sent MakeRigidbody.
        GameObject f = Instantiate(fishPrefab, transform);

        sCharacterInteraction player = FindObjectOfType<sCharacterInteraction>();
        Vector3 dif = player.transform.position - transform.position;
        f.transform.position += (dif.normalized + Vector3.up).normalized;
        splashes.Emit(4);

        f.transform.parent = null;
        f.transform.LookAt(player.transform.position + Vector3.up);
        f.SendMessage("MakeRigidbody");
    }

    void MoveTarget()
    {
        // After a catch, fishTimeout is 10 seconds. During that time the fish is parked at radius
        // along the hole's forward axis, and radius is 5 from Catch's reset.
        if(fishTimeout > 0)
        {
            fishTimeout = Mathf.Max(0, fishTimeout - Time.deltaTime);
            target = transform.position + transform.forward * radius;
            return;
        }

        float t = Time.time * speed;
        Vector3 dir = new Vector3(Mathf.Cos(t), 0, Mathf.Sin(t)).normalized;

        float noise = Mathf.PerlinNoise1D(t);
        // The desired radius wanders between minRadius and minRadius + radiusAmplitude as the
        // noise varies.
        float min = minRadius + noise * radiusAmplitude;
        float multi = radiusSpeed;

        // The spring gain is chosen against the noisy minimum before feeding overrides it. Pulling
        // inward uses gain 1; pushing outward uses radiusSpeed.
        if(radius > min)
            multi = 1;

        if (feeding)
            min = 0.1f;

        // This is a damped spring: velocity accelerates toward min and is lerped toward zero each
        // frame. For example, radius 5, min 1.5 and dt 0.02 add −3.5 × 0.02 = −0.07 to the
        // velocity.
        radiusVelocity += (min - radius) * Time.deltaTime * multi;
        radius += radiusVelocity * Time.deltaTime;
        radiusVelocity = Mathf.Lerp(radiusVelocity, 0, Time.deltaTime);

        target = transform.position + dir * radius;
    }

    IEnumerator Catch()
    {
        source.PlayOneShot(splash);
        catchingStarted = true;

        yield return new WaitForSeconds(1 + Random.value * 5);

        // Random.Range with ints excludes the maximum, so there are 1 to 3 teases.
        int fakeCount = Random.Range(1, 4);
        int total = fakeCount;

        while (!hooked)
        {
            yield return null;
            feeding = true;
            // The fish is drawn in, and the coroutine waits until radius drops below 0.1.
            yield return new WaitUntil(() => {
                return radius < 0.1f;
            });

            if(fakeCount > 0)
            {
                fakeCount--;
                feeding = false;
                // The first tease is always at pitch 1.0, and each later tease is 0.1 lower. For
                // example, three teases play at 1.0, 0.9 and 0.8.
                source.pitch = 1.1f - 0.1f * total + 0.1f * fakeCount;
                source.PlayOneShot(fishTease, 1);
                splashes.Emit(1);
                yield return new WaitForSeconds(1 + Random.value * 2);
                continue;
            }

            hooked = true;
            splashEmission.rateOverTime = 10;
        }

        // The fish is lowered 2 units while hooked, and the reset below raises it back.
        fish.transform.position -= Vector3.up * 2;

        source.pitch = 1;
        source.PlayOneShot(fishCaight, 1);

        float t = 0;
        // The hooked state lasts about one second, unless Update clears it first when the line is
        // reeled in.
        while (hooked) 
        {
            t += Time.deltaTime;
            if (t > 1)
                hooked = false;
            yield return null;
        }

        // Resetting hookInWater means a missed bite needs a new cast. fishTimeout parks the fish
        // for 10 seconds.
        feeding = false;
        radius = 5;
        fish.transform.position += Vector3.up * 2;
        catchingStarted = false;
        hookInWater = false;
        fishTimeout = 10;
        splashEmission.rateOverTime = 0;
        splashes.Emit(4);
    }
}
