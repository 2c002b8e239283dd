/*
 * Component whose Start and Update methods do nothing.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class sCruiseControl : MonoBehaviour
{
    void Start()
    {
        
    }
    void Update()
    {
        
    }
}
