/*
 * Sets target objects active from the state of the observed objects. With "and", the result is
 * true only when every observed object is active in the hierarchy; with "or", it is true when any
 * one is. invert flips the result. Targets are written only on frames when the observed pattern
 * changes, so other scripts can set them in between.
 */
using UnityEngine;

public class MatchActive : MonoBehaviour
{
    public GameObject[] observed;
    public GameObject[] targets;

    public Type type;

    public bool invert = false;

    public enum Type
    {
        and, or    
    }

    [Space]
    public bool deleteAfterUse;

    void Start()
    {
        
    }

    /// <summary>
    /// Activity flags from the previous frame joined as text, e.g. "TrueFalse". It starts empty, so
    /// the first Update applies the state unless observed is empty.
    /// </summary>
    string pstate = "";

    void Update()
    {
        bool active = false;
        bool all = true;

        string state = "";
        for (int i = 0; i < observed.Length; i++)
        {
            if(observed[i].activeInHierarchy)
            {
                active = true;
            }
            else
            {
                all = false;
            }

            state += observed[i].activeInHierarchy;
        }

        if(pstate != state)
        {
            bool targetActiveState = false;
            switch (type)
            {
                case Type.and:
                    targetActiveState = all;
                    break;
                case Type.or:
                    targetActiveState = active;
                    break;
            }
            bool changed = false;

            for (int i = 0; i < targets.Length; i++)
            {
                bool wasActive = targets[i].activeSelf;
                if (invert)
                {
                    targets[i].SetActive(!targetActiveState);
                }
                else
                {
                    targets[i].SetActive(targetActiveState);
                }
                if(wasActive != targets[i].activeSelf)
                {
                    changed = true;
                }
            }

            // deleteAfterUse removes only this component, and only after a pass that actually
            // flips at least one target.
            if(changed && deleteAfterUse)
            {
                Destroy(this);
            }
        }

        pstate = state;
    }
}
