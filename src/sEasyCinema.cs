/*
 * Runs a trackside camera system in which every child of this object is a camera. At start, each
 * camera gets a child sensor placed where a forward sphere cast hits the Road layer, or at the
 * camera itself if nothing is hit. About four times a second, the free camera is snapped to the
 * camera that has the car in its view cone and whose sensor is nearest the car. Pressing M toggles
 * free movement. While free movement is on, the last chosen camera is dragged to the free camera's
 * position, which changes where it sits for later selection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;

public class sEasyCinema : MonoBehaviour
{
    public Transform car;
    public sEasyRally easyRally;
    public List<Transform> cameras;
    private Transform currentCamera;
    public float fov = 50f;
    public float activeRange = 75f;
    public sFreeCam freeCam;

    IEnumerator Start()
    {
        easyRally = FindFirstObjectByType<sEasyRally>();
        cameras = new List<Transform>();
        for (int i = 0; i < transform.childCount; i++)
        {
            cameras.Add(transform.GetChild(i));
            // Appending the child index makes names unique, so a child named Cam at index 3
            // becomes Cam_3, and that name is what the log shows.
            cameras[cameras.Count - 1].name = cameras[cameras.Count - 1].name + '_' + i;
            SetupCamera(cameras[cameras.Count - 1]);
        }

        yield return null;
        yield return null;

        freeCam = FindFirstObjectByType<sFreeCam>();
    }

    private List<Transform> camList;
    NavMeshPath path;
    float timer;
    string log = "";

    void Update()
    {
        if (easyRally.currentCar)
            car = easyRally.currentCar.transform;
        if (!car || PauseSystem.paused) return;

        log = "";

        if (Input.GetKeyDown(KeyCode.M)) freeCam.freeMove = !freeCam.freeMove;
        timer += Time.deltaTime;
        // Selection runs at most every 0.25 s, and the timer resets to zero rather than
        // subtracting, so any overshoot in a frame is dropped.
        if (timer < 0.25f) return;
        timer = 0;

        if (!freeCam.freeMove)
        {
            currentCamera = GetLineOfSightCameras();
            if (currentCamera == null) return;
            log += currentCamera.name;
            freeCam.transform.position = currentCamera.position;
            freeCam.transform.rotation = currentCamera.rotation;
            freeCam.target.position = currentCamera.position;
            freeCam.target.rotation = currentCamera.rotation;
        }
        else
        {
            if (currentCamera) currentCamera.position = freeCam.transform.position;
        }

    }

    private void FixedUpdate()
    {

    }

    private void SetupCamera(Transform camera)
    {
        Vector3 origin = camera.position;
        Vector3 direction = camera.forward * 100;
        float radius = 10f;
        // Sweeps a 10-unit sphere 100 units along the camera's forward against the Road layer
        // only, so the sensor marks roughly where the camera looks at the road.
        bool hit = Physics.SphereCast(origin, radius, direction, out RaycastHit hitpoint, direction.magnitude, LayerMask.GetMask("Road"));

        GameObject sensor = new GameObject("CameraSensor");
        sensor.transform.parent = camera;
        sensor.transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);

        if (hit)
        {
            sensor.transform.position = hitpoint.point;
        }
    }

    private Transform GetLineOfSightCameras()
    {
        camList = new List<Transform>();

        for (int i = 0; i < cameras.Count; i++)
        {
            Transform c = cameras[i];
            if (CarInLineOfSight(c))
            {
                AddSorted(c, camList);
            }
        }

        if (camList.Count > 0)
        {
            // Each camera is inserted before the first entry whose sensor is farther from the car,
            // so index 0 always holds the nearest visible camera.
            return camList[0];
        }
        else
        {
            return null;
        }
    }

    void AddSorted(Transform camera, List<Transform> camList)
    {
        if (camList.Count == 0)
        {
            camList.Add(camera);
            return;
        }

        // Distance of sensor from Target
        for (int i = 0; i < camList.Count; i++)
        {
            // Distances are measured from each camera's first child, not from the camera itself.
            float loopDist = DistOnRoad(camList[i].GetChild(0).position, car.position);
            if (DistOnRoad(camera.GetChild(0).position, car.position) < loopDist)
            {
                camList.Insert(i, camera);
                return;
            }
        }
    }

    float DistOnRoad(Vector3 from, Vector3 to)
    {
        return Vector3.Distance(from, to);
    }

    private bool CarInLineOfSight(Transform camera)
    {
        // Range uses the sensor position, so a camera set far back still qualifies when its aim
        // point on the road is within activeRange of the car.
        bool inRange = DistOnRoad(camera.GetChild(0).position, car.position) < activeRange;

        Vector3 cameraForward = camera.forward;
        Vector3 carFromCamera = (car.position - camera.position);
        float angle = Vector3.Angle(cameraForward, carFromCamera.normalized);

        // Vector3.Angle returns 0 to 180 degrees, so the lower bound always holds, and with fov 50
        // the car must be within 25 degrees of the camera's forward.
        bool inFOV = angle > -fov / 2 && angle < fov / 2;

        return inRange && inFOV;
    }
}
