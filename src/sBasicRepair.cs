/*
 * Repair swaps two scene objects, switching toEnable on and toDisable off.
 */
using UnityEngine;

public class sBasicRepair : MonoBehaviour {

    public GameObject toEnable;
    public GameObject toDisable;

    void Start(){}
    void Update(){}

    void Repair(){
        toEnable.SetActive(true);
        toDisable.SetActive(false);
    }
}
