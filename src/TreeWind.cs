using UnityEngine;

/// <summary>
/// Both Unity callbacks are empty, so this component has no effect.
/// </summary>
public class TreeWind : MonoBehaviour
{
    // Start is called once before the first execution of Update after the MonoBehaviour is created
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
