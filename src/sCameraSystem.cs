/*
 * Moves this camera toward a target transform through a separate pivot object and eases its field
 * of view toward requested values. Each LateUpdate parents the camera to the pivot and the pivot
 * to the current target, then lerps the pivot to the target's origin and rotation. A target change
 * therefore glides smoothly unless SetPerspectiveImmediately snaps the pivot first. FOV requests
 * are consumed every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class sCameraSystem : MonoBehaviour {
	public Transform currentTarget;
	public Transform cameraPivot;

	private List<FOVRequest> FOVRequests;

	public static sCameraSystem instance;
	public static Camera cam;

	public class FOVRequest
	{
		public float fov;
		public Transform target;
		public float speed = 4.0f;

		public FOVRequest(float fov, Transform target, float speed)
		{
			this.fov = fov;
			this.target = target;
			this.speed = speed;
		}
	}

	FOVRequest currentFOV;

	private void Awake()
	{
		if (instance != null)
		{
			Destroy(instance.gameObject);
			instance = null;
		}
		instance = this;

		cameraPivot = new GameObject("CameraSystemCameraPivot").transform;
		cameraPivot.parent = transform.parent;
		cameraPivot.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);
	}

	void Start () {
		cam = GetComponent<Camera>();
		transform.parent = null;
		FOVRequests = new List<FOVRequest>();

		currentFOV = new FOVRequest(cam.fieldOfView, transform, 4.0f);

		sCameraController camController = FindFirstObjectByType<sCameraController>();
		currentTarget = camController.camPivot.transform;
	}
	
	void LateUpdate () {
		transform.parent = cameraPivot;
		transform.SetLocalPositionAndRotation(Vector3.zero, Quaternion.identity);

		cameraPivot.parent = currentTarget;
		cameraPivot.localPosition = Vector3.Lerp(cameraPivot.localPosition, Vector3.zero, Time.deltaTime * 5.0f);
		cameraPivot.localRotation = Quaternion.Slerp(cameraPivot.localRotation, Quaternion.identity, Time.deltaTime * 5.0f);

		DoFOV();
	}

	public static void SetPerspective(Transform perspective)
	{
		instance.currentTarget = perspective;
	}

	public static void SetPerspectiveImmediately(Transform perspective)
	{
		instance.currentTarget = perspective;
		instance.cameraPivot.SetPositionAndRotation(perspective.position, perspective.rotation);
	}

	void DoFOV()
	{
		// Looping backward lets RemoveAt run inside the loop, and every request is dropped each
		// frame. When several match, index 0, the earliest queued, wins because it is checked
		// last.
		for (int i = FOVRequests.Count - 1; i >= 0; --i)
		{
			if (FOVRequests[i].target == currentTarget)
			{
				currentFOV = FOVRequests[i];
			}
			FOVRequests.RemoveAt(i);
		}

		cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, currentFOV.fov, Time.deltaTime * currentFOV.speed);
	}

	/// <summary>
	/// Call only after Start has run, since the list is created there.
	/// </summary>
	public static void RequestFOV(float fov, Transform target, float speed)
	{
		instance.FOVRequests.Add(new FOVRequest(fov, target, speed));
	}
}
