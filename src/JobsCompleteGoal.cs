/*
 * Shows delivery progress by creating total inactive children and, about once a second, enabling
 * one child per package the HUD reports delivered.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;

public class JobsCompleteGoal : MonoBehaviour
{
    public int total;
    public int count;
    float timer;
    sHUD hud;
    void Start()
    {
        for(int i = 0; i < total; i++) {
            GameObject g = new GameObject("child");
            g.transform.parent = transform;
            g.SetActive(false);
        }
        hud = FindObjectOfType<sHUD>();
    }

    void Update() {
        if(Time.time - timer > 1) {
            timer = Time.time;
        }
        else {
            return;
        }
        count = hud.packagesDelivered;
        // Deliveries beyond total simply leave all children enabled.
        for(int i = 0; i < Mathf.Min(count, total); i++) {
            transform.GetChild(i).gameObject.SetActive(true);
        }
    }
}
