/*
 * Drives a detached camera rig that chases a car. Each LateUpdate picks a Settings entry (keys 1
 * to 3 select index 0 to 2) and eases the rig's position and rotation toward the target or the
 * car. It then sets the child camera's distance for zoom and obstacles, slides the target ahead
 * with speed, and finally turns the camera toward the target. Start must run first, since it
 * caches the car, the child camera, its base distance and the rig's starting rotation.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class sCarCamera : MonoBehaviour
{
    //store cameraPosition settings as list
    //press num keys to switch camera position
    public List<Settings> cameraSettings;
    /// <summary>
    /// Captured once in Start from the first target; every settings entry later moves its target
    /// relative to this same point.
    /// </summary>
    Vector3 targetStartLocation;
    Transform carCamera;
    float cameraDistance;
    sCarController car;
    /// <summary>
    /// Ranges 0 to 1 and scales rotation following in UpdateCamera.
    /// </summary>
    float groundedTimer = 0;

    public int settingsIndex = 0;
    [System.Serializable]
    public class Settings
    {
        public string name;
        public Transform target;
        public float rotationDampening = 10;
        public float positionDampening = 10;
        public float cameraLookSpeed = 2;
        /// <summary>
        /// Forward target offset per unit of car speed: at 1/12, a speed of 24 places the target 2
        /// units ahead.
        /// </summary>
        public float velocityContribution = (1.0f / 12.0f);
        public float cameraZoomOut = 3;
        public bool moveTarget = true;
    }
    Settings currentSettings;
    private void Start()
    {
        currentSettings = cameraSettings[settingsIndex];
        // Unparenting lets the rig lag behind the car through the lerps below instead of moving
        // rigidly with it.
        transform.parent = null;
        // The car is found only from the starting target's parents, so every settings entry works
        // against this one car.
        car = currentSettings.target.GetComponentInParent<sCarController>();
        targetStartLocation = currentSettings.target.localPosition;
        carCamera = GetComponentInChildren<Camera>().transform;
        cameraDistance = carCamera.localPosition.magnitude;
        startRotation = transform.rotation;
    }
    private void LateUpdate()
    {
        if (Input.GetKeyDown(KeyCode.Alpha1))
        {
            settingsIndex = 0;
        }
        if (Input.GetKeyDown(KeyCode.Alpha2))
        {
            settingsIndex = 1;
        }

        if (Input.GetKeyDown(KeyCode.Alpha3))
        {
            settingsIndex = 2;
        }

        // The index is used as is, so key 3 needs at least three entries in the list.
        currentSettings = cameraSettings[settingsIndex];
        UpdateCamera();
    }
    Quaternion startRotation;
    void UpdateCamera()
    {
        //dampen position to target
        //lerp position to target position

        bool airborne = car.Airbourne();
        // The timer falls twice as fast as it rises: from 1 it reaches 0 after half a second in
        // the air, then needs a full second on the ground to return to 1.
        if (car.Airbourne())
        {
            groundedTimer = Mathf.Max(0, groundedTimer - Time.deltaTime * 2);
        }
        else
        {
            groundedTimer = Mathf.Min(1, groundedTimer + Time.deltaTime);
        }

        // With positive rotationDampening the rig follows the target transform; otherwise it
        // follows the car's root.
        if (currentSettings.rotationDampening > 0)
        {
            transform.position = Vector3.Lerp(transform.position, currentSettings.target.position, Time.deltaTime * currentSettings.positionDampening);
        }
        else
        {
            transform.position = Vector3.Lerp(transform.position, car.transform.position, Time.deltaTime * currentSettings.positionDampening);
        }
        // Zoom grows as rig and car point the same or opposite ways; with velocityContribution 0
        // it grows with how side-on the car is.
        float zoomOutDist = Mathf.Abs(Vector3.Dot(transform.forward, car.transform.forward)) * currentSettings.cameraZoomOut;
        if (currentSettings.velocityContribution == 0)
        {
            zoomOutDist = Mathf.Abs(Vector3.Dot(transform.right, car.transform.forward)) * currentSettings.cameraZoomOut;
        }
        float targetSpeed = 2;
        if (currentSettings.rotationDampening > 0)
        {
            zoomOutDist = currentSettings.cameraZoomOut;
            targetSpeed = 10;
        }
        if (airborne)
        {
            zoomOutDist = currentSettings.cameraZoomOut;
            targetSpeed = 0.5f;
        }
        else
        {
            // On the ground zoom shrinks by speed/64 times side-on-ness: fully side-on at speed 32
            // takes 0.5 off.
            zoomOutDist = zoomOutDist - Mathf.Abs(Vector3.Dot(transform.right, car.transform.forward)) * (car.rb.linearVelocity.magnitude) / 64;
        }


        Vector3 heading = carCamera.transform.position - transform.position;
        RaycastHit hit;
        if (Physics.SphereCast(transform.position, 1, carCamera.transform.position - transform.position, out hit, heading.magnitude, ~LayerMask.GetMask("Car")))
        {
            // Keeps the camera 2 units short of the hit but no closer than 3: a hit 7 away gives
            // 5, one 4 away gives 3. This branch only pulls the camera in.
            float maxDistance = Mathf.Max((hit.point - transform.position).magnitude - 2, 3);
            if (maxDistance <= carCamera.localPosition.magnitude)
            {
                carCamera.localPosition = (Vector3.Lerp(carCamera.localPosition, carCamera.localPosition.normalized * maxDistance, Time.deltaTime * 4));
            }
        }
        else
        {
            carCamera.localPosition = (Vector3.Lerp(carCamera.localPosition, carCamera.localPosition.normalized * (cameraDistance + zoomOutDist), Time.deltaTime * targetSpeed));
        }

        if (currentSettings.moveTarget)
        {
            if (airborne)
            {
                currentSettings.target.localPosition = Vector3.Lerp(currentSettings.target.localPosition, Vector3.zero, Time.deltaTime * 10);
            }
            else
            {
                currentSettings.target.localPosition = Vector3.Lerp(currentSettings.target.localPosition, targetStartLocation + Vector3.forward * (car.rb.linearVelocity.magnitude) * currentSettings.velocityContribution, Time.deltaTime * 2);
            }
        }
        if (currentSettings.rotationDampening > 0)
        {
            // Multiplying by groundedTimer stops rotation following in the air and blends it back
            // after landing.
            transform.rotation = Quaternion.Slerp(transform.rotation, currentSettings.target.rotation, Time.deltaTime * currentSettings.rotationDampening * groundedTimer);
        }
        else
        {
            transform.rotation = Quaternion.Slerp(transform.rotation, startRotation, Time.deltaTime * 2);
        }
        CameraLook();
    }
    void CameraLook()
    {
        Quaternion startCameraRotation = carCamera.transform.rotation;
        // LookAt only produces the aimed rotation; the slerp then moves part of the way from the
        // previous one, smoothing the turn.
        carCamera.transform.LookAt(currentSettings.target);
        Quaternion endCameraRotation = carCamera.transform.rotation;

        carCamera.transform.rotation = Quaternion.Slerp(startCameraRotation, endCameraRotation, Time.deltaTime * (currentSettings.cameraLookSpeed));
    }
}
