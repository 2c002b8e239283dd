/*
 * Switches the car between snow and plain tires, and fits or removes ice chains, by swapping
 * surface materials, wheel width, suspension height and chain visuals. Start saves the original
 * materials and suspension height, then applies the current flags. Update compares each flag with
 * its previous-frame value and swaps only on a change, so other scripts can simply set
 * hasSnowTires or hasIceChains.
 */
using UnityEngine;

public class SnowTires : MonoBehaviour
{
    public bool hasSnowTires = true;
    bool hadSnowTires = true;

    public bool hasIceChains = true;
    bool hadIceChains = true;

    [Space]
    public int snowMaterialIndex = 0;
    [Space]
    public int iceMaterialIndex = 3;

    [Space]
    public float snowTireWidth = 1.3f;
    public float noSnowTireWidth = 0.8f;

    [Space]
    public float noSnowTireHeight = -0.5f;

    public sCarController.Material noSnowTiresMaterial;

    public sCarController.Material newIceMaterial;

    public GameObject[] iceChainViews;

    float snowTireHeight;

    sCarController.Material oldSnowMaterial;
    sCarController.Material oldIceMaterial;
    sCarController car;
    void Start()
    {
        car = GetComponent<sCarController>();

        // Saved before the first swap, so the original materials can be restored later.
        oldSnowMaterial = car.materials[snowMaterialIndex];

        // Wheel 0's height becomes the snow-tire height for all four wheels.
        snowTireHeight = car.wheels[0].suspention.height;

        hadSnowTires = hasSnowTires;

        oldIceMaterial = car.materials[iceMaterialIndex];

        SwapSnowTires();
        SwapIceChains();
    }

    // Update is called once per frame
    void Update()
    {
        if(hadSnowTires != hasSnowTires)
        {
            SwapSnowTires();
        }

        if(hadIceChains != hasIceChains)
        {
            SwapIceChains();
        }

        hadSnowTires = hasSnowTires;
        hadIceChains = hasIceChains;
    }

    void SwapSnowTires()
    {
        car.ResetFreeze();
        if(hasSnowTires == false)
        {
            car.materials[snowMaterialIndex] = noSnowTiresMaterial;
        }
        else
        {
            car.materials[snowMaterialIndex] = oldSnowMaterial;
        }

        // Requires at least four wheels; only the x scale, the tire width, changes.
        for(int i = 0; i < 4; i ++)
        {
            car.wheels[i].view.localScale = hasSnowTires == true ? new Vector3(snowTireWidth, 1, 1) : new Vector3(noSnowTireWidth, 1f, 1f);

            car.wheels[i].suspention.height = hasSnowTires == true ? snowTireHeight : noSnowTireHeight;
        }
    }

    void SwapIceChains()
    {
        car.ResetFreeze();
        if(hasIceChains == true)
        {
            car.materials[iceMaterialIndex] = newIceMaterial;
        }
        else
        {
            car.materials[iceMaterialIndex] = oldIceMaterial;
        }

        for(int i = 0; i < iceChainViews.Length; i ++)
        {
            iceChainViews[i].SetActive(hasIceChains);

        }
    }
}
