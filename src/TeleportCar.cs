/*
 * Teleporters move the car and the camera from this entry point to a target while keeping their
 * pose relative to the entry, and rotate velocity and camera facing by the turn between the two
 * forward directions. Each instance joins a shared static list in Awake, which ResetTeleporters
 * uses to clear every stored previousTeleporet after a jump. A destination that has this component
 * stays disabled until the car leaves its radius, and it remembers the source, so its next jump
 * goes back there instead of to its own target.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class TeleportCar : MonoBehaviour
{
    public Transform teleportTarget;
    public float teleportRadius = 16f;

    sCarController car;
    sCameraController cam;
    
    public TeleportCar previousTeleporet;
    public bool cantReteleport = false, disableTeleport = false;
    TeleportCar otherTeleporter;

    Transform childParent;
    static List<TeleportCar> teleporters;
    
    [Space]
    public bool alignWithTerrain = true;
    public bool limitSpeed = false;

    private void Awake()
    {
        if (teleporters == null)
            teleporters = new List<TeleportCar>();
        
        teleporters.Add(this);
    }

    void Start()
    {
        car = FindFirstObjectByType<sCarController>();
        cam = FindFirstObjectByType<sCameraController>();

        childParent = new GameObject("Parent").transform;
        childParent.parent = transform;
        
        if (!alignWithTerrain)
            return;
        
        transform.position = sTerrainHeightSampler.PointOnTerrain(transform.position);

        Vector3 right = sTerrainHeightSampler.PointOnTerrain(transform.position + transform.right) -
                        transform.position;

        Vector3 forward = sTerrainHeightSampler.PointOnTerrain(transform.position + transform.forward) -
                          transform.position;
        
        // Forward and right are terrain slopes sampled one unit ahead and one unit to the side,
        // and their cross product gives the up vector; on flat ground, (0,0,1) × (1,0,0) is
        // (0,1,0).
        transform.LookAt(transform.position + forward.normalized, Vector3.Cross(forward.normalized, right.normalized));
    }

    void FixedUpdate()
    {
        float dist = Vector3.Distance(car.transform.position, transform.position);

        // With cantReteleport set, a teleporter the car arrived at stays disabled for as long as
        // it remembers the source.
        if (previousTeleporet && cantReteleport)
            disableTeleport = true;

        if (disableTeleport)
        {
            // The teleporter re-arms only after the car leaves the radius, so arriving inside it
            // does not bounce the car straight back.
            if (dist > teleportRadius)
                disableTeleport = false;
            
            return;
        }
        
        if (dist < teleportRadius)
        {
            Teleport();
            ResetTeleporters();

            if (otherTeleporter)
            {
                otherTeleporter.disableTeleport = true;
                otherTeleporter.previousTeleporet = this;
            }
        }
    }

    private static void ResetTeleporters()
    {
        for (int i = 0; i < teleporters.Count; i++)
            teleporters[i].previousTeleporet = null;
    }

    void Teleport()
    {
        disableTeleport = true;
        
        Transform outTransform = teleportTarget;
        
        if (previousTeleporet)
            outTransform = previousTeleporet.transform;
        
        previousTeleporet = null;

        Vector3 av = car.rb.angularVelocity;
        Vector3 v = car.rb.linearVelocity;

        car.rb.isKinematic = true;

        // Calculate the rotation from teleport entry transform to teleport end transform
        Quaternion tRot = Quaternion.FromToRotation(transform.forward, outTransform.forward);

        // Parent to our child with initial transforms
        childParent.SetPositionAndRotation(transform.position, transform.rotation);
        
        // Parent camera and car to child
        car.transform.parent = childParent;
        cam.transform.parent = childParent;
            
        // Move and rotate child to the target transform
        childParent.SetPositionAndRotation(outTransform.position, outTransform.rotation);
        
        // Unparent both objects from child without moving, rotating, or scaling them
        car.transform.parent = null;
        cam.transform.parent = null;

        // tRot only aligns the forward directions, unlike the full pose change applied through the
        // parent.
        cam.facing = tRot * cam.facing;
        
        // Raise position
        car.transform.position += Vector3.up * 0.3f;
            
        // Applying transforms back to car.
        car.rb.position = car.transform.position;
        car.rb.rotation = car.transform.rotation;
        car.rb.isKinematic = false;

        otherTeleporter = outTransform.GetComponent<TeleportCar>();
        
        if (otherTeleporter && otherTeleporter.limitSpeed)
            v = Vector3.ClampMagnitude(v, 16f);
        
        car.rb.linearVelocity = tRot * v;
        car.rb.angularVelocity = av;

        Debug.Log("Teleported Car");
    }
}
