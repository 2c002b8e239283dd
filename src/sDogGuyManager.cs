/*
 * Leaves only the first DogGuy active by deactivating the rest in Awake; an empty or one-element
 * array changes nothing.
 */
using UnityEngine;

public class sDogGuyManager : MonoBehaviour
{
    public DogGuy[] dogGuys;
    
    void Awake()
    {
        for(int i = 1; i < dogGuys.Length; i++)
        {
            dogGuys[i].gameObject.SetActive(false);
        }
    }
}
