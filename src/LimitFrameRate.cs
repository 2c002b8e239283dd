using UnityEngine;

public class LimitFrameRate : MonoBehaviour
{
    public int fps = 60;

    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // This is set every frame, so changes to fps in the Inspector take effect at runtime.
        Application.targetFrameRate = fps;
    }
}
