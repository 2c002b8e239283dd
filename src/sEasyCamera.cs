/*
 * A trigger point: once the car drives past it, the free camera and its target jump to a linked
 * camera transform. A wrench tap on its interaction point destroys both objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class sEasyCamera : MonoBehaviour
{
    public Transform camera;
    public float activationRadius = 12;
    private sCarController car;
    private sFreeCam freeCam;
    private sHUD hud;
    private InteractionPoint action;

    void Start()
    {
        car = FindFirstObjectByType<sCarController>();
        hud = FindFirstObjectByType<sHUD>();
        freeCam = FindFirstObjectByType<sFreeCam>();
        MakeInteractionPoint();
    }

    void Update()
    {
        // The icon is drawn only while the radio is on channel 1.
        if(HandheldRadio.channel == 1) hud.DrawWorldPointSprite(transform.position, 144, 48, 16, 16);
        if (Passed(transform) && !freeCam.freeMove)
        {
            freeCam.target.SetPositionAndRotation(camera.position, camera.rotation);
            freeCam.transform.SetPositionAndRotation(camera.position, camera.rotation);
        }
    }
    /// <summary>
    /// The car counts as past when the spot one unit ahead of it lies within activationRadius and
    /// on the side the point faces. The car must also face along the point's forward rather than
    /// against it.
    /// </summary>
    bool Passed(Transform point)
    {

        Vector3 carFront = car.transform.position + car.transform.forward;
        Vector3 checkpointDirection = carFront - point.position;
        Vector3 direction = point.forward;
        float dot = Vector3.Dot(checkpointDirection, direction);
        if (Vector3.Dot(car.transform.forward, direction) < 0) return false;
        return checkpointDirection.magnitude < activationRadius && dot > 0;
    }
    void MakeInteractionPoint()
    {
        action = new GameObject("destroy").AddComponent<InteractionPoint>();
        action.transform.parent = transform;
        action.transform.position = transform.position;
        action.listener = gameObject;
        action.callback = "Delete";
        action.validItemInteractions = new List<int> { sItemManager.WRENCH };
    }
    void Delete(int item)
    {
        Destroy(gameObject);
        Destroy(camera.gameObject);
    }
}
