/*
 * Every frame, deactivates all listed objects while PauseSystem.paused is set and reactivates them
 * otherwise, which overrides any other script's changes to their active state.
 */
using UnityEngine;

public class DisableOnPause : MonoBehaviour
{
    public GameObject[] toDisable;

    // Update is called once per frame
    void Update()
    {
        if(PauseSystem.paused)
        {
            for(int i = 0; i < toDisable.Length; i++)
            {
                toDisable[i].SetActive(false);
            }
        }else{
            for(int i = 0; i < toDisable.Length; i++)
            {
                toDisable[i].SetActive(true);
            }
        }
    }
}
