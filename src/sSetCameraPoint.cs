/*
 * After waiting one frame, finds the scene's camera controller and stores it along with its
 * camera.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class sSetCameraPoint : MonoBehaviour
{
    Camera cam;
    sCameraController camController;

	IEnumerator Start ()
    {
        yield return null;

        camController = FindFirstObjectByType<sCameraController>();
        cam = camController.cam;
    }

    void LateUpdate()
    {
        
	}
}
