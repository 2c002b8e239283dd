/*
 * Simulates fire spreading over objects tagged Flammable: each instance joins a shared static
 * list, periodically tries to spawn a copy at a random point spreadRadius away, and damages every
 * FireDamage collected in its effected list. A point is accepted only when no other fire is within
 * minDistance and a Flammable collider lies within 1 unit, and checking it also adds those
 * colliders to the checking fire's list. When its target object changes, the fire fades to zero,
 * jumps to the new object's surface and grows back. Once every object in its list is gone, it
 * fades out and destroys itself.
 */
using System.Collections.Generic;
using UnityEngine;

public class FireSpread : MonoBehaviour
{
    /// <summary>
    /// Shared by all instances: Awake adds to it, OnDestroy removes from it, and NearAnotherFire
    /// reads it.
    /// </summary>
    public static List<FireSpread> fires;
    public GameObject firePrefab;
    private FireIntensity fire;
    float lastSpawnTime;
    List<FireDamage> effected;
    bool dead;
    public float spreadRadius = 2f;
    public float minDistance = 1.5f;
    public float fireSpreadRate = 0.5f;
    bool destroyed;
    bool fading;
    FireDamage target;
    sCharacterInteraction guy;
    sDayNightCycle sky;
    void Awake()
    {
        if (fires == null)
        {
            fires = new List<FireSpread>();
        }

        if(!fires.Contains(this))
        {
            fires.Add(this);
        }
    }

    private void OnDestroy()
    {
        fires.Remove(this);
    }

    void Start()
    {
        fire = GetComponentInChildren<FireIntensity>();
        // Adds a random 0 to 1 second to the spread interval.
        fireSpreadRate += Random.value;
        
        fire.intensity = 0f;

        lastSpawnTime = 1f;


        effected = new List<FireDamage>();
        Vector3 spawnPoint;

        // The position is kept either way, because CheckSpot returns the point unchanged; the call
        // matters because it fills effected. If it fails, effected stays empty and the first
        // Update marks the fire dead. A fire placed near another fire, or away from anything
        // flammable, therefore dies out.
        if(CheckSpot(transform.position, out spawnPoint))
        {
            transform.position = spawnPoint;
        }

        guy = FindObjectOfType<sCharacterInteraction>();
        sky = FindObjectOfType<sDayNightCycle>();
        
    }

    void Update()
    {
        if(destroyed)
            return;

        if(dead)
        {
            fire.intensity = Mathf.Max(0f, fire.intensity-Time.deltaTime);

            if(fire.intensity <= 0)
            {
                destroyed = true;
                Destroy(gameObject, 1f);
            }
            return;
        }

        Warm();
        
        if(fading)
        {
            fire.intensity = Mathf.Max(0f, fire.intensity-Time.deltaTime);
        }
        else
        {
            // Eases toward full intensity; at 60 fps each frame closes about 0.8% of the remaining
            // gap.
            fire.intensity = Mathf.Lerp(fire.intensity, 1, Time.deltaTime*0.5f);
        }

        if (Time.time - lastSpawnTime > fireSpreadRate)
        {
            lastSpawnTime = Time.time;
            FindNewPosition();
        }

        FireDamage selected = null;
        int destroyedCount = 0;
        for (int i = 0; i < effected.Count; i++)
        {
            if(effected[i] == null)
            {
                destroyedCount ++;
                continue;
            }

            effected[i].TakeDamage();
            // Ends up as the last live object in the list.
            selected = effected[i];
        }

        // A new live object starts a fade-out. The switch below happens only once intensity
        // reaches zero, and from then on the fire snaps to the closest point on that object's
        // collider every frame.
        if(selected && !fading && target != selected)
        {
            fading = true;
        }

        if(fire.intensity <= 0f && fading)
        {
            target = selected;
            fading = false;
        }

        if(target)
        {
            transform.position = target.objectCollider.ClosestPoint(transform.position);
        }

        // Also true for an empty list.
        if(destroyedCount == effected.Count)
        {
            dead = true;
        }
    }
    void Warm()
    {
        float distance = Vector3.Distance(transform.position, guy.transform.position);
        if(distance < 6f)
        {
            // Falls linearly from 3 at the player's position to 0 at 6 units; for example, 3 units
            // away gives 1.5.
            float result = 1-(distance/6f);
            sky.SetTemperatureBuff(result*3f);
        }
    }

    void FindNewPosition()
    {
        // The normalized direction puts the candidate exactly spreadRadius away.
        Vector3 newPosition = transform.position + Random.insideUnitSphere.normalized * spreadRadius;

        if(CheckSpot(newPosition, out newPosition))
        {
            SpawnNewFire(newPosition);
        }
    }

    void SpawnNewFire(Vector3 point)
    {
        Instantiate(firePrefab, point, Quaternion.identity);
    }

    bool CheckSpot(Vector3 point, out Vector3 spawnPoint)
    {
        spawnPoint = point;
        if(NearAnotherFire(point))
        {
            return false;
        }

        Debug.DrawLine(transform.position, point);
        // Only non-trigger colliders on the Default layer within 1 unit count.
        Collider[] hits = Physics.OverlapSphere(point, 1f, LayerMask.GetMask("Default"), QueryTriggerInteraction.Ignore);
        bool foundFlammable = false;
        for (int i = 0; i < hits.Length; i++)
        {
            if(hits[i].CompareTag("Flammable"))
            {
                foundFlammable = true;
                FireDamage target = hits[i].gameObject.GetComponent<FireDamage>();
                if(!target)
                {
                    // A Flammable object gets a FireDamage on first contact.
                    target = hits[i].gameObject.AddComponent<FireDamage>();
                }
                target.objectCollider = hits[i];
                if(!effected.Contains(target))
                    effected.Add(target);
            }
        }

        return foundFlammable;
    }

    bool NearAnotherFire(Vector3 point)
    {
        for (int i = 0; i < fires.Count; i++)
        {
            if(fires[i] == this)
                continue;

            if(Vector3.Distance(fires[i].transform.position, point) < minDistance)
            {
                return true;
            }
        }
        return false;
    }
}
