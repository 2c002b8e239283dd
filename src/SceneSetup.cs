/*
 * Looks up the scene's sHUD when it starts; its per-frame update does nothing.
 */
using UnityEngine;

public class SceneSetup : MonoBehaviour
{
    sHUD hud;

    void Start()
    {
        hud = FindObjectOfType<sHUD>();
    }

    void Update()
    {

    }
}
