/*
 * A ground bird that hops and pecks around a point of interest and flies off when the car comes
 * close. The Idle and Flee coroutines set targetPosition. FixedUpdate calls Move, which steps
 * toward that target and integrates height, then Animate, which snaps the bird to terrain plus
 * height and drives the Animator. Seed birds chase targetSeed and are never paused. Other birds
 * freeze their coroutines and animator while far from the car. Die pays cash and flies the bird
 * away before destroying it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class sBird : MonoBehaviour
{
    public Terrain terrain;
    public List<Transform> pois;
    public sHUD hud;

    [Header("Settings")]
    public float speed = 1;
    public float flySpeed = 2;
    public float peckRange = 4;
    public float fleeRange = 20;
    public float height;

    public sPathFinder navigation;
    public Transform currentPoi;

    private Animator animator;

    public float gravity;

    [Header("Audio")]
    public AudioClip flap;
    public AudioClip[] caw;
    private AudioSource source;

    private float heightVelocity;
    private Vector3 targetPosition;
    public GameObject targetSeed;

    [HideInInspector]
    public bool seedBird;

    private bool paused;
    private Coroutine idle;

    private void Start()
    {
        source = GetComponent<AudioSource>();
        source.pitch = Random.Range(0.9f, 1.1f);

        previousPosition = transform.position;
        animator = GetComponent<Animator>();
        // Requires a non-empty pois list, which the spawner shares across birds.
        currentPoi = pois[Random.Range(0, pois.Count)];

        // Seed birds keep the fly-in position their spawner set.
        if (!seedBird)
        {
            targetPosition = currentPoi.position;
            transform.position = targetPosition;
        }

        idle = StartCoroutine(Idle());
        StartCoroutine(Flee());
    }

    private void FixedUpdate()
    {
        if (seedBird)
        {
            paused = false;
        }

        // Pauses only when both the bird and its poi are more than 100 units from the car.
        if (Vector3.Distance(navigation.car.transform.position, transform.position) > 100 && Vector3.Distance(navigation.car.transform.position, currentPoi.transform.position) > 100 && !seedBird) 
        {
            // On entering pause, it stops both coroutines, takes one Move step, disables the
            // animator and drops the bird onto a fresh peck spot.
            if (!paused)
            {
                paused = true;
                StopAllCoroutines();
                Move();
                animator.enabled = false;
                targetPosition = GetNewPeckTarget(1);
                transform.position = targetPosition;
            }
            return;
        }

        // On resume both coroutines restart; the Idle handle is kept so Flee can stop it.
        if (paused)
        {
            paused = false;
            animator.enabled = true;
            StartCoroutine(Flee());
            idle = StartCoroutine(Idle());
        }

        if(targetSeed != null)
        {
            targetPosition = targetSeed.transform.position;
        }

        Move();
        Animate();
    }

    private IEnumerator Idle()
    {
        // With chance 1 the first target is effectively always a new spot near the poi.
        targetPosition = GetNewPeckTarget(1);

        yield return new WaitUntil(AtTarget);

        while (true)
        {
            // Later targets pick a new spot 20% of the time; otherwise the bird shuffles within 2
            // units while staying within peckRange of the poi.
            targetPosition = GetNewPeckTarget(0.2f);
            // Waits until the bird is below height 0.5 before checking arrival.
            yield return new WaitUntil(() => height < 0.5f);
            yield return new WaitUntil(AtTarget);

            yield return new WaitForSeconds(UnityEngine.Random.Range(0.5f, 2f));

            // Gives 0 to 9 pecks, since the integer maximum is exclusive.
            int timesToPeck = Random.Range(0, 10);

            for (int i = 0; i < timesToPeck; i++)
            {
                animator.SetTrigger("Peck");
                yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 2f));
            }

            // A seed is used up after one round of pecks; the spawner then assigns another seed or
            // makes the bird leave.
            if (targetSeed != null)
            {
                Destroy(targetSeed);
                targetSeed = null;
            }

            yield return new WaitForSeconds(UnityEngine.Random.Range(0.1f, 0.5f));
            
            if (UnityEngine.Random.Range(0f, 1f) < 0.1f) 
            {
                source.PlayOneShot(caw[Random.Range(0, caw.Length)]);    
            }
        }
    }

    private IEnumerator Flee()
    {
        yield return null;

        while (true)
        {
            // Fires when the car is within 10 units and moving faster than 2, or when the first
            // player honks within 40 units.
            yield return new WaitUntil(() => 
            {
                float distance = Vector3.Distance(transform.position, navigation.car.transform.position);
                bool carNear = distance < 10;
                bool carMoving = navigation.car.rb.linearVelocity.magnitude > 2;
                bool horn = distance < 40 && sInputManager.players[0].hornPressed;

                return (carMoving && carNear) || horn;
            });

            source.PlayOneShot(flap, 0.1f);


            StopCoroutine(idle);
            // A bird already above height 2 keeps its current vertical speed.
            if (height < 2)
            {
                heightVelocity = 20;
            }

            Vector3 fleeDirection = Random.onUnitSphere;
            fleeDirection.y = 0;
            // Seed birds scatter around their own position; other birds flee to fleeRange from
            // their poi.
            if (seedBird)
            {
                targetPosition = PointOnTerrain(fleeDirection.normalized * fleeRange + transform.position);
            }
            else
            {
                targetPosition = PointOnTerrain(fleeDirection.normalized * fleeRange + currentPoi.position);
            }

            // 95% chance to pick a random poi, which may be the same one.
            if (UnityEngine.Random.Range(0f, 1f) > 0.05f)
            {
                currentPoi = pois[Random.Range(0, pois.Count)];
            }

            // Idle resumes once the bird is descending below height 3.
            yield return new WaitUntil(() => heightVelocity < 0 && height < 3);

            idle = StartCoroutine(Idle());
        }
    }

    public void Die() 
    {
        StopAllCoroutines();
        StartCoroutine(Leave());
    }

    private IEnumerator Leave()
    {
        yield return null;
        float money = UnityEngine.Random.Range(0f, 1f);
        // Pays 0 to 15.98, weighted low by squaring the roll: 0.5 becomes 0.25, about 4.
        hud.CashEarn(money * money * 15.98f, transform.position);
        targetPosition = PointOnTerrain(transform.position + UnityEngine.Random.onUnitSphere * 40);
        heightVelocity = 20;
        yield return new WaitUntil(AtTarget);
        Destroy(gameObject);
    }

    private Vector3 GetNewPeckTarget(float newSpotChance)
    {
        // A seed bird that has a seed always pecks at it.
        if (seedBird && targetSeed != null)
        {
            return targetSeed.transform.position;
        }

        if (UnityEngine.Random.Range(0f, 1f) < newSpotChance)
        {
            Vector3 newSpot = PointOnTerrain(UnityEngine.Random.insideUnitSphere * peckRange + currentPoi.position);

            // Measures against the previous targetPosition, which the caller has not replaced yet;
            // beyond 4 units the bird takes off with a small upward kick.
            if (Vector3.Distance(PointOnTerrain(transform.position), targetPosition) > 4)
            {
                heightVelocity = 5;
            }

            return newSpot; 
        }
        else
        {
            // Moves up to 2 units from the current spot, then clamps the offset so the result
            // stays within peckRange of the poi.
            Vector3 difference = PointOnTerrain((UnityEngine.Random.insideUnitSphere * 2 + transform.position)) - currentPoi.position;

            return currentPoi.position + Vector3.ClampMagnitude(difference, peckRange);
        }
    }

    private bool AtTarget()
    {
        return Vector3.Distance(transform.position, targetPosition) < 0.5f;
    }

    private void Move() 
    {
        // Gravity is split into two half-steps around the height update, and the rise rate is
        // clamped to -5..10 per second.
        heightVelocity -= 0.5f * gravity * Time.fixedDeltaTime;
        height += Mathf.Clamp(heightVelocity, -5, 10) * Time.fixedDeltaTime;
        heightVelocity -= 0.5f * gravity * Time.fixedDeltaTime;

        // On landing, both height and vertical speed reset to zero.
        if (height < 0)
        {
            height = 0;
            heightVelocity = 0;
        }

        // A target more than 8 away while the bird is falling low makes it hop again, so it flies
        // instead of walking.
        if (Vector3.Distance(PointOnTerrain(transform.position), targetPosition) > 8 && heightVelocity < 0 && height < 5) 
        {
            heightVelocity = 5;
        }
                
        if (!AtTarget()) 
        {
            Vector3 dir = targetPosition - transform.position;
            float spd = height > 0 ? flySpeed : speed;
            // Any vertical part of this step is replaced in Animate, which sets y from terrain
            // plus height.
            transform.position += Time.deltaTime * spd * dir.normalized;
        }
    }

    private void Animate()
    {
        animator.SetBool("Flying", height > 0);
        // Vertical position comes only from terrain height plus height.
        transform.position = new Vector3(transform.position.x, terrain.SampleHeight(transform.position) + height, transform.position.z);

        Vector3 posXZ = transform.position;
        posXZ.y = 0;

        // After more than 0.1 units of horizontal movement, points forward opposite the movement
        // and records the new position.
        if (Vector3.Distance(posXZ, previousPosition) > 0.1f)
        {
            Vector3 dif = posXZ - previousPosition;
            transform.LookAt(transform.position - dif);

            previousPosition = posXZ;
            animator.SetBool("Moving", true);
            CancelInvoke(nameof(StopHopping));
        }
        else
        {
            // Moving clears 0.1 s after the last movement; any frame with movement cancels the
            // pending clear.
            Invoke(nameof(StopHopping), 0.1f);
        }
    }

    private void StopHopping() 
    {
        animator.SetBool("Moving", false);
    }

    private Vector3 previousPosition;

    private Vector3 PointOnTerrain(Vector3 point)
    {
        return new Vector3(point.x, terrain.SampleHeight(point), point.z);
    }
}
