/*
 * Blends global fog and a local fog material as the camera nears and enters this volume's
 * collider. Each LateUpdate it colours the material and measures how far a point just ahead of the
 * camera pivot is from the collider surface. It eases a blend value toward that distance mapped to
 * 0..1, then raises the scene fog density toward this volume's density.
 */
using UnityEngine;

public class FogVolume : MonoBehaviour
{
    public float density = 0.1f;
    public bool inside;
    public bool MatchFogColor = true;
    public AnimationCurve blend;

    private Collider hitbox;
    private sCameraController cam;
    private Material mat;
    private float matDensity;
    private Color matColor;
    private float p;  // [0, 1], how much to blend into the fog strength

    private void Start()
    {
        hitbox = GetComponent<Collider>();
        cam = FindFirstObjectByType<sCameraController>();
        mat = GetComponent<MeshRenderer>().material;

        matDensity = mat.GetFloat("_FogDensity");

        matColor = mat.GetColor("_FogColor");
    }
    private void LateUpdate()
    {
        if (MatchFogColor)
        {
            mat.SetColor("_FogColor", RenderSettings.fogColor);
        }
        else
        {
            var dist = Vector3.Distance(transform.position, cam.camPivot.transform.position);
            // The factor is 1 when distance times fog density is 0 and shrinks as that product
            // grows, so distant volumes take on the global fog colour.
            var factor = Mathf.Pow(0.3678797f, dist * RenderSettings.fogDensity * (dist * RenderSettings.fogDensity));
            mat.SetColor("_FogColor", Color.Lerp(RenderSettings.fogColor, matColor, factor));
        }


        inside = CameraInside(out var borderDist);

        var maxDist = 3f;
        // Outside, 0 m maps to 0 and 3 m or more maps to 1, so 1.5 m gives 0.5; inside always
        // gives 0.
        var t = Mathf.Clamp(borderDist, 0f, maxDist) / maxDist;
        if (inside)
        {
            t = 0f;
        }

        // Mathf.Lerp clamps its weight, so with frame times of 1/64 s or longer p jumps straight
        // to t.
        p = Mathf.Lerp(p, t, Time.deltaTime * 64f);

        // Once p reaches exactly 1, far outside the volume, nothing is written.
        if (p != 1f)
        {
            // Taking the larger value means this volume only ever raises the fog density already
            // set this frame.
            RenderSettings.fogDensity = Mathf.Max(Mathf.Lerp(density, sWeatherSystem.instance.density, blend.Evaluate(p)), RenderSettings.fogDensity);

            if (!MatchFogColor)
            {
                RenderSettings.fogColor = Color.Lerp(matColor, RenderSettings.fogColor, blend.Evaluate(p));
            }

            mat.SetFloat("_FogDensity", Mathf.Lerp(0, matDensity, blend.Evaluate(p)));
        }
    }

    // get distance to fog border from cam pivot
    private bool CameraInside(out float dist)
    {
        var backToInsidePoint = cam.camPivot.transform.position + (cam.camPivot.transform.forward * cam.cam.nearClipPlane);
        var closestPoint = hitbox.ClosestPoint(backToInsidePoint);

        var distToSurface = Vector3.Distance(closestPoint, transform.position);
        var distToCam = Vector3.Distance(backToInsidePoint, transform.position);

        dist = Vector3.Distance(closestPoint, backToInsidePoint);

        // When the point is inside the collider, ClosestPoint returns the point itself, so both
        // distances match and the method reports inside with dist 0.
        return distToCam <= distToSurface;
    }
}
