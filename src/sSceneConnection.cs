/*
 * Links scenes through a trigger point. When the car comes within 4 units, it stores its own name
 * and loads the next scene. In the new scene, the connection with the matching name puts the car 2
 * units up and 6 ahead of itself, facing its forward direction, then clears the stored name.
 */
using UnityEngine;

public class sSceneConnection : MonoBehaviour
{
    public int nextScene;
    sCarController car;
    sCameraController cam;

    bool canConnect;
    bool connecting;

    bool justConnected;
    private void Start()
    {
        car = FindObjectOfType<sCarController>();
        cam = FindObjectOfType<sCameraController>();
        
        if(InterSceneData.GetString("SceneConnection", "none") == name)
        {
            justConnected = true;
            sEasyRally.dontStartOpen = true;
        }
    }

    private void Update()
    {
        if (justConnected)
        {
            justConnected = false;
            InterSceneData.SetString("SceneConnection", "none");
            car.transform.position = transform.position + Vector3.up * 2 + transform.forward * 6;
            car.transform.LookAt(car.transform.position + transform.forward);
        }
        if (connecting) return;
        // canConnect turns true only once the car has been outside the radius, so a car that
        // starts within it does not leave at once.
        if (Vector3.Distance(transform.position, car.transform.position) < 4)
        {
            if (!canConnect) return;
            
            connecting = true;
            InterSceneData.SetString("SceneConnection", name);
            SceneTransition.LoadScene(nextScene);
        }
        else
        {
            canConnect = true;
        }
    }
}
