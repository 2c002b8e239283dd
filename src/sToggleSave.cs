/*
 * Keeps a persistent on/off switch for a set of GameObjects, stored through sSaveSystem under
 * "deliveryToggle" + id. Start loads the saved state (defaulting to startActive) and applies it to
 * the targets. A one-use toggle that was already used then removes itself. Toggles come from an
 * InteractionPoint calling DoToggle by name, or from any trigger exit. DoToggle blocks repeats
 * with canToggle and then either destroys the component after a single use or re-arms after
 * reuseDelay seconds.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class sToggleSave:MonoBehaviour
{
    public string id;
    bool isActive = true;
    public bool startActive = true;
    public float reuseDelay = 1f;
    bool canToggle = true;
    [Space]
    public bool isInteractable;
    InteractionPoint actionPoint;
    public string toggleOnLabel;
    public string toggleOffLabel;
    [Space]
    public bool reusable;
    public GameObject[] targetObjects;
    AudioSource source;

    void Start()
    {
        isActive = sSaveSystem.GetInt("deliveryToggle" + id, startActive?1:0) == 1;
        UpdateTargetObjects();
        // The targets have already been set above, so a used one-shot toggle still restores its
        // saved state before being removed.
        if(!reusable && isActive != startActive)
        {
            Destroy(this);
            return;
        }


        if(isInteractable)
        {
            actionPoint = gameObject.AddComponent<InteractionPoint>();
            actionPoint.listener = gameObject;
            actionPoint.callback = "DoToggle";
            // The object's name becomes the label for the action the next toggle performs:
            // toggleOffLabel while active, toggleOnLabel while inactive.
            if(isActive)
                gameObject.name = toggleOffLabel;
            else
                gameObject.name = toggleOnLabel;
        }
        source = GetComponent<AudioSource>();
    }
    public void ResetSaveData()
    {
        sSaveSystem.DeleteKey("deliveryToggle" + id);
    }
    void Toggle()
    {
        isActive = !isActive;
        // The new state is saved at once, so it survives a reload even if the component is
        // destroyed right after.
        sSaveSystem.SetInt("deliveryToggle" + id, isActive?1:0);
        if(isActive)
            gameObject.name = toggleOffLabel;
        else
            gameObject.name = toggleOnLabel;

        UpdateTargetObjects();
    }

    void UpdateTargetObjects()
    {
        for (int i = 0; i < targetObjects.Length; i++)
        {
            targetObjects[i].SetActive(isActive);
        }
    }
    void DoToggle()
    {
        // Further calls are ignored until Reenable runs, or forever for a one-shot toggle.
        if(!canToggle)
            return;
        canToggle = false;
        
        Debug.Log("Toggle Save Toggled!");
        
        if(source)
            source.Play();
        Toggle();
        if(!reusable)
        {
            // A one-shot toggle removes both its InteractionPoint and itself, so it can fire only
            // once.
            enabled = false;
            Destroy(actionPoint);
            Destroy(this);
        }
        else
        {
            // Reenable is invoked by name after reuseDelay seconds.
            Invoke("Reenable", reuseDelay);
        }
            
    }
    void Reenable()
    {
        canToggle = true;
    }
    void OnTriggerExit(Collider other)
    {
        // Every trigger exit by any collider toggles, with no check on which collider left.
        DoToggle();
    }
}
