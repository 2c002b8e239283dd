/*
 * Caches the first radio channel at start; after each frame's updates, reads the current ending as
 * an index while the watched object is inactive.
 */
using UnityEngine;

public class ForceDialogIndex : MonoBehaviour
{
    public GameObject watching;

    RadioChannel easyCoRadio;
    // Start is called before the first frame update
    void Start()
    {
        sRadioSystem rs = FindObjectOfType<sRadioSystem>();
        easyCoRadio = rs.channels[0];
    }

    private void LateUpdate()
    {
        if (!watching.activeSelf)
        {
            int endingIndex = (int)EndingManager.instance.currentEnding;
        }
    }
}
